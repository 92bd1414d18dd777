/*
 * Shows a sensor's settings as a flat list of grouped cells and lets the user edit them. Update
 * takes a DeviceLlsParam, keeps it in deviceLlsParam and writes its values into the cells.
 * ItemTapped turns a tapped cell into an edit page whose callbacks change that same object, flag
 * the parameter with NeedUpdateAdd and, in most cases, refresh the cell text. Write checks the
 * edited object and returns it. Update must supply a DeviceLlsParam before ItemTapped, which reads
 * the field without a null check. Each cell field holds the item returned by UpdateValueCell, so
 * later Contains and IndexOf lookups on the list use the current item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;
using XamarinLibrary;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Devices;
using DrameTo.Resource;
using Xamarin.Forms;
using DrameTo.MyElements;
using XamarinLibraryTkls.Events;
using TklsConsts;

namespace DrameTo.ViewModels
{
    /// <summary>
    /// Holds one field per editable cell and fills the inherited listConfigurationCellItem with
    /// them. All edits are written into the single deviceLlsParam object, which Write later returns
    /// as a whole.
    /// </summary>
    internal class AGLSConfiguration : LsConfigurationBase
    {
        /// <summary>
        /// Stays null until Update gets a DeviceLlsParam. Update sets it back to null when it gets
        /// any other DeviceBaseParam type, after which ItemTapped would throw and Write returns
        /// null.
        /// </summary>
        DeviceLlsParam deviceLlsParam = null;

        /// <summary>
        /// Each cell starts with the text "0" and is built from a display name, a parameter id cast
        /// to byte, and a cell type. ItemTapped switches on the cell type alone, so the type
        /// decides which editor opens.
        /// </summary>
        ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem(AGResources.StringFullTank, "0", (byte)ParametersDevice.FullTank, ConfigurationCellType.LsFull);
        ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTank, "0", (byte)ParametersDevice.EmptyTank, ConfigurationCellType.LsEmpty);

        ConfigurationCellItem configurationCellAddr = new ConfigurationCellItem(AGResources.StringNetworkAddress, "0", (byte)ParametersDevice.Addr, ConfigurationCellType.Numeric);

        ConfigurationCellItem configurationCellBaudRate = new ConfigurationCellItem(AGResources.StringBaudRate, "0", (byte)ParametersDevice.BaudRate, ConfigurationCellType.BaudRate);

        /// <summary>
        /// The averaging method cell below is not added by the constructor. Update inserts it right
        /// after this protocol cell when the averaging type is non-zero and removes it when the
        /// type is zero.
        /// </summary>
        ConfigurationCellItem configurationCellProtocol = new ConfigurationCellItem(AGResources.StringFormatModbus, "0", (byte)ParametersDevice.Protocol, ConfigurationCellType.ProtocolModbus);

        ConfigurationCellItem configurationCellAveragingMethod = new ConfigurationCellItem(AGResources.StringAveragingMethod, "0", (byte)ParametersDevice.TypeAveraging, ConfigurationCellType.TypeAveraging);

        ConfigurationCellItem configurationCellIntervalAveraging = new ConfigurationCellItem(AGResources.StringAveragingInterval, "0", (byte)ParametersDevice.AveragingTime, ConfigurationCellType.LsAveragingTime);

        ConfigurationCellItem configurationCellFormatIndications = new ConfigurationCellItem(AGResources.StringReadingsFormat, "0", (byte)ParametersDevice.OutFormat, ConfigurationCellType.LsOutFormat);

        /// <summary>
        /// The constructor does not add the range cell. Update refreshes it only while the list
        /// contains it.
        /// </summary>
        ConfigurationCellItem configurationCellRange = new ConfigurationCellItem(AGResources.StringRange, "0", (byte)ParametersDevice.TypeRangeOut, ConfigurationCellType.LsRange);

        ConfigurationCellItem configurationCellTypeOutputSignal = new ConfigurationCellItem(AGResources.StringOutputSignalType, "0", (byte)ParametersDevice.TypeOutFreqMode, ConfigurationCellType.LsOutSignal);

        ConfigurationCellItem configurationCellFrequencyFullTank = new ConfigurationCellItem(AGResources.StringFullTankFrequency, "0", (byte)ParametersDevice.FreqFullTank, ConfigurationCellType.LsOutLevelFull);
        ConfigurationCellItem configurationCellFrequencyEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTankFrequency, "0", (byte)ParametersDevice.FreqEmptyTank, ConfigurationCellType.LsOutLevelEmpty);

        ConfigurationCellItem configurationCellPassword = new ConfigurationCellItem(AGResources.StringPassword, string.Empty, (byte)ParametersDevice.Password, ConfigurationCellType.Password);

        /// <summary>
        /// Starts with the same seven-dash text that Update and the identifier editor show when the
        /// identifier is empty.
        /// </summary>
        ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", (byte)ParametersDevice.BtId, ConfigurationCellType.IdOrPin);

        ConfigurationCellItem configurationCellAutomaticDataTransfer = new ConfigurationCellItem(AGResources.StringAutomaticDataTransfer, "0", (byte)ParametersDevice.ModeAutoIssue, ConfigurationCellType.LsAutomaticDataTransfer);

        ConfigurationCellItem configurationCellAutoTransferInterval = new ConfigurationCellItem(AGResources.StringAutoTransferInterval, "0", (byte)ParametersDevice.ModeAutoIssue, ConfigurationCellType.AutoTransferInterval);

        ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem(AGResources.StringMinLevel, "0", (byte)ParametersDevice.RangeOutEmpty, ConfigurationCellType.Level);

        ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem(AGResources.StringMaxLevel, "0", (byte)ParametersDevice.RangeOutEmpty, ConfigurationCellType.Level2);

        ConfigurationCellItem configurationCellPinEnabled = new ConfigurationCellItem(AGResources.StringPINActivation, "0", (byte)ParametersDevice.PinEnabled, ConfigurationCellType.PINActivation);

        ConfigurationCellItem configurationCellAdFormat = new ConfigurationCellItem(AGResources.StringDataFormat, "0", (byte)ParametersDevice.PinEnabled, ConfigurationCellType.AdFormat);

        ConfigurationCellItem configurationCellPin = new ConfigurationCellItem(AGResources.StringPIN, "0", (byte)ParametersDevice.Pin, ConfigurationCellType.Pin);

        /// <summary>
        /// Builds the visible order once: a header cell, made with the one-argument constructor and
        /// an upper-cased title, comes before each group of value cells. Insertions and removals
        /// made later by Update work on this same list.
        /// </summary>
        internal AGLSConfiguration(IndividualSensorSettings individualSensorSettings) : base(individualSensorSettings)
        {
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringCalibration.ToUpper()));
            listConfigurationCellItem.Add(configurationCellFullTank);
            listConfigurationCellItem.Add(configurationCellEmptyTank);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringGeneralSettings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellBtId);
            listConfigurationCellItem.Add(configurationCellAddr);
            listConfigurationCellItem.Add(configurationCellBaudRate);
            listConfigurationCellItem.Add(configurationCellAutomaticDataTransfer);
            listConfigurationCellItem.Add(configurationCellAutoTransferInterval);
            listConfigurationCellItem.Add(configurationCellProtocol);
            listConfigurationCellItem.Add(configurationCellIntervalAveraging);
            listConfigurationCellItem.Add(configurationCellFormatIndications);
            listConfigurationCellItem.Add(configurationCellMinLevel);
            listConfigurationCellItem.Add(configurationCellMaxLevel);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringFrequencyOutput.ToUpper()));
            listConfigurationCellItem.Add(configurationCellTypeOutputSignal);
            listConfigurationCellItem.Add(configurationCellFrequencyFullTank);
            listConfigurationCellItem.Add(configurationCellFrequencyEmptyTank);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringTKLSMonitorSettings.ToUpper()));
            listConfigurationCellItem.Add(configurationCellPinEnabled);
            listConfigurationCellItem.Add(configurationCellPin);
            listConfigurationCellItem.Add(configurationCellAdFormat);

            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringProtection.ToUpper()));
            listConfigurationCellItem.Add(configurationCellPassword);
        }

        /// <summary>
        /// Returns the edit page for a tapped cell, or null for header cells and any type without a
        /// case. Each case creates exactly one page, and its callback writes straight into
        /// deviceLlsParam. Check lists report a tag, steppers report an int and entries report
        /// text; entry callbacks return whether the text was accepted.
        /// </summary>
        internal override BaseEditPage ItemTapped(ConfigurationCellItem configurationCell, BaseDeviceBle deviceLls, IndividualSensorSettings individualSensorSettings)
        {
            // Reads the placeholder colour from the application resource dictionary. An indexer
            // lookup like this throws if the key is missing.
            Color colorPlaceholder = (Color)Application.Current.Resources["TextPlaceholderColor"];

            EditCheckListPage editCheckListPage = null;
            EditEntryPage editEntryPage = null;
            EditStepperPage editStepperPage = null;

            // Switches on the cell type, not the cell instance. The callbacks capture
            // configurationCell, so bUpdate and the list update both refer to the cell that was
            // tapped.
            switch (configurationCell.configurationCellType)
            {
                case ConfigurationCellType.BaudRate:
                    editCheckListPage = new EditCheckListPage();
                    // The current baud rate is passed as the selected value. The callback casts
                    // the chosen tag back to uint and shows the number itself, not the option
                    // name.
                    editCheckListPage.Init(TKLSStringConst.ArrayBaudRate, (int)deviceLlsParam.baudRate, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        // The flag is set before the field is assigned. Check-list callbacks have
                        // no reject path, so every selection counts as a change.
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.baudRate = (uint)nameCheck.Tag;
                        configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.baudRate.ToString());
                    };
                    break;
                case ConfigurationCellType.ProtocolModbus:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayFormatModbus, deviceLlsParam.protocol, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.protocol = (byte)nameCheck.Tag;
                        configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Changing the averaging type also changes the meaning of the interval cell. The
                // callback relabels that cell and keeps its value within the stepper limits that
                // the LsAveragingTime case uses for non-zero types.
                case ConfigurationCellType.TypeAveraging:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayTypeAveraging, deviceLlsParam.typeAveraging, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.typeAveraging = (byte)nameCheck.Tag;
                        configurationCellAveragingMethod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);

                        // A type of zero keeps the interval label and leaves averagingTime
                        // untouched, even if the value came from the narrower 10..99 range.
                        if (deviceLlsParam.typeAveraging == 0)
                        {
                            configurationCellIntervalAveraging.NameCell = AGResources.StringAveragingInterval;
                        }
                        else
                        {
                            configurationCellIntervalAveraging.NameCell = AGResources.StringWeightFactorPr;
                            // Clamps the value into 10..99 and flags the interval parameter only
                            // when the value actually changes. For example, 5 becomes 10, 150
                            // becomes 99, and 50 stays as it is without the interval flag.
                            if (deviceLlsParam.averagingTime < 10)
                            {
                                deviceLlsParam.averagingTime = 10;
                                deviceLlsParam.NeedUpdateAdd(configurationCellIntervalAveraging.bUpdate);
                            }
                            else if (deviceLlsParam.averagingTime > 99)
                            {
                                deviceLlsParam.averagingTime = 99;
                                deviceLlsParam.NeedUpdateAdd(configurationCellIntervalAveraging.bUpdate);
                            }
                        }
                        // Runs after the label change so the interval cell shows the new name and
                        // the value after clamping.
                        configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging, deviceLlsParam.averagingTime.ToString());
                    };
                    break;
                case ConfigurationCellType.LsOutFormat:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.outFormat = (byte)nameCheck.Tag;
                        configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.LsRange:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayRange, deviceLlsParam.rangeOut, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOut = (byte)nameCheck.Tag;
                        configurationCellRange = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.LsOutSignal:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayTypeOutputSignal, deviceLlsParam.outFreqMode, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.outFreqMode = (byte)nameCheck.Tag;
                        configurationCellTypeOutputSignal = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Frequency entries accept any integer. The value is stored and flagged even when
                // it falls outside 100..3000; the range result only marks the cell and is returned
                // as the accept result. Write rejects out-of-range values later.
                case ConfigurationCellType.LsOutLevelFull:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        // Text that does not parse returns false and leaves deviceLlsParam
                        // unchanged. Input such as "50" is stored as 50 and returns false.
                        if (int.TryParse(newTag, out int val))
                        {
                            var isCorrect = val >= 100 && val <= 3000;
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.freqFullTank = val;
                            configurationCellFrequencyFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.freqFullTank.ToString(), isCorrect);
                            return isCorrect;
                        }
                        return false;
                    };
                    // Init is called after the callback is assigned and shows the current
                    // frequency with a numeric keyboard and the frequency range as the
                    // description.
                    editEntryPage.Init(deviceLlsParam.freqFullTank.ToString(), Keyboard.Numeric, colorPlaceholder, string.Empty, configurationCell.NameCell, string.Empty, string.Empty, AGResources.StringFrequencyRange);
                    break;
                case ConfigurationCellType.LsOutLevelEmpty:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        if (int.TryParse(newTag, out int val))
                        {
                            var isCorrect = val >= 100 && val <= 3000;
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.freqEmptyTank = val;
                            configurationCellFrequencyEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.freqEmptyTank.ToString(), isCorrect);
                            return isCorrect;
                        }
                        return false;
                    };
                    editEntryPage.Init(deviceLlsParam.freqEmptyTank.ToString(), Keyboard.Numeric, colorPlaceholder, string.Empty, configurationCell.NameCell, string.Empty, string.Empty, AGResources.StringFrequencyRange);
                    break;
                // Calibration entries parse as uint, so negative or non-numeric text is rejected.
                // A page built in this case also shows the sensor's live rawFreq while connected.
                case ConfigurationCellType.LsFull:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        if (uint.TryParse(newTag, out uint val))
                        {
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.fullTank = val;
                            configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.fullTank.ToString());
                            return true;
                        }
                        return false;
                    };
                    // A new view is created for each tap. It is passed to Init and receives the
                    // connection updates wired below.
                    EmptyFullTankView emptyFullTankViewFull = new EmptyFullTankView();
                    // The rawFreq value at the moment of tapping is passed to Init. The connect
                    // handler below pushes later readings.
                    editEntryPage.Init(deviceLlsParam.fullTank.ToString(), Keyboard.Numeric, colorPlaceholder, string.Empty, configurationCell.NameCell, string.Empty, deviceLlsParam.rawFreq.ToString(), string.Empty, true, 6, emptyFullTankViewFull, false);

                    // Gets the connection event source for this particular device. The two
                    // handlers below are attached to it only while the page is on screen.
                    var managerConnectEventFull = BluetoothService.GetManagerConnectEvent(deviceLls);
                    // Acts only on connected updates that carry a DeviceLlsParam. It pushes the
                    // fresh rawFreq into the entry page and the whole parameter object into the
                    // view, and ignores other parameter types.
                    var updateFormConnectFull = new EventHandler<UpdateConnectEventArgs>((sender, e) =>
                    {
                        if (e.IsConnect)
                        {
                            if (e.DeviceBaseParam is DeviceLlsParam deviceLlsParamUpdate)
                            {
                                editEntryPage.UpdateValue(deviceLlsParamUpdate.rawFreq.ToString());
                                emptyFullTankViewFull.UpdateValue(e.IsConnect, deviceLlsParamUpdate);
                            }
                        }
                    });
                    // Subscribes on each Appearing and unsubscribes on the matching Disappearing.
                    // The handlers capture the page and view, and without the removal they would
                    // stay attached to the device's event source after the page closes.
                    editEntryPage.Appearing += (s1, e1) =>
                    {
                        managerConnectEventFull.UpdateFormConnect += updateFormConnectFull;
                        managerConnectEventFull.UpdateFormConfig += emptyFullTankViewFull.UpdateConnect;
                    };
                    editEntryPage.Disappearing += (s2, e2) =>
                    {
                        managerConnectEventFull.UpdateFormConnect -= updateFormConnectFull;
                        managerConnectEventFull.UpdateFormConfig -= emptyFullTankViewFull.UpdateConnect;
                    };
                    break;
                // Mirrors the full-tank case but writes emptyTank and uses its own view and
                // handlers, so both calibration pages can subscribe independently.
                case ConfigurationCellType.LsEmpty:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        if (uint.TryParse(newTag, out uint val))
                        {
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.emptyTank = val;
                            configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.emptyTank.ToString());
                            return true;
                        }
                        return false;
                    };
                    EmptyFullTankView emptyFullTankViewEmpty = new EmptyFullTankView();
                    editEntryPage.Init(deviceLlsParam.emptyTank.ToString(), Keyboard.Numeric, colorPlaceholder, string.Empty, configurationCell.NameCell, string.Empty, deviceLlsParam.rawFreq.ToString(), string.Empty, true, 6, emptyFullTankViewEmpty, false);

                    var managerConnectEventEmpty = BluetoothService.GetManagerConnectEvent(deviceLls);
                    var updateFormConnectEmpty = new EventHandler<UpdateConnectEventArgs>((sender, e) =>
                    {
                        if (e.IsConnect)
                        {
                            if (e.DeviceBaseParam is DeviceLlsParam deviceLlsParamUpdate)
                            {
                                editEntryPage.UpdateValue(deviceLlsParamUpdate.rawFreq.ToString());
                                emptyFullTankViewEmpty.UpdateValue(e.IsConnect, deviceLlsParamUpdate);
                            }
                        }
                    });
                    editEntryPage.Appearing += (s1, e1) =>
                    {
                        managerConnectEventEmpty.UpdateFormConnect += updateFormConnectEmpty;
                        managerConnectEventEmpty.UpdateFormConfig += emptyFullTankViewEmpty.UpdateConnect;
                    };
                    editEntryPage.Disappearing += (s2, e2) =>
                    {
                        managerConnectEventEmpty.UpdateFormConnect -= updateFormConnectEmpty;
                        managerConnectEventEmpty.UpdateFormConfig -= emptyFullTankViewEmpty.UpdateConnect;
                    };
                    break;
                // The password is never written into the cell text. An accepted value goes only
                // into NewPassArray, and the entry opens empty each time.
                case ConfigurationCellType.Password:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        // CheckValidPassword is inherited and receives the device serial number
                        // along with the text. Only text that passes it reaches the byte-length
                        // check.
                        if (CheckValidPassword(newTag, deviceLls.SerialNumberLLS))
                        {
                            try
                            {
                                var textArray = Encoding.UTF8.GetBytes(newTag);
                                // Requires exactly 8 UTF-8 bytes, not 8 characters. "abcd1234"
                                // passes, while seven ASCII letters plus one two-byte character
                                // give 9 bytes and fail.
                                if (textArray.Length == 8)
                                {
                                    deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    deviceLlsParam.NewPassArray = textArray;
                                    return true;
                                }
                            }
                            catch { }
                        }
                        // Every rejected password clears the flag, so a password accepted earlier
                        // in the same page is no longer marked for writing, although NewPassArray
                        // keeps its last accepted bytes.
                        deviceLlsParam.NeedUpdateRemove(configurationCell.bUpdate);
                        return false;
                    };
                    // Opens with empty text, a text keyboard and the last argument 8, which
                    // matches the 8-byte requirement above.
                    editEntryPage.Init(string.Empty, Keyboard.Text, colorPlaceholder, AGResources.StringPassword, configurationCell.NameCell, string.Empty, string.Empty, AGResources.StringPasswordDesc, false, 8);
                    break;
                // The network address stepper is limited to 1..254, so the cast to byte cannot
                // overflow.
                case ConfigurationCellType.Numeric:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.addr, configurationCell.NameCell, 1, 254, AGResources.StringDescNetworkAddress);
                    editStepperPage.changeStepperItem += (newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.addr = (byte)newTag;
                        configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.addr.ToString());
                    };
                    break;
                // The stepper limits depend on the current averaging type: 1..200 with the
                // interval description when the type is zero, and 10..99 without a description
                // otherwise. This matches the clamp applied when the type changes.
                case ConfigurationCellType.LsAveragingTime:
                    editStepperPage = new EditStepperPage();
                    if (deviceLlsParam.typeAveraging == 0)
                    {
                        editStepperPage.Init(deviceLlsParam.averagingTime, configurationCell.NameCell, 1, 200, AGResources.StringDescAveragingInterval);
                    }
                    else
                    {
                        editStepperPage.Init(deviceLlsParam.averagingTime, configurationCell.NameCell, 10, 99);
                    }
                    editStepperPage.changeStepperItem += (newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.averagingTime = newTag;
                        configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.averagingTime.ToString());
                    };
                    break;
                // The identifier is stored in a fixed 7-byte array. Text is accepted when it has 0
                // to 7 characters and every character encodes to a single UTF-8 byte.
                case ConfigurationCellType.IdOrPin:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        if (newTag.Length < 8)
                        {
                            if (newTag.Length > 0)
                            {
                                var textArray = Encoding.UTF8.GetBytes(newTag);
                                // A byte count equal to the character count rules out multi-byte
                                // characters. "AB12" gives 4 bytes and is accepted, while text
                                // containing any non-ASCII character gives more bytes than
                                // characters and is rejected.
                                if (textArray.Length == newTag.Length)
                                {
                                    deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    // A fresh array is allocated, so the unused trailing bytes are
                                    // zero. For "AB12", the last three of the seven bytes stay 0.
                                    deviceLlsParam.arrayBtId = new byte[7];
                                    Array.Copy(textArray, deviceLlsParam.arrayBtId, textArray.Length);
                                    configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                    return true;
                                }
                            }
                            else
                            {
                                // Empty text clears the identifier to seven zero bytes and shows
                                // the dash placeholder instead of a blank value.
                                deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                deviceLlsParam.arrayBtId = new byte[7];
                                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, "-------");
                                return true;
                            }
                        }
                        return false;
                    };
                    // The editor opens on the identifier decoded by GetStringBtId, with the input
                    // limited by the last argument 7.
                    editEntryPage.Init(deviceLlsParam.GetStringBtId(), Keyboard.Text, colorPlaceholder, AGResources.StringIdentifier, configurationCell.NameCell, string.Empty, string.Empty, AGResources.StringDescIdentifier, false, 7);
                    break;
                case ConfigurationCellType.LsAutomaticDataTransfer:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayModeAutoIssue, deviceLlsParam.modeAutoIssue, configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.modeAutoIssue = (byte)nameCheck.Tag;
                        configurationCellAutomaticDataTransfer = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Limits the automatic transfer interval to 1..120 and stores the stepper's int as
                // is.
                case ConfigurationCellType.AutoTransferInterval:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.intervalIssue, configurationCell.NameCell, 1, 120, AGResources.StringDescAutoTransferInverval);
                    editStepperPage.changeStepperItem += (newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.intervalIssue = newTag;
                        configurationCellAutoTransferInterval = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.intervalIssue.ToString());
                    };
                    break;
                // The minimum and maximum level steppers use the full ushort range 0..65535, so
                // the casts cannot overflow. Write rejects the case where both levels are equal.
                case ConfigurationCellType.Level:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.rangeOutEmpty, configurationCell.NameCell, 0, 65535);
                    editStepperPage.changeStepperItem += (newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOutEmpty = (ushort)newTag;
                        configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.rangeOutEmpty.ToString());
                    };
                    break;
                case ConfigurationCellType.Level2:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.rangeOutFull, configurationCell.NameCell, 0, 65535);
                    editStepperPage.changeStepperItem += (newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOutFull = (ushort)newTag;
                        configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.rangeOutFull.ToString());
                    };
                    break;
                // The bool oldAdvertising is mapped to an index through Convert: false becomes 0
                // and true becomes 1. On the way back, any non-zero tag becomes true.
                case ConfigurationCellType.AdFormat:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayFormatAdvertising, Convert.ToInt32(deviceLlsParam.oldAdvertising), configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.oldAdvertising = Convert.ToBoolean(nameCheck.Tag);
                        configurationCellAdFormat = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Requires exactly 4 characters, each a letter or digit, that also encode to 4
                // UTF-8 bytes. The result is copied into a new 4-byte pin array.
                case ConfigurationCellType.Pin:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (newTag) =>
                    {
                        if (newTag.Length == 4)
                        {
                            // char.IsLetter also accepts non-ASCII letters, so "é123" passes this
                            // test but gives 5 bytes and fails the byte check below.
                            if(newTag.All(c => char.IsDigit(c) || char.IsLetter(c)))
                            {
                                var textArray = Encoding.UTF8.GetBytes(newTag);
                                if (textArray.Length == newTag.Length && textArray.Length == 4)
                                {
                                    deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    deviceLlsParam.pin = new byte[4];
                                    Array.Copy(textArray, deviceLlsParam.pin, textArray.Length);
                                    configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                    return true;
                                }
                            }
                        }
                        return false;
                    };
                    // Opens on the current PIN from GetStringBtPin with input limited to 4
                    // characters and no description text.
                    editEntryPage.Init(deviceLlsParam.GetStringBtPin(), Keyboard.Text, colorPlaceholder, AGResources.StringPIN, configurationCell.NameCell, string.Empty, string.Empty, string.Empty, false, 4);
                    break;
                case ConfigurationCellType.PINActivation:
                    editCheckListPage = new EditCheckListPage();
                    // Uses the same bool-to-index mapping as the data format case, with the yes/no
                    // option array.
                    editCheckListPage.Init(TKLSStringConst.ArrayYesNo, Convert.ToInt32(deviceLlsParam.pinEnabled), configurationCell.NameCell);
                    editCheckListPage.changeCheckItem += (nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.pinEnabled = Convert.ToBoolean(nameCheck.Tag);
                        configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                default:
                    break;
            }

            // Only one of the three page variables is set in any case, so the order of these
            // checks never changes which page is returned.
            if (editCheckListPage != null)
                return editCheckListPage;

            if (editEntryPage != null)
                return editEntryPage;

            if (editStepperPage != null)
                return editStepperPage;

            return null;
        }

        /// <summary>
        /// Copies a freshly read parameter object into the cells and adjusts which cells are
        /// present. Cells that may be missing from the list are refreshed only behind a Contains
        /// check.
        /// </summary>
        internal override void Update(DeviceBaseParam deviceBaseParam)
        {
            // The "as" cast keeps the field null for any other parameter type, and the whole
            // refresh is then skipped.
            deviceLlsParam = deviceBaseParam as DeviceLlsParam;
            if (deviceLlsParam != null)
            {
                configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFullTank, deviceLlsParam.fullTank.ToString());
                configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellEmptyTank, deviceLlsParam.emptyTank.ToString());

                configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAddr, deviceLlsParam.addr.ToString());
                configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBaudRate, deviceLlsParam.baudRate.ToString());
                // The protocol text is looked up from ArrayFormatModbus_1_60, while the protocol
                // editor offers ArrayFormatModbus.
                configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellProtocol, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatModbus_1_60, deviceLlsParam.protocol));

                // Shows the averaging method cell only for a non-zero type. The Contains check
                // prevents a second insertion when Update runs again.
                if (deviceLlsParam.typeAveraging != 0)
                {
                    if (!listConfigurationCellItem.Contains(configurationCellAveragingMethod))
                    {
                        // Places the cell directly after the protocol cell. If the protocol item
                        // were not in the list, IndexOf would return -1 and the cell would go to
                        // the top.
                        int index = listConfigurationCellItem.IndexOf(configurationCellProtocol) + 1;
                        listConfigurationCellItem.Insert(index, configurationCellAveragingMethod);
                    }
                    configurationCellAveragingMethod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAveragingMethod, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayTypeAveraging, deviceLlsParam.typeAveraging));
                }
                else
                {
                    // Remove does nothing when the cell is already absent, so repeated updates
                    // with a zero type are harmless.
                    listConfigurationCellItem.Remove(configurationCellAveragingMethod);
                }

                // Sets the label before refreshing the value, for the same reason as in the
                // averaging type callback: a zero type means an interval, any other type a weight
                // factor.
                configurationCellIntervalAveraging.NameCell = deviceLlsParam.typeAveraging == 0 ? AGResources.StringAveragingInterval : AGResources.StringWeightFactorPr;
                configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging, deviceLlsParam.averagingTime.ToString());

                configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFormatIndications, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat));
                if (listConfigurationCellItem.Contains(configurationCellRange))
                {
                    configurationCellRange = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellRange, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayRange, deviceLlsParam.rangeOut));
                }
                if (listConfigurationCellItem.Contains(configurationCellMinLevel))
                {
                    configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMinLevel, deviceLlsParam.rangeOutEmpty.ToString());
                }
                if (listConfigurationCellItem.Contains(configurationCellMaxLevel))
                {
                    configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMaxLevel, deviceLlsParam.rangeOutFull.ToString());
                }

                configurationCellTypeOutputSignal = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellTypeOutputSignal, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayTypeOutputSignal, deviceLlsParam.outFreqMode));
                // Both frequency cells are refreshed with the correct flag set to true, whatever
                // their values. Range checking happens only in the entry callbacks and in Write.
                configurationCellFrequencyFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyFullTank, deviceLlsParam.freqFullTank.ToString(), true);
                configurationCellFrequencyEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyEmptyTank, deviceLlsParam.freqEmptyTank.ToString(), true);


                if (listConfigurationCellItem.Contains(configurationCellAutomaticDataTransfer))
                {
                    configurationCellAutomaticDataTransfer = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutomaticDataTransfer, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayModeAutoIssue, deviceLlsParam.modeAutoIssue));
                }
                if (listConfigurationCellItem.Contains(configurationCellAutoTransferInterval))
                {
                    configurationCellAutoTransferInterval = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutoTransferInterval, deviceLlsParam.intervalIssue.ToString());
                }

                // An empty identifier string is shown as seven dashes, the same placeholder the
                // identifier editor uses.
                if (listConfigurationCellItem.Contains(configurationCellBtId))
                {
                    string btIdString = deviceLlsParam.GetStringBtId();
                    configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, btIdString.Length > 0 ? btIdString : "-------");
                }

                if (listConfigurationCellItem.Contains(configurationCellPinEnabled))
                {
                    configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPinEnabled, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, Convert.ToInt32(deviceLlsParam.pinEnabled)));
                }

                if (listConfigurationCellItem.Contains(configurationCellAdFormat))
                {
                    configurationCellAdFormat = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAdFormat, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatAdvertising, Convert.ToInt32(deviceLlsParam.oldAdvertising)));
                }

                // An empty PIN string is shown as four dashes.
                if (listConfigurationCellItem.Contains(configurationCellPin))
                {
                    string btPinString = deviceLlsParam.GetStringBtPin();
                    configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPin, btPinString.Length > 0 ? btPinString : "----");
                }
            }
        }

        /// <summary>
        /// Returns deviceLlsParam for writing only when the checks pass, and returns null when
        /// there is no parameter object or a check fails.
        /// </summary>
        internal override DeviceBaseParam Write(IndividualSensorSettings individualSensorSettings)
        {
            if (deviceLlsParam != null)
            {
                bool validParam = true;
                // The checks form one else-if chain, so at most one alert appears, for the first
                // rule broken. For example, full 50 and empty 50 report only the full-tank range
                // error, not the equal-frequency error.
                if (deviceLlsParam.freqFullTank < 100 || deviceLlsParam.freqFullTank > 3000)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringInvalidFullTankFrequency, AGResources.StringError);
                    validParam = false;
                }
                else if (deviceLlsParam.freqEmptyTank < 100 || deviceLlsParam.freqEmptyTank > 3000)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringInvalidEmptyTankFrequency, AGResources.StringError);
                    validParam = false;
                }
                else if (deviceLlsParam.freqFullTank == deviceLlsParam.freqEmptyTank)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringEmptyTankFrequencyCantBeEqual, AGResources.StringError);
                    validParam = false;
                }
                else if (deviceLlsParam.emptyTank == deviceLlsParam.fullTank)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorretEmptyFullTankCalibration, AGResources.StringError);
                    validParam = false;
                }
                else if (deviceLlsParam.rangeOutEmpty == deviceLlsParam.rangeOutFull)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringMaximumMinimumLevelsError, AGResources.StringError);
                    validParam = false;
                }

                // The returned object is the same instance that the edit callbacks changed, along
                // with its pending update flags.
                if (validParam)
                {
                    return deviceLlsParam;
                }

            }

            return null;
        }
    }
}
