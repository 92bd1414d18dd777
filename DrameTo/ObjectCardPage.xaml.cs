/*
 * Shows four editable text fields (vehicle model, vehicle number, tank, comments) from one BLE
 * device's individual sensor settings. The constructor builds the four cells into an observable
 * list bound to the list view, and Init then fills their values from the settings it receives.
 * Tapping a cell pushes an EditEntryPage preloaded with the current value. When that page reports
 * a changed value, the handler writes it into the settings, refreshes the cell and saves the
 * settings under the device's NameLLS. A tap opens a page only while _childEditPage is null, and
 * the handler stores the page it opened there.
 */
using DrameTo.Classes;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTklsPages;

namespace DrameTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObjectCardPage : BaseContentPage
    {
        /// <summary>
        /// Rows shown by listView, which binds to this page. The constructor fills it in display
        /// order.
        /// </summary>
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }

        /// <summary>
        /// Each cell starts with an empty value. The field is later replaced with whatever
        /// UpdateValueCell returns, so it keeps pointing at the cell object currently in the list.
        /// </summary>
        ConfigurationCellItem configurationCellVehicleModel = new ConfigurationCellItem(Resource.AGResources.StringVehicleModel,
            string.Empty,
            0, ConfigurationCellType.vehicleModel);

        ConfigurationCellItem configurationCellVehicleNumber = new ConfigurationCellItem(Resource.AGResources.StringVehicleNumber,
            string.Empty,
            0, ConfigurationCellType.vehicleNumber);

        ConfigurationCellItem configurationCellTank = new ConfigurationCellItem(Resource.AGResources.StringTank,
            string.Empty,
            0, ConfigurationCellType.tank);

        ConfigurationCellItem configurationCellComments = new ConfigurationCellItem(Resource.AGResources.StringComments,
            string.Empty,
            0, ConfigurationCellType.comments);

        public ObjectCardPage()
        {
            InitializeComponent();

            // The collection must exist before the cells are added. Because it is observable,
            // cells added after the binding is set still appear in the list view.
            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
            listView.BindingContext = this;

            // The order of these adds is the order of the rows on screen.
            listConfigurationCellItem.Add(configurationCellVehicleModel);
            listConfigurationCellItem.Add(configurationCellVehicleNumber);
            listConfigurationCellItem.Add(configurationCellTank);
            listConfigurationCellItem.Add(configurationCellComments);
        }

        internal override void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            // The base page is initialised first with the same arguments. The edit handlers below
            // later read _individualSensorSettings and _deviceBle from it.
            base.Init(deviceBle, individualSensorSettings);

            // UpdateValueCell gets the list, the current cell and the stored value, and its result
            // is kept in the field. Later updates therefore start from the returned instance
            // rather than the one built in the field initialiser.
            configurationCellVehicleModel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, 
                configurationCellVehicleModel, individualSensorSettings.vehicleModel);

            configurationCellVehicleNumber = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                configurationCellVehicleNumber, individualSensorSettings.vehicleNumber);

            configurationCellTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                configurationCellTank, individualSensorSettings.tank);

            configurationCellComments = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                configurationCellComments, individualSensorSettings.comments);
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection stops the tapped row from staying highlighted.
            listView.SelectedItem = null;

            // For an item that is not a ConfigurationCellItem, this gives null and the guard below
            // skips it.
            ConfigurationCellItem configurationCell = e.Item as ConfigurationCellItem;

            // While an edit page is recorded in _childEditPage, further taps are ignored, so a
            // quick double tap cannot push two editors.
            if (_childEditPage == null && configurationCell != null)
            {
                // The application resources must contain this key with a Color value, or the
                // lookup or the cast fails.
                Color colorPlaceholder = (Color)Xamarin.Forms.Application.Current.Resources["TextPlaceholderColor"];

                EditEntryPage editEntryPage = null;
                
                switch (configurationCell.configurationCellType)
                {
                    case ConfigurationCellType.vehicleModel:
                        editEntryPage = new EditEntryPage();
                        // The handler returns true whether or not the value changed. For example,
                        // if the stored model is "A", entering "A" saves nothing, while entering
                        // "B" sets the model to "B", refreshes the cell and saves.
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            if (_individualSensorSettings.vehicleModel != newTag)
                            {
                                _individualSensorSettings.vehicleModel = newTag;

                                // The tapped item is passed in rather than the field, and the
                                // result replaces the field so both stay the same object.
                                configurationCellVehicleModel = ConfigurationCellItem.UpdateValueCell
                                (listConfigurationCellItem, configurationCell, newTag);

                                // The whole settings object is saved, keyed by the device's
                                // NameLLS, not just the changed field.
                                SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                            }
                            return true;
                        };

                        // The editor opens with the current stored value, a text keyboard, the
                        // placeholder colour and the cell's name.
                        editEntryPage.Init(_individualSensorSettings.vehicleModel,
                        Keyboard.Text, colorPlaceholder, string.Empty,
                        configurationCell.NameCell);
                        // The push is not awaited, so _childEditPage is set below before the page
                        // finishes appearing.
                        NavigationPushAsync(editEntryPage);
                        break;

                    case ConfigurationCellType.vehicleNumber:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            if (_individualSensorSettings.vehicleNumber != newTag)
                            {
                                _individualSensorSettings.vehicleNumber = newTag;

                                configurationCellVehicleNumber = ConfigurationCellItem.UpdateValueCell
                                (listConfigurationCellItem, configurationCell, newTag);

                                SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                            }
                            return true;
                        };

                        editEntryPage.Init(_individualSensorSettings.vehicleNumber,
                        Keyboard.Text, colorPlaceholder, string.Empty,
                        configurationCell.NameCell);
                        NavigationPushAsync(editEntryPage);
                        break;

                    case ConfigurationCellType.tank:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            if (_individualSensorSettings.tank != newTag)
                            {
                                _individualSensorSettings.tank = newTag;

                                configurationCellTank = ConfigurationCellItem.UpdateValueCell
                                (listConfigurationCellItem, configurationCell, newTag);

                                SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                            }
                            return true;
                        };

                        editEntryPage.Init(_individualSensorSettings.tank,
                        Keyboard.Text, colorPlaceholder, string.Empty,
                        configurationCell.NameCell);
                        NavigationPushAsync(editEntryPage);
                        break;

                    case ConfigurationCellType.comments:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            if (_individualSensorSettings.comments != newTag)
                            {
                                _individualSensorSettings.comments = newTag;

                                configurationCellComments = ConfigurationCellItem.UpdateValueCell
                                (listConfigurationCellItem, configurationCell, newTag);

                                SettingsClass.SaveIndividualSensorSettings(_deviceBle.NameLLS, _individualSensorSettings);
                            }
                            return true;
                        };

                        // Only the comments editor passes the longer argument list. The other
                        // three use the short form.
                        editEntryPage.Init(_individualSensorSettings.comments,
                        Keyboard.Text, colorPlaceholder, string.Empty,
                        configurationCell.NameCell,
                        string.Empty, string.Empty, string.Empty, false, 40, null, true);
                        NavigationPushAsync(editEntryPage);
                        break;
                }
                // If the cell type matched no case, editEntryPage is still null here, so
                // _childEditPage stays null and later taps are still accepted.
                _childEditPage = editEntryPage;
            }
        }
    }
}
