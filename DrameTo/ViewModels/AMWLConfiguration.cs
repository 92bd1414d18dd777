/*
 * Drives the configuration screen for a device whose parameters arrive as a DeviceAngleParam. The
 * constructor lays out a fixed list of cells, Update copies values from the device object into
 * those cells, and ItemTapped returns the edit page for a tapped cell. Each edit page reports the
 * user's choice through a callback that validates it, writes it into the same DeviceAngleParam,
 * flags its parameter id with NeedUpdateAdd and refreshes the displayed cell; Write then hands
 * that object back. Update must run with a DeviceAngleParam before any cell is tapped, since the
 * edit callbacks dereference the stored object. Per-output settings go through a sub-page whose
 * cells depend on the chosen output mode and are routed to output 1 or 2 fields by small getter
 * and setter helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XamarinLibraryTklsPages;
using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Devices;
using DrameTo.Resource;
using TklsConsts;
using Xamarin.Forms;

/// <summary>
/// Класс для обработки событиый связанных с окном конфигурирования прибора.
/// Необходим для того, чтобы перенести обработку в класс модели и тем самым 
/// облегчить поддержку и развитие проектов с различными приборами.
/// </summary>
namespace DrameTo.ViewModels
{
    /// <summary>
    /// Keeps one field per editable cell so Update and the edit callbacks can reach each cell
    /// directly instead of searching the list.
    /// </summary>
    internal class AMWLConfiguration : LsConfigurationBase
    {
        /// <summary>
        /// Parameter object set by Update; null until Update receives a DeviceAngleParam, and reset
        /// to null if it receives any other type. All edits write into it and Write returns it.
        /// </summary>
        DeviceAngleParam _deviceAngleParam;

        /// <summary>
        /// Each cell pairs a caption, an initial display value, the parameter id later passed to
        /// NeedUpdateAdd as bUpdate, and the cell type that ItemTapped switches on. The dashes are
        /// the same placeholder shown when the device reports no identifier.
        /// </summary>
        private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", TKLSConfigConst.PARAM_BLUETOOTH_ID, ConfigurationCellType.EditEntryItemBtId);
        /// <summary>
        /// Starts empty; the current password is never read back into this cell, and its entry page
        /// also opens blank.
        /// </summary>
        private ConfigurationCellItem configurationCellPassword = new ConfigurationCellItem(AGResources.StringPassword, string.Empty, TKLSConfigConst.PARAM_SET_PASS, ConfigurationCellType.EditEntryItemPassword);
        /// <summary>
        /// PIN activation flag shown as yes/no text; its parameter id is PARAM_ADVERTISING.
        /// </summary>
        private ConfigurationCellItem configurationCellPinEnabled = new ConfigurationCellItem(AGResources.StringPINActivation, "0", TKLSConfigConst.PARAM_ADVERTISING, ConfigurationCellType.EditEntryItemPinEnabled);
        private ConfigurationCellItem configurationCellPin = new ConfigurationCellItem(AGResources.StringPIN, "0", TKLSConfigConst.PARAM_BT_PIN, ConfigurationCellType.EditEntryItemPin);

        /// <summary>
        /// Both mode cells share a caption and differ only in parameter id and cell type, which is
        /// how ItemTapped tells them apart.
        /// </summary>
        private ConfigurationCellItem configurationCellOutputMode1 = new ConfigurationCellItem(AGResourcesTkam.StringOperationMode, "0", TKAMConfigConst.PARAM_OUTPUT_MODE_1, ConfigurationCellType.EditCheckListItemOutput1Mode);
        private ConfigurationCellItem configurationCellOutputMode2 = new ConfigurationCellItem(AGResourcesTkam.StringOperationMode, "0", TKAMConfigConst.PARAM_OUTPUT_MODE_2, ConfigurationCellType.EditCheckListItemOutput2Mode);


        /// <summary>
        /// Settings cells carry parameter id 0 and hold no value of their own; tapping them opens
        /// the per-output sub-page.
        /// </summary>
        private ConfigurationCellItem configurationCellSettingsOutputMode1 = new ConfigurationCellItem(AGResourcesTkam.StringOperationModeSettings, string.Empty, 0, ConfigurationCellType.SettingsOutput1Mode);
        private ConfigurationCellItem configurationCellSettingsOutputMode2 = new ConfigurationCellItem(AGResourcesTkam.StringOperationModeSettings, string.Empty, 0, ConfigurationCellType.SettingsOutput2Mode);

        /// <summary>
        /// Sub-page cells: they are not added to the main list, and their bUpdate ids are rewritten
        /// for output 1 or 2 each time OpenSettingsOutputMode runs, so the _1 ids here are only
        /// initial values. The active-state cell uses the output mode parameter id, so changing the
        /// active state flags the same id as changing the mode.
        /// </summary>
        private ConfigurationCellItem configurationCellActiveStateOutput = new ConfigurationCellItem(AGResourcesTkam.StringActiveStateOutput, "0",  TKAMConfigConst.PARAM_OUTPUT_MODE_1, ConfigurationCellType.EditCheckListItemActiveStateOutput);
        private ConfigurationCellItem configurationCellOutRangeLevelUp = new ConfigurationCellItem(AGResourcesTkam.StringUpperThreshold, "0", TKAMConfigConst.PARAM_LEVEL_UP_1, ConfigurationCellType.EditEntryItemOutRangeLevelUp);
        private ConfigurationCellItem configurationCellOutRangeLevelDown = new ConfigurationCellItem(AGResourcesTkam.StringLowerThreshold, "0", TKAMConfigConst.PARAM_LEVEL_DOWN_1, ConfigurationCellType.EditEntryItemOutRangeLevelDown);
        /// <summary>
        /// Power-on and power-off delays, shown only in the sub-page layouts of modes that use
        /// them.
        /// </summary>
        private ConfigurationCellItem configurationCellDipperDelayBegin = new ConfigurationCellItem(AGResourcesTkam.StringPowerOnDelay, "0", TKAMConfigConst.PARAM_DELAY_BEGIN_1, ConfigurationCellType.EditEntryItemDelayBegin);
        private ConfigurationCellItem configurationCellDipperDelayEnd = new ConfigurationCellItem(AGResourcesTkam.StringPowerOffDelay, "0", TKAMConfigConst.PARAM_DELAY_END_1, ConfigurationCellType.EditEntryItemDelayEnd);

        /// <summary>
        /// Adds cells in display order: a header, then its cells, for general settings, output 1,
        /// output 2, monitor settings and protection. Headers use the caption-only constructor and
        /// are upper-cased.
        /// </summary>
        internal AMWLConfiguration(IndividualSensorSettings individualSensorSettings)
        : base(individualSensorSettings)
        {
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringGeneralSettings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellBtId);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResourcesTkam.StringOutput1Settings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellOutputMode1);
            listConfigurationCellItem.Add(configurationCellSettingsOutputMode1);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResourcesTkam.StringOutput2Settings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellOutputMode2);
            listConfigurationCellItem.Add(configurationCellSettingsOutputMode2);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringTKLSMonitorSettings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellPinEnabled);
            listConfigurationCellItem.Add(configurationCellPin);
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringProtection.ToUpper()));
            listConfigurationCellItem.Add(configurationCellPassword);
        }

        /// <summary>
        /// Refreshes the visible cells from a freshly read parameter object; when the object is not
        /// a DeviceAngleParam the field becomes null and the cells keep their old text.
        /// </summary>
        internal override void Update(DeviceBaseParam deviceBaseParam)
        {
            _deviceAngleParam = deviceBaseParam as DeviceAngleParam;

            if (_deviceAngleParam != null)
            {
                string read = _deviceAngleParam.GetStringBtId();
                // An empty identifier string shows as seven dashes; the cell returned by
                // UpdateValueCell is stored back into the field so later code works with the
                // returned cell.
                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, read.Length > 0 ? read : "-------");
                // pinEnabled is turned into 0 or 1 and used as the tag to look up the yes/no text,
                // so false shows the entry tagged 0.
                configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPinEnabled, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, Convert.ToInt32(_deviceAngleParam.pinEnabled)));

                read = _deviceAngleParam.GetStringBtPin();
                // An empty PIN shows four dashes, matching the PIN length of four enforced when
                // editing.
                configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPin,  read.Length > 0 ? read : "----");
                // Each output mode enum value is cast to int and used as the tag in
                // ArrayOutputsModeAmwl, the same list the mode pickers use.
                configurationCellOutputMode1 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellOutputMode1, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayOutputsModeAmwl, (int)_deviceAngleParam.OutputMode1));
                configurationCellOutputMode2 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellOutputMode2, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayOutputsModeAmwl, (int)_deviceAngleParam.OutputMode2));
            }
        }

        /// <summary>
        /// Builds and returns the edit page for a tapped cell, or null for headers and any type
        /// without a case. Every case reads _deviceAngleParam without a null check, so Update must
        /// have stored a DeviceAngleParam first. The callbacks attached here capture
        /// configurationCell and run later, when the page reports a value.
        /// </summary>
        internal override BaseEditPage ItemTapped(ConfigurationCellItem configurationCell, BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            // Placeholder colour from the application resources, passed to each entry page.
            Color cTextPlaceholderColor = (Color)Application.Current.Resources["TextPlaceholderColor"];

            EditCheckListPage checkListPage = null;
            EditEntryPage editEntryPage = null;
            EditStepperPage editStepperPage = null;
            ConfigurationSubPage configurationSubPage = null;

            switch (configurationCell.configurationCellType)
            {
                case ConfigurationCellType.EditEntryItemBtId:
                    editEntryPage = new EditEntryPage();
                    // Returning true accepts the input and false rejects it; only accepted values
                    // flag the parameter for update.
                    editEntryPage.changeEntryItem += (string newTag) =>
                    {
                        // Accepts 0 to 7 characters, matching the 7-byte identifier buffer; 8 or
                        // more returns false.
                        if (newTag.Length < 8)
                        {
                            if (newTag.Length > 0)
                            {
                                byte[] BtIdArray = Encoding.UTF8.GetBytes(newTag);
                                // Equal byte and character counts mean each character encodes to
                                // one UTF-8 byte, so the bytes fit the buffer one per character.
                                // For example "AB12" gives 4 bytes and passes, while a string with
                                // a Cyrillic letter yields more bytes than characters and is
                                // rejected.
                                if (BtIdArray.Length == newTag.Length)
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    // A fresh 7-byte buffer is allocated and the bytes copied to
                                    // its start, so unused trailing bytes stay zero: "AB12"
                                    // becomes A, B, 1, 2 followed by three zero bytes.
                                    _deviceAngleParam.arrayBtId = new byte[7];
                                    Array.Copy(BtIdArray, _deviceAngleParam.arrayBtId, BtIdArray.Length);
                                    // The cell shows the typed text rather than the stored bytes.
                                    configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                    return true;
                                }
                            }
                            else
                            {
                                // An empty entry is accepted: it flags the identifier for update,
                                // stores a zeroed 7-byte buffer and shows the dash placeholder.
                                _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                _deviceAngleParam.arrayBtId = new byte[7];
                                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, "-------");
                                return true;
                            }
                        }
                        return false;
                    };

                    // Opens with the current identifier text and a limit of 7 characters, the same
                    // limit the callback enforces.
                    editEntryPage.Init(
                        _deviceAngleParam.GetStringBtId(),
                        Keyboard.Text,
                        cTextPlaceholderColor,
                        AGResources.StringIdentifier,
                        configurationCell.NameCell,
                        string.Empty,
                        string.Empty,
                        AGResources.StringDescIdentifier,
                        false,
                        7,
                        null,
                        true);
                    break;
                case ConfigurationCellType.EditEntryItemPassword:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem += (string newTag) =>
                    {
                        // CheckValidPassword receives the device serial number along with the
                        // input.
                        if (CheckValidPassword(newTag, deviceBle.SerialNumberLLS))
                        {
                            try
                            {
                                byte[] passArray = Encoding.UTF8.GetBytes(newTag);
                                // Only input that encodes to exactly 8 UTF-8 bytes is stored as
                                // NewPassArray, kept as the array GetBytes returned.
                                if (passArray.Length == 8)
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    _deviceAngleParam.NewPassArray = passArray;
                                    return true;
                                }
                            }
                            catch
                            {

                            }
                        }
                        // Every rejection, including an exception caught above, calls
                        // NeedUpdateRemove for the password id before returning false, unlike the
                        // other entry callbacks; NewPassArray keeps whatever was last assigned.
                        _deviceAngleParam.NeedUpdateRemove(configurationCell.bUpdate);
                        return false;
                    };

                    // Opens blank rather than showing a current password, with an 8-character
                    // limit matching the byte check.
                    editEntryPage.Init(
                        string.Empty,
                        Keyboard.Text,
                        cTextPlaceholderColor,
                        AGResources.StringPassword,
                        configurationCell.NameCell,
                        string.Empty,
                        string.Empty,
                        AGResources.StringPasswordDesc,
                        false,
                        8,
                        null,
                        true);
                    break;
                case ConfigurationCellType.EditEntryItemPinEnabled:
                    checkListPage = new EditCheckListPage();
                    // The list is preselected with pinEnabled as 0 or 1.
                    checkListPage.Init(TKLSStringConst.ArrayYesNo, Convert.ToInt32(_deviceAngleParam.pinEnabled), configurationCell.NameCell, string.Empty);
                    // Check-list callbacks return nothing, so any selection is applied: the tag
                    // becomes pinEnabled, any nonzero tag giving true, and the chosen name becomes
                    // the cell text.
                    checkListPage.changeCheckItem += (nameCheck) =>
                    {
                        _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                        _deviceAngleParam.pinEnabled = Convert.ToBoolean(nameCheck.Tag);
                        configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.EditEntryItemPin:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem += (string newTag) =>
                    {
                        // Requires exactly 4 characters, each a letter or digit, encoding to 4
                        // UTF-8 bytes. char.IsLetter also accepts non-Latin letters, which the
                        // byte count then rejects: "a1B2" passes, while a four-letter Cyrillic PIN
                        // encodes to 8 bytes and fails.
                        if (newTag.Length == 4)
                        {
                            if (newTag.All((c)=> char.IsDigit(c) || char.IsLetter(c)))
                            {
                                byte[] pinArray = Encoding.UTF8.GetBytes(newTag);
                                if (pinArray.Length == newTag.Length && pinArray.Length == 4)
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    // A new 4-byte array replaces pin rather than the old one
                                    // being filled.
                                    _deviceAngleParam.pin = new byte[4];
                                    Array.Copy(pinArray, _deviceAngleParam.pin, pinArray.Length);

                                    configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                    return true;
                                }
                            }
                        }
                        return false;
                    };
                    // Opens with the current PIN and a 4-character limit.
                    editEntryPage.Init(
                        _deviceAngleParam.GetStringBtPin(),
                        Keyboard.Text,
                        cTextPlaceholderColor,
                        AGResources.StringPIN,
                        configurationCell.NameCell,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        false,
                        4,
                        null,
                        true);
                    break;
                case ConfigurationCellType.EditCheckListItemOutput1Mode:
                    checkListPage = new EditCheckListPage();
                    // Preselects the current mode by its int value, the same tag Update uses for
                    // the cell text.
                    checkListPage.Init(TKLSStringConst.ArrayOutputsModeAmwl, (int)_deviceAngleParam.OutputMode1, configurationCell.NameCell, string.Empty);
                    checkListPage.changeCheckItem += (nameCheck) =>
                    {
                        _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                        // The tag is narrowed to byte before the enum cast, so a tag of 3 selects
                        // the mode whose value is 3.
                        _deviceAngleParam.OutputMode1 = (DeviceAngleOutputMode)(byte)nameCheck.Tag;
                        configurationCellOutputMode1 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.EditCheckListItemOutput2Mode:
                    checkListPage = new EditCheckListPage();
                    checkListPage.Init(TKLSStringConst.ArrayOutputsModeAmwl, (int)_deviceAngleParam.OutputMode2, configurationCell.NameCell, string.Empty);
                    checkListPage.changeCheckItem += (nameCheck) =>
                    {
                        _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                        // Same as output 1, but writes OutputMode2 and refreshes the output 2 mode
                        // cell.
                        _deviceAngleParam.OutputMode2 = (DeviceAngleOutputMode)(byte)nameCheck.Tag;
                        configurationCellOutputMode2 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.SettingsOutput1Mode:
                    // The sub-page title is the mode text currently shown for output 1, and its
                    // layout follows OutputMode1 as stored at tap time; each tap builds a new
                    // sub-page, so it always reflects the mode chosen before opening it.
                    configurationSubPage = OpenSettingsOutputMode(configurationCellOutputMode1.ValueCell, cTextPlaceholderColor, _deviceAngleParam.OutputMode1, NumderOutputSensor.Output1);
                    break;
                case ConfigurationCellType.SettingsOutput2Mode:
                    configurationSubPage = OpenSettingsOutputMode(configurationCellOutputMode2.ValueCell, cTextPlaceholderColor, _deviceAngleParam.OutputMode2, NumderOutputSensor.Output2);
                    break;
                default:
                    break;
            }

            // Returns the first non-null page in a fixed order; each case sets at most one of
            // them, so the order does not change the result.
            if (checkListPage != null)
            {
                return checkListPage;
            }
            if (editEntryPage != null)
            {
                return editEntryPage;
            }
            if (editStepperPage != null)
            {
                return editStepperPage;
            }
            if (configurationSubPage != null)
            {
                return configurationSubPage;
            }
            // Reached for header cells and for any cell type without a case.
            return null;
        }

        /// <summary>
        /// Returns the same DeviceAngleParam object the edit callbacks modified, or null if Update
        /// never stored one; individualSensorSettings is not read.
        /// </summary>
        internal override DeviceBaseParam Write(IndividualSensorSettings individualSensorSettings)
        {
            if (_deviceAngleParam != null)
            {
                return _deviceAngleParam;
            }
            return null;
        }


        /// <summary>
        /// Builds the sub-page for one output. Delegates bound to numderOutput let one set of tap
        /// handlers serve both outputs, and outputMode picks which cells appear. For example,
        /// Hysteresis on output 2 gives upper threshold, lower threshold and active state cells
        /// whose edits go to LevelUp2, LevelDown2 and ActiveStateOutput2.
        /// </summary>
        ConfigurationSubPage OpenSettingsOutputMode(string title, Color cTextPlaceholderColor, DeviceAngleOutputMode outputMode, NumderOutputSensor numderOutput)
        {
            ConfigurationSubPage configurationSubPage = new ConfigurationSubPage();

            // Each lambda captures numderOutput, so it reads or writes the output 1 or output 2
            // field when called, not when created.
            Func<int> delegateGetActiveStateOutput = () => GetActiveStateOutput(numderOutput);
            Action<int> delegateSetActiveStateOutput = (activeStateOutput) => SetActiveStateOutput(numderOutput, activeStateOutput);

            Func<int> delegateGetLevelUp = () => GetLevelUp(numderOutput);
            Action<short> delegateSetOutRangeLevelUp = (levelUp) => SetLevelUp(numderOutput, levelUp);

            Func<int> delegateGetLevelDown = () => GetLevelDown(numderOutput);
            Action<short> delegateSetOutRangeLevelDown = (levelDown) => SetLevelDown(numderOutput, levelDown);

            Func<int> delegateGetDelayBegin = () => GetDelayBegin(numderOutput);
            Action<ushort> delegateSetDelayBegin = (delayBegin) => SetDelayBegin(numderOutput, delayBegin);

            Func<int> delegateGetDelayEnd = () => GetDelayEnd(numderOutput);
            Action<ushort> delegateSetDelayEnd = (delayEnd) => SetDelayEnd(numderOutput, delayEnd);

            // Validators are not per-output: both outputs share the 0..999 range.
            Func<short, bool> delegateValidateLevelUp = ValidateLevelUp;
            Func<short, bool> delegateValidateLevelDown = ValidateLevelDown;
            Func<ushort, bool> delegateValidateDelayBegin = ValidateDelayBegin;
            Func<ushort, bool> delegateValidateDelayEnd = ValidateDelayEnd;

            //Переменные для изменения вида страницы в зависимости от выбранного режима работы
            string labelBottomUp = string.Empty;
            // The ItemTapped lambda below captures these variables themselves, not their current
            // values, so the mode branches further down, which run after the lambda is attached,
            // still decide the hint text shown on the entry pages.
            string labelBottomDown = string.Empty;
            string labelBottomBegin = string.Empty;
            string labelBottomEnd = string.Empty;

            // The shared sub-page cell fields get the parameter ids of the chosen output before
            // they serve as templates below, so whatever the template constructor takes from them
            // already points at the right output; anything other than Output1 takes the _2 ids.
            if (numderOutput == NumderOutputSensor.Output1)
            {
                configurationCellActiveStateOutput.bUpdate = TKAMConfigConst.PARAM_OUTPUT_MODE_1;
                configurationCellOutRangeLevelUp.bUpdate = TKAMConfigConst.PARAM_LEVEL_UP_1;
                configurationCellOutRangeLevelDown.bUpdate = TKAMConfigConst.PARAM_LEVEL_DOWN_1;
                configurationCellDipperDelayBegin.bUpdate = TKAMConfigConst.PARAM_DELAY_BEGIN_1;
                configurationCellDipperDelayEnd.bUpdate = TKAMConfigConst.PARAM_DELAY_END_1;
            }
            else
            {
                configurationCellActiveStateOutput.bUpdate = TKAMConfigConst.PARAM_OUTPUT_MODE_2;
                configurationCellOutRangeLevelUp.bUpdate = TKAMConfigConst.PARAM_LEVEL_UP_2;
                configurationCellOutRangeLevelDown.bUpdate = TKAMConfigConst.PARAM_LEVEL_DOWN_2;
                configurationCellDipperDelayBegin.bUpdate = TKAMConfigConst.PARAM_DELAY_BEGIN_2;
                configurationCellDipperDelayEnd.bUpdate = TKAMConfigConst.PARAM_DELAY_END_2;
            }

            // Handles taps inside the sub-page; the edit page is pushed onto the sub-page's
            // navigation instead of being returned.
            configurationSubPage.ItemTapped += (ConfigurationCellItem configurationCell) =>
            {
                EditCheckListPage checkListPage = null;
                EditEntryPage editEntryPage = null;

                switch (configurationCell.configurationCellType)
                {
                    case ConfigurationCellType.EditCheckListItemActiveStateOutput:
                        checkListPage = new EditCheckListPage();
                        // Preselects 0 or 1 from the current active state of this output.
                        checkListPage.Init(TKLSStringConst.ArrayActiveStateOutput, delegateGetActiveStateOutput(), configurationCell.NameCell, string.Empty);
                        checkListPage.changeCheckItem += (nameCheck) =>
                        {
                            // The tapped cell's bUpdate, set above for the chosen output, is the
                            // id flagged; for the active state that is the output mode id.
                            _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                            delegateSetActiveStateOutput(nameCheck.Tag);
                            // The sub-page's own UpdateValueCell is used here, not the static one
                            // that takes the main list.
                            configurationCellActiveStateOutput = configurationSubPage.UpdateValueCell(configurationCell, nameCheck.Name);
                        };
                        break;
                    case ConfigurationCellType.EditEntryItemOutRangeLevelUp:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            // Input must parse as a short and pass the 0..999 check: "250" is
                            // stored, "-5" parses but is rejected, "abc" fails to parse; nothing
                            // is flagged on rejection.
                            if (short.TryParse(newTag, out short newLevelUp))
                            {
                                if (delegateValidateLevelUp(newLevelUp))
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    // The setter delegate writes LevelUp1 or LevelUp2 depending on
                                    // the output captured when the sub-page was built.
                                    delegateSetOutRangeLevelUp(newLevelUp);
                                    // The cell shows the parsed number, so "007" is displayed as
                                    // 7.
                                    configurationCellOutRangeLevelUp = configurationSubPage.UpdateValueCell(configurationCell, newLevelUp.ToString());
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        };
                        // Entry limited to 3 characters; the hint under the entry is labelBottomUp
                        // as set by the mode branch, read when the cell is tapped.
                        editEntryPage.Init(delegateGetLevelUp().ToString(), Keyboard.Numeric, cTextPlaceholderColor,
                            string.Empty,
                            configurationCell.NameCell, string.Empty, string.Empty, labelBottomUp, false, 3, null, true);
                        break;
                    case ConfigurationCellType.EditEntryItemOutRangeLevelDown:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            // Same rules as the upper threshold, writing LevelDown for the chosen
                            // output.
                            if (short.TryParse(newTag, out short newLevelDown))
                            {
                                if (delegateValidateLevelDown(newLevelDown))
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    delegateSetOutRangeLevelDown(newLevelDown);
                                    configurationCellOutRangeLevelDown = configurationSubPage.UpdateValueCell(configurationCell, newLevelDown.ToString());
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        };
                        editEntryPage.Init(delegateGetLevelDown().ToString(), Keyboard.Numeric, cTextPlaceholderColor,
                            string.Empty,
                            configurationCell.NameCell, string.Empty, string.Empty, labelBottomDown, false, 3, null, true);
                        break;
                    case ConfigurationCellType.EditEntryItemDelayBegin:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            // ushort parsing already rejects a leading minus, so "-1" fails here;
                            // the validator then caps values at 999.
                            if (ushort.TryParse(newTag, out ushort newDelayBegin))
                            {
                                if (delegateValidateDelayBegin(newDelayBegin))
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    delegateSetDelayBegin(newDelayBegin);
                                    configurationCellDipperDelayBegin = configurationSubPage.UpdateValueCell(configurationCell, newDelayBegin.ToString());
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        };
                        editEntryPage.Init(delegateGetDelayBegin().ToString(), Keyboard.Numeric, cTextPlaceholderColor,
                            string.Empty,
                            configurationCell.NameCell, string.Empty, string.Empty, labelBottomBegin, false, 3, null, true);
                        break;
                    case ConfigurationCellType.EditEntryItemDelayEnd:
                        editEntryPage = new EditEntryPage();
                        editEntryPage.changeEntryItem += (string newTag) =>
                        {
                            // Same as the power-on delay, writing DelayEnd for the chosen output.
                            if (ushort.TryParse(newTag, out ushort newDelayEnd))
                            {
                                if (delegateValidateDelayEnd(newDelayEnd))
                                {
                                    _deviceAngleParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    delegateSetDelayEnd(newDelayEnd);
                                    configurationCellDipperDelayEnd = configurationSubPage.UpdateValueCell(configurationCell, newDelayEnd.ToString());
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        };
                        editEntryPage.Init(delegateGetDelayEnd().ToString(), Keyboard.Numeric, cTextPlaceholderColor,
                            string.Empty,
                            configurationCell.NameCell, string.Empty, string.Empty, labelBottomEnd, false, 3, null, true);
                        break;
                    default:
                        break;
                }

                if (checkListPage != null)
                {
                    // NavigationPushAsync is not awaited; the handler returns right after starting
                    // the push.
                    configurationSubPage.NavigationPushAsync(checkListPage);
                    return;
                }
                if (editEntryPage != null)
                {
                    configurationSubPage.NavigationPushAsync(editEntryPage);
                }
            };

            // Cells for this sub-page only; the mode branches decide which cells appear and in
            // what order.
            List<ConfigurationCellItem> configurationCellItems = new List<ConfigurationCellItem>();

            // The active-state cell is rebuilt whatever the mode, with text looked up by the
            // current 0 or 1 state, and it is the last cell in every non-empty layout.
            configurationCellActiveStateOutput = new ConfigurationCellItem(configurationCellActiveStateOutput, AGResourcesTkam.StringActiveStateOutput, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayActiveStateOutput, delegateGetActiveStateOutput()));

            // ByThreshold1 shows only the active state.
            if (outputMode == DeviceAngleOutputMode.ByThreshold1)
            {
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.OutRange)
            {
                // Out-of-range, hysteresis and temperature modes show upper and lower thresholds,
                // differing only in hint texts.
                labelBottomUp = AGResourcesTkam.StringOutRangeUpperThresholdDesc;
                labelBottomDown = AGResourcesTkam.StringOutRangeLowerThresholdDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringUpperThreshold, delegateGetLevelUp().ToString());
                configurationCellOutRangeLevelDown = new ConfigurationCellItem(configurationCellOutRangeLevelDown, AGResourcesTkam.StringLowerThreshold, delegateGetLevelDown().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellOutRangeLevelDown);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.Hysteresis)
            {
                labelBottomUp = AGResourcesTkam.StringHysteresisUpperThresholdDesc;
                labelBottomDown = AGResourcesTkam.StringHysteresisLowerThresholdDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringUpperThreshold, delegateGetLevelUp().ToString());
                configurationCellOutRangeLevelDown = new ConfigurationCellItem(configurationCellOutRangeLevelDown, AGResourcesTkam.StringLowerThreshold, delegateGetLevelDown().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellOutRangeLevelDown);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.Hysteresis2)
            {
                labelBottomUp = AGResourcesTkam.StringHysteresisUpperThresholdDesc;
                labelBottomDown = AGResourcesTkam.StringHysteresisLowerThresholdDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringUpperThreshold, delegateGetLevelUp().ToString());
                configurationCellOutRangeLevelDown = new ConfigurationCellItem(configurationCellOutRangeLevelDown, AGResourcesTkam.StringLowerThreshold, delegateGetLevelDown().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellOutRangeLevelDown);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.DeltaThreshold)
            {
                // DeltaThreshold uses the upper threshold as a single threshold plus both delays,
                // listed power-off before power-on.
                labelBottomUp = AGResourcesTkam.StringThresholdDesc;
                labelBottomBegin = AGResourcesTkam.StringDelayBeginDesc;
                labelBottomEnd = AGResourcesTkam.StringDelayEndDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringThreshold, delegateGetLevelUp().ToString());
                configurationCellDipperDelayEnd = new ConfigurationCellItem(configurationCellDipperDelayEnd, AGResourcesTkam.StringPowerOffDelay, delegateGetDelayEnd().ToString());
                configurationCellDipperDelayBegin = new ConfigurationCellItem(configurationCellDipperDelayBegin, AGResourcesTkam.StringPowerOnDelay, delegateGetDelayBegin().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellDipperDelayEnd);
                configurationCellItems.Add(configurationCellDipperDelayBegin);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.Pump)
            {
                // Pump and Vibrotation use the upper threshold and the power-on delay under a
                // generic delay caption; only their hints differ.
                labelBottomUp = AGResourcesTkam.StringThresholdDesc;
                labelBottomBegin = AGResourcesTkam.StringBladeDelayBeginDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringThreshold, delegateGetLevelUp().ToString());
                configurationCellDipperDelayBegin = new ConfigurationCellItem(configurationCellDipperDelayBegin, AGResourcesTkam.StringDelay, delegateGetDelayBegin().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellDipperDelayBegin);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.Vibrotation)
            {
                labelBottomUp = AGResourcesTkam.StringVibrationThresholdDesc;
                labelBottomBegin = AGResourcesTkam.StringDelayBeginDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringThreshold, delegateGetLevelUp().ToString());
                configurationCellDipperDelayBegin = new ConfigurationCellItem(configurationCellDipperDelayBegin, AGResourcesTkam.StringDelay, delegateGetDelayBegin().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellDipperDelayBegin);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.Temperature)
            {
                labelBottomUp = AGResourcesTkam.StringUpperTemperatureThreshold;
                labelBottomDown = AGResourcesTkam.StringLowerTemperatureThreshold;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringUpperThreshold, delegateGetLevelUp().ToString());
                configurationCellOutRangeLevelDown = new ConfigurationCellItem(configurationCellOutRangeLevelDown, AGResourcesTkam.StringLowerThreshold, delegateGetLevelDown().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellOutRangeLevelDown);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.InclinationRoll)
            {
                // The inclination modes use the upper threshold alone, captioned transverse for
                // roll and longitudinal for tangage.
                labelBottomUp = AGResourcesTkam.StringRollThresholdDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringThresholdTransverse, delegateGetLevelUp().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }
            else if (outputMode == DeviceAngleOutputMode.InclinationTangage)
            {
                labelBottomUp = AGResourcesTkam.StringTangageThresholdDesc;
                configurationCellOutRangeLevelUp = new ConfigurationCellItem(configurationCellOutRangeLevelUp, AGResourcesTkam.StringThresholdLongitudinal, delegateGetLevelUp().ToString());
                configurationCellItems.Add(configurationCellOutRangeLevelUp);
                configurationCellItems.Add(configurationCellActiveStateOutput);
            }

            // A mode outside these branches leaves the list empty, and the sub-page is initialised
            // with only the title.
            configurationSubPage.Init(title, configurationCellItems);

            return configurationSubPage;
        }

        /// <summary>
        /// Converts the stored active state to 1 or 0 for check-list tags.
        /// </summary>
        int GetActiveStateOutput(NumderOutputSensor numderOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                return Convert.ToInt32(_deviceAngleParam.ActiveStateOutput1);
            }
            else
            {
                return Convert.ToInt32(_deviceAngleParam.ActiveStateOutput2);
            }
        }

        /// <summary>
        /// Any nonzero tag sets the active state to true.
        /// </summary>
        void SetActiveStateOutput(NumderOutputSensor numderOutput, int activeStateOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                _deviceAngleParam.ActiveStateOutput1 = Convert.ToBoolean(activeStateOutput);
            }
            else
            {
                _deviceAngleParam.ActiveStateOutput2 = Convert.ToBoolean(activeStateOutput);
            }
        }

        /// <summary>
        /// Getters widen stored values to int so a single Func&lt;int&gt; type serves every entry
        /// page; any value other than Output1 reads output 2.
        /// </summary>
        int GetLevelUp(NumderOutputSensor numderOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                return _deviceAngleParam.LevelUp1;
            }
            else
            {
                return _deviceAngleParam.LevelUp2;
            }
        }

        /// <summary>
        /// Setters choose output 1 or 2 the same way and assign a value the callers have already
        /// validated.
        /// </summary>
        void SetLevelUp(NumderOutputSensor numderOutput, short levelUp)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                _deviceAngleParam.LevelUp1 = levelUp;
            }
            else
            {
                _deviceAngleParam.LevelUp2 = levelUp;
            }
        }

        int GetLevelDown(NumderOutputSensor numderOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                return _deviceAngleParam.LevelDown1;
            }
            else
            {
                return _deviceAngleParam.LevelDown2;
            }
        }

        void SetLevelDown(NumderOutputSensor numderOutput, short levelDown)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                _deviceAngleParam.LevelDown1 = levelDown;
            }
            else
            {
                _deviceAngleParam.LevelDown2 = levelDown;
            }
        }

        int GetDelayBegin(NumderOutputSensor numderOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                return _deviceAngleParam.DelayBegin1;
            }
            else
            {
                return _deviceAngleParam.DelayBegin2;
            }
        }

        /// <summary>
        /// Delays are ushort, so they cannot be negative.
        /// </summary>
        void SetDelayBegin(NumderOutputSensor numderOutput, ushort delayBegin)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                _deviceAngleParam.DelayBegin1 = delayBegin;
            }
            else
            {
                _deviceAngleParam.DelayBegin2 = delayBegin;
            }
        }

        int GetDelayEnd(NumderOutputSensor numderOutput)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                return _deviceAngleParam.DelayEnd1;
            }
            else
            {
                return _deviceAngleParam.DelayEnd2;
            }
        }

        void SetDelayEnd(NumderOutputSensor numderOutput, ushort delayEnd)
        {
            if (numderOutput == NumderOutputSensor.Output1)
            {
                _deviceAngleParam.DelayEnd1 = delayEnd;
            }
            else
            {
                _deviceAngleParam.DelayEnd2 = delayEnd;
            }
        }

        /// <summary>
        /// Thresholds must lie in 0..999, so the negative half of short is rejected; 999 passes and
        /// 1000 fails.
        /// </summary>
        bool ValidateLevelUp(short levelUp)
        {
            return 0 <= levelUp && levelUp <= 999;
        }

        bool ValidateLevelDown(short levelDown)
        {
            return 0 <= levelDown && levelDown <= 999;
        }

        /// <summary>
        /// For ushort the lower bound always holds, so only the 999 cap matters; 500 passes, 1000
        /// fails.
        /// </summary>
        bool ValidateDelayBegin(ushort delayBegin)
        {
            return 0 <= delayBegin && delayBegin <= 999;
        }

        bool ValidateDelayEnd(ushort delayEnd)
        {
            return 0 <= delayEnd && delayEnd <= 999;
        }
        /// <summary>
        /// Selects whose fields the helpers use; only Output1 is tested explicitly, so Output2 is
        /// the fallback in every helper.
        /// </summary>
        private enum NumderOutputSensor { Output1, Output2 }
    }
}
