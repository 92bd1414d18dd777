/*
 * Builds and maintains the editable settings list for a TKLS level sensor and turns taps on its
 * rows into editor pages. The constructor fills the inherited listConfigurationCellItem with
 * section headers and cell fields, adding some cells only when CheckFW passes for given firmware
 * numbers. Update stores the received DeviceLlsParam in a shared field and rewrites each cell's
 * displayed value from it. ItemTapped opens a check-list, entry or stepper page whose callback
 * mutates that same object, marks the cell's bUpdate with NeedUpdateAdd and refreshes the row.
 * Write validates the accumulated values and returns the object for sending, or null, so Update
 * must run before tapping or writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using XamarinLibrary;
using XamarinLibraryTkls;
using TklsConsts;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using XamarinLibraryTklsPages;
using DrameTo.Resource;
using DrameTo.MyElements;


namespace DrameTo.ViewModels
{
    /// <summary>
    /// Конфигурация для АЦПУ_Датчик уровня ДУТЛС
    /// </summary>
    class TKLSConfiguration : LsConfigurationBase
    {
        /// <summary>
        /// Shared parameter set that every editor callback and Write read and change. It is null
        /// until Update receives a DeviceLlsParam, so ItemTapped's callbacks and Write depend on
        /// Update having run first with a matching object; edits pile up in this one object until
        /// Write returns it.
        /// </summary>
        private DeviceLlsParam deviceLlsParam;

        /// <summary>
        /// Each cell pairs a display label, an initial text, a parameter id cast to byte and a cell
        /// type that ItemTapped switches on. These fields are reassigned from UpdateValueCell's
        /// return value after every change so they keep referring to the item actually held in
        /// listConfigurationCellItem; Update's Contains checks and its Insert position rely on
        /// that.
        /// </summary>
        private ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem(AGResources.StringFullTank, "0", (byte)ParametersDevice.FullTank, ConfigurationCellType.SpinnerCalibrC0);
        private ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTank, "0", (byte)ParametersDevice.EmptyTank, ConfigurationCellType.SpinnerCalibrC1);
        private ConfigurationCellItem configurationCellAddr = new ConfigurationCellItem(AGResources.StringNetworkAddress, "0", (byte)ParametersDevice.Addr, ConfigurationCellType.SpinnerNetAddr);
        private ConfigurationCellItem configurationCellBaudRate = new ConfigurationCellItem(AGResources.StringBaudRate, "0", (byte)ParametersDevice.BaudRate, ConfigurationCellType.SpinnerBaudRate);
        private ConfigurationCellItem configurationCellProtocol = new ConfigurationCellItem(AGResources.StringFormatModbus, "0", (byte)ParametersDevice.Protocol, ConfigurationCellType.SpinnerProtocol);
        private ConfigurationCellItem configurationCellAveragingMethod = new ConfigurationCellItem(AGResources.StringAveragingMethod, "0", (byte)ParametersDevice.TypeAveraging, ConfigurationCellType.SpinnerTypeAveraging);
        private ConfigurationCellItem configurationCellIntervalAveraging = new ConfigurationCellItem(AGResources.StringAveragingInterval, "0", (byte)ParametersDevice.AveragingTime, ConfigurationCellType.SpinnerAveragingTime);
        private ConfigurationCellItem configurationCellFormatIndications = new ConfigurationCellItem(AGResources.StringReadingsFormat, "0", (byte)ParametersDevice.OutFormat, ConfigurationCellType.SpinnerFormat);
        private ConfigurationCellItem configurationCellRange = new ConfigurationCellItem(AGResources.StringRange, "0", (byte)ParametersDevice.TypeRangeOut, ConfigurationCellType.SpinnerDiapasonOut);
        private ConfigurationCellItem configurationCellTypeOutputSignal = new ConfigurationCellItem(AGResources.StringOutputSignalType, "0", (byte)ParametersDevice.TypeOutFreqMode, ConfigurationCellType.SpinnerOutFreqMode);
        private ConfigurationCellItem configurationCellFrequencyFullTank = new ConfigurationCellItem(AGResources.StringFullTankFrequency, "0", (byte)ParametersDevice.FreqFullTank, ConfigurationCellType.SpinnerFullTankFreq);
        private ConfigurationCellItem configurationCellFrequencyEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTankFrequency, "0", (byte)ParametersDevice.FreqEmptyTank, ConfigurationCellType.SpinnerEmptyTankFreq);
        /// <summary>
        /// Unlike the other cells it starts with empty text, and neither Update nor the password
        /// editor ever writes a value into it, so the entered password is never shown in the list.
        /// </summary>
        private ConfigurationCellItem configurationCellPassword = new ConfigurationCellItem(AGResources.StringPassword, string.Empty, (byte)ParametersDevice.Password, ConfigurationCellType.SpinnerPassword);
        /// <summary>
        /// Seven dashes, matching the seven-byte identifier buffer built in ItemTapped; Update and
        /// the clearing path in ItemTapped put the same placeholder back when the identifier is
        /// empty.
        /// </summary>
        private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", (byte)ParametersDevice.BtId, ConfigurationCellType.SpinnerArrayBtId);
        private ConfigurationCellItem configurationCellAutomaticDataTransfer = new ConfigurationCellItem(AGResources.StringAutomaticDataTransfer, "0", (byte)ParametersDevice.ModeAutoIssue, ConfigurationCellType.SpinnerModeAutoIssue);
        /// <summary>
        /// Carries the same parameter id as the automatic-transfer cell; ItemTapped dispatches on
        /// the cell type, so the two still open different editors.
        /// </summary>
        private ConfigurationCellItem configurationCellAutoTransferInterval = new ConfigurationCellItem(AGResources.StringAutoTransferInterval, "0", (byte)ParametersDevice.ModeAutoIssue, ConfigurationCellType.SpinnerIntervalIssue);
        private ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem(AGResources.StringMinLevel, "0", (byte)ParametersDevice.RangeOutEmpty, ConfigurationCellType.SpinnerRangeOutEmpty);
        private ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem(AGResources.StringMaxLevel, "0", (byte)ParametersDevice.RangeOutEmpty, ConfigurationCellType.SpinnerRangeOutFull);
        private ConfigurationCellItem configurationCellPinEnabled = new ConfigurationCellItem(AGResources.StringPINActivation, "0", (byte)ParametersDevice.PinEnabled, ConfigurationCellType.SpinnerPinEnabled);
        private ConfigurationCellItem configurationCellAdFormat = new ConfigurationCellItem(AGResources.StringDataFormat, "0", (byte)ParametersDevice.PinEnabled, ConfigurationCellType.SpinnerOldAdvertising);
        private ConfigurationCellItem configurationCellPin = new ConfigurationCellItem(AGResources.StringPIN, "0", (byte)ParametersDevice.Pin, ConfigurationCellType.SpinnerArrayPin);

        /// <summary>
        /// Конфигурация для АЦПУ_Датчик уровня ДУТЛС
        /// </summary>
        /// <param name="individualSensorSettings">индивидуальные настройки устройств Адаптера ЦПУ</param>
        internal TKLSConfiguration(IndividualSensorSettings individualSensorSettings)
            : base(individualSensorSettings)
        {
            // The order of the Add calls is the order of rows on screen. Items built from a single
            // uppercased string serve as section headers. The averaging-method cell is not added
            // here; Update inserts it after the protocol row only when typeAveraging is nonzero.
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringCalibration.ToUpper()));
            listConfigurationCellItem.Add(configurationCellFullTank);
            listConfigurationCellItem.Add(configurationCellEmptyTank);
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringGeneralSettings.ToUpper()));
            // The identifier row appears only when CheckFW passes for TKLS and 152. A cell left
            // out of the list is skipped by Update's Contains checks and can never be tapped.
            if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 152))
            {
                listConfigurationCellItem.Add(configurationCellBtId);
            }
            listConfigurationCellItem.Add(configurationCellAddr);
            listConfigurationCellItem.Add(configurationCellBaudRate);
            // Both auto-transfer rows are added or left out together under the 150 check, and
            // Update tests each one separately with Contains.
            if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 150))
            {
                listConfigurationCellItem.Add(configurationCellAutomaticDataTransfer);
                listConfigurationCellItem.Add(configurationCellAutoTransferInterval);
            }
            listConfigurationCellItem.Add(configurationCellProtocol);
            listConfigurationCellItem.Add(configurationCellIntervalAveraging);
            listConfigurationCellItem.Add(configurationCellFormatIndications);
            // At most one level layout is shown: with 155 the min and max level rows; otherwise
            // the range row, and only if 136 passes. For example, 136 passing and 155 failing
            // gives just the range row, and Write then skips its level check, which repeats the
            // 155 test.
            if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 155))
            {
                listConfigurationCellItem.Add(configurationCellMinLevel);
                listConfigurationCellItem.Add(configurationCellMaxLevel);
            }
            else
            {
                if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 136))
                {
                    listConfigurationCellItem.Add(configurationCellRange);
                }
            }
            // The frequency output section is always present, so Update refreshes its three cells
            // without Contains checks.
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringFrequencyOutput.ToUpper()));
            listConfigurationCellItem.Add(configurationCellTypeOutputSignal);
            listConfigurationCellItem.Add(configurationCellFrequencyFullTank);
            listConfigurationCellItem.Add(configurationCellFrequencyEmptyTank);

            // The monitor section with PIN activation, PIN and data format is tied to the same 155
            // check as the level rows, so all of them come and go together.
            if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 155))
            {
                listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringTKLSMonitorSettings.ToUpper()));
                listConfigurationCellItem.Add(configurationCellPinEnabled);
                listConfigurationCellItem.Add(configurationCellPin);
                listConfigurationCellItem.Add(configurationCellAdFormat);
            }

            // The protection section with the password row is always added last.
            listConfigurationCellItem.Add(new ConfigurationCellItem(AGResources.StringProtection.ToUpper()));
            listConfigurationCellItem.Add(configurationCellPassword);
        }

        /// <summary>
        /// Метод обработки нажатия ячейки
        /// </summary>
        /// <param name="configurationCell">Ячейка</param>
        /// <returns>Страница</returns>
        internal override BaseEditPage ItemTapped(ConfigurationCellItem configurationCell, BaseDeviceBle deviceLls, IndividualSensorSettings individualSensorSettings)
        {
            // Placeholder color taken from the application resource dictionary by key and passed
            // to every entry page built below.
            var textPlaceholderColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TextPlaceholderColor"];

            // Each case assigns at most one of these three variables; after the switch the first
            // non-null one is returned, and cases that only break, or cell types with no case,
            // such as headers, yield null.
            EditCheckListPage editCheckListPage = null;
            EditEntryPage editEntryPage = null;
            EditStepperPage editStepperPage = null;

            switch (configurationCell.configurationCellType)
            {
                // Full-tank calibration. The entry callback accepts only text that parses as uint;
                // for example "-5" or "12.3" return false and leave deviceLlsParam unchanged. On
                // success it marks the cell's parameter for writing, stores the value and
                // refreshes the row from the stored number.
                case ConfigurationCellType.SpinnerCalibrC0:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        uint newUint;
                        if (uint.TryParse(newTag, out newUint))
                        {
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.fullTank = newUint;
                            configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.fullTank.ToString());
                            return true;
                        }
                        return false;
                    };
                    // A fresh EmptyFullTankView per page. Init receives the stored calibration
                    // value plus the current rawFreq text, which the connect handler below keeps
                    // replacing with newer readings while the page is visible.
                    var emptyFullTankFull = new EmptyFullTankView();
                    editEntryPage.Init(deviceLlsParam.fullTank.ToString(), Xamarin.Forms.Keyboard.Numeric, textPlaceholderColor, string.Empty, configurationCell.NameCell, 
                        string.Empty, deviceLlsParam.rawFreq.ToString(), string.Empty, true, 6, emptyFullTankFull, false);

                    ManagerConnectEvent managerConnectEventFull = BluetoothService.GetManagerConnectEvent(deviceLls);
                    // The local deviceLlsParam comes from the event and hides the field of the
                    // same name, so live readings reach only the page and the view; the parameter
                    // set being edited keeps the value the user typed.
                    EventHandler<UpdateConnectEventArgs> updateFormConnectFull = delegate(object sender, UpdateConnectEventArgs e)
                    {
                        if (e.IsConnect)
                        {
                            DeviceLlsParam deviceLlsParam = e.DeviceBaseParam as DeviceLlsParam;
                            if (deviceLlsParam != null)
                            {
                                editEntryPage.UpdateValue(deviceLlsParam.rawFreq.ToString());
                                emptyFullTankFull.UpdateValue(e.IsConnect, deviceLlsParam);
                            }
                        }
                    };
                    // Handlers are attached on Appearing and detached on Disappearing, so the
                    // connection manager holds them only while the page is on screen. The handler
                    // is kept in a local variable so that -= removes the same delegate that +=
                    // added.
                    editEntryPage.Appearing += delegate(object s1, EventArgs e1)
                    {
                        managerConnectEventFull.UpdateFormConnect += updateFormConnectFull;
                        managerConnectEventFull.UpdateFormConfig += emptyFullTankFull.UpdateConnect;
                    };
                    editEntryPage.Disappearing += delegate(object s2, EventArgs e2)
                    {
                        managerConnectEventFull.UpdateFormConnect -= updateFormConnectFull;
                        managerConnectEventFull.UpdateFormConfig -= emptyFullTankFull.UpdateConnect;
                    };
                    break;
                // Same scheme as the full-tank case for emptyTank, with its own view, handler and
                // manager reference so that the two pages never share subscriptions.
                case ConfigurationCellType.SpinnerCalibrC1:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        uint newUint;
                        if (uint.TryParse(newTag, out newUint))
                        {
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.emptyTank = newUint;
                            configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.emptyTank.ToString());
                            return true;
                        }
                        return false;
                    };
                    var emptyFullTankEmpty = new EmptyFullTankView();
                    editEntryPage.Init(deviceLlsParam.emptyTank.ToString(), Xamarin.Forms.Keyboard.Numeric, textPlaceholderColor, string.Empty, configurationCell.NameCell, 
                        string.Empty, deviceLlsParam.rawFreq.ToString(), string.Empty, true, 6, emptyFullTankEmpty, false);

                    ManagerConnectEvent managerConnectEventEmpty = BluetoothService.GetManagerConnectEvent(deviceLls);
                    EventHandler<UpdateConnectEventArgs> updateFormConnectEmpty = delegate (object sender, UpdateConnectEventArgs e)
                    {
                        if (e.IsConnect)
                        {
                            DeviceLlsParam deviceLlsParam = e.DeviceBaseParam as DeviceLlsParam;
                            if (deviceLlsParam != null)
                            {
                                editEntryPage.UpdateValue(deviceLlsParam.rawFreq.ToString());
                                emptyFullTankEmpty.UpdateValue(e.IsConnect, deviceLlsParam);
                            }
                        }
                    };
                    editEntryPage.Appearing += delegate (object s1, EventArgs e1)
                    {
                        managerConnectEventEmpty.UpdateFormConnect += updateFormConnectEmpty;
                        managerConnectEventEmpty.UpdateFormConfig += emptyFullTankEmpty.UpdateConnect;
                    };
                    editEntryPage.Disappearing += delegate (object s2, EventArgs e2)
                    {
                        managerConnectEventEmpty.UpdateFormConnect -= updateFormConnectEmpty;
                        managerConnectEventEmpty.UpdateFormConfig -= emptyFullTankEmpty.UpdateConnect;
                    };
                    break;
                // These three cell types have no editor here; each falls through to the final
                // return null.
                case ConfigurationCellType.SpinnerSpinArrPeakThr:
                    break;
                case ConfigurationCellType.SpinnerSpinArrFtAver:
                    break;
                case ConfigurationCellType.SpinnerArrNetTimeOut:
                    break;
                // Network address stepper bounded 1 to 254; with those bounds the cast to byte
                // keeps the chosen number.
                case ConfigurationCellType.SpinnerNetAddr:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.addr, configurationCell.NameCell, 1, 254, AGResources.StringDescNetworkAddress, true);
                    editStepperPage.changeStepperItem = (int newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.addr = (byte)newTag;
                        configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.addr.ToString());
                    };
                    break;
                // The bounds depend on typeAveraging: 0 gives 1 to 200 with a description, any
                // other value gives 10 to 99 with no description. The 10 to 99 band is the same
                // one the averaging-type callback clamps to.
                case ConfigurationCellType.SpinnerAveragingTime:
                    editStepperPage = new EditStepperPage();
                    if (deviceLlsParam.typeAveraging == 0)
                    {
                        editStepperPage.Init(deviceLlsParam.averagingTime, configurationCell.NameCell, 1, 200, AGResources.StringDescAveragingInterval, true);
                    }
                    else
                    {
                        editStepperPage.Init(deviceLlsParam.averagingTime, configurationCell.NameCell, 10, 99, string.Empty, true);
                    }
                    editStepperPage.changeStepperItem = (int newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.averagingTime = newTag;
                        configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.averagingTime.ToString());
                    };
                    break;
                // Identifier entry with a 7-character limit passed to Init. Text of 1 to 7
                // characters is accepted only when its UTF-8 byte count equals its character
                // count, which holds only for single-byte characters. For example "Tank01" gives 6
                // bytes, copied into a new 7-byte array whose last byte stays zero. Empty text
                // stores seven zero bytes and shows dashes; 8 or more characters, or multi-byte
                // text, return false.
                case ConfigurationCellType.SpinnerArrayBtId:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        if (newTag.Length < 8)
                        {
                            if (newTag.Length > 0)
                            {
                                byte[] arrayBytes = Encoding.UTF8.GetBytes(newTag);
                                if (arrayBytes.Length == newTag.Length)
                                {
                                    deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                    deviceLlsParam.arrayBtId = new byte[7];
                                    Array.Copy(arrayBytes, deviceLlsParam.arrayBtId, arrayBytes.Length);
                                    configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                    return true;
                                }
                            }
                            else
                            {
                                deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                deviceLlsParam.arrayBtId = new byte[7];
                                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, "-------");
                                return true;
                            }
                        }
                        return false;
                    };
                    editEntryPage.Init(deviceLlsParam.GetStringBtId(), Xamarin.Forms.Keyboard.Text, textPlaceholderColor, AGResources.StringIdentifier, configurationCell.NameCell, 
                        string.Empty, string.Empty, AGResources.StringDescIdentifier, false, 7, null, true);
                    break;
                // Check lists receive an option array and the current value to preselect; the
                // chosen item's Tag is cast back to byte and its Name becomes the row text.
                case ConfigurationCellType.SpinnerModeAutoIssue:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayModeAutoIssue, deviceLlsParam.modeAutoIssue, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.modeAutoIssue = (byte)nameCheck.Tag;
                        configurationCellAutomaticDataTransfer = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                case ConfigurationCellType.SpinnerIntervalIssue:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.intervalIssue, configurationCell.NameCell, 1, 120, AGResources.StringDescAutoTransferInverval, true);
                    editStepperPage.changeStepperItem = (int newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.intervalIssue = newTag;
                        configurationCellAutoTransferInterval = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.intervalIssue.ToString());
                    };
                    break;
                // The row shows the numeric baudRate rather than the option name, which is also
                // how Update fills this row.
                case ConfigurationCellType.SpinnerBaudRate:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayBaudRate, (int)deviceLlsParam.baudRate, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.baudRate = (uint)nameCheck.Tag;
                        configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.baudRate.ToString());
                    };
                    break;
                // The options offered depend on CheckFW for 160, while Update always looks the
                // displayed name up in ArrayFormatModbus_1_60.
                case ConfigurationCellType.SpinnerProtocol:
                    editCheckListPage = new EditCheckListPage();
                    var arrayFormatModbus = individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 160) ? TKLSStringConst.ArrayFormatModbus_1_60 : TKLSStringConst.ArrayFormatModbus;
                    editCheckListPage.Init(arrayFormatModbus, deviceLlsParam.protocol, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.protocol = (byte)nameCheck.Tag;
                        configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // PIN must be exactly 4 characters, each a letter or digit. char.IsLetter also
                // accepts letters outside ASCII, so the byte check adds a second filter: "12ä4"
                // has 4 characters but 5 UTF-8 bytes and is rejected. Accepted text is copied into
                // a new 4-byte array.
                case ConfigurationCellType.SpinnerArrayPin:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        if ((newTag.Length == 4) && (newTag.All(c => char.IsDigit(c) || char.IsLetter(c))))
                        {
                            byte[] arrayBytes = Encoding.UTF8.GetBytes(newTag);
                            if ((arrayBytes.Length == newTag.Length) && (arrayBytes.Length == 4))
                            {
                                deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                deviceLlsParam.pin = new byte[4];
                                Array.Copy(arrayBytes, deviceLlsParam.pin, arrayBytes.Length);
                                configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, newTag);
                                return true;
                            }
                        }
                        return false;
                    };
                    editEntryPage.Init(deviceLlsParam.GetStringBtPin(), Xamarin.Forms.Keyboard.Text, textPlaceholderColor, AGResources.StringPIN, configurationCell.NameCell,
                        string.Empty, string.Empty, string.Empty, false, 4, null, true);
                    break;
                // Output signal type, chosen from a fixed list; the Tag is stored as a byte and
                // the option name is shown.
                case ConfigurationCellType.SpinnerOutFreqMode:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayTypeOutputSignal, deviceLlsParam.outFreqMode, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.outFreqMode = (byte)nameCheck.Tag;
                        configurationCellTypeOutputSignal = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Frequency entry: any text parsing as int is stored and marked for writing even
                // outside 100 to 3000. The isValid flag goes to the row and is returned, so 50 is
                // stored, flagged invalid and returns false. Write checks the range again before
                // sending.
                case ConfigurationCellType.SpinnerFullTankFreq:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        if (int.TryParse(newTag, out int val))
                        {
                            bool isValid = (val >= 100) && (val <= 3000);
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.freqFullTank = val;
                            configurationCellFrequencyFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.freqFullTank.ToString(), isValid);
                            return isValid;
                        }
                        return false;
                    };
                    editEntryPage.Init(deviceLlsParam.freqFullTank.ToString(), Xamarin.Forms.Keyboard.Numeric, textPlaceholderColor, string.Empty, configurationCell.NameCell, 
                        string.Empty, string.Empty, AGResources.StringFrequencyRange, false, 4, null, true);
                    break;
                // Empty-tank frequency, handled exactly like the full-tank frequency above, with
                // the same 100 to 3000 band.
                case ConfigurationCellType.SpinnerEmptyTankFreq:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        if (int.TryParse(newTag, out int val))
                        {
                            bool isValid = (val >= 100) && (val <= 3000);
                            deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                            deviceLlsParam.freqEmptyTank = val;
                            configurationCellFrequencyEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.freqEmptyTank.ToString(), isValid);
                            return isValid;
                        }
                        return false;
                    };
                    editEntryPage.Init(deviceLlsParam.freqEmptyTank.ToString(), Xamarin.Forms.Keyboard.Numeric, textPlaceholderColor, string.Empty, configurationCell.NameCell, 
                        string.Empty, string.Empty, AGResources.StringFrequencyRange, false, 4, null, true);
                    break;
                // Readings format list; the Tag becomes outFormat and the option name is shown,
                // matching Update's SearchByTag lookup in the same array.
                case ConfigurationCellType.SpinnerFormat:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.outFormat = (byte)nameCheck.Tag;
                        configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Minimum level stepper over 0 to 65535, the full range of the ushort the value is
                // cast to.
                case ConfigurationCellType.SpinnerRangeOutEmpty:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.rangeOutEmpty, configurationCell.NameCell, 0, 65535, string.Empty, true);
                    editStepperPage.changeStepperItem = (int newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOutEmpty = (ushort)newTag;
                        configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.rangeOutEmpty.ToString());
                    };
                    break;
                // Maximum level uses the same 0 to 65535 range; Write rejects equal minimum and
                // maximum values when the 155 check passes.
                case ConfigurationCellType.SpinnerRangeOutFull:
                    editStepperPage = new EditStepperPage();
                    editStepperPage.Init(deviceLlsParam.rangeOutFull, configurationCell.NameCell, 0, 65535, string.Empty, true);
                    editStepperPage.changeStepperItem = (int newTag) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOutFull = (ushort)newTag;
                        configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, deviceLlsParam.rangeOutFull.ToString());
                    };
                    break;
                // Output range list, reachable only when the range row was added, that is when
                // CheckFW fails for 155 and passes for 136.
                case ConfigurationCellType.SpinnerDiapasonOut:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayRange, deviceLlsParam.rangeOut, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.rangeOut = (byte)nameCheck.Tag;
                        configurationCellRange = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // The boolean is turned into 0 or 1 with Convert.ToInt32 to preselect the list
                // item, and the chosen Tag goes back through Convert.ToBoolean, where any nonzero
                // Tag gives true.
                case ConfigurationCellType.SpinnerOldAdvertising:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayFormatAdvertising, Convert.ToInt32(deviceLlsParam.oldAdvertising), configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.oldAdvertising = Convert.ToBoolean(nameCheck.Tag);
                        configurationCellAdFormat = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // PIN activation follows the same boolean to index mapping against the yes/no
                // list.
                case ConfigurationCellType.SpinnerPinEnabled:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayYesNo, Convert.ToInt32(deviceLlsParam.pinEnabled), configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.pinEnabled = Convert.ToBoolean(nameCheck.Tag);
                        configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                    };
                    break;
                // Changing the averaging type also affects the interval row. Type 0 restores the
                // interval label and leaves the value untouched. Any other type switches the label
                // and clamps averagingTime into 10 to 99, also marking the interval cell for
                // writing. For example, 150 becomes 99 and 4 becomes 10. The interval row is
                // refreshed either way so the new label appears.
                case ConfigurationCellType.SpinnerTypeAveraging:
                    editCheckListPage = new EditCheckListPage();
                    editCheckListPage.Init(TKLSStringConst.ArrayTypeAveraging, deviceLlsParam.typeAveraging, configurationCell.NameCell, string.Empty);
                    editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
                    {
                        deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                        deviceLlsParam.typeAveraging = (byte)nameCheck.Tag;
                        configurationCellAveragingMethod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCell, nameCheck.Name);
                        if (deviceLlsParam.typeAveraging == 0)
                        {
                            configurationCellIntervalAveraging.NameCell = AGResources.StringAveragingInterval;
                        }
                        else
                        {
                            configurationCellIntervalAveraging.NameCell = AGResources.StringWeightFactorPr;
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
                        configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging, deviceLlsParam.averagingTime.ToString());
                    };
                    break;
                // Password entry. CheckValidPassword, given the device serial number, decides
                // first; the text must then encode to exactly 8 UTF-8 bytes. Every rejection calls
                // NeedUpdateRemove, so a bad entry also cancels an earlier accepted one.
                // Exceptions during encoding are swallowed and end in the same removal.
                case ConfigurationCellType.SpinnerPassword:
                    editEntryPage = new EditEntryPage();
                    editEntryPage.changeEntryItem = (string newTag) =>
                    {
                        if (!CheckValidPassword(newTag, deviceLls.SerialNumberLLS))
                        {
                            deviceLlsParam.NeedUpdateRemove(configurationCell.bUpdate);
                            return false;
                        }
                        try
                        {
                            var arrayBytes = Encoding.UTF8.GetBytes(newTag);
                            if (arrayBytes.Length == 8)
                            {
                                deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
                                deviceLlsParam.NewPassArray = arrayBytes;
                                return true;
                            }
                        }
                        catch { }
                        deviceLlsParam.NeedUpdateRemove(configurationCell.bUpdate);
                        return false;
                    };
                    editEntryPage.Init(string.Empty, Xamarin.Forms.Keyboard.Text, textPlaceholderColor, AGResources.StringPassword, configurationCell.NameCell, 
                        string.Empty, string.Empty, AGResources.StringPasswordDesc, false, 8, null, true);
                    break;
            }
            // Check-list, entry and stepper pages are tested in this order; because each case sets
            // only one variable, the order does not change which page is returned.
            if (editCheckListPage != null)
            {
                return editCheckListPage;
            }
            if (editEntryPage != null)
            {
                return editEntryPage;
            }
            if (editStepperPage != null)
            {
                return editStepperPage;
            }
            return null;
        }

        /// <summary>
        /// Метод обновления значений
        /// </summary>
        /// <param name="deviceBaseParam">параметры устройства адаптера ЦПУ</param>
        internal override void Update(DeviceBaseParam deviceBaseParam)
        {
            // The as cast turns any other parameter type into null. In that case no row is
            // refreshed, and Write keeps returning null until a DeviceLlsParam arrives.
            deviceLlsParam = deviceBaseParam as DeviceLlsParam;
            if (deviceLlsParam != null)
            {
                configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFullTank, deviceLlsParam.fullTank.ToString());
                configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellEmptyTank, deviceLlsParam.emptyTank.ToString());
                configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAddr, deviceLlsParam.addr.ToString());
                configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBaudRate, deviceLlsParam.baudRate.ToString());
                // Protocol, format, range, signal and list-based names are shown by looking the
                // stored number up in the matching TKLSStringConst array with SearchByTag, not by
                // printing the number.
                configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellProtocol, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatModbus_1_60, deviceLlsParam.protocol));
                // The averaging-method row exists only while typeAveraging is nonzero. It is
                // inserted directly after the protocol row, and the Contains guard keeps repeated
                // Updates from inserting it twice. When the type is 0 it is removed, and Remove
                // does nothing if the row is already absent.
                if (deviceLlsParam.typeAveraging != 0)
                {
                    if (!listConfigurationCellItem.Contains(configurationCellAveragingMethod))
                    {
                        var indexProtocol = listConfigurationCellItem.IndexOf(configurationCellProtocol) + 1;
                        listConfigurationCellItem.Insert(indexProtocol, configurationCellAveragingMethod);
                    }
                    configurationCellAveragingMethod = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, 
                        configurationCellAveragingMethod, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayTypeAveraging, deviceLlsParam.typeAveraging));
                }
                else
                {
                    listConfigurationCellItem.Remove(configurationCellAveragingMethod);
                }
                // The label is set before UpdateValueCell runs, so the refreshed item carries the
                // label that fits the current averaging type.
                configurationCellIntervalAveraging.NameCell = (deviceLlsParam.typeAveraging == 0) ? AGResources.StringAveragingInterval : AGResources.StringWeightFactorPr;
                configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging, deviceLlsParam.averagingTime.ToString());
                configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFormatIndications, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat));
                // Optional rows are refreshed only if the constructor added them, which depends on
                // the firmware checks.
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
                // The device's own frequencies are passed with validity true, so rows flagged
                // invalid by an earlier edit are shown as valid again after a refresh.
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
                if (listConfigurationCellItem.Contains(configurationCellBtId))
                {
                    var btIdString = deviceLlsParam.GetStringBtId();
                    // An empty identifier string is shown as seven dashes, the same placeholder
                    // the identifier editor uses when cleared.
                    configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, (btIdString.Length > 0) ? btIdString : "-------");
                }
                if (listConfigurationCellItem.Contains(configurationCellPinEnabled))
                {
                    configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPinEnabled, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayYesNo, Convert.ToInt32(deviceLlsParam.pinEnabled)));
                }
                if (listConfigurationCellItem.Contains(configurationCellAdFormat))
                {
                    configurationCellAdFormat = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAdFormat, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatAdvertising, Convert.ToInt32(deviceLlsParam.oldAdvertising)));
                }
                if (listConfigurationCellItem.Contains(configurationCellPin))
                {
                    var btPinString = deviceLlsParam.GetStringBtPin();
                    // An empty PIN string is shown as four dashes, one per PIN character.
                    configurationCellPin = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellPin, (btPinString.Length > 0) ? btPinString : "----");
                }
            }
        }

        /// <summary>
        /// Метод для записи значений в передатчик
        /// </summary>
        internal override DeviceBaseParam Write(IndividualSensorSettings individualSensorSettings)
        {
            // Validates the edited values before handing them back and returns null when nothing
            // has been loaded or any check fails. The checks form an else-if chain, so only the
            // first failure raises an alert: with freqFullTank 50 and freqEmptyTank 50, only the
            // full-tank range message appears. On success the same shared object is returned,
            // carrying every NeedUpdateAdd mark made by the editors.
            if (deviceLlsParam != null)
            {
                bool isValid = true;
                if ((deviceLlsParam.freqFullTank < 100) || (deviceLlsParam.freqFullTank > 3000))
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringInvalidFullTankFrequency, AGResources.StringError);
                    isValid = false;
                }
                else if ((deviceLlsParam.freqEmptyTank < 100) || (deviceLlsParam.freqEmptyTank > 3000))
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringInvalidEmptyTankFrequency, AGResources.StringError);
                    isValid = false;
                }
                else if (deviceLlsParam.freqFullTank == deviceLlsParam.freqEmptyTank)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringEmptyTankFrequencyCantBeEqual, AGResources.StringError);
                    isValid = false;
                }
                else if (deviceLlsParam.emptyTank == deviceLlsParam.fullTank)
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorretEmptyFullTankCalibration, AGResources.StringError);
                    isValid = false;
                }
                else if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 155) && (deviceLlsParam.rangeOutEmpty == deviceLlsParam.rangeOutFull))
                {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringMaximumMinimumLevelsError, AGResources.StringError);
                    isValid = false;
                }

                // Any alert above leaves isValid false, and the method falls through to return
                // null.
                if (isValid)
                {
                    return deviceLlsParam;
                }
            }
            return null;
        }
    }
}
