/*
 * Shows the auto-calibration (auto-tare) parameters as a list of editable cells and writes every
 * accepted change straight into one AutoTareParam object. The constructor builds the list with
 * placeholder values. The caller then passes the real parameters to Init, which rewrites each
 * cell's text. Tapping a cell opens an edit page that matches the cell's type. That page's
 * callback validates the value, stores it in autoTareParam, refreshes the cell through
 * UpdateValueCell and saves the whole object with SettingsClass.SaveAutoTareParam. _childEditPage
 * lets only one edit page be open at a time; the base class clears it in OnAppearing when this
 * page shows again.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary.Logs;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTklsPages;
using DrameTo.Classes;
using DrameTo.Resource;
using Newtonsoft.Json;
using Plugin.Messaging;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using XamarinLibraryTkls.DevicesParam;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCalibrationParamPage : BaseContentPage
    {
        /// <summary>
        /// Rows shown by listView; the order of the Add calls in the constructor sets the order on
        /// screen.
        /// </summary>
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }

        /// <summary>
        /// Each cell field is reassigned with whatever UpdateValueCell returns, so it keeps
        /// pointing at the cell used for its row; "0" is the text shown until Init runs.
        /// </summary>
        private ConfigurationCellItem configurationCellCapacityTareTank = new ConfigurationCellItem($"{AGResources.StringVolumeCalibratedTank}", "0", 0, ConfigurationCellType.cellEntryVolumeTareTank);
        private ConfigurationCellItem configurationCellNumberCalibrationPoints = new ConfigurationCellItem($"{AGResources.StringNumberCalibrationPoints}", "0", 0, ConfigurationCellType.cellEntryNumberCalibrationPoints);
        private ConfigurationCellItem configurationCellAdmissibleDeviationAdc = new ConfigurationCellItem($"{AGResources.StringAcceptableDeviation}", "0", 0, ConfigurationCellType.cellEntryAdmissibleDeviationAdc);
        private ConfigurationCellItem configurationCellMeasurementPeriod = new ConfigurationCellItem($"{AGResources.StringPeriodFuelLevelMeasuring}", "0", 0, ConfigurationCellType.cellEntryCollectionCyclesAveragingAdc);
        private ConfigurationCellItem configurationCellVolumeTankPumping = new ConfigurationCellItem($"{AGResources.StringStorageTankVolume}", "0", 0, ConfigurationCellType.cellEntryVolumeTankPumping);
        private ConfigurationCellItem configurationCellParamVZO = new ConfigurationCellItem($"{AGResources.StringFlowmeterSettings}", "0", 0, ConfigurationCellType.cellEntryVZOPulsesPerLitre);
        /// <summary>
        /// Starts empty because this row shows a name looked up by tag, not a number.
        /// </summary>
        private ConfigurationCellItem configurationCellValuesForAutoSubstitution = new ConfigurationCellItem($"{AGResources.StringSelectValueAutoFill}", string.Empty, 0, ConfigurationCellType.CellEntryValuesForAutoSubstitution);

        /// <summary>
        /// Default object until Init replaces it with the caller's; every edit callback writes into
        /// this field and saves it as a whole.
        /// </summary>
        private AutoTareParam autoTareParam = new AutoTareParam();
        
        public AutoCalibrationParamPage()
        {
            InitializeComponent();

            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
            // Bindings in the list view resolve against this page, which exposes
            // listConfigurationCellItem.
            listView.BindingContext = this;
            listConfigurationCellItem.Add(configurationCellCapacityTareTank);
            listConfigurationCellItem.Add(configurationCellNumberCalibrationPoints);
            listConfigurationCellItem.Add(configurationCellAdmissibleDeviationAdc);
            listConfigurationCellItem.Add(configurationCellMeasurementPeriod);
            listConfigurationCellItem.Add(configurationCellVolumeTankPumping);
            listConfigurationCellItem.Add(configurationCellParamVZO);
            listConfigurationCellItem.Add(configurationCellValuesForAutoSubstitution);
        }

        
        /// <summary>
        /// Call after the constructor, since each update looks up its cell in
        /// listConfigurationCellItem, which the constructor fills.
        /// </summary>
        internal void Init(AutoTareParam autoTareParam)
        {
            this.autoTareParam = autoTareParam;
            configurationCellCapacityTareTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellCapacityTareTank, autoTareParam.tank.ToString());
            configurationCellNumberCalibrationPoints = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellNumberCalibrationPoints, autoTareParam.colPoints.ToString());
            configurationCellAdmissibleDeviationAdc = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAdmissibleDeviationAdc, autoTareParam.diviation.ToString());
            configurationCellMeasurementPeriod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMeasurementPeriod, autoTareParam.timeout.ToString());
            configurationCellVolumeTankPumping = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellVolumeTankPumping, autoTareParam.volume.ToString());
            // paramVZO is kept in hundredths: a stored 1250 is shown as 12.5, with the decimal
            // separator of the current culture.
            configurationCellParamVZO = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellParamVZO, (autoTareParam.paramVZO / 100.0).ToString(CultureInfo.CurrentCulture));
            // The enum value cast to int is the tag used to find its display name in
            // ArrayValueTableTare.
            configurationCellValuesForAutoSubstitution = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellValuesForAutoSubstitution, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayValueTableTare, (int)autoTareParam.typeValueTableTare));
        }
        
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the row highlight so a tapped row does not stay selected.
            listView.SelectedItem = null;
            ConfigurationCellItem configurationCell = e.Item as ConfigurationCellItem;

            //Выполняем проверки на открытые страницы, а то можно напихать много окон в навигацию
            if (_childEditPage == null && configurationCell!=null)
            {
                Color placeholderColor = (Color)Application.Current.Resources["TextPlaceholderColor"];
                EditEntryPage editEntryPage = null;
                EditCheckListPage editCheckListPage = null;
                EditStepperPage editStepperPage = null;
                
                // Each case creates exactly one edit page and subscribes its callback; a cell type
                // with no case opens nothing.
                switch (configurationCell.configurationCellType)
                {
                    case ConfigurationCellType.cellEntryVolumeTareTank: //volumeTank
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>                        
                        {
                            // Tank capacity must be 1 to 10000. Text that is non-numeric, "0" or
                            // above 10000 makes the callback return false, so nothing is stored or
                            // saved.
                            if (uint.TryParse(newTag, out uint val))
                            {
                                Boolean isParse = val > 0 && val <= 10000;
                                if (isParse)
                                {
                                    autoTareParam.tank = val;
                                    configurationCellCapacityTareTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, autoTareParam.tank.ToString(), isParse);
                                    DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                                }
                                return isParse;
                            }

                            return false;
                        };
                        // Opens the editor with the current capacity as its starting text.
                        editEntryPage.Init(autoTareParam.tank.ToString(), Keyboard.Numeric, placeholderColor, string.Empty,
                            $"{configurationCell.NameCell}" , string.Empty, string.Empty, string.Empty, false, 5);
                        break;
                    case ConfigurationCellType.cellEntryNumberCalibrationPoints: //numberVertices
                        editStepperPage = new EditStepperPage();
                        // The stepper is limited to 1..50, so the callback stores its value
                        // without checking it again.
                        editStepperPage.Init((int)autoTareParam.colPoints, configurationCell.NameCell, 1,50);
                        editStepperPage.changeStepperItem += (int newTag) =>
                        {
                            autoTareParam.colPoints = (uint)newTag;
                            configurationCellNumberCalibrationPoints = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, autoTareParam.colPoints.ToString());
                            DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                        };
                        break;
                    case ConfigurationCellType.cellEntryCollectionCyclesAveragingAdc: //collectionCyclesAveragingResultAdc
                        editStepperPage = new EditStepperPage();
                        // Measurement period stepper limited to 1..60.
                        editStepperPage.Init((int)autoTareParam.timeout, configurationCell.NameCell, 1, 60);
                        editStepperPage.changeStepperItem += (int newTag) =>
                        {
                            autoTareParam.timeout = (uint)newTag;
                            configurationCellMeasurementPeriod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, autoTareParam.timeout.ToString());
                            DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                        };
                        break;
                    case ConfigurationCellType.cellEntryVolumeTankPumping:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            uint val = 0;
                            // Empty input is accepted: val keeps its initial 0, so clearing the
                            // field sets the volume to 0.
                            bool isParse=string.IsNullOrEmpty(newTag) || uint.TryParse(newTag, out val);
                            if (isParse)
                            {
                                // For a uint the lower comparison always holds, so only the 10000
                                // upper limit can reject a value here; for example, 12000 returns
                                // false.
                                Boolean isParseCheck = val >= 0 && val <= 10000;
                                if (isParseCheck)
                                {
                                    autoTareParam.volume = val;
                                    configurationCellVolumeTankPumping = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, autoTareParam.volume.ToString(), isParseCheck);
                                    DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                                }

                                return isParseCheck;
                            }
                            return false;
                        };
                        editEntryPage.Init(autoTareParam.volume.ToString(), Keyboard.Numeric, placeholderColor, string.Empty,
                            $"{configurationCell.NameCell}", string.Empty, string.Empty, string.Empty, false, 5);
                        break;
                    case ConfigurationCellType.cellEntryVZOPulsesPerLitre: //VZO
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            // Parsed with the current culture, so in a culture that uses a comma
                            // "12,5" is the expected form, matching how Init displays the value.
                            if (float.TryParse(newTag, NumberStyles.Float, CultureInfo.CurrentCulture, out float val))
                            {
                                Boolean isParse = val > 0 && val <= 999;
                                if (isParse)
                                {
                                    // Scaled to hundredths and truncated by the uint cast: 12.5
                                    // becomes 1250, and 12.345 becomes 1234, which is shown back
                                    // as 12.34.
                                    autoTareParam.paramVZO = (uint)(val * 100);
                                    configurationCellParamVZO = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, (autoTareParam.paramVZO / 100.0).ToString(CultureInfo.CurrentCulture), isParse);
                                    DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                                } 

                                return isParse;
                            }

                            return false;
                        };
                        // The starting text uses the same divide-by-100 and current-culture format
                        // as Init, so the user sees the value as it is displayed in the list.
                        editEntryPage.Init((autoTareParam.paramVZO/100.0).ToString(CultureInfo.CurrentCulture), Keyboard.Numeric, placeholderColor, string.Empty,
                            $"{configurationCell.NameCell}", string.Empty, string.Empty, string.Empty, false, 6);
                        break;
                    case ConfigurationCellType.CellEntryValuesForAutoSubstitution:
                        editCheckListPage = new EditCheckListPage();
                        // Preselects the entry whose tag matches the current table type.
                        editCheckListPage.Init(TKLSStringConst.ArrayValueTableTare, (int)autoTareParam.typeValueTableTare, configurationCell.NameCell);
                        editCheckListPage.changeCheckItem += (NameCheck nameCheck) =>
                        {
                            // The chosen entry's Tag becomes the enum value and its Name becomes
                            // the cell text, so the saved value and the displayed text come from
                            // the same entry.
                            autoTareParam.typeValueTableTare= (TypeValueTableTare)nameCheck.Tag;
                            configurationCellValuesForAutoSubstitution= ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                            DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                        };
                        break;
                    case ConfigurationCellType.cellEntryAdmissibleDeviationAdc:
                        editStepperPage = new EditStepperPage();
                        // Admissible deviation stepper limited to 1..20.
                        editStepperPage.Init((int)autoTareParam.diviation, configurationCell.NameCell, 1, 20);
                        editStepperPage.changeStepperItem += (int newTag) =>
                        {
                            autoTareParam.diviation = (uint)newTag;
                            configurationCellAdmissibleDeviationAdc=ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, autoTareParam.diviation.ToString());
                            DrameTo.Classes.SettingsClass.SaveAutoTareParam(autoTareParam);
                        };
                        break;
                }
                // At most one of the three pages is non-null, so the order of these checks does
                // not matter.
                if (editCheckListPage != null)
                {
                    // _childEditPage is set before the push, so another tap while this editor is
                    // open fails the null check at the top of the handler and opens nothing.
                    _childEditPage = editCheckListPage;
                    NavigationPushAsync(editCheckListPage);
                }
                else if(editEntryPage!=null)
                {
                    _childEditPage = editEntryPage;
                    NavigationPushAsync(editEntryPage);
                }
                else if (editStepperPage != null)
                {
                    _childEditPage = editStepperPage;
                    NavigationPushAsync(editStepperPage);
                }
            }
        }
    }
}
