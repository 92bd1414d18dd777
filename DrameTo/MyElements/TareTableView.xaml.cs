/*
 * Shows a calibration table as TarePoint rows in an observable collection bound to a list view,
 * with buttons to add, remove or clear rows. New rows take the frequency, level and filled fuel
 * that the owner writes into the fields before AddPoint runs. When a ManualTareBackup is attached
 * through Init, each add, removal, clear and each change of a row's CurrentLevel or Value copies
 * the rows into the backup and saves it through SettingsClass. The row buttons act only once
 * countTareTableReady is zero or more; otherwise they show an alert. Three bindable properties
 * switch the header and buttons on or off and collapse their grid columns.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using XamarinLibraryTkls;
using DrameTo.Classes;
using DrameTo.Resource;
using XamarinLibrary;

namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TareTableView : ContentView
    {
        /// <summary>
        /// Defaults to true. The callback shows gHeaderValue and hides lHeaderValue, or the
        /// reverse, so only one of them is visible. The callback runs only on a change, so at the
        /// default value both keep their markup visibility.
        /// </summary>
        public static readonly BindableProperty IndicatorStableVisibleProperty = BindableProperty.Create(nameof(IndicatorStableVisible), typeof(bool), typeof(TareTableView), true, BindingMode.TwoWay, propertyChanged: OnIndicatorStableVisibleChanged);

        public bool IndicatorStableVisible
        {
            get { return (bool)GetValue(IndicatorStableVisibleProperty); }
            set { SetValue(IndicatorStableVisibleProperty, value); }
        }

        /// <summary>
        /// When false, the settings button is hidden and both its column and the spacer column
        /// shrink to zero width. When true, the button column gets 50 units and the spacer takes
        /// the remaining width.
        /// </summary>
        public static readonly BindableProperty ButtonSettingsVisibleProperty = BindableProperty.Create(nameof(ButtonSettingsVisible), typeof(bool), typeof(TareTableView), true, BindingMode.TwoWay, propertyChanged: OnButtonSettingsVisibleChanged);

        public bool ButtonSettingsVisible
        {
            get { return (bool)GetValue(ButtonSettingsVisibleProperty); }
            set { SetValue(ButtonSettingsVisibleProperty, value); }
        }

        public static readonly BindableProperty DeleteAllRowVisibleProperty = BindableProperty.Create(nameof(DeleteAllRowVisible), typeof(bool), typeof(TareTableView), true, BindingMode.TwoWay, propertyChanged: OnDeleteAllRowVisibleChanged);

        public bool DeleteAllRowVisible
        {
            get { return (bool)GetValue(DeleteAllRowVisibleProperty); }
            set { SetValue(DeleteAllRowVisibleProperty, value); }
        }

        public ObservableCollection<TarePoint> listTareCellItem { get; set; }

        /// <summary>
        /// Returns the parrets value of the last row, or -1 when there are no rows. For example,
        /// rows with parrets 120 and 340 give 340.
        /// </summary>
        internal int LastLevelAdc
        {
            get
            {
                if (listTareCellItem == null || listTareCellItem.Count <= 0) return -1;
                return listTareCellItem.Last().parrets;
            }
        }

        //Получить количество готовых точек таблицы тарировки (-1, если таблица не готова к тарировке)
        internal int countTareTableReady = -1;

        /// <summary>
        /// Current readings set by the owner. AddPoint copies them into a new row and casts OutFreq
        /// and LevelAdc to ushort, so values outside 0..65535 wrap around.
        /// </summary>
        internal float FilledFuel;
        internal int OutFreq;
        internal int LevelAdc;

        /// <summary>
        /// Used only while a backup is attached. A positive step makes each new row's litrs equal
        /// the previous row's litrs plus the step, for example 10 + 2.5 = 12.5. A zero or negative
        /// step marks new rows as IsEmptyLevel instead.
        /// </summary>
        internal float StepLiters;
        internal ManualTareBackup manualTareBackup;

        //Событие для кнопок
        public event EventHandler ClickButtonSettings;

        /// <summary>
        /// Invoked only after the add button creates a row, not when AddPoint is called directly.
        /// </summary>
        internal Action clickAddRow;

        TypeValueTableTare typeValueTableTare;

        /// <summary>
        /// Repeating pulse on iStatusLevel that shows the level is not yet stable; started and
        /// stopped by AnimationLevel.
        /// </summary>
        Animation pulseAnimationLevel = new Animation();
        const string INDICATOR_PULSE_ANIMATION = "loadingTareTableIndicatorPulseAnimation";

        public TareTableView()
        {
            InitializeComponent();

            listTareCellItem = new ObservableCollection<TarePoint>();
            listViewTare.BindingContext = this;

            //Добавить точку (строку)
            abAddRow.callback = new Action(() =>
            {
                if (countTareTableReady > -1)
                {
                    AddPoint();
                    clickAddRow?.Invoke();
                }
                else ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTableNotReady);
            });

            //Удалить последнюю точку (строку)
            abSubRow.callback = new Action(() =>
            {
                if (countTareTableReady > -1)
                {
                    // Rows below countTareTableReady cannot be removed. With a value of 3 and 5
                    // rows, two presses bring the list to 3 and further presses do nothing.
                    if (countTareTableReady < listTareCellItem.Count)
                    {
                        listTareCellItem.RemoveAt(listTareCellItem.Count - 1);
                        BackupTare();
                    }
                }
                else ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTableNotReady);
            });

            //Удалить весь список
            abDeleteAllRow.callback = new Action(() =>
            {
                if (countTareTableReady > -1)
                {
                    // The rows are cleared only if the user confirms. This clear ignores
                    // countTareTableReady and also removes the first ready rows.
                    ManagerUserDialogs.GetConfirmConfig(AGResources.StringClearCalibrationTable, AGResources.StringYes, AGResources.StringNo, (IsClear)=>
                    {
                        if (IsClear)
                        {
                            listTareCellItem.Clear();
                            BackupTare();
                        }
                    });
                }
                else ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringTableNotReady);
            });

            //Настройки строки
            abSettings.callback = new Action(() =>
            {
                ClickButtonSettings?.Invoke(this, EventArgs.Empty);
            });

            // The first half of each cycle fades the indicator in from 0 to 1, and the second half
            // fades it back out.
            pulseAnimationLevel.Add(0d, 0.5, new Animation(
                (alpha) =>
                {
                    iStatusLevel.Opacity = alpha;
                },
                0, 1, Easing.CubicOut
            ));

            pulseAnimationLevel.Add(0.5, 1, new Animation(
                (alpha) =>
                {
                    iStatusLevel.Opacity = alpha;
                },
                1, 0, Easing.CubicOut
            ));
        }

        //Инициализация таблицы
        internal void Init(TypeValueTableTare typeValueTableTare)
        {
            this.typeValueTableTare = typeValueTableTare;
            // Rows are retyped only when the first row's type differs. Resetting the binding
            // context makes the list view rebind every cell so the new type shows.
            if (listTareCellItem.Count > 0 && listTareCellItem[0].typeValueTableTare != typeValueTableTare)
            {
                for (int i = 0; i < listTareCellItem.Count; i++)
                {
                    listTareCellItem[i].typeValueTableTare = typeValueTableTare;
                }
                listViewTare.BindingContext = null;
                listViewTare.BindingContext = this;
            }

            UpdateLevelAdcFr();
        }

        /// <summary>
        /// Replaces all rows with the array; a null array leaves the table empty. Change handlers
        /// are attached only if manualTareBackup is already set, so the backup must be assigned
        /// before this call to track edits.
        /// </summary>
        internal void Init(TarePoint[] array, bool IsSave)
        {
            listTareCellItem.Clear();
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    var item = array[i];
                    listTareCellItem.Add(item);
                    if(manualTareBackup != null)
                    {
                        var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(item);
                        // Hooks property-change notification through TypeDescriptor, so an edit to
                        // a row's level or value is saved by UpdateItemCell.
                        descriptor[nameof(item.CurrentLevel)].AddValueChanged(item, UpdateItemCell);
                        descriptor[nameof(item.Value)].AddValueChanged(item, UpdateItemCell);
                    }
                }
            }
            if (IsSave) BackupTare();
        }

        internal void Init(ManualTareBackup manualTareBackup)
        {
            // Assigned before loading so the loaded rows get their change handlers. IsSave is
            // false because the rows already came from this backup.
            this.manualTareBackup = manualTareBackup;
            Init(manualTareBackup.array, false);
        }

        //Добавление точки
        internal void AddPoint()
        {
            // number is the row's index at creation, cast to byte, so it wraps after 255 rows.
            var tarePunkt = new TarePoint
            {
                number = (byte)listTareCellItem.Count,
                freq = (ushort)OutFreq,
                parrets = (ushort)LevelAdc,
                litrs = FilledFuel,
                typeValueTableTare = typeValueTableTare
            };

            if (manualTareBackup != null)
            {
                if (StepLiters > 0)
                {
                    if (listTareCellItem.Count > 0)
                    {
                        tarePunkt.litrs = listTareCellItem.Last().litrs + StepLiters;
                    }
                }
                else tarePunkt.IsEmptyLevel = true;
            }

            // The list view is detached while the row is added and then rebound, after which it
            // scrolls to the new row.
            listViewTare.BindingContext = null;
            listTareCellItem.Add(tarePunkt);
            listViewTare.BindingContext = this;
            listViewTare.ScrollTo(tarePunkt, ScrollToPosition.MakeVisible, true);

            // Only rows added while a backup is attached are watched for edits and trigger a save.
            if (manualTareBackup != null)
            {
                var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(tarePunkt);
                descriptor[nameof(tarePunkt.CurrentLevel)].AddValueChanged(tarePunkt, UpdateItemCell);
                descriptor[nameof(tarePunkt.Value)].AddValueChanged(tarePunkt, UpdateItemCell);
                BackupTare();
            }
        }

        /// <summary>
        /// true starts the pulse and shows the not-stable image. false stops it, restores the
        /// stable image and sets opacity back to 1, because aborting can leave the indicator half
        /// faded. Each branch acts only if the animation is not already in the requested state.
        /// </summary>
        internal void AnimationLevel(bool isStart)
        {
            //Запустить анимацию
            if (isStart)
            {
                //Если еще не запущена
                if (!iStatusLevel.AnimationIsRunning(INDICATOR_PULSE_ANIMATION))
                {
                    iStatusLevel.Source = "TareTableNotStable.png";
                    // Runs at a 10 ms frame rate, with each cycle lasting 1500 ms. The repeat
                    // callback always returns true, so the pulse runs until it is aborted.
                    pulseAnimationLevel.Commit(iStatusLevel, INDICATOR_PULSE_ANIMATION, 10, 1500, null, null, () => true);
                }
            }
            else//Остановить анимацию
            {
                //Если запущена
                if (iStatusLevel.AnimationIsRunning(INDICATOR_PULSE_ANIMATION))
                {
                    iStatusLevel.Source = "TareTableStable.png";
                    iStatusLevel.AbortAnimation(INDICATOR_PULSE_ANIMATION);
                    iStatusLevel.Opacity = 1;
                }
            }
        }

        internal void UpdateLevelAdcFr()
        {
            // The header reading is updated only while it is visible, which depends on
            // IndicatorStableVisible.
            if (gHeaderValue.IsVisible)
            {
                // The reading shows the sensor level for ADC tables and the output frequency
                // otherwise.
                ltextLevelAdcFr.Text = typeValueTableTare == TypeValueTableTare.ADC ? LevelAdc.ToString() : OutFreq.ToString();
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so a tapped row does not stay highlighted.
            listViewTare.SelectedItem = null;
        }

        void UpdateItemCell(object sender, EventArgs e)
        {
            BackupTare();
        }

        /// <summary>
        /// Copies the current rows into the backup array and saves it. It does nothing when no
        /// backup is attached.
        /// </summary>
        void BackupTare()
        {
            if (manualTareBackup != null)
            {
                manualTareBackup.array = listTareCellItem.ToArray();
                SettingsClass.SaveManualTareBackup(manualTareBackup);
            }
        }

        static void OnIndicatorStableVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is TareTableView tareTableView)
            {
                bool value = (bool)newValue;
                tareTableView.gHeaderValue.IsVisible = value;
                tareTableView.lHeaderValue.IsVisible = !value;
            }
        }

        static void OnButtonSettingsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is TareTableView tareTableView)
            {
                bool value = (bool)newValue;
                tareTableView.abSettings.IsVisible = value;

                if (value)
                {
                    tareTableView.columnSpaseSettings.Width = new GridLength(1, GridUnitType.Star);
                    tareTableView.columnSettings.Width = new GridLength(50, GridUnitType.Absolute);
                }
                else
                {
                    tareTableView.columnSpaseSettings.Width = new GridLength(0, GridUnitType.Absolute);
                    tareTableView.columnSettings.Width = new GridLength(0, GridUnitType.Absolute);
                }
            }
        }

        /// <summary>
        /// Hides the clear button and sets its column to zero width, or shows it in a 50-unit
        /// column.
        /// </summary>
        static void OnDeleteAllRowVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is TareTableView tareTableView)
            {
                bool value = (bool)newValue;
                tareTableView.abDeleteAllRow.IsVisible = value;

                if (value)
                    tareTableView.columnDeleteAllRow.Width = new GridLength(50, GridUnitType.Absolute);
                else
                    tareTableView.columnDeleteAllRow.Width = new GridLength(0, GridUnitType.Absolute);
            }
        }
    }
}
