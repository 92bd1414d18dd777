/*
 * A settings page that shows five manual tare parameters as rows in a list view and lets the user
 * edit each one in a separate editor page. The constructor builds the rows with empty values; Init
 * then stores a ManualTareParam and writes its values into the rows. Tapping a row picks an editor
 * by the row's cell type. The editor's callback writes the new value into the stored
 * manualTareParam, refreshes the row and saves the whole object through SettingsClass. While
 * _childEditPage is set, taps open no further editor.
 */
using System;
using System.Collections.ObjectModel;
using DrameTo.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualCalibrationParamPage : BaseContentPage
    {
        /// <summary>
        /// Rows shown by the list view; the order of the Add calls in the constructor is the
        /// display order.
        /// </summary>
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }
        /// <summary>
        /// Each row is kept in a field so Init and the edit callbacks can replace it with the item
        /// that UpdateValueCell returns; the cell type chosen here selects the editor in
        /// ListView_ItemTapped.
        /// </summary>
        ConfigurationCellItem configurationCellAutosubstitution = new ConfigurationCellItem(AGResources.StringAutoFillValues, string.Empty, 0, ConfigurationCellType.CheckList);
        ConfigurationCellItem configurationCellStepLiters = new ConfigurationCellItem(AGResources.StringCalibrationStep, string.Empty, 0, ConfigurationCellType.EntryNumeric);
        ConfigurationCellItem configurationCellTimeFix = new ConfigurationCellItem(AGResources.StringDelayBeforeAutoFill, string.Empty, 0, ConfigurationCellType.Stepper);
        ConfigurationCellItem configurationCellValuesForAutoSubstitution = new ConfigurationCellItem(AGResources.StringSelectValueAutoFill, string.Empty, 0, ConfigurationCellType.EditListPage);
        ConfigurationCellItem configurationCellItemDeviation = new ConfigurationCellItem(AGResources.StringAcceptableDeviation, string.Empty,0,ConfigurationCellType.StepperDeviation);

        /// <summary>
        /// Default object, used until Init replaces it; every edit callback changes and saves
        /// whichever object this field holds at that moment.
        /// </summary>
        ManualTareParam manualTareParam = new ManualTareParam();
        public ManualCalibrationParamPage()
        {
            InitializeComponent();
            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
            // The page itself is the binding context, so the list view binds to
            // listConfigurationCellItem, which must already exist at this point.
            listView.BindingContext = this;
            listConfigurationCellItem.Add(configurationCellAutosubstitution);
            listConfigurationCellItem.Add(configurationCellStepLiters);
            listConfigurationCellItem.Add(configurationCellTimeFix);
            // Deviation is added before the auto-fill value list, so it appears above it even
            // though it is declared after it.
            listConfigurationCellItem.Add(configurationCellItemDeviation);
            listConfigurationCellItem.Add(configurationCellValuesForAutoSubstitution);
        }

        /// <summary>
        /// Call after construction and before the user taps a row; otherwise the rows stay empty
        /// and edits go to the default object.
        /// </summary>
        internal void Init(ManualTareParam manualTareParam)
        {
            this.manualTareParam = manualTareParam;

            // Convert.ToInt32 turns true into 1 and false into 0, the same tags the CheckList
            // editor uses and reads back.
            configurationCellAutosubstitution = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutosubstitution,
                                        TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, Convert.ToInt32(manualTareParam.IsAutoSubstitution)));

            configurationCellStepLiters = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellStepLiters,
                                        manualTareParam.StepTareLits.ToString());

            configurationCellTimeFix = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellTimeFix,
                                        manualTareParam.TimeFix.ToString());

            // The enum's integer value is the tag looked up in ArrayValueTableTare, and the edit
            // callback casts the tag back to the enum.
            configurationCellValuesForAutoSubstitution = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellValuesForAutoSubstitution,
                                        TKLSStringConst.SearchByTag(TKLSStringConst.ArrayValueTableTare, (int)manualTareParam.typeValueTableTare));

            configurationCellItemDeviation = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellItemDeviation,
                                        manualTareParam.deviation.ToString());
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            listView.SelectedItem = null;
            var configurationCell = e.Item as ConfigurationCellItem;
            // A second editor is not opened while one is recorded in _childEditPage, and taps on
            // items that are not ConfigurationCellItem are ignored.
            if (_childEditPage == null && configurationCell != null)
            {
                Color placeholderColor = (Color)Application.Current.Resources["TextPlaceholderColor"];

                EditCheckListPage editCheckListPage = null;
                EditEntryPage editEntryPage = null;
                EditStepperPage editStepperPage = null;

                // Each case creates one editor and wires its callback; a cell type with no case
                // leaves all three editors null, so nothing is pushed.
                switch (configurationCell.configurationCellType)
                {
                    case ConfigurationCellType.EditListPage:
                        editCheckListPage = new EditCheckListPage();
                        editCheckListPage.Init(TKLSStringConst.ArrayValueTableTare, (int)manualTareParam.typeValueTableTare,
                                                    configurationCell.NameCell, string.Empty);
                        editCheckListPage.changeCheckItem = ((nameCheck) =>
                        {
                            // The chosen item's tag becomes the new table type, and its display
                            // name becomes the row's value.
                            manualTareParam.typeValueTableTare = (TypeValueTableTare)nameCheck.Tag;
                            configurationCellValuesForAutoSubstitution = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                            Classes.SettingsClass.SaveManualTareParam(manualTareParam);
                        });
                        break;
                    case ConfigurationCellType.CheckList:
                        editCheckListPage = new EditCheckListPage();
                        editCheckListPage.Init(TKLSStringConst.ArrayYesNo, manualTareParam.IsAutoSubstitution ? 1 : 0,
                                                    configurationCell.NameCell, string.Empty);
                        editCheckListPage.changeCheckItem = ((nameCheck) =>
                        {
                            // Only tag 1 means yes; any other tag stores false.
                            manualTareParam.IsAutoSubstitution = nameCheck.Tag == 1;
                            configurationCellAutosubstitution = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                            Classes.SettingsClass.SaveManualTareParam(manualTareParam);
                        });
                        break;
                    case ConfigurationCellType.EntryNumeric:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem = ((newTag) =>
                        {
                            int intVal = 0;
                            // An empty entry passes with intVal still 0, so clearing the field
                            // stores 0. Text that does not parse, such as "abc", returns false at
                            // the end.
                            if (string.IsNullOrEmpty(newTag) || int.TryParse(newTag, out intVal))
                            {
                                // Accepts 0 through 10000: "250" is stored and saved, while "-5"
                                // or "20000" parse but fail here, so nothing is changed or saved.
                                bool isValidValue = (0 <= intVal) && (intVal <= 10000);
                                if (isValidValue)
                                {
                                    manualTareParam.StepTareLits = intVal;
                                    configurationCellStepLiters = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, 
                                                    manualTareParam.StepTareLits.ToString(), isValidValue);

                                    Classes.SettingsClass.SaveManualTareParam(manualTareParam);
                                }

                                // Tells the entry editor whether the value was accepted.
                                return isValidValue;
                            }

                            return false;
                        });

                        // Init runs after the callback is assigned and starts the editor with the
                        // current step value as text.
                        editEntryPage.Init(manualTareParam.StepTareLits.ToString(), Keyboard.Numeric, placeholderColor,
                                               string.Empty, configurationCell.NameCell, string.Empty, string.Empty, string.Empty, false, 5, null, true);
                        break;
                    case ConfigurationCellType.Stepper:
                        editStepperPage = new EditStepperPage();
                        // The delay stepper is limited to 0 through 60, while the deviation
                        // stepper below uses 1 through 20.
                        editStepperPage.Init(manualTareParam.TimeFix, configurationCell.NameCell, 0, 60, string.Empty, true);
                        editStepperPage.changeStepperItem = ((newTag) =>
                        {
                            // The stepper value is stored as is, with no range check here; the
                            // limits come only from the stepper's Init.
                            manualTareParam.TimeFix = newTag;
                            configurationCellTimeFix = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, manualTareParam.TimeFix.ToString());

                            Classes.SettingsClass.SaveManualTareParam(manualTareParam);
                        });
                        break;
                    case ConfigurationCellType.StepperDeviation:
                        editStepperPage = new EditStepperPage();
                        editStepperPage.Init(manualTareParam.deviation, configurationCell.NameCell, 1, 20, string.Empty, true);
                        editStepperPage.changeStepperItem = ((newTag) =>
                        {
                            manualTareParam.deviation = newTag;
                            configurationCellItemDeviation = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, manualTareParam.deviation.ToString());

                            Classes.SettingsClass.SaveManualTareParam(manualTareParam);
                        });
                        break;
                }

                // At most one editor is non-null; it is recorded in _childEditPage before the push
                // so that further taps are blocked.
                if(editCheckListPage != null)
                {
                    _childEditPage = editCheckListPage;
                    NavigationPushAsync(editCheckListPage);
                }
                else if(editEntryPage != null)
                {
                    _childEditPage = editEntryPage;
                    NavigationPushAsync(editEntryPage);
                }
                else if(editStepperPage != null)
                {
                    _childEditPage = editStepperPage;
                    NavigationPushAsync(editStepperPage);
                }
            }
        }
    }
}
