/*
 * Shows a level sensor's parameters as a sectioned list of cells, opens an editor page for a
 * tapped cell, and checks the edited values before handing them back for writing. The constructor
 * fills the inherited listConfigurationCellItem once. Update stores the incoming DeviceLlsParam
 * and refreshes each cell's text from it. ItemTapped builds an editor whose callback changes that
 * same stored object, marks the parameter with NeedUpdateAdd, and swaps the refreshed cell into
 * the list. Update must run before ItemTapped, because the editor callbacks and Init calls use
 * deviceLlsParam without a null check. Write returns that object only when two consistency rules
 * pass.
 */
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using XamarinLibraryTklsPages;
using TklsConsts;
using DrameTo.Resource;
using DrameTo.MyElements;

namespace DrameTo.ViewModels
{
	/// <summary>
	/// Fills the base class's cell list and implements its three overrides (ItemTapped, Update,
	/// Write) for parameters that arrive as DeviceLlsParam.
	/// </summary>
	internal class LSWLConfiguration : LsConfigurationBase
	{
		#region Реализация абстрактных свойств
		/// <summary>
		/// Holds the values shown and edited on this screen. It stays null until Update receives a
		/// DeviceLlsParam. Update assigns it with "as", so any other parameter type sets it back to
		/// null, and Write then returns null.
		/// </summary>
		private DeviceLlsParam deviceLlsParam;
		/// <summary>
		/// Each value cell gets a title, a placeholder text, an update id and a cell type;
		/// ItemTapped switches on that type. The update id is later passed to NeedUpdateAdd. Every
		/// later UpdateValueCell result is stored back into the field, so the field keeps pointing
		/// at the item that is currently in the list.
		/// </summary>
		private ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem
																  (AGResources.StringFullTank, 
																   "0", 
																   (byte)ParametersDevice.FullTank, 
																   ConfigurationCellType.CellWagLlsFullTank);
		private ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem
																	(AGResources.StringEmptyTank,
																	 "0",
																	 (byte)ParametersDevice.EmptyTank,
																	 ConfigurationCellType.CellWagLlsEmptyTank);
		private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem
															  (AGResources.StringIdentifier,
															   "-------",
															   (byte)ParametersDevice.BtId,
															   ConfigurationCellType.CellWLlsBtId);
		private ConfigurationCellItem configurationCellIntervalAveraging =
																	new ConfigurationCellItem
																	(AGResources.StringAveragingInterval,
																	 "0",
																	 (byte)ParametersDevice.AveragingTime,
																	 ConfigurationCellType.CellWLlsIntervalAveraging);
		private ConfigurationCellItem configurationCellFormatIndications =
																	new ConfigurationCellItem
																	(AGResources.StringReadingsFormat,
																	 "0",
																	 (byte)ParametersDevice.OutFormat,
																	 ConfigurationCellType.CellWLlsFormatIndications);
		private ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem
																	 (AGResources.StringMinLevel,
																	  "0",
																	  (byte)ParametersDevice.RangeOutEmpty,
																	  ConfigurationCellType.CellLlsMinLevel);
		private ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem
																	 (AGResources.StringMaxLevel,
																	  "0",
																	  (byte)ParametersDevice.RangeOutEmpty,
																	  ConfigurationCellType.CellLlsMaxLevel);
		private ConfigurationCellItem configurationCellPinEnabled = new ConfigurationCellItem
																	 (AGResources.StringPINActivation,
																	  "0",
																	  (byte)ParametersDevice.PinEnabled,
																	  ConfigurationCellType.CellWLlsPinEnabled);
		private ConfigurationCellItem configurationCellPin = new ConfigurationCellItem
																(AGResources.StringPIN,
																 "0",
																 (byte)ParametersDevice.Pin,
																 ConfigurationCellType.CellWLlsPin);
		/// <summary>
		/// Unlike the other cells, this one takes its update id from a DeviceLlsParam constant
		/// rather than from the ParametersDevice enum.
		/// </summary>
		private ConfigurationCellItem configurationAccActivate = new ConfigurationCellItem
																	(AGResources.StringAccActivate,
																	 "0",
																	 DeviceLlsParam.PARAM_ACC_ACTIVATE,
																	 ConfigurationCellType.CellAccActivate);
		/// <summary>
		/// Starts empty, and Update never refreshes it, so the screen never shows the device's
		/// current password; only a newly entered one is sent.
		/// </summary>
		private ConfigurationCellItem configurationCellPassword = new ConfigurationCellItem
																  (AGResources.StringPassword,
																   string.Empty,
																   (byte)ParametersDevice.Password,
																   ConfigurationCellType.CellWLlsPass);

