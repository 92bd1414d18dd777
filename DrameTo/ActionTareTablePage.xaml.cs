/*
 * Lets the user move a calibration table of TarePoint rows between a Bluetooth sensor, text files
 * in local storage and email, from a page whose buttons get their handlers in the constructor.
 * Init must be called before any button is used: it supplies the device, its settings and the
 * table to write, and subscribes to the device's connection events. Sensor transfers are driven by
 * replies: each reply handled by UpdateTareTableDevice sends the request for the next segment,
 * until the whole table is read or written. File work runs on background tasks whose results
 * return through continuations on the UI scheduler captured in the constructor. Dispose removes
 * the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Messaging;
using XamarinLibrary.Dependency;
using Acr.UserDialogs;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Events;
using DrameTo.Classes;
using DrameTo.Resource;
using TklsConsts;
using XamarinLibraryTkls.Devices;
using XamarinLibrary;
using DrameTo.Dependency;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using XamarinLibraryTkls.ClassesSender;

namespace DrameTo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionTareTablePage : BaseContentPage
    {
        /// <summary>
        /// Table received from the sensor or loaded from a file; sized from the point count the
        /// sensor reports, filled segment by segment, and set to null after a failed read or when
        /// the connection drops.
        /// </summary>
        internal TarePoint[] readTareTable;
        /// <summary>
        /// Header keys for vehicle details; SaveTareTable writes them as key-value lines before the
        /// points, and ReadFileTareTable skips any line starting with one of them.
        /// </summary>
        private const string VEHICLE_MODEL = "[MODEL]=";
        private const string VEHICLE_NUMBER = "[NUMBER]=";
        private const string VEHICLE_TANK = "[TANK]=";
        private const string VEHICLE_COMMENTS = "[COMMENTS]=";

        /// <summary>
        /// Table given by Init that is sent to the sensor, saved to a file or emailed; a write to
        /// the sensor needs at least two and at most MAX_COUNT_POINTS_TARE_TABLE_DEVICE points.
        /// </summary>
        private TarePoint[] writeTareTable = null;

        /// <summary>
        /// Points per write request; with 1, a table of N points takes N request and reply rounds.
        /// </summary>
        private const int SIZE_SEGMENT = 1;
        private const int MAX_COUNT_POINTS_TARE_TABLE_DEVICE = 100;

        /// <summary>
        /// Platform service used to build the email message and to clear the old table folder
        /// before listing files.
        /// </summary>
        private IBasePlatformTkls iBasePlatformTkls = DependencyService.Get<IBasePlatformTkls>();

        public ActionTareTablePage() {
            InitializeComponent();
            bReadWithTkls.TextButton = AGResources.StringReadCalibrationTableFromSensor.ToUpper();
            bWriteToTkls.TextButton = AGResources.StringSaveCalibrationTableToSensor.ToUpper();
            bWriteToFile.TextButton = AGResources.StringSaveCalibrationTableToFile.ToUpper();
            bReadWithFile.TextButton = AGResources.StringLoadCalibrationTableFromFile.ToUpper();
            bWriteToMail.TextButton = AGResources.StringSendCalibrationTableToEmail.ToUpper();

            // Captured on the thread that builds the page, so continuations of the background file
            // tasks run on the UI context and may show dialogs and navigate.
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // Prompts for an address prefilled with the last one used, stores the entered address,
            // saves the table to a file and passes the saved file's path, returned in the save
            // result's Message, to the platform email builder.
            this.bWriteToMail.callback = () => {
                var emailMessenger = CrossMessaging.Current.EmailMessenger;
                if(emailMessenger.CanSendEmail) {
                    if(writeTareTable != null && writeTareTable.Length > 0) {
                        ManagerUserDialogs.GetPromptConfigPassword(AGResources.StringEnterEmail, AGResources.StringSend, AGResources.StringCancel, SettingsClass.GetEMailTareTable(), InputType.Email, int.MaxValue, (promptResult) => {
                            if(promptResult.Ok) {
                                SettingsClass.SaveEMailTareTable(promptResult.Text);

                                var typeCalibrationTable = writeTareTable[0].typeValueTableTare;
                                // Name is the current date, the device's NameLLS and a suffix
                                // taken from the first point's type; ReadFileTareTable later
                                // recovers the value type from that suffix. A second save for the
                                // same device and type on the same day overwrites the earlier
                                // file.
                                var NameFile = DateTime.Now.ToString("yyyy.MM.dd") + "_" + _deviceBle.NameLLS + (typeCalibrationTable == TypeValueTableTare.ADC ? "_ADC.txt" : "_FRQ.txt");

                                SaveTareTable(NameFile, writeTareTable, _individualSensorSettings).ContinueWith((resSave) => {
                                    var result = resSave.Result;
                                    if(!result.IsError) {
                                        try {
                                            // Exceptions from building or sending the message are
                                            // shown and logged here, inside the continuation.
                                            emailMessenger.SendEmail(iBasePlatformTkls.SendEmail(promptResult.Text, AGResources.StringCalibrationTable, result.Message, String.Empty));
                                        } catch(Exception exception) {
                                            ManagerUserDialogs.UserDialogsInstanceAlert(exception.Message, AGResources.StringError);
                                            App.LoggingService.Error("SendEmail: " + exception.Message);
                                        }
                                    } else {
                                        ManagerUserDialogs.UserDialogsInstanceAlert(result.Message, AGResources.StringError);
                                        App.LoggingService.Error("SaveTareTable: " + result.Message);
                                    }
                                }, taskScheduler);
                            }
                        });
                    } else {
                        System.Diagnostics.Debug.WriteLine("ManagerUserDialogs");
                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorrectCalibrationTable);
                    }
                } else {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringNotSupported);
                }
            };

            // Same file naming and save as the email handler, but only reports success or the
            // error message.
            this.bWriteToFile.callback = () => {
                if(writeTareTable != null && writeTareTable.Length > 0) {
                    var typeCalibrationTable = writeTareTable[0].typeValueTableTare;
                    var NameFile = DateTime.Now.ToString("yyyy.MM.dd") + "_" + _deviceBle.NameLLS + (typeCalibrationTable == TypeValueTableTare.ADC ? "_ADC.txt" : "_FRQ.txt");

                    SaveTareTable(NameFile, writeTareTable, _individualSensorSettings).ContinueWith((resSave) => {
                        var result = resSave.Result;
                        if(result.IsError) {
                            ManagerUserDialogs.UserDialogsInstanceAlert(result.Message, AGResources.StringError);
                            App.LoggingService.Error("SaveTareTable: " + result.Message);
                        } else {
                            ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringCalibrationTableSavedSuccessfully);
                        }
                    }, taskScheduler);
                } else {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorrectCalibrationTable);
                }
            };

            // Lists stored files, shows them in a popup by Name, then parses the chosen file; on
            // success the loaded table replaces readTareTable and the page is popped once the
            // alert is dismissed.
            this.bReadWithFile.callback = () => {
                ReadListTareTable().ContinueWith((resReadList) => {
                    var result = resReadList.Result;
                    if(result.IsError) {
                        ManagerUserDialogs.UserDialogsInstanceAlert(result.Message, AGResources.StringError);
                    } else {
                        if(result.iListFiles != null && result.iListFiles.Count > 0) {
                            var popupList = new SelectPopupList<DataFile>(AGResources.StringListCalibrationTables, Color.Black, result.iListFiles, "Name", AGResources.StringCancel, null);
                            popupList.resultItemSelect = (dataFile) => {
                                ReadFileTareTable(dataFile.Path).ContinueWith((resReadFile) => {
                                    var resultReadFile = resReadFile.Result;
                                    if(resultReadFile.IsError) {
                                        ManagerUserDialogs.UserDialogsInstanceAlert(resultReadFile.Message, AGResources.StringError);
                                    } else {
                                        readTareTable = resultReadFile.array;
                                        // A file holds the values of its own type only, so the manual
                                        // calibration takes that type and shows them, not zeros.
                                        var manualTareParam = SettingsClass.GetManualTareParam();
                                        // An empty file keeps the type already stored.
                                        manualTareParam.typeValueTableTare = readTareTable.Length > 0 ? readTareTable[0].typeValueTableTare : manualTareParam.typeValueTableTare;
                                        SettingsClass.SaveManualTareParam(manualTareParam);
                                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringCalibrationTableReadSuccessfully, string.Empty, () => {
                                            this.Navigation.PopAsync();
                                        });
                                    }
                                }, taskScheduler);
                            };
                            this.Navigation.PushPopupAsync(popupList);
                        } else {
                            ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringFilesNotFound);
                        }
                    }
                }, taskScheduler);
            };

            this.bReadWithTkls.callback = () => {
                // Both sensor actions require firmware that passes either of these checks;
                // otherwise only an alert is shown.
                if(_individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 152) || _individualSensorSettings.CheckFW(TypePrefixFw.AGLS, TypePrefixFw.LSWL)) {
                    vwLoading.SetActivityIndicator(AGResources.StringUpdate);
                    vwLoading.IsVisible = true;
                    // Only the point count is requested here; UpdateTareTableDevice sizes the
                    // table and requests the points when the count arrives. The overlay stays
                    // visible until the last segment or an error reply.
                    BluetoothService.ReadCountTareTableDevice(_deviceBle);
                } else {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringNotSupportedCurrentFirmware, AGResources.StringError);
                }
            };

            this.bWriteToTkls.callback = () => {
                if(_individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 152) || _individualSensorSettings.CheckFW(TypePrefixFw.AGLS, TypePrefixFw.LSWL)) {
                    // Tables with fewer than two points are rejected before anything is sent to
                    // the sensor.
                    if(writeTareTable != null && writeTareTable.Length > 1) {
                        if(writeTareTable.Length > MAX_COUNT_POINTS_TARE_TABLE_DEVICE) {
                            ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.String100PointsCannotWritten, AGResources.StringError);
                        } else {
                            vwLoading.SetActivityIndicator(AGResources.StringUpdate);
                            vwLoading.IsVisible = true;
                            // Sends the first segment from point 0; since the table has more than
                            // one point here, the length is always SIZE_SEGMENT. Each reply then
                            // triggers the next segment in UpdateTareTableDevice.
                            BluetoothService.WriteTareTableDevice(_deviceBle, _individualSensorSettings.password, writeTareTable, 0, writeTareTable.Length > SIZE_SEGMENT ? SIZE_SEGMENT : (uint)writeTareTable.Length);
                        }
                    } else {
                        ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorrectCalibrationTable, AGResources.StringError);
                    }
                } else {
                    ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringNotSupportedCurrentFirmware, AGResources.StringError);
                }
            };
        }

        /// <summary>
        /// Must run before the buttons are used, since their callbacks read the device, settings
        /// and table set here. The two flags only show or hide the load buttons. If no
        /// connect-event manager exists for the device, no sensor replies or connection changes are
        /// handled by this page.
        /// </summary>
        internal void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings, TarePoint[] writeTareTable, bool IsReadWithFile, bool IsReadWithTkls) {
            _deviceBle = deviceBle;
            _individualSensorSettings = individualSensorSettings;
            this.writeTareTable = writeTareTable;

            bReadWithFile.IsVisible = IsReadWithFile;
            bReadWithTkls.IsVisible = IsReadWithTkls;

            var managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceBle);
            if(managerConnectEvent != null) {
                managerConnectEvent.UpdateTareTableDevice += UpdateTareTableDevice;
                managerConnectEvent.UpdateFormConfig += UpdateConfigForm;
            }
        }

        /// <summary>
        /// Advances a read or write by one segment per reply. Mode 248 marks a reply to a read; any
        /// other mode is handled as a write reply. Replies arriving while disconnected are ignored.
        /// </summary>
        void UpdateTareTableDevice(object sender, UpdateTareTableDeviceEventArgs e) {
          
            if(_isConnect) {
                TareTableDeviceResult tareTableDevice = e.TareTableDevice;
                if(tareTableDevice.eLoaderCmd == ELoaderCmd.lcOk) {
                    if(tareTableDevice.modeReadWrite == 248) {
                        // First reply of a read carries only the count: points are requested from
                        // 0 and the table is sized from that count.
                        if(tareTableDevice.readCountTareTable) {
                            BluetoothService.ReadTareTableDevice(_deviceBle, 0);
                            readTareTable = new TarePoint[tareTableDevice.countPoint];
                        } else {
                            uint start = tareTableDevice.startPoint;
                            // Each segment is copied at its own startPoint, and the next request
                            // starts right after it. Example: for 5 points returned two at a time,
                            // copies at 0, 2 and 4 move start to 2, 4 and 5, and 5 equals the
                            // length, which ends the read.
                            Array.Copy(tareTableDevice.arrayPoint, 0, readTareTable, start, tareTableDevice.arrayPoint.Length);
                            start += (uint)tareTableDevice.arrayPoint.Length;
                            if(readTareTable.Length == start) {
                                ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringCalibrationTableReadSuccessfully, string.Empty, () => {
                                    this.Navigation.PopAsync();
                                });
                                vwLoading.IsVisible = false;
                            } else {
                                BluetoothService.ReadTareTableDevice(_deviceBle, start);
                            }
                        }
                    } else {
                        // The reply's start plus count gives where the written segment ended.
                        // Example: a 3-point table written one point per request gives ends 1, 2
                        // and 3; at 1 and 2 the next point is sent, at 3 the write is reported
                        // saved.
                        uint end = tareTableDevice.startPoint + tareTableDevice.countPoint;
                        if(writeTareTable.Length == end) {
                            ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringCalibrationTableSavedSuccessfully);
                            vwLoading.IsVisible = false;
                        } else {
                            // Remaining points, capped at SIZE_SEGMENT for the next request.
                            uint lenght = (uint)writeTareTable.Length - end;
                            lenght = lenght > SIZE_SEGMENT ? SIZE_SEGMENT : lenght;
                            BluetoothService.WriteTareTableDevice(_deviceBle, _individualSensorSettings.password, writeTareTable, end, lenght);                            
                        }
                    }
                } else {
                    // On any result other than lcOk the transfer stops: the result name is shown,
                    // the mode is logged in hex, and a partly read table is discarded; the table
                    // to write is kept.
                    ManagerUserDialogs.UserDialogsInstanceAlert(tareTableDevice.eLoaderCmd.ToString(), AGResources.StringError);      
                    App.LoggingService.Error($"tareTableDevice.eLoaderCmd [{tareTableDevice.modeReadWrite:X}]: {tareTableDevice.eLoaderCmd.ToString()}");
                    if(tareTableDevice.modeReadWrite == 248)
                        this.readTareTable = null;
                    vwLoading.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Sets the connection state that UpdateTareTableDevice checks. On loss, the overlay shows
        /// a connecting message and any read table is dropped, so a half-finished read is not kept
        /// across a reconnect.
        /// </summary>
        private void UpdateConfigForm(object sender, UpdateConnectEventArgs e) {
            _isConnect = e.IsConnect;
            if(_isConnect) {
                vwLoading.IsVisible = false;
            } else {
                vwLoading.SetActivityIndicator(AGResources.StringConnectToTKLS);
                vwLoading.IsVisible = true;
                readTareTable = null;
            }
        }

        /// <summary>
        /// Writes the table to a text file under LocalStoragePath/TKLSTool/CalibrationTables on a
        /// background task, creating the folder if needed. On success Message holds the full file
        /// path; any exception becomes IsError with its message.
        /// </summary>
        private Task<ResultTareSave> SaveTareTable(string NameFile, TarePoint[] table, IndividualSensorSettings individual) {
            return Task<ResultTareSave>.Factory.StartNew(() => {
                try {
                    string pathCalibrationTables = DependencyService.Get<IManagerFileSystem>().LocalStoragePath;
                    pathCalibrationTables = Path.Combine(pathCalibrationTables, "TKLSTool", "CalibrationTables");
                    if(!Directory.Exists(pathCalibrationTables))
                        Directory.CreateDirectory(pathCalibrationTables);
                    var fullPathFile = Path.Combine(pathCalibrationTables, NameFile);

                    // Header lines hold only non-empty vehicle fields, in the order model, number,
                    // tank, comments; a newline goes before a line only when text already precedes
                    // it, so the file has no leading or trailing empty line.
                    String textFile = String.Empty;
                    if(!String.IsNullOrEmpty(individual.vehicleModel))
                        textFile += VEHICLE_MODEL + individual.vehicleModel;
                    if(!String.IsNullOrEmpty(individual.vehicleNumber)) {
                        if(String.IsNullOrEmpty(textFile))
                            textFile += VEHICLE_NUMBER + individual.vehicleNumber;
                        else
                            textFile += Environment.NewLine + VEHICLE_NUMBER + individual.vehicleNumber;
                    }
                    if(!String.IsNullOrEmpty(individual.tank)) {
                        if(String.IsNullOrEmpty(textFile))
                            textFile += VEHICLE_TANK + individual.tank;
                        else
                            textFile += Environment.NewLine + VEHICLE_TANK + individual.tank;
                    }
                    if(!String.IsNullOrEmpty(individual.comments)) {
                        if(String.IsNullOrEmpty(textFile))
                            textFile += VEHICLE_COMMENTS + individual.comments;
                        else
                            textFile += Environment.NewLine + VEHICLE_COMMENTS + individual.comments;
                    }

                    // Each point is written through its string form, one per line;
                    // ReadFileTareTable expects each such line to hold litres and a second value
                    // separated by a tab.
                    for(int i = 0; i < table.Length; i++) {
                        if(String.IsNullOrEmpty(textFile))
                            textFile += table[i];
                        else
                            textFile += Environment.NewLine + table[i];
                    }
                    File.WriteAllText(fullPathFile, textFile);
                    return new ResultTareSave { IsError = false, Message = fullPathFile };
                } catch(Exception ex) {
                    return new ResultTareSave { IsError = true, Message = ex.Message };
                }
            });
        }

        /// <summary>
        /// Result of a file task: IsError with the exception text in Message, or success with a
        /// task-specific Message.
        /// </summary>
        private class ResultTareSave {
            internal bool IsError = false;
            internal string Message;
        }

        /// <summary>
        /// Adds the found files; on success Message is the folder path.
        /// </summary>
        private class ResultListTare : ResultTareSave {
            internal IList<DataFile> iListFiles;
        }

        /// <summary>
        /// Lists every file in the calibration folder without filtering by name, creating the
        /// folder first so a missing one yields an empty list rather than an exception.
        /// </summary>
        private Task<ResultListTare> ReadListTareTable() {
            return Task<ResultListTare>.Factory.StartNew(() => {
                try {
                    iBasePlatformTkls.RemoveOldRepositoryTareTable();// удаление таблиц тарировок в старом каталоге

                    string pathCalibrationTables = DependencyService.Get<IManagerFileSystem>().LocalStoragePath;
                    pathCalibrationTables = Path.Combine(pathCalibrationTables, "TKLSTool", "CalibrationTables");
                    if(!Directory.Exists(pathCalibrationTables))
                        Directory.CreateDirectory(pathCalibrationTables);
                    string[] arrayFullName = Directory.GetFiles(pathCalibrationTables);
                    List<DataFile> iListFiles;
                    if(arrayFullName != null && arrayFullName.Length > 0) {
                        iListFiles = new List<DataFile>(arrayFullName.Length);
                        for(int i = 0; i < arrayFullName.Length; i++)
                            iListFiles.Add(new DataFile(arrayFullName[i]));
                    } else {
                        iListFiles = new List<DataFile>();
                    }
                    return new ResultListTare { IsError = false, Message = pathCalibrationTables, iListFiles = iListFiles };
                } catch(Exception ex) {
                    return new ResultListTare { IsError = true, Message = ex.Message };
                }
            });
        }

        /// <summary>
        /// Adds the parsed points; on success Message is left null.
        /// </summary>
        private class ResultFileTare : ResultTareSave {
            internal TarePoint[] array;
        }

        /// <summary>
        /// Parses a saved table on a background task. The value type comes from the file name:
        /// names containing _frq in any letter case give FRQ, all others ADC.
        /// </summary>
        private Task<ResultFileTare> ReadFileTareTable(string fullFilePath) {
            return Task<ResultFileTare>.Factory.StartNew(() => {
                try {
                    TypeValueTableTare typeCalibrationTable = Path.GetFileName(fullFilePath).ToLower().Contains("_frq") ? TypeValueTableTare.FRQ : TypeValueTableTare.ADC;
                    // Line endings are normalized to the platform newline before splitting. Empty
                    // lines, such as the one after a trailing newline, are skipped.
                    String[] lines = File.ReadAllText(fullFilePath).Replace(Environment.NewLine, "\n").Split('\n');
                    List<TarePoint> list = new List<TarePoint>(lines.Length);
                    for(int i = 0; i < lines.Length; i++) {
                        String line = lines[i].Trim();
                        if(line.StartsWith(VEHICLE_MODEL) || line.StartsWith(VEHICLE_NUMBER) || line.StartsWith(VEHICLE_TANK) || line.StartsWith(VEHICLE_COMMENTS))
                            System.Diagnostics.Debug.WriteLine("пропуск информации об машине");
                        else if(line.Length > 0) {
                            // Column 0 is litres, column 1 the frequency or the raw value
                            // depending on type; a line without a tab or with an unparsable number
                            // throws, and the whole file is reported as an error. float.Parse uses
                            // the current culture's decimal separator.
                            string[] val = line.Split('\t');
                            TarePoint point = new TarePoint();
                            // Points are numbered by their order among data lines, skipping header
                            // and empty lines; the byte cast wraps after 255.
                            point.number = (byte)list.Count;
                            point.litrs = float.Parse(val[0]);
                            if(typeCalibrationTable == TypeValueTableTare.FRQ) {
                                point.freq = ushort.Parse(val[1]);
                            } else {
                                point.parrets = ushort.Parse(val[1]);
                            }
                            point.typeValueTableTare = typeCalibrationTable;
                            list.Add(point);
                        }
                    }
                    return new ResultFileTare { array = list.ToArray() };
                } catch(Exception ex) {
                    return new ResultFileTare { IsError = true, Message = ex.Message };
                }
            });
        }       

        /// <summary>
        /// The flag makes repeated calls unsubscribe only once.
        /// </summary>
        override public void Dispose() {
            if(!_disposable) {
                _disposable = true;
                var managerConnectEvent = BluetoothService.GetManagerConnectEvent(_deviceBle);
                if(managerConnectEvent != null) {
                    managerConnectEvent.UpdateTareTableDevice -= UpdateTareTableDevice;
                    managerConnectEvent.UpdateFormConfig -= UpdateConfigForm;
                }
            }
        }

        /// <summary>
        /// Item shown in the file popup, which displays Name; Path is passed to ReadFileTareTable.
        /// </summary>
        public class DataFile {
            internal DataFile(string path) {
                this.Path = path;
                this.Name = System.IO.Path.GetFileName(path);
            }
            public string Path { get; private set; }
            public string Name { get; private set; }
        }
    }
}
