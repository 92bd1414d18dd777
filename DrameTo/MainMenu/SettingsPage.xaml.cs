/*
 * Shows a settings list with an audio header, two sound-choice cells, a display header and a
 * screen auto-lock cell, all held in an observable collection that the list view binds to. Init
 * reads the stored settings from SettingsClass and writes their display text into the three cells.
 * Tapping a cell opens an EditCheckListPage whose callbacks save the new choice and refresh the
 * cell's text. _itemContentPage allows one editor at a time: taps are ignored until ClearChildPage
 * sets it back to null.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XamarinLibrary.Dependency;

using TklsConsts;

using XamarinLibraryTkls;
using DrameTo.Resource;
using XamarinLibraryTklsPages;
using DrameTo.Classes;

namespace DrameTo.MainMenu {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage {

        #region Property

        /// <summary>
        /// Filled in the constructor in display order, with one header before each group of cells.
        /// </summary>
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }

        #endregion

        #region Field

        ContentPage _itemContentPage = null;
        /// <summary>
        /// Resolved once, when the page is constructed, and used only to apply the auto-lock choice
        /// as soon as it changes.
        /// </summary>
        IManagerScreenBright managerScreenBright = DependencyService.Get<IManagerScreenBright>();

        /// <summary>
        /// These three cells are kept as fields so Init and the editor callbacks can find them
        /// again; each update stores the cell that UpdateValueCell returns back into its field.
        /// </summary>
        ConfigurationCellItem configurationCellSoundAddRow =
            new ConfigurationCellItem(AGResources.StringAddingNewLine, String.Empty,
                                            0, ConfigurationCellType.editCheckList);
        ConfigurationCellItem configurationCellSoundFinishTare =
            new ConfigurationCellItem(AGResources.StringCompletingCalibration, String.Empty,
                                             0, ConfigurationCellType.editCheckList2);
        ConfigurationCellItem configurationCellBlockScreen =
            new ConfigurationCellItem(AGResources.StringScreenAutoLock, String.Empty,
                                            0, ConfigurationCellType.editCheckList3);

        #endregion

        public SettingsPage() {

            InitializeComponent();

            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
            // The list view's bindings resolve against this page, so listConfigurationCellItem is
            // created before this assignment.
            listView.BindingContext = this;

            #region Аудио

            listConfigurationCellItem.Add(
                new ConfigurationCellItem(AGResources.StringAudioSetup.ToUpper()));
            listConfigurationCellItem.Add(configurationCellSoundAddRow);
            listConfigurationCellItem.Add(configurationCellSoundFinishTare);

            #endregion

            #region Экран

            listConfigurationCellItem.Add(
                new ConfigurationCellItem(AGResources.StringDisplaySetup.ToUpper()));
            listConfigurationCellItem.Add(configurationCellBlockScreen);

            #endregion
        }

        internal void Init() {
            #region Аудио

            // The stored sound setting plus one gives the position in SoundManager.arraySound; a
            // stored value of -1, for example, gives index 0.
            int index = SettingsClass.GetSoundAddRowManualTare() + 1;
            // An index outside the array shows "-" instead of throwing.
            configurationCellSoundAddRow = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellSoundAddRow,
                (index > -1 && index < SoundManager.arraySound.Length) ? SoundManager.arraySound[index].Name : "-");
            index = SettingsClass.GetSoundFinishAutoTare() + 1;
            configurationCellSoundFinishTare = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellSoundFinishTare,
                (index > -1 && index < SoundManager.arraySound.Length) ? SoundManager.arraySound[index].Name : "-");

            #endregion
            #region Экран

            // Convert.ToInt32 maps true to 1 and false to 0, and SearchByTag uses that number to
            // pick the matching ArrayYesNo entry.
            configurationCellBlockScreen = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBlockScreen,
                    TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, Convert.ToInt32(SettingsClass.GetScreenBrightControl())));

            #endregion
        }

        #region Events

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            // Clears the highlight so the tapped row doesn't stay selected after the editor
            // closes.
            listView.SelectedItem = null;

            ConfigurationCellItem configurationCell = e.Item as ConfigurationCellItem;
            // Taps are ignored while an editor page is open; any cell whose type matches no case
            // below, such as a header, opens nothing.
            if (_itemContentPage == null && configurationCell != null) {

                Color colorHintPhrase = (Color)Application.Current.Resources["TextPlaceholderColor"];

                EditCheckListPage editCheckListPage = null;
                EditEntryPage editEntryPage = null;
                EditStepperPage editStepperPage = null;

                switch (configurationCell.configurationCellType) {

                    #region Аудио

                    case ConfigurationCellType.editCheckList:
                        editCheckListPage = new EditCheckListPage();

                        // The editor is opened with the currently stored value checked, and the
                        // cell's own name is passed as its title.
                        editCheckListPage.Init(SoundManager.arraySound, SettingsClass.GetSoundAddRowManualTare(), configurationCell.NameCell, AGResources.StringAddingNewLineComment);
                        editCheckListPage.changeCheckItem += delegate (NameCheck nameCheck) {
                            #region Аудио

                            // The delegate captures the tapped cell, so the list text and the
                            // field both follow the cell that was tapped.
                            configurationCellSoundAddRow = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                            // The tag of the chosen item is saved, not its name; Init later adds
                            // one to this tag to find the name again.
                            SettingsClass.SaveSoundAddRowManualTare(nameCheck.Tag);

                            #endregion
                        };
                        editCheckListPage.tappedItem += delegate (NameCheck nameCheck) {
                            // Tapping an entry in the editor plays that sound as a preview without
                            // changing the saved setting.
                            SoundManager.Play(nameCheck.Tag, false, false, true);
                        };
                        break;
                    case ConfigurationCellType.editCheckList2:
                        editCheckListPage = new EditCheckListPage();

                        editCheckListPage.Init(SoundManager.arraySound, SettingsClass.GetSoundFinishAutoTare(), configurationCell.NameCell, AGResources.StringCompletingCalibrationComment);
                        editCheckListPage.changeCheckItem += delegate (NameCheck nameCheck) {
                            #region Аудио

                            configurationCellSoundFinishTare = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                            SettingsClass.SaveSoundFinishAutoTare(nameCheck.Tag);

                            #endregion
                        };
                        editCheckListPage.tappedItem += delegate (NameCheck nameCheck) {
                            SoundManager.Play(nameCheck.Tag, false, false, true);
                        };
                        break;
                    #endregion
                    #region Экран

                    case ConfigurationCellType.editCheckList3:
                        editCheckListPage = new EditCheckListPage();

                        // The stored flag is turned into tag 1 for true and 0 for false, the same
                        // mapping Init uses.
                        editCheckListPage.Init(TKLSStringConst.ArrayYesNo, SettingsClass.GetScreenBrightControl() ? 1 : 0, configurationCell.NameCell, AGResources.StringScreenAutoLockComment);
                        editCheckListPage.changeCheckItem += delegate (NameCheck nameCheck) {
                            #region Экран

                            configurationCellBlockScreen = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                            // Only tag 1 is saved as true; any other tag turns auto-lock off.
                            SettingsClass.SaveScreenBrightControl(nameCheck.Tag == 1);

                            // The new choice takes effect at once, not only after the next Init.
                            managerScreenBright.SleepScreen(nameCheck.Tag == 1);

                            #endregion
                        };
                        break;

                    #endregion
                }
                // At most one of these pages is ever set; the one that is set is remembered as the
                // open editor before it is pushed.
                if (editCheckListPage != null) {
                    _itemContentPage = editCheckListPage;
                    NavigationPushAsync(editCheckListPage);
                }
                else if (editEntryPage != null) {
                    _itemContentPage = editEntryPage;
                    NavigationPushAsync(editEntryPage);
                }
                else if (editStepperPage != null) {
                    _itemContentPage = editStepperPage;
                    NavigationPushAsync(editStepperPage);
                }
            }
        }

        #endregion

        /// <summary>
        /// Resetting the field lets ListView_ItemTapped open an editor again.
        /// </summary>
        protected override void ClearChildPage() {
            if (_itemContentPage != null) {
                _itemContentPage = null;
            }
        }
    }
}