		/// <summary>
		/// The order of the Add calls is the order shown on screen. Each upper-cased
		/// single-argument item heads a section: calibration, general settings, monitor settings,
		/// inclinometer, protection. The same field instances are added so that UpdateValueCell can
		/// later find and replace them in the list.
		/// </summary>
		internal LSWLConfiguration(IndividualSensorSettings individualSensorSettings) : 
																	base(individualSensorSettings)
		{
			listConfigurationCellItem.Add(new ConfigurationCellItem
										  (AGResources.StringCalibration.ToUpper()));
			listConfigurationCellItem.Add(configurationCellFullTank);
			listConfigurationCellItem.Add(configurationCellEmptyTank);

			listConfigurationCellItem.Add(new ConfigurationCellItem
										   (AGResources.StringGeneralSettings.ToUpper()));
			listConfigurationCellItem.Add(configurationCellBtId);
			listConfigurationCellItem.Add(configurationCellIntervalAveraging);
			listConfigurationCellItem.Add(configurationCellFormatIndications);
			listConfigurationCellItem.Add(configurationCellMinLevel);
			listConfigurationCellItem.Add(configurationCellMaxLevel);

			listConfigurationCellItem.Add(new ConfigurationCellItem
											 (AGResources.StringTKLSMonitorSettings.ToUpper()));
			listConfigurationCellItem.Add(configurationCellPinEnabled);
			listConfigurationCellItem.Add(configurationCellPin);

			listConfigurationCellItem.Add(new ConfigurationCellItem
										  (AGResources.StringInclinometer.ToUpper()));
			listConfigurationCellItem.Add(configurationAccActivate);

			listConfigurationCellItem.Add(new ConfigurationCellItem
										  (AGResources.StringProtection.ToUpper()));
			listConfigurationCellItem.Add(configurationCellPassword);
		}
		/// <summary>
		/// Builds at most one editor page and returns it, or null for header cells and any type the
		/// switch does not handle. Each callback captures configurationCell and writes into the
		/// deviceLlsParam field as it is when the user confirms. Each accepting callback calls
		/// NeedUpdateAdd before assigning, so the parameter is marked for writing.
		/// </summary>
		internal override BaseEditPage ItemTapped(ConfigurationCellItem configurationCell, 
												   BaseDeviceBle deviceLls, 
												   IndividualSensorSettings individualSensorSettings)
		{
			// Placeholder colour read from the application's resource dictionary by key and cast
			// to Color.
			Color colorTextPlaceholder = (Color)Application.Current.Resources["TextPlaceholderColor"];

			EditCheckListPage editCheckListPage = null;
			EditEntryPage editEntryPage = null;
			EditStepperPage editStepperPage = null;

			switch (configurationCell.configurationCellType)
			{
				#region Ёмкость заполненного резервуара
				case ConfigurationCellType.CellWagLlsFullTank:
				{
					editEntryPage = new EditEntryPage();
					// Returns true to accept the text. UInt32.TryParse rejects empty text, signs
					// and letters, and values over 4294967295. For example, "1200" sets fullTank
					// to 1200, while "-5" or "12.5" is refused and nothing changes.
					editEntryPage.changeEntryItem = (string newTag) =>
													{
														uint newUint;

														if (UInt32.TryParse(newTag, out newUint))
														{
															deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
															deviceLlsParam.fullTank = newUint;
															configurationCellFullTank = ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			deviceLlsParam.fullTank.ToString());
															return true;
														}
														return false;
													};
					// Passed to Init as extra content. Its second-to-last text argument is the
					// stored rawFreq, which the connection handler below keeps refreshing while
					// the page is open.
					EmptyFullTankView emptyFullTankView = new EmptyFullTankView();
					editEntryPage.Init(deviceLlsParam.fullTank.ToString(),
									   Keyboard.Numeric,
									   colorTextPlaceholder,
									   string.Empty,
									   configurationCell.NameCell,
									   string.Empty,
									   deviceLlsParam.rawFreq.ToString(),
									   string.Empty,
									   true,
									   6,
									   emptyFullTankView,
									   false);

					ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceLls);
					// The pattern variable shadows the field, so this handler shows the rawFreq
					// from the live connection packet and does not touch the stored parameters.
					// Packets without a connection, or with another parameter type, are ignored.
					EventHandler<UpdateConnectEventArgs> updateFormConnect = (sender, e) =>
						{
							if (e.IsConnect)
							{
								if (e.DeviceBaseParam is DeviceLlsParam deviceLlsParam)
								{
									editEntryPage.UpdateValue(deviceLlsParam.rawFreq.ToString());
									emptyFullTankView.UpdateValue(e.IsConnect, deviceLlsParam);
								}
							}
						};
					// Handlers are attached on Appearing and detached on Disappearing, so they
					// live only while the page is visible. Removal works because it uses the same
					// updateFormConnect instance. For the view, a method-group delegate with the
					// same target and method compares equal.
					editEntryPage.Appearing += (s1, e1) =>
											   {
												   managerConnectEvent.UpdateFormConnect += updateFormConnect;
												   managerConnectEvent.UpdateFormConfig += emptyFullTankView.UpdateConnect;
											   };
					editEntryPage.Disappearing += (s2, e2) =>
												  {
													  managerConnectEvent.UpdateFormConnect -= updateFormConnect;
													  managerConnectEvent.UpdateFormConfig -= emptyFullTankView.UpdateConnect;
												  };
				}
				break;
				#endregion
				#region Емкость пустого резервуара
				// Same flow as the full-tank case, except that edits go to emptyTank and its cell.
				case ConfigurationCellType.CellWagLlsEmptyTank:
				{
					editEntryPage = new EditEntryPage();
					editEntryPage.changeEntryItem = (string newTag) =>
													{
														uint newUint;

														if (UInt32.TryParse(newTag, out newUint))
														{
															deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
															deviceLlsParam.emptyTank = newUint;
															configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			deviceLlsParam.emptyTank.ToString());
															return true;
														}
														return false;
													};
					EmptyFullTankView emptyFullTankView = new EmptyFullTankView();
					editEntryPage.Init(deviceLlsParam.emptyTank.ToString(),
									   Keyboard.Numeric,
									   colorTextPlaceholder,
									   string.Empty,
									   configurationCell.NameCell,
									   string.Empty,
									   deviceLlsParam.rawFreq.ToString(),
									   string.Empty,
									   true,
									   6,
									   emptyFullTankView,
									   false);

