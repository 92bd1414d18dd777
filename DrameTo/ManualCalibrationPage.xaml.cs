/*
 * Drives manual calibration of a level sensor by feeding live readings into a tare table. Init
 * loads the backup table and subscribes to the device's events. UpdateConfigForm shows the loading
 * overlay and resets the filter on disconnect. UpdateFormConnect filters each reading, and once
 * the level has stayed stable it may add a table point at once or after a delay through timerTkls.
 * OnAppearing reloads parameters whenever the page reappears, and Dispose unsubscribes and stops
 * the timer.
 */
using System;
using System.Linq;
using DrameTo.Classes;
using DrameTo.Resource;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Dependency;
using XamarinLibraryTkls.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo
{
    /// <summary>
    /// Страница ручной тарировки датчика уровня
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualCalibrationPage : BaseContentPage
    {
        /// <summary> Количество значений для фильтрации графика 8 + 1</summary>
        private int countValueFilter = 0;

        /// <summary>
        /// After the first reading of a run, this many further readings within deviation are
        /// counted before the level counts as stable. The count then rises once more, to 9, so the
        /// level animation is stopped only once.
        /// </summary>
        private const int NUMBER_MEASUREMENTS = 8;
        private const int NUMBER_MEASUREMENTS_ADD = NUMBER_MEASUREMENTS + 1;

        private XamarinLibraryTkls.ManualTareParam manualTareParam = new XamarinLibraryTkls.ManualTareParam();
        private TimerTkls timerTkls;
        /// <summary>
        /// A value of -1 means the next reading starts a new run and becomes its reference value.
        /// </summary>
        private int levelValueFilter = -1;
        private int freqValueFilter = -1;

        /// <summary>
        /// Holds the reference level of the stable run already handled, so that run adds at most
        /// one point. It is reset to -1 once stability is lost.
        /// </summary>
        private int levelLastAdd = -1;
        private int idxSound = -1;
        public ManualCalibrationPage()
        {
            InitializeComponent();

            tareTableView.countTareTableReady = 0;
            bActionsWithCalibration.TextButton = AGResources.StringProcessCalibration.ToUpper();
            // The _childPage check keeps repeated taps from pushing a second page.
            bActionsWithCalibration.callback = () =>
            {
                if (_childPage == null)
                {
                    ActionTareTablePage page = new ActionTareTablePage();
                    page.Init(_deviceBle, _individualSensorSettings, tareTableView.listTareCellItem.ToArray(), true, true);
                    _childPage = page;
                    NavigationPushAsync(page);
                }
            };
            // A manually added row cancels any pending delayed add.
            tareTableView.clickAddRow = () =>
             {
                 if (timerTkls != null)
                 {
                     timerTkls.Stop();
                     timerTkls = null;
                 }
             };
        }

        protected override void OnAppearing()
        {
            // This check must run before ClearChildPage, which follows. If the action page read a
            // table from the device, that table is loaded.
            if (_childPage is ActionTareTablePage page)
            {
                if (page.readTareTable != null)
                {
                    tareTableView.Init(page.readTareTable, true);
                }
            }

            ClearChildPage();

            // Parameters are reloaded on every appearance, so values stored while a child page was
            // open take effect here.
            manualTareParam = SettingsClass.GetManualTareParam();

            tareTableView.Init(manualTareParam.typeValueTableTare);

            tareTableView.StepLiters = manualTareParam.StepTareLits;
            // Turning auto-substitution off cancels a delayed add that is already pending.
            if (!manualTareParam.IsAutoSubstitution && timerTkls != null)
            {
                timerTkls.Stop();
                timerTkls = null;
            }

            idxSound = SettingsClass.GetSoundAddRowManualTare();
        }

        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            // устанавливаем тарировочную таблицу
            base.Init(deviceBle, individualSensorSettings);
            tareTableView.Init(SettingsClass.GetManualTareBackup());
            tareTableView.AnimationLevel(true);
            // добавляем к подписки на события
            ManagerConnectEvent managerEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            // If no event manager exists for the device, no readings reach this page.
            if (managerEvent != null)
            {
                managerEvent.UpdateFormConfig += UpdateConfigForm;
                managerEvent.UpdateFormConnect += UpdateFormConnect;
            }
        }

        private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            _isConnect = e.IsConnect;
            if (_isConnect)
            {
                vwLoading.IsVisible = false;
            }
            else
            {
                vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
                // Clearing the filter means the first reading after reconnecting starts a fresh
                // run.
                levelValueFilter = -1;
                freqValueFilter = -1;
                countValueFilter = 0;
                tareTableView.AnimationLevel(true);
            }
        }

        /// <summary>
        /// Обработка данных, пришедших с TKLS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateFormConnect(object sender, UpdateConnectEventArgs e)
        {
            // Events that are disconnected or that carry a parameter type other than
            // DeviceLlsParam are ignored.
            if (e.IsConnect && e.DeviceBaseParam is XamarinLibraryTkls.DevicesParam.DeviceLlsParam deviceLlsParam)
            {
                tareTableView.FilledFuel = 0;

                // простая фильтрация
                bool isCalibrateNow = false;
                if (levelValueFilter == -1)
                {
                    levelValueFilter = deviceLlsParam.levelTank;
                    freqValueFilter = deviceLlsParam.outFreq;
                    countValueFilter = 0;
                }
                else
                {
                    // Each reading is compared with the run's first reading, not with the previous
                    // one. Example: with deviation 5 and reference 500, readings 503, 498 and 505
                    // keep the run alive, while 506 restarts it at 506.
                    if (Math.Abs(levelValueFilter - deviceLlsParam.levelTank) <= manualTareParam.deviation)
                    {
                        if (countValueFilter < NUMBER_MEASUREMENTS)
                        {
                            countValueFilter++;
                        }
                        else
                        {
                            // With the reference as reading 1, this branch is first reached on
                            // reading 10. It stays true for every later reading that remains
                            // within deviation.
                            isCalibrateNow = true;
                            if (countValueFilter < NUMBER_MEASUREMENTS_ADD)
                            {
                                tareTableView.AnimationLevel(false);
                                countValueFilter++;
                            }
                        }
                    }
                    else
                    {
                        // The animation is restarted only when a run had begun counting.
                        if (countValueFilter > 0)
                            tareTableView.AnimationLevel(true);

                        levelValueFilter = deviceLlsParam.levelTank;
                        freqValueFilter = deviceLlsParam.outFreq;
                        countValueFilter = 0;
                    }
                }

                // The table shows the reference value rather than the raw reading, so the
                // displayed level holds steady within deviation.
                tareTableView.LevelAdc = levelValueFilter;
                tareTableView.OutFreq = freqValueFilter;

                tareTableView.UpdateLevelAdcFr();

                if (isCalibrateNow)
                {
                    // The reference stays fixed during a run, so this is true only on the first
                    // stable reading of each run.
                    if (levelLastAdd != levelValueFilter)
                    {
                        levelLastAdd = levelValueFilter;

                        // автодобавление
                        if (manualTareParam.IsAutoSubstitution)
                        {
                            if (manualTareParam.TimeFix == 0)
                            {
                                if (CheckLevelLastAddTable())
                                {
                                    tareTableView.AddPoint();
                                    SoundManager.Play(idxSound, false, true, false);
                                }
                            }
                            else
                            {
                                // The timer is stopped when stability is lost, so the point is
                                // added only if the level is still stable when the delay runs out.
                                timerTkls = DependencyService.Get<IBaseDevice>().GetTimerTkls(TimeSpan.FromSeconds(manualTareParam.TimeFix), AddPoint);
                            }
                        }
                    }
                }
                else
                {
                    levelLastAdd = -1;
                    if (timerTkls != null)
                    {
                        timerTkls.Stop();
                        timerTkls = null;
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback that rechecks the table first, because rows may have changed during the
        /// delay. It clears timerTkls and returns false.
        /// </summary>
        private bool AddPoint()
        {
            if (CheckLevelLastAddTable())
            {
                tareTableView.AddPoint();
                SoundManager.Play(idxSound, false, true, false);
            }
            timerTkls = null;

            return false;
        }

        /// <summary>
        /// Returns true if the table has no point yet, or if the filtered level exceeds the last
        /// point by more than deviation. Example: with deviation 10 and last point 500, a level of
        /// 515 returns true, while 505 or 400 returns false, so only rising levels are added.
        /// </summary>
        private bool CheckLevelLastAddTable()
        {
            int levelLastAdc = tareTableView.LastLevelAdc;
            if (levelLastAdc == -1 || tareTableView.LevelAdc - levelLastAdc > manualTareParam.deviation) return true;

            return false;
        }

        private void tareTableView_ClickButtonSettings(object sender, EventArgs e)
        {
            if (_childPage == null)
            {
                ManualCalibrationParamPage page = new ManualCalibrationParamPage();
                page.Init(manualTareParam);
                _childPage = page;
                NavigationPushAsync(page);
            }
        }

        /// <summary>
        /// The _disposable flag makes repeated calls do nothing. Unsubscribing here matches the
        /// subscription made in Init.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposable)
            {
                _disposable = true;

                ClearChildPage();
                // удаляем из подписки на события
                ManagerConnectEvent managerEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (managerEvent != null)
                {
                    managerEvent.UpdateFormConfig -= UpdateConfigForm;
                    managerEvent.UpdateFormConnect -= UpdateFormConnect;
                }

                // останавливаем таймер
                levelLastAdd = -1;
                if (timerTkls != null)
                {
                    timerTkls.Stop();
                    timerTkls = null;
                }
            }
        }
    }
}
