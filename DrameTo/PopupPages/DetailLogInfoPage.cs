/*
 * Shows a popup with the details of one device log entry and lets the user step to the
 * neighbouring entries of the list it was opened from. The constructor builds a header (device
 * name, entry date and time), a list of parameter rows and a previous/OK/next button row.
 * SetLogsDeviceItem refills the labels and the bound collection for whichever entry is current.
 * The previous and next callbacks move that current entry by looking up its index in the given
 * list on each tap. The OK button, a background tap and the back button all raise ClosePopup
 * through ClosingDetailLogInfo on the way out.
 */
using System;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using TklsConsts;
using DrameTo.Resource;

namespace DrameTo.PopupPages
{
	public class DetailLogInfoPage : PopupPage
	{
        /// <summary>
        /// The device passed to the constructor; the constructor reads NameLLS from its parameter
        /// of the same name for the header label.
        /// </summary>
        private BaseDeviceBle deviceLls;
        /// <summary>
        /// Date and time of the current entry; SetLogsDeviceItem rewrites both on each move, while
        /// the rest of the layout stays as built.
        /// </summary>
        private Label labelDate;
        private Label labelTime;
        private ListView listView;

        /// <summary>
        /// Items source of listView, bound by name. The setter raises no change notification, so
        /// the list view only follows Clear and Add on this one instance, and code that swaps in a
        /// new collection would not be shown.
        /// </summary>
        public ObservableCollection<LogsDeviceItemParam> listLogsDeviceItemParams { get; set; }

        /// <summary>
        /// Raised just before the popup goes away, with this page as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler ClosePopup;

        /// <summary>
        /// logsDeviceItem must be non-null because it is dereferenced during construction, and
        /// navigation only works if it can be found in logList.
        /// </summary>
        public DetailLogInfoPage (ObservableCollection<LogsDeviceItem> logList,LogsDeviceItem logsDeviceItem, BaseDeviceBle deviceLls)
		{
            this.deviceLls = deviceLls;
            labelDate = new Label()
            {
                Margin = new Thickness(10),
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelTime = new Label()
            {
                Margin = new Thickness(10),
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // Must be created before SetLogsDeviceItem runs below, which clears and fills it.
            listLogsDeviceItemParams = new ObservableCollection<LogsDeviceItemParam>();
            // RecycleElement reuses cells across rows, so a DetailLogInfoCell is handed new
            // binding contexts instead of being rebuilt for each row.
            listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DetailLogInfoCell)),
                HasUnevenRows = true,
                SeparatorColor = Color.FromHex("#444444")
            };
            listView.SetBinding(ListView.ItemsSourceProperty, nameof(listLogsDeviceItemParams));

            // Makes the name-based binding above resolve against this page's
            // listLogsDeviceItemParams property.
            listView.BindingContext = this;
            // Fills the labels and rows for the entry first shown; both labels and the collection
            // exist by now.
            SetLogsDeviceItem(logsDeviceItem);

            var btnPrev = new AnimatedButton()
            {
                ImageButton = "ArrowLeft.png",
              
                Margin = new Thickness(10, 10, 5, 10),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50
            };

            var btnOk = new AnimatedButton()
            {
                TextButton = AGResources.StringOK.ToUpper(),
                FontSize = (double)Application.Current.Resources["ButtonFontSize"],
                Margin = new Thickness(5, 10, 5, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                HeightRequest = 50
            };

            var btnNext = new AnimatedButton()
            {
                ImageButton = "ArrowRight.png",
                
                Margin = new Thickness(5, 10, 10, 10),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50
            };

            // Raises ClosePopup first, so subscribers run while the popup is still on the stack,
            // then starts the pop without awaiting it.
            btnOk.callback = () =>
            {
                ClosingDetailLogInfo();
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            };
            // The lambda assigns to the captured constructor parameter, so logsDeviceItem acts as
            // the current position shared by the previous and next callbacks.
            btnPrev.callback = () =>
            {
                // The index is looked up on every tap, so it follows the list's current contents
                // and does not rely on a stored position.
                int idx = logList.IndexOf(logsDeviceItem);

                // Not found (-1) and the first entry (0) both leave the current entry unchanged;
                // for example, at index 2 this shows entry 1.
                if(idx!=-1 && idx>0)
                {
                    logsDeviceItem = logList[idx - 1];
                    SetLogsDeviceItem(logsDeviceItem);
                }
            };

            btnNext.callback = () =>
            {
                int idx = logList.IndexOf(logsDeviceItem);

                // With three entries, index 2 is the last: 2 < 2 is false, so the tap does
                // nothing; an entry not in the list (-1) is also ignored.
                if (idx != -1 && idx < logList.Count-1)
                {
                    logsDeviceItem = logList[idx + 1];
                    SetLogsDeviceItem(logsDeviceItem);
                }
            };
            
            // The arrow buttons take their 50-unit width in the Auto columns and the OK button
            // fills the remaining Star column.
            var buttonsGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {  Width=new GridLength(0,GridUnitType.Auto)},
                    new ColumnDefinition { Width=new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition {  Width=new GridLength(0,GridUnitType.Auto)},
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height=new GridLength(0,GridUnitType.Auto)},
                }
            };