					ManagerConnectEvent managerConnectEvent = BluetoothService.GetManagerConnectEvent(deviceLls);
					EventHandler<UpdateConnectEventArgs> updateFormConnect = (sender, e) =>
						{
							if (e.IsConnect)
							{
								if (e.DeviceBaseParam is DeviceLlsParam deviceLlsParam)
								{
									editEntryPage.UpdateValue(deviceLlsParam.rawFreq.ToString());
									emptyFullTankView.UpdateValue(e.IsConnect, deviceLlsParam);
								}
							}
						};
					editEntryPage.Appearing += (s1, e1) =>
											   {
												   managerConnectEvent.UpdateFormConnect += updateFormConnect;
												   managerConnectEvent.UpdateFormConfig += emptyFullTankView.UpdateConnect;
											   };
					editEntryPage.Disappearing += (s2, e2) =>
												  {
													  managerConnectEvent.UpdateFormConnect -= updateFormConnect;
													  managerConnectEvent.UpdateFormConfig -= emptyFullTankView.UpdateConnect;
												  };
				}
				break;
				#endregion
				#region Bt - id
				case ConfigurationCellType.CellWLlsBtId:
				{
					editEntryPage = new EditEntryPage();
					// Accepts 0 to 7 characters. A non-empty value must have a UTF-8 byte count
					// equal to its length, which holds only when every character is ASCII. The
					// bytes go into a fresh zero-padded 7-byte array, so "AB12" becomes 41 42 31
					// 32 00 00 00. Empty text clears the id to seven zeros and shows "-------".
					// Eight or more characters are refused.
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
																	configurationCellBtId =
																		ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			newTag);

