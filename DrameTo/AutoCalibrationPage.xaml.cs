using System.Linq;

using FFImageLoading.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

using XamarinLibrary;

using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using XamarinLibraryTklsPages;
using XamarinLibraryTkls.Devices;

using TklsConsts;

using DrameTo.Classes;
using System;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCalibrationPage : BaseCarouselPage
    {
        //Слой для переменных
        #region Private       

        /// <summary>
        /// Местные переменные страницы авто - тарирования
        /// </summary>
        private class ParamAutoCalibrationPage
        {
            internal StateAutotareEnum stateAutotareEnum;
            internal bool IsPump;           
        }
        /// <summary>
        /// Параметры авто - тарирования
        /// </summary>
        private AutoTareParam autoTareParam = new AutoTareParam();

        /// <summary>
        /// Параметры страницы авто - тарирования
        /// </summary>
        private ParamAutoCalibrationPage paramAutoCalibrationPage;

        /// <summary>
        /// Анимация индикатора насоса
        /// </summary>
        private Animation pulseAnimationNasos = new Animation();
        /// <summary>
        /// Индекс звука завершения тарирования
        /// </summary>
        private int idxSound = -1;

        #endregion

        //Слой для функций
        #region Public & Internal

        public AutoCalibrationPage()
        {

            InitializeComponent();

            _isConnect = false;
            
            //Запуск авто - тарирования
            bAutoCalibrationStart.callback = () =>
            {
                //Авто-тарирование не запущено , нажатием на кнопку -Старт запустится
                if (paramAutoCalibrationPage == null)
                {
                    //Таблица тарировки не готова
                    tareTableView.listTareCellItem.Clear();
                    tareTableView.countTareTableReady = -1;

                    DeviceLlsParam deviceLLsParam = new DeviceLlsParam();
                    deviceLLsParam.SetOnlyAutoTareParam(autoTareParam);
                    BluetoothService.WriteParam(_deviceBle, deviceLLsParam.GetToWrite(true, deviceLLsParam.NeedUpdate, _individualSensorSettings.password));
                    //Включить индикатор ожидания
                    UpdateIndicator(true, Resource.AGResources.StringUpdate);
                }
                else
                {
                    DeviceLlsParam deviceLLsParam = new DeviceLlsParam();
                    //При остановленном авто - тарировании и нажатии на кнопку -Старт, происходит возобновление работы авто - тарирования
                    switch (paramAutoCalibrationPage.stateAutotareEnum)
                    {
                        //Пауза нажатием на кнопку -Старт запустится
                        case StateAutotareEnum.Pause:
                            deviceLLsParam.SetOnlyStateAutotare(StateAutotareEnum.Start);
                            BluetoothService.WriteParam(_deviceBle, deviceLLsParam.GetToWrite(true, deviceLLsParam.NeedUpdate, _individualSensorSettings.password));
                            //Включить индикатор ожидания
                            UpdateIndicator(true, Resource.AGResources.StringUpdate);
                            break;
                        //Старт нажатием на кнопку -Старт запустится повторно
                        case StateAutotareEnum.Start:
                            deviceLLsParam.SetOnlyStateAutotare(StateAutotareEnum.Start);
                            BluetoothService.WriteParam(_deviceBle, deviceLLsParam.GetToWrite(true, deviceLLsParam.NeedUpdate, _individualSensorSettings.password));
                            //Включить индикатор ожидания
                            UpdateIndicator(true, Resource.AGResources.StringUpdate);
                            break;
                        //Состояние Стоп
                        case StateAutotareEnum.Stop:
                            ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringCalibrationHasntStopYet);
                            break;
                        //остальные случаи
                        default:
                            ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringCalibrationIsNotStopped);
                            break;
                    }
                }
            };

            //Остановка авто - тарирования
            bAutoCalibrationStop.callback = () =>
            {
                DeviceLlsParam deviceLLsParam = new DeviceLlsParam();
                //Нажатием на кнопку -Стоп запустится Стоп ...
                deviceLLsParam.SetOnlyStateAutotare(StateAutotareEnum.Stop);
                BluetoothService.WriteParam(_deviceBle, deviceLLsParam.GetToWrite(true, deviceLLsParam.NeedUpdate, _individualSensorSettings.password));
                //Включить индикатор ожидания
                UpdateIndicator(true, Resource.AGResources.StringUpdate);
            };

            //Опции авто - тарирования
            bAutoCalibrationOptions.callback = () =>
            {
                //Возобновить работу вычисления/при условии закончить вычисления
                if (paramAutoCalibrationPage != null && (paramAutoCalibrationPage.stateAutotareEnum == StateAutotareEnum.Pause || paramAutoCalibrationPage.stateAutotareEnum == StateAutotareEnum.Start))
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringCalibrationRunning);
                    return;
                }
                //Открыть окно параметров
                if (_childPage == null)
                {
                    AutoCalibrationParamPage newPage = new AutoCalibrationParamPage();
                    newPage.Init(autoTareParam);
                    _childPage = newPage;
                    NavigationPushAsync(newPage);
                }
            };
            
            //Действия с таблицей тарирования
            bActionsWithCalibration.callback = () =>
            {
                if (tareTableView.countTareTableReady > -1)
                {
                    //Просмотреть файл калибровки
                    if (_childPage == null)
                    {
                        ActionTareTablePage newPage = new ActionTareTablePage();
                        newPage.Init(_deviceBle, _individualSensorSettings, tareTableView.listTareCellItem.ToArray(), false, false);
                        _childPage = newPage;
                        NavigationPushAsync(newPage);
                    }
                }
                else
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringTableNotReady);
                }
            };

            //Определение анимированного индикатора насоса
            pulseAnimationNasos.Add(0, 0.5, new Animation(alpha => iStatusNasos.Opacity = alpha, 0, 1, Easing.CubicOut));
            pulseAnimationNasos.Add(0.5, 1, new Animation(alpha => iStatusNasos.Opacity = alpha, 1, 0, Easing.CubicOut));

            //Локализация
            labelStart.Text = Resource.AGResources.StringStart.ToUpper();
            labelStop.Text = Resource.AGResources.StringStop.ToUpper();
            labelNasos.Text = Resource.AGResources.StringPumpIsOff.ToUpper();
            bAutoCalibrationOptions.TextButton = Resource.AGResources.StringCalibrationSettings.ToUpper();
            bActionsWithCalibration.TextButton = Resource.AGResources.StringProcessCalibration.ToUpper();
        }

        /// <summary>
        /// Событие на странице - страница появляется на экране
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Загрузить параметры авто - тарирования
            autoTareParam = SettingsClass.GetAutoTareParam();

            //Загрузить настройки таблицы - тарирования
            tareTableView.Init(autoTareParam.typeValueTableTare);

            idxSound = SettingsClass.GetSoundFinishAutoTare();
        }

        /// <summary>
        /// Инициализация страницы после навигации
        /// </summary>
        /// <param name="deviceBle"></param>
        /// <param name="individualSensorSettings"></param>
        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            base.Init(deviceBle, individualSensorSettings);

            //Включить индикатор ожидания
            UpdateIndicator(true, Resource.AGResources.StringUpdate);

            //Подписка на события Корневой страницы
            ManagerConnectEvent manager = BluetoothService.GetManagerConnectEvent(deviceBle);
            if (manager != null)
            {
                manager.ErrorPasswordConfig += ErrorPasswordConfig;
                manager.ResultWriteConfig += ResultWriteSettings;
                manager.UpdateFormConfig += UpdateConfigForm;
                manager.UpdateFormConnect += UpdateFormConnect;
                manager.UpdateTarePoint += UpdateTarePoint;
            }
            //Чтение параметров
            BluetoothService.ReadConfig(deviceBle);
        }

        /// <summary>
        /// Поймали ошибку пароля
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ErrorPasswordConfig(object sender, ResultWriteEventArgs e)
        {
            // An error is shown only while connected and only for a failed result.
            if (_isConnect && !e.IsSuccess)
            {
                //Отключить индикатор ожидания
                UpdateIndicator(false, String.Empty);
                //Выдаем сообщение на экран
                ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringInvalidPassword, Resource.AGResources.StringError);
            }
        }

        /// <summary>
        /// Поймали результат записи настроек
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResultWriteSettings(object sender, ResultWriteEventArgs e)
        {
            if (_isConnect)
            {
                if (e.IsSuccess)
                {
                    DeviceLlsParam deviceLLsParam = e.LastDeviceBaseParam as DeviceLlsParam;
                    //ОСНОВНЫЕ (стартовые) параметры автотарирования
                    //Случай запуска автотарирования (переход состояния автотарирования на "пауза")
                    if (deviceLLsParam.NeedUpdateContains(DeviceLlsParam.PARAM_AUTO_TARE))
                    {
                        //Запись состояния в ожидании нажатия на кнопку -Старт
                        DeviceLlsParam deviceLLsParamNew = new DeviceLlsParam();
                        deviceLLsParamNew.SetOnlyStateAutotare(StateAutotareEnum.Pause);
                        BluetoothService.WriteParam(_deviceBle, deviceLLsParamNew.GetToWrite(true, deviceLLsParamNew.NeedUpdate, _individualSensorSettings.password));
                        return;
                    }
                    else
                    //Запись состояния автотарирования (конец включения автотарирования)
                    if (deviceLLsParam.NeedUpdateContains(DeviceLlsParam.PARAM_STATE_AUTOTARE))
                    {

                        //ДОПОЛНИТЕЛЬНЫЕ параметры автотарирования
                        switch (deviceLLsParam.stateAutotareEnum)
                        {
                            //Авто - тарирование запущено - Пауза                    
                            case StateAutotareEnum.Pause:
                                //Создаем event в ViewModel
                                if (paramAutoCalibrationPage == null)
                                {
                                    paramAutoCalibrationPage = new ParamAutoCalibrationPage();
                                    //Отправка параметров вычисления процесса тарирования
                                    BluetoothService.SetAutoCalibration(_deviceBle, true);
                                }
                                break;
                        }
                    }
                    //Отключить индикатор ожидания
                    UpdateIndicator(false, String.Empty);                    
                }
                else
                {
                    //Отключить индикатор ожидания
                    UpdateIndicator(false, String.Empty);
                    //Сообщение на экран
                    ManagerUserDialogs.UserDialogsInstanceAlert(Resource.AGResources.StringAnErrorOccuredWhenSavingSettings, Resource.AGResources.StringSavingParameters);
                }
            }
        }

        /// <summary>
        /// Поймали событие обновления полей формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateFormConnect(object sender, UpdateConnectEventArgs e)
        {
            if (e.IsConnect)
            {
                DeviceLlsParam deviceLLsParam = e.DeviceBaseParam as DeviceLlsParam;
                //Запущено авто - тарирование
                if (deviceLLsParam.TaringProcessStarted)
                {
                    //Создаем event в ViewModel
                    if (paramAutoCalibrationPage == null)
                    {
                        paramAutoCalibrationPage = new ParamAutoCalibrationPage();
                        //Отправка параметров вычисления процесса тарирования
                        BluetoothService.SetAutoCalibration(_deviceBle, true);
                    }
                    else
                    {
                        //Индикация насоса
                        if (paramAutoCalibrationPage.IsPump != deviceLLsParam.IsPump)
                        {
                            paramAutoCalibrationPage.IsPump = deviceLLsParam.IsPump;
                            if (deviceLLsParam.IsPump)
                            {
                                iStatusNasos.Source = "NasosStart.png";
                                labelNasos.Text = Resource.AGResources.StringPumpIsOn.ToUpper();
                            }
                            else
                            {
                                iStatusNasos.Source = "NasosStop.png";
                                labelNasos.Text = Resource.AGResources.StringPumpIsOff.ToUpper();
                            }
                        }

                        //Объем залитого топлива в л
                        tareTableView.FilledFuel = deviceLLsParam.countImp / (0.02f * autoTareParam.paramVZO);
                        //Выходная частота датчика на ВЧ «выход» в Гц, с точностью три цифры после запятой;
                        tareTableView.OutFreq = deviceLLsParam.outFreq;
                        //АЦП уровня ТОПЛИВА в баке [0-65535]
                        tareTableView.LevelAdc = deviceLLsParam.levelTank;
                        //Объем залитого топлива в л
                        ltVolumeFilledFuel.Text = tareTableView.FilledFuel.ToString("f2");
                        //Выходная частота датчика на ВЧ «выход» в Гц, с точностью три цифры после запятой;
                        ltFrequency.Text = tareTableView.OutFreq.ToString();
                        //АЦП уровня ТОПЛИВА в баке [0-65535]
                        ltLevelAdc.Text = tareTableView.LevelAdc.ToString();

                        //Пройденное количество точек
                        if (tareTableView.listTareCellItem.Count < deviceLLsParam.CountPointsPassed)
                        {
                            //Просим очередную точку из таблицы
                            BluetoothService.GetTarePoint(_deviceBle, (byte)tareTableView.listTareCellItem.Count);
                        }

                        //Состояние авто - тарирования
                        switch (deviceLLsParam.stateAutotareEnum)
                        {
                            case StateAutotareEnum.Pause:
                                //При смене состояния
                                if (paramAutoCalibrationPage.stateAutotareEnum != deviceLLsParam.stateAutotareEnum)
                                {
                                    paramAutoCalibrationPage.stateAutotareEnum = deviceLLsParam.stateAutotareEnum;
                                    InitIndicatorTare(StateAutotareEnum.Pause);
                                }
                                break;
                            case StateAutotareEnum.Stop:
                                //При смене состояния
                                if (paramAutoCalibrationPage.stateAutotareEnum != deviceLLsParam.stateAutotareEnum)
                                {
                                    paramAutoCalibrationPage.stateAutotareEnum = deviceLLsParam.stateAutotareEnum;
                                    InitIndicatorTare(StateAutotareEnum.Stop);
                                }
                                break;
                            case StateAutotareEnum.Start:
                                //При смене состояния
                                if (paramAutoCalibrationPage.stateAutotareEnum != deviceLLsParam.stateAutotareEnum)
                                {
                                    paramAutoCalibrationPage.stateAutotareEnum = deviceLLsParam.stateAutotareEnum;
                                    InitIndicatorTare(StateAutotareEnum.Start);
                                }
                                break;
                            default:
                                //При смене состояния
                                if (paramAutoCalibrationPage.stateAutotareEnum != deviceLLsParam.stateAutotareEnum)
                                {
                                    paramAutoCalibrationPage.stateAutotareEnum = deviceLLsParam.stateAutotareEnum;
                                    InitIndicatorTare(StateAutotareEnum.Error);
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //Скрыть графическую визуализацию
                    if (paramAutoCalibrationPage != null)
                    {
                        paramAutoCalibrationPage = null;
                        iStatusNasos.Source = "NasosStop.png";
                        labelNasos.Text = Resource.AGResources.StringPumpIsOff.ToUpper();
                        //Отправка параметров вычисления процесса тарирования
                        BluetoothService.SetAutoCalibration(_deviceBle, false);
                        //Состояние авто - тарирования - Стоп
                        InitIndicatorTare(StateAutotareEnum.Stop);
                    }
                }
                //Закончен процесс тарирования, считаем результаты
                if (deviceLLsParam.NeedReadFinishedCalibrationTable)
                {
                    //Отправка параметров вычисления процесса тарирования
                    BluetoothService.SetAutoCalibration(_deviceBle, true);                    

                    //Объем залитого топлива в л
                    tareTableView.FilledFuel = deviceLLsParam.countImp / (0.02f * autoTareParam.paramVZO);                    
                    //Выходная частота датчика на ВЧ «выход» в Гц, с точностью три цифры после запятой;
                    tareTableView.OutFreq = deviceLLsParam.outFreq;
                    //АЦП уровня ТОПЛИВА в баке [0-65535]
                    tareTableView.LevelAdc = deviceLLsParam.levelTank;
                    //Объем залитого топлива в л
                    ltVolumeFilledFuel.Text = tareTableView.FilledFuel.ToString("f2");
                    //Выходная частота датчика на ВЧ «выход» в Гц, с точностью три цифры после запятой;
                    ltFrequency.Text = tareTableView.OutFreq.ToString();
                    //АЦП уровня ТОПЛИВА в баке [0-65535]
                    ltLevelAdc.Text = tareTableView.LevelAdc.ToString();

                    //Пройденное количество точек
                    if (tareTableView.listTareCellItem.Count < deviceLLsParam.CountPointsPassed)
                    {
                        //Просим очередную точку из таблицы
                        BluetoothService.GetTarePoint(_deviceBle, (byte)tareTableView.listTareCellItem.Count);
                        //Таблица тарировки еще не готова, т.к. данные не все получили
                        tareTableView.countTareTableReady = -1;
                    }
                    else
                    {
                        //Таблица тарировки стала готова - проигрываем звук завершения тарирования
                        if (tareTableView.countTareTableReady == -1 && deviceLLsParam.CountPointsPassed > 0)
                        {                            
                            SoundManager.Play(idxSound, true, true, false);
                        }
                        //Сохраняем размер таблицы
                        tareTableView.countTareTableReady = deviceLLsParam.CountPointsPassed;
                    }

                }
            }
        }

        /// <summary>
        /// Поймали событие обновления - Точки тарировки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateTarePoint(object sender, UpdateTarePointEventArgs e)
        {
            TarePoint autoTarePoint = e.AutoTarePoint;
            //Последовательность строк , без разрыва
            if (autoTarePoint.number == tareTableView.listTareCellItem.Count)
            {
                autoTarePoint.typeValueTableTare = autoTareParam.typeValueTableTare;
                //Добавили строку таблицы
                tareTableView.listTareCellItem.Add(autoTarePoint);
            }
        }

        /// <summary>
        /// Поймали событие на изменения соединения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateConfigForm(object sender, UpdateConnectEventArgs e)
        {
            //Изменилась форма связи
            _isConnect = e.IsConnect;
            if (_isConnect)
            {
                //Отключить индикатор ожидания
                UpdateIndicator(false, String.Empty);
            }
            else
            {
                //Скрыть графическую визуализацию
                if (paramAutoCalibrationPage != null)
                {
                    paramAutoCalibrationPage = null;
                    iStatusNasos.Source = "NasosStop.png";
                    labelNasos.Text = Resource.AGResources.StringPumpIsOff.ToUpper();
                    //Состояние авто - тарирования - Стоп
                    InitIndicatorTare(StateAutotareEnum.Stop);
                }
                //Таблица тарировки не готова
                tareTableView.listTareCellItem.Clear();
                tareTableView.countTareTableReady = -1;
                //Включить индикатор ожидания
                UpdateIndicator(true, Resource.AGResources.StringConnectToTKLS);
            }
        }

        /// <summary>
        /// Включить/выключить индикатор ожидания
        /// </summary>
        /// <param name="_IsVisible"></param>
        /// <param name="_Caption"></param>
        private void UpdateIndicator(bool _IsVisible, string _Caption)
        {
            if (_IsVisible)
            {
                vwLoading1.SetActivityIndicator(_Caption);
                vwLoading2.SetActivityIndicator(_Caption);
            }
            vwLoading1.IsVisible = _IsVisible;
            vwLoading2.IsVisible = _IsVisible;
        }

        /// <summary>
        /// Включение/выключение индикации работы насоса
        /// </summary>
        /// <param name="isStart"></param>
        private void AnimationNasos(bool isStart)
        {
            if (isStart)
            {
                if (!iStatusNasos.AnimationIsRunning("loadingIndicatorPulseAnimation"))
                {
                    // The pulse repeats until it is aborted, because the finish callback always
                    // returns true. Each cycle takes 1500 ms: fade in over the first half, fade
                    // out over the second.
                    pulseAnimationNasos.Commit(iStatusNasos, "loadingIndicatorPulseAnimation", 10, 1500, null, null, () => true);
                }
            }
            else
            {
                if (iStatusNasos.AnimationIsRunning("loadingIndicatorPulseAnimation"))
                {
                    iStatusNasos.AbortAnimation("loadingIndicatorPulseAnimation");
                    // Opacity is reset because an aborted pulse can stop at any value between 0
                    // and 1.
                    iStatusNasos.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Инициализация интерфейса тарировки
        /// </summary>
        /// <param name="stateAutotareEnum"></param>
        private void InitIndicatorTare(StateAutotareEnum stateAutotareEnum)
        {
            switch (stateAutotareEnum)
            {
                case StateAutotareEnum.Pause:
                    // During a pause the Start button shows the Pause image and label. Pressing it
                    // sends Start, which resumes the run.
                    bAutoCalibrationStart.ImageButton = "bPause.png";
                    labelStart.Text = Resource.AGResources.StringPause.ToUpper();
                    AnimationNasos(false);
                    break;
                case StateAutotareEnum.Start:
                    bAutoCalibrationStart.ImageButton = "bPlay.png";
                    labelStart.Text = Resource.AGResources.StringStart.ToUpper();
                    AnimationNasos(true);
                    break;
                default:
                    bAutoCalibrationStart.ImageButton = "bPlay.png";
                    labelStart.Text = Resource.AGResources.StringStart.ToUpper();
                    AnimationNasos(false);
                    break;
            }
        }

        #endregion

        //Слой для событий
        #region IDisposable

        /// <summary>
        /// Освобождение ресурсов страницы и отписка от событий
        /// </summary>
        public override void Dispose()
        {
            if (!_disposable)
            {
                // The flag is set first so that a second Dispose does nothing and the handlers are
                // never removed twice.
                _disposable = true;

                ClearChildPage();
                //Отправка параметров вычисления процесса тарирования
                BluetoothService.SetAutoCalibration(_deviceBle, false);

                //Отписка от событий Корневой страницы
                ManagerConnectEvent manager = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if (manager != null)
                {
                    manager.ErrorPasswordConfig -= ErrorPasswordConfig;
                    manager.ResultWriteConfig -= ResultWriteSettings;
                    manager.UpdateFormConfig -= UpdateConfigForm;
                    manager.UpdateFormConnect -= UpdateFormConnect;
                    manager.UpdateTarePoint -= UpdateTarePoint;
                }
            }
        }

        #endregion
    }
}