            buttonsGrid.Children.Add(btnPrev, 0, 0);
            buttonsGrid.Children.Add(btnOk, 1, 0);
            buttonsGrid.Children.Add(btnNext, 2, 0);

            // Needs a non-null deviceLls; the header shows the device name only and never changes
            // while stepping through entries.
            var labelNameLLS = new Label { Text = deviceLls.NameLLS, TextColor = (Color)Application.Current.Resources["TextColor"], FontSize = 22 };
            labelNameLLS.Margin = new Thickness(10);
            
            // Clears the selection right after a tap so rows do not stay highlighted; tapping does
            // nothing else.
            listView.ItemTapped += (object senderLW, ItemTappedEventArgs eLW) =>
            {
                listView.SelectedItem = null;
            };

            // Each platform names the bundled Roboto Condensed font differently: iOS by family
            // name, Android by asset file plus family, UWP by asset path plus family. Any other
            // platform keeps the default font.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    labelDate.FontFamily = "Roboto Condensed";
                    labelTime.FontFamily = "Roboto Condensed";
                    labelNameLLS.FontFamily = "Roboto Condensed";
                    break;
                case Device.Android:
                    labelDate.FontFamily = "RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    labelTime.FontFamily = "RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    labelNameLLS.FontFamily = "RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    break;
                case Device.UWP:
                    labelDate.FontFamily = "/Assets/Fonts/RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    labelTime.FontFamily = "/Assets/Fonts/RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    labelNameLLS.FontFamily = "/Assets/Fonts/RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                    break;
            }
            // Insets the whole card from the screen edges.
            Padding = new Thickness(20, 30);

            var headerLayout = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BarBackgroundColor"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                                labelNameLLS,
                                new BoxView { HeightRequest=1,HorizontalOptions=LayoutOptions.FillAndExpand, Color= Color.White},
                                new StackLayout { Orientation = StackOrientation.Horizontal,Children = { labelDate,labelTime} },
                                new BoxView { HeightRequest=1,HorizontalOptions=LayoutOptions.FillAndExpand, Color= Color.White},
                                listView,
                                buttonsGrid
                            }
            };
                  
            
            Content = headerLayout;
            // 40 % opaque black dims the page underneath the popup.
            this.BackgroundColor = new Color(0, 0, 0, 0.4);
        }
        /// <summary>
        /// Lets subscribers react, then returns the base result, which decides whether a background
        /// tap actually closes the popup.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            ClosingDetailLogInfo();
            return base.OnBackgroundClicked();
        }
        /// <summary>
        /// Same pattern for the hardware back button: notify first, then let the base class handle
        /// it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosingDetailLogInfo();
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Rebuilds everything that depends on the current entry; the fixed layout parts built in
        /// the constructor are left alone.
        /// </summary>
        private void SetLogsDeviceItem(LogsDeviceItem logsDeviceItem)
        {
            // Day.month.year with two-digit day and month; HH gives a 24-hour clock, and ':' is
            // replaced by the current culture's time separator.
            labelDate.Text = logsDeviceItem.dtFix.ToString("dd.MM.yyyy");
            labelTime.Text = logsDeviceItem.dtFix.ToString("HH:mm:ss");
            // Clearing first keeps the rows of the previous entry from piling up when stepping
            // with the arrows.
            listLogsDeviceItemParams.Clear();

            // Only command 244 yields several rows; the firmware commands and the default each add
            // exactly one row.
            switch (logsDeviceItem.command)
            {
                case 244:
                    {
                        // Every parsed parameter is added, whether or not its type matches a case;
                        // an unmatched type keeps the strDescription it came with.
                        foreach(var param in logsDeviceItem.ParseParam())
                        {
                            // Case labels mix named constants and plain numbers; C# rejects two
                            // labels with the same value, so adding a constant equal to an
                            // existing number will not compile.
                            switch(param.type)
                            {
                                case DeviceLlsParam.PARAM_ADDR:
                                    // Most cases build a localized prefix, one space and the new
                                    // value, so a value of 5 reads as the prefix followed by " 5".
                                    param.strDescription = AGResources.StringChangingAddressTo+" "+param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_PROTOCOL:
                                    param.strDescription = AGResources.StringChangingProtocolTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_RANGE_OUT:
                                    param.strDescription = AGResources.StringChangingRangeTo + " " + param.newValue;
                                    break;
                                case 33:
                                    // This case, the password and the PIN cases show only a fixed
                                    // text and leave the new value out.
                                    param.strDescription = AGResources.StringChangingInclinometerCalibration;
                                    break;
                                case DeviceLlsParam.PARAM_BAUD_RATE:
                                    param.strDescription = AGResources.StringChangingBaudrateTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_FULL_TANK:
                                    param.strDescription = AGResources.StringChangingFullTankCalibrationTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_EMPTY_TANK:
                                    param.strDescription = AGResources.StringChangingEmptyTankCalibrationTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_AVERAGING_TIME:
                                    param.strDescription = AGResources.StringChangingAveravingPeriodTo + " " + param.newValue;
                                    break;
                                case 6:
                                    param.strDescription = AGResources.StringChangingFlagsTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_TYPE_AVERAGING:
                                    param.strDescription = AGResources.StringChangingAveragingTypeTo + " " + param.newValue;
                                    break;
                                case 23:
                                    // Types 23 and 24 show the raw new value with no prefix.
                                    param.strDescription = param.newValue;
                                    break;
                                case 24:
                                    param.strDescription = param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_FREQ_FULL_TANK:
                                    param.strDescription = AGResources.StringChangingOutputFrequencyFullTankTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_FREQ_EMPTY_TANK:
                                    param.strDescription = AGResources.StringChangingOutputFrequencyEmptyTankTo + " " + param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_OUT_FREQ_MODE:
                                    param.strDescription = AGResources.StringChangingModeFrequencyOutputTo + " " + param.newValue;
                                    break;
                                case TKLSConfigConst.PARAM_SET_PASS:
                                    param.strDescription = AGResources.StringChangingPassword;
                                    break;
                                case DeviceLlsParam.PARAM_AUTO_ISSUE:
                                    param.strDescription = AGResources.StringChangingAutoTransferMode+" "+param.newValue;
                                    break;
                                case DeviceLlsParam.PARAM_OUT_FORMAT:
                                    param.strDescription = AGResources.StringChangingOutputFormatTo + " " + param.newValue;
                                    break;
                                case 42:
                                    param.strDescription = AGResources.StringChangingDryTankCalibrationTo + " " + param.newValue;
                                    break;
                                case 43:
                                    param.strDescription = AGResources.StringChangingWetTankCalibrationTo + " " + param.newValue;
                                    break;
                                case TKLSConfigConst.PARAM_BLUETOOTH_ID:
                                    param.strDescription = AGResources.StringChangingBTIdentifierTo + " " + param.newValue;
                                    break;
                                case TKLSConfigConst.PARAM_BT_PIN:
                                    param.strDescription = AGResources.StringChangingPin;
                                    break;
                                case DeviceLlsParam.PARAM_RANGE_OUT_LEVELS:
                                    param.strDescription = AGResources.StringChangingRangeOutputData + " " + param.newValue;
                                    break;
                                case 48:
                                    param.strDescription = AGResources.StringChangingSettingsTKLSMonitorTo + " " + param.newValue;
                                    break;
                            }
                            listLogsDeviceItemParams.Add(param);
                        }
                    }break;
                case 2:
                    {
                        // Commands 2, 3 and 22 differ only in which resource prefixes the firmware
                        // version; the char ' ' concatenates as a single space.
                        LogsDeviceItemParamFW logItemFW = logsDeviceItem.ParseFW();
                        listLogsDeviceItemParams.Add(new LogsDeviceItemParam(AGResources.StringUpdatingFirmwareTillReleaseVersion + ' ' + logItemFW.verFW));
                    }
                    break;
                case 3:
                    {
                        LogsDeviceItemParamFW logItemFW = logsDeviceItem.ParseFW();
                        listLogsDeviceItemParams.Add(new LogsDeviceItemParam(AGResources.StringUpdatingFirmwareTillBetaVersion + ' ' + logItemFW.verFW));
                    }
                    break;
                case 22:
                    {
                        LogsDeviceItemParamFW logItemFW = logsDeviceItem.ParseFW();
                        listLogsDeviceItemParams.Add(new LogsDeviceItemParam(AGResources.StringUpdatingFirmwareTillAlphaVersion + ' ' + logItemFW.verFW));
                    }
                    break;
                default:
                    {
                        // Any other command is shown as one row holding the entry's own command
                        // text.
                        listLogsDeviceItemParams.Add(new LogsDeviceItemParam(logsDeviceItem.strCommand));
                    }
                    break;
            }
        }
        private void ClosingDetailLogInfo()
        {
            // Does nothing when there are no subscribers; otherwise handlers run synchronously on
            // the caller's thread before the close continues.
            if (ClosePopup != null) ClosePopup(this, EventArgs.Empty);
        }
    }
}