																	return true;
																}
															}
															else
															{
																deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																deviceLlsParam.arrayBtId = new byte[7];
																configurationCellBtId =
																	ConfigurationCellItem.UpdateValueCell
																	   (listConfigurationCellItem,
																		configurationCell,
																		"-------");
																return true;
															}
														}
														return false;
													};

					// The limit passed to Init is 7, the same size as the arrayBtId buffer.
					editEntryPage.Init(deviceLlsParam.GetStringBtId(),
									   Keyboard.Text,
									   colorTextPlaceholder,
									   AGResources.StringIdentifier,
									   configurationCell.NameCell, 
									   string.Empty, 
									   string.Empty, 
									   AGResources.StringDescIdentifier, 
									   false,
									   7,
									   null,
									   true);
				}
				break;
				#endregion
				#region Интервал усреднения
				case ConfigurationCellType.CellWLlsIntervalAveraging:
				{
					editStepperPage = new EditStepperPage();

					// The stepper range depends on typeAveraging: 0 gives 1 to 200 with a
					// description, any other value gives 10 to 99 without one. Update renames this
					// cell to match the same flag. The callback stores newTag as it is and relies
					// on these stepper bounds.
					if (deviceLlsParam.typeAveraging == 0)
					{
						editStepperPage.Init(deviceLlsParam.averagingTime, 
											 configurationCell.NameCell,
											 1,
											 200,
											 AGResources.StringDescAveragingInterval,
											 true);
					}
					else
					{
						editStepperPage.Init(deviceLlsParam.averagingTime,
											 configurationCell.NameCell,
											 10,
											 99,
											 string.Empty,
											 true);
					}

					editStepperPage.changeStepperItem = (int newTag) =>
														{
															deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
															deviceLlsParam.averagingTime = newTag;
															configurationCellIntervalAveraging =
																		ConfigurationCellItem.UpdateValueCell
																	   (listConfigurationCellItem,
																		configurationCell,
																		deviceLlsParam.averagingTime.ToString());
														};
				}
				break;
				#endregion
				#region Формат выходного сигнала
				case ConfigurationCellType.CellWLlsFormatIndications:
				{
					editCheckListPage = new EditCheckListPage();
					// outFormat is passed as the selected tag. The callback stores the chosen Tag
					// as a byte and shows its Name; Update shows the same text through
					// SearchByTag.
					editCheckListPage.Init(TKLSStringConst.ArrayFormatIndications,
										   deviceLlsParam.outFormat,
										   configurationCell.NameCell,
										   string.Empty);

					editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
														{
															deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
															deviceLlsParam.outFormat = (byte)nameCheck.Tag;
															configurationCellFormatIndications =
																	ConfigurationCellItem.UpdateValueCell
																   (listConfigurationCellItem,
																	configurationCell,
																	nameCheck.Name);
														};
				}
				break;
				#endregion
				#region Мин. уровень
				case ConfigurationCellType.CellLlsMinLevel:
				{
					editStepperPage = new EditStepperPage();
					// The stepper range 0 to 65535 matches UInt16, so the cast keeps the value as
					// long as the stepper stays within its bounds.
					editStepperPage.Init(deviceLlsParam.rangeOutEmpty,
										configurationCell.NameCell,
										0,
										65535,
										string.Empty,
										true);

					editStepperPage.changeStepperItem = (int newTag) =>
														{
															deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
															deviceLlsParam.rangeOutEmpty = (UInt16)newTag;
															configurationCellMinLevel =
																		ConfigurationCellItem.UpdateValueCell
																	   (listConfigurationCellItem,
																		configurationCell,
																		deviceLlsParam.rangeOutEmpty.ToString());
														};
				}
				break;
				#endregion
				#region Макс. уровень
				case ConfigurationCellType.CellLlsMaxLevel:
				{
					editStepperPage = new EditStepperPage();
					editStepperPage.Init(deviceLlsParam.rangeOutFull,
										configurationCell.NameCell,
										0,
										65535,
										string.Empty,
										true);

					editStepperPage.changeStepperItem = (int newTag) =>
															{
																deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																deviceLlsParam.rangeOutFull = (UInt16)newTag;
																configurationCellMaxLevel =
																			ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			deviceLlsParam.rangeOutFull.ToString());
															};
				}
				break;
				#endregion
				#region Pin
				case ConfigurationCellType.CellWLlsPin:
				{
					editEntryPage = new EditEntryPage();
					// A PIN needs exactly 4 characters, each a letter or a digit; the
					// non-short-circuit | still gives the same result. char.IsLetter also accepts
					// non-Latin letters, which UTF-8 encodes as two or more bytes, so the
					// byte-count check refuses them. For example, "12ab" gives 4 bytes and is
					// accepted; "12аб" in Cyrillic gives 6 bytes and is refused.
					editEntryPage.changeEntryItem = (string newTag) =>
													{
														if (newTag.Length == 4)
														{
															if (newTag.All(c => char.IsDigit(c) | 
																				char.IsLetter(c)))
															{
																byte[] arrayBytes = Encoding.UTF8.GetBytes(newTag);
																if (arrayBytes.Length == newTag.Length &&
																	arrayBytes.Length == 4)
																{
																	deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																	deviceLlsParam.pin = new byte[4];
																	Array.Copy(arrayBytes, deviceLlsParam.pin, arrayBytes.Length);
																	configurationCellPin =
																		ConfigurationCellItem.UpdateValueCell
																			   (listConfigurationCellItem,
																				configurationCell,
																				newTag);

																	return true;
																}
															}
														}
														return false;
													};

					// Init gets a limit of 4, matching the fixed 4-byte pin buffer.
					editEntryPage.Init(deviceLlsParam.GetStringBtPin(), 
									   Keyboard.Text, 
									   colorTextPlaceholder, 
									   AGResources.StringPIN, 
									   configurationCell.NameCell, 
									   string.Empty, 
									   string.Empty, 
									   string.Empty, 
									   false,
									   4,
									   null,
									   true);
				}
				break;
				#endregion
				#region Pin - Enabled
				case ConfigurationCellType.CellWLlsPinEnabled:
				{
					editCheckListPage = new EditCheckListPage();
					// The bool is converted to tag 0 or 1 to pick the row. The callback turns the
					// chosen Tag back with Convert.ToBoolean, so any nonzero tag means enabled.
					editCheckListPage.Init(TKLSStringConst.ArrayYesNo,
										   Convert.ToInt32(deviceLlsParam.pinEnabled),
										   configurationCell.NameCell,
										   string.Empty);

					editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
															{
																deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																deviceLlsParam.pinEnabled = Convert.ToBoolean(nameCheck.Tag);
																configurationCellPinEnabled =
																			ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			nameCheck.Name);
															};
				}
				break;
				#endregion
				#region Пароль
				case ConfigurationCellType.CellWLlsPass:
				{
					editEntryPage = new EditEntryPage();

					// The text must pass the base class's CheckValidPassword for this device's
					// serial number and must encode to exactly 8 UTF-8 bytes. On success only
					// NewPassArray is set; the cell text is not changed. Any failure, including an
					// exception, ends in NeedUpdateRemove, which unmarks the parameter so that a
					// password accepted earlier is not sent.
					editEntryPage.changeEntryItem = (string newTag) =>
													{
														if (CheckValidPassword(newTag, deviceLls.SerialNumberLLS))
														{
															try
															{
																byte[] arrayBytes = Encoding.UTF8.GetBytes(newTag);

																if (arrayBytes.Length == 8)
																{
																	deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																	deviceLlsParam.NewPassArray = arrayBytes;
																	return true;
																}
															}
															catch
															{
															}
														}

														deviceLlsParam.NeedUpdateRemove(configurationCell.bUpdate);
														return false;
													};

					// Opens with empty text rather than the current password, with an input limit
					// of 8.
					editEntryPage.Init(string.Empty, 
									   Keyboard.Text, 
									   colorTextPlaceholder, 
									   AGResources.StringPassword, 
									   configurationCell.NameCell, 
									   string.Empty, 
									   string.Empty, 
									   AGResources.StringPasswordDesc,
									   false,
									   8,
									   null,
									   true);
				}
				break;
				#endregion
				#region Acc activate
				case ConfigurationCellType.CellAccActivate:
				{
					editCheckListPage = new EditCheckListPage();
					// Same yes/no mapping as PIN activation, but with an explanatory comment shown
					// on the page.
					editCheckListPage.Init(TKLSStringConst.ArrayYesNo,
										   Convert.ToInt32(deviceLlsParam.AccActivate),
										   configurationCell.NameCell,
										   AGResources.StringAccActivateComment);

					editCheckListPage.changeCheckItem = (NameCheck nameCheck) =>
															{
																deviceLlsParam.NeedUpdateAdd(configurationCell.bUpdate);
																deviceLlsParam.AccActivate = Convert.ToBoolean(nameCheck.Tag);
																configurationAccActivate =
																			ConfigurationCellItem.UpdateValueCell
																		   (listConfigurationCellItem,
																			configurationCell,
																			nameCheck.Name);
															};
				}
				break;
				#endregion
			}

			// At most one page was created. The cast gives the ?? chain a common type, so the
			// first non-null page is returned, or null when no case matched.
			return editCheckListPage ?? (BaseEditPage)editEntryPage ?? editStepperPage;
		}
		internal override void Update(DeviceBaseParam deviceBaseParam)
		{
			// With "as", a parameter of any other type gives null and skips every refresh below,
			// leaving the cells as they were.
			deviceLlsParam = deviceBaseParam as DeviceLlsParam;
			if (deviceLlsParam != null)
			{
				#region Емкость заполненного резервуара
				configurationCellFullTank = ConfigurationCellItem.UpdateValueCell
										   (listConfigurationCellItem, 
											configurationCellFullTank, 
											deviceLlsParam.fullTank.ToString());
				#endregion
				#region Ёмкость пустого резервуара
				configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell
											(listConfigurationCellItem,
											 configurationCellEmptyTank,
											 deviceLlsParam.emptyTank.ToString());
				#endregion
				#region Bt - Id
				// An empty id, for example all zero bytes, is shown as "-------", the same text
				// the editor uses after clearing.
				string newId = deviceLlsParam.GetStringBtId();
				configurationCellBtId = ConfigurationCellItem.UpdateValueCell
										(listConfigurationCellItem,
										 configurationCellBtId,
										 newId.Length > 0 ? newId : "-------");
				#endregion
				#region Интервал усреднения
				// The title is set on the current item before UpdateValueCell, so the replacement
				// carries the new name along with the value.
				configurationCellIntervalAveraging.NameCell = (deviceLlsParam.typeAveraging == 0) ? AGResources.StringAveragingInterval : AGResources.StringWeightFactorPr;
				configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell
								  (listConfigurationCellItem,
								   configurationCellIntervalAveraging,
								   deviceLlsParam.averagingTime.ToString());
				#endregion
				#region Формат выходного сигнала
				// Shows the format's display name, not its number, through a reverse lookup of the
				// stored tag.
				configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell
								(listConfigurationCellItem,
								 configurationCellFormatIndications,
								TKLSStringConst.SearchByTag
									(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat));
				#endregion
				#region Мин. уровень
				configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell
								   (listConfigurationCellItem,
									configurationCellMinLevel,
									deviceLlsParam.rangeOutEmpty.ToString());
				#endregion
				#region Макс. уровень
				configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell
								   (listConfigurationCellItem,
									configurationCellMaxLevel,
									deviceLlsParam.rangeOutFull.ToString());
				#endregion
				#region Активация pin (Да/Нет)
				configurationCellPinEnabled = ConfigurationCellItem.UpdateValueCell
								(listConfigurationCellItem,
								 configurationCellPinEnabled,
								 TKLSStringConst.SearchByTag(
												TKLSStringConst.ArrayYesNo,
												Convert.ToInt32(deviceLlsParam.pinEnabled)));
				#endregion
				#region Активация акселерометра (Да/Нет)
				configurationAccActivate = ConfigurationCellItem.UpdateValueCell
								(listConfigurationCellItem,
								 configurationAccActivate,
								 TKLSStringConst.SearchByTag(
												TKLSStringConst.ArrayYesNo,
												Convert.ToInt32(deviceLlsParam.AccActivate)));
				#endregion
				#region Пин код (Цифры и буквы)
				// An empty PIN is shown as "----".
				string newPin = deviceLlsParam.GetStringBtPin();
				configurationCellPin = ConfigurationCellItem.UpdateValueCell
									  (listConfigurationCellItem,
									   configurationCellPin,
									   newPin.Length > 0 ? newPin : "----");
				#endregion
			}
		}
		/// <summary>
		/// Runs the checks in order and shows at most one alert. Equal empty and full tank values
		/// are reported first; equal minimum and maximum output levels are checked only after that.
		/// For example, emptyTank 0 and fullTank 0 show the calibration error and return null. A
		/// null result means there is nothing to write.
		/// </summary>
		internal override DeviceBaseParam Write(IndividualSensorSettings individualSensorSettings)
		{
			if (deviceLlsParam != null)
			{
				bool isValid = true;

				if (deviceLlsParam.emptyTank == deviceLlsParam.fullTank)
				{
					ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringIncorretEmptyFullTankCalibration,
																AGResources.StringError);
					isValid = false;
				}
				else if (deviceLlsParam.rangeOutEmpty == deviceLlsParam.rangeOutFull)
				{
					ManagerUserDialogs.UserDialogsInstanceAlert(AGResources.StringMaximumMinimumLevelsError,
																AGResources.StringError);
					isValid = false;
				}

				return isValid ? deviceLlsParam : null;
			}
			return null;
		}
		#endregion
	}
}
