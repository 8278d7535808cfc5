/*
 * Handles dropped files and dropped PIM data by passing them to SendFileToDevice. It applies and
 * reloads headset, notification, trust and SCMS settings, and collapses UI items that the
 * installed services and the device type do not support. Most apply handlers read their controls,
 * push the values into m_btwConfig through setters, and then save the mono and stereo headset
 * configs. UISetConfigState does the reverse: it loads those values back into the controls and
 * disables the apply buttons. A drop enters through objectDrop, which passes the stored event
 * arguments to objectDropThread on a separate STA thread and waits for it. UpdateServiceIconStatus
 * rebuilds the icon strip from the current connection states each time it runs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using wbtapiM;

namespace BTWUIExt {
	public partial class mainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
		/// <summary>
		/// Worker body for a drop, run on the STA thread started by objectDrop. It reads m_args,
		/// which objectDrop must set before starting the thread. Plain file drops go straight to
		/// the send step. Otherwise the first supported PIM format is saved to files by
		/// m_btwConfig, and those files are sent the same way.
		/// </summary>
		public void objectDropThread() {
			// The "+" and "-" traces bracket the method so entry and exit can be paired in the
			// debug output.
			m_btwConfig.ODS(false, "+MainWindow.objectDrop");


			// The second argument allows auto-conversion, so a data object that can convert itself
			// to a file list also takes this branch.
			if (m_args.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true)) {

				//We got a FileDrop by Drag and Drop
				string[] sDroppedFiles = m_args.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
				// Builds one space-separated argument string. For the files a.txt and my b.txt it
				// becomes "a.txt" "my b.txt" with a trailing space, and the quotes keep names with
				// spaces whole.
				string sFileNames = "";

				//Add Quotes to Start and End tags of the file names
				foreach (string file in sDroppedFiles) {
					sFileNames += "\"" + file + "\" ";
				}

				// The send is skipped while the named process is reported as already running. The
				// user is told instead and nothing is queued, so the drop has to be repeated
				// later.
				if (!(App.IsApplicationAlreadyRunning("btsendto_explorer"))) {
					m_btwConfig.SendFileToDevice(sFileNames);
				}
				else {
					wbtOSUtils wbtUtil = new wbtOSUtils();
					// The message text comes from the resource lookup. When that lookup returns an
					// empty string, the fixed English text below is shown instead.
					string ftpMsg = wbtUtil.GetStringFromBtrez(11032);
					if (ftpMsg.Length > 0) {
						System.Windows.Forms.MessageBox.Show(ftpMsg);
					}
					else {
						ftpMsg = "FTP in progress...Please try again later.";
						System.Windows.Forms.MessageBox.Show(ftpMsg);
					}
				}
			}
			else {
				// getAllowedFormat chooses one supported format from everything the data object
				// offers. If none matches it yields dsUnknown and the drop is ignored apart from
				// the exit trace.
				dragDSFormat dsFormat = m_allowedDataTypes.getAllowedFormat(m_args.Data.GetFormats());

				if (!(dsFormat == dragDSFormat.dsUnknown)) {
					// Only dsOutlook and dsCSV are handled here. Any other allowed format falls
					// through the switch and nothing happens.
					switch (dsFormat) {
						case dragDSFormat.dsOutlook: {
								// The raw drop payload is read as a MemoryStream from the format
								// name that getDragReadFormat maps to this format.
								MemoryStream msData = m_args.Data.GetData(m_allowedDataTypes.getDragReadFormat(dsFormat), true) as MemoryStream;
								byte[] dataBytes = new byte[msData.Length];
								// Read copies from the stream's current position into a buffer
								// sized to the full length. The returned count goes to the save
								// call along with the bytes.
								uint readBytes = (uint)msData.Read(dataBytes, 0, (int)msData.Length);
								// Every byte is boxed into an ArrayList because that is the
								// collection type SavePIMObjectsToFiles takes for its data
								// parameter.
								ArrayList boxedBytes = new ArrayList();

								foreach (byte dataByte in dataBytes) {
									boxedBytes.Add(dataByte);
								}

								ArrayList list = new ArrayList();
								// The enum value is passed as a uint so the save routine knows how
								// to parse the bytes. It fills list with the paths of the files it
								// wrote, and those paths are then quoted and sent like a file
								// drop.
								m_btwConfig.SavePIMObjectsToFiles((uint)dsFormat, boxedBytes, readBytes, ref list);
								if (true) {
									string sFileNames = "";

									//Add Quotes to Start and End tags of the file names
									foreach (string file in list) {
										sFileNames += "\"" + file + "\" ";
									}

									if (!(App.IsApplicationAlreadyRunning("btsendto_explorer"))) {
										m_btwConfig.SendFileToDevice(sFileNames);
									}
									else {
										wbtOSUtils wbtUtil = new wbtOSUtils();
										string ftpMsg = wbtUtil.GetStringFromBtrez(11032);
										if (ftpMsg.Length > 0) {
											System.Windows.Forms.MessageBox.Show(ftpMsg);
										}
										else {
											ftpMsg = "FTP in progress...Please try again later.";
											System.Windows.Forms.MessageBox.Show(ftpMsg);
										}
									}
								}
							}
							break;
						// The CSV case repeats the Outlook steps exactly. The format value passed
						// to SavePIMObjectsToFiles is the only difference.
						case dragDSFormat.dsCSV: {
								MemoryStream msData = m_args.Data.GetData(m_allowedDataTypes.getDragReadFormat(dsFormat), true) as MemoryStream;
								byte[] dataBytes = new byte[msData.Length];
								uint readBytes = (uint)msData.Read(dataBytes, 0, (int)msData.Length);
								ArrayList boxedBytes = new ArrayList();

								foreach (byte dataByte in dataBytes) {
									boxedBytes.Add(dataByte);
								}

								ArrayList list = new ArrayList();
								// For a CSV drop, the paths written by the save routine arrive in
								// list and feed the same quote-and-send step used above.
								m_btwConfig.SavePIMObjectsToFiles((uint)dsFormat, boxedBytes, readBytes, ref list);
								if (true) {
									string sFileNames = "";

									//Add Quotes to Start and End tags of the file names
									foreach (string file in list) {
										sFileNames += "\"" + file + "\" ";
									}

									// The same running-process check as the file-drop branch
									// applies before any generated files are sent.
									if (!(App.IsApplicationAlreadyRunning("btsendto_explorer"))) {
										m_btwConfig.SendFileToDevice(sFileNames);
									}
									else {
										wbtOSUtils wbtUtil = new wbtOSUtils();
										string ftpMsg = wbtUtil.GetStringFromBtrez(11032);
										if (ftpMsg.Length > 0) {
											System.Windows.Forms.MessageBox.Show(ftpMsg);
										}
										else {
											ftpMsg = "FTP in progress...Please try again later.";
											System.Windows.Forms.MessageBox.Show(ftpMsg);
										}
									}
								}
							}
							break;
					}
				}
			}

			// Every path, including an ignored format, reaches this exit trace unless an exception
			// is thrown first.
			m_btwConfig.ODS(false, "-MainWindow.objectDrop");
		}

		/// <summary>
		/// Drop handler. It stores sender and args in fields so the parameterless thread entry can
		/// reach them.
		/// </summary>
		private void objectDrop(object sender, System.Windows.DragEventArgs args) {
			m_sender = sender;
			m_args = args;

			// The drop work runs on a new thread set to STA before Start, since the apartment
			// state cannot be changed once the thread is running. OLE data-object access and the
			// WinForms message box both work in that apartment.
			Thread dropThread = new Thread(new ThreadStart(objectDropThread));
			dropThread.SetApartmentState(ApartmentState.STA);
			dropThread.Start();
			// Join blocks this handler until the worker finishes. The UI thread therefore stays
			// busy during the send, and no other drop on this thread can replace m_args while the
			// worker still reads it.
			dropThread.Join();
		}

		/// <summary>
		/// This handler only ever switches the radio off. When the radio is already off it does
		/// nothing but show the wait cursor briefly.
		/// </summary>
		public void onClickTurnAdapterOnOff(object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickTurnAdapterOnOff");
			this.Cursor = System.Windows.Input.Cursors.Wait;
			// The current radio state is cached in m_bBluetoothRadioStatus before deciding whether
			// to disable it.
			m_bBluetoothRadioStatus = BTWConfig.IsDeviceEnabled();
			if (m_bBluetoothRadioStatus) {
				wbtapiM.BTWConfig.BluetoothEnableRadio(false);
			}
			this.Cursor = System.Windows.Input.Cursors.Arrow;
			m_btwConfig.ODS(false, "-MainWindow.onClickTurnAdapterOnOff");
		}

		/// <summary>
		/// Maps the contact-access radio buttons to a setting. rb3 means all contacts. rb4 with
		/// chkRB4 checked means missed calls, and rb4 alone means dialed. If neither radio is
		/// checked, no access value is set, but both configs are still saved.
		/// </summary>
		public void onClickApplyTypeInfo(object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickApplyTypeInfo");

			// The apply button is disabled only when it raised the event. The same logic still
			// runs when the handler is called from elsewhere.
			if (sender == btnApplyTypeInfo)
				btnApplyTypeInfo.IsEnabled = false;

			if (rb3.IsChecked == true) {
				m_btwConfig.SetContactAccess(BTW_HEADSET_CONTACT_ACCESS.BTW_CONTACT_ACCESS_ALL);
				// All-contacts access has no sub-option, so the checkbox is cleared to match what
				// UISetConfigState shows for that value.
				chkRB4.IsChecked = false;
			}
			else if (rb4.IsChecked == true) {
				if (chkRB4.IsChecked == true) {
					m_btwConfig.SetContactAccess(BTW_HEADSET_CONTACT_ACCESS.BTW_CONTACT_ACCESS_MISSED);
				}
				else
					m_btwConfig.SetContactAccess(BTW_HEADSET_CONTACT_ACCESS.BTW_CONTACT_ACCESS_DIALED);
			}
			// Both mono and stereo headset configs are saved after each change, which keeps them
			// in step.
			m_btwConfig.SaveMonoHeadsetConfig();
			m_btwConfig.SaveStereoHeadsetConfig();
			m_btwConfig.ODS(false, "-MainWindow.onClickApplyTypeInfo");
		}

		public void onClickApplyApplicationInfo(object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickApplyApplicationInfo");
			if (sender == btnApplyApplicationInfo)
				btnApplyApplicationInfo.IsEnabled = false;
			// rb6 stores 0 and any other state stores 1. UISetConfigState reverses this, checking
			// rb6 for 0 and rb7 for anything else.
			if (rb6.IsChecked == true) {
				m_btwConfig.SetDefaultSkypeApplication(0);
			}
			else {
				m_btwConfig.SetDefaultSkypeApplication(1);
			}

			m_btwConfig.SaveMonoHeadsetConfig();
			m_btwConfig.SaveStereoHeadsetConfig();

			m_btwConfig.ODS(false, "-MainWindow.onClickApplyApplicationInfo");
		}

		public void onClickApplyNotificationInfo(System.Object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickApplyNotificationInfo");
			if (sender == btnApplyNotificationInfo)
				btnApplyNotificationInfo.IsEnabled = false;

			// Each checkbox becomes 1 or 0. UISetConfigState treats any nonzero value read back as
			// checked.
			if (chkboxaudioNotify.IsChecked == true) {
				m_btwConfig.SetAudioNotification(1);
			}
			else {
				m_btwConfig.SetAudioNotification(0);
			}

			if (chkboxvisualNotify.IsChecked == true) {
				m_btwConfig.SetVisualNotification(1);
			}
			else {
				m_btwConfig.SetVisualNotification(0);
			}

			m_btwConfig.SaveMonoHeadsetConfig();
			m_btwConfig.SaveStereoHeadsetConfig();

			m_btwConfig.ODS(false, "-MainWindow.onClickApplyNotificationInfo");

		}

		/// <summary>
		/// Handler for the dial-type expander. It does nothing.
		/// </summary>
		public void onExpandedDialType(System.Object sender, System.Windows.RoutedEventArgs e) {

		}

		/// <summary>
		/// Unlike the other apply handlers, this one returns at once unless its own apply button is
		/// the sender. Calls from anywhere else therefore change nothing.
		/// </summary>
		public void onClickApplyAuthorizationInfo(object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickApplyAuthorizationInfo");

			if (sender == btnApplyAuthorizationInfo)
				btnApplyAuthorizationInfo.IsEnabled = false;
			else
				return;

			// When neither trust radio is checked, the trust setting and m_bIsDeviceTrusted both
			// stay as they were.
			if (rbRequireConfirmation.IsChecked == true) {
				m_btwConfig.SetDeviceTrust(false);
				// m_bIsDeviceTrusted caches the choice. UISetConfigState uses it to restore the
				// radio buttons rather than reading trust back from m_btwConfig.
				m_bIsDeviceTrusted = false;
			}
			else if (rbAlwaysAllow.IsChecked == true) {
				m_btwConfig.SetDeviceTrust(true);
				m_bIsDeviceTrusted = true;
			}

			// The hands-free calls flag is written on every apply, even when only the trust radios
			// changed.
			if (chkboxAllowHFCalls.IsChecked == true) {
				m_btwConfig.SetAllowHFCalls(true);
			}
			else {
				m_btwConfig.SetAllowHFCalls(false);
			}

			m_btwConfig.SaveMonoHeadsetConfig();
			m_btwConfig.SaveStereoHeadsetConfig();

			m_btwConfig.ODS(false, "-MainWindow.onClickApplyAuthorizationInfo");
		}

		/// <summary>
		/// Writes the SCMS checkbox as 1 or 0 and disables the apply button whatever the sender
		/// was. Only the stereo config is saved here.
		/// </summary>
		public void onClickApplySCMSSetting(System.Object sender, System.Windows.RoutedEventArgs e) {
			m_btwConfig.ODS(false, "+MainWindow.onClickApplySCMSSetting");
			if (chkboxSCMS.IsChecked == true) {
				m_btwConfig.SetSCMSSetting(1);
			}
			else {
				m_btwConfig.SetSCMSSetting(0);
			}

			btnApplySCMS.IsEnabled = false;

			m_btwConfig.SaveStereoHeadsetConfig();

			m_btwConfig.ODS(false, "-MainWindow.onClickApplySCMSSetting");
		}

		/// <summary>
		/// Loads current settings into the controls and disables every apply button. The buttons
		/// stay disabled until some other code enables them after a change.
		/// </summary>
		private void UISetConfigState() {
			m_btwConfig.ODS(false, "+MainWindow.UISetConfigState");
			btnApplyApplicationInfo.IsEnabled = false;
			btnApplyTypeInfo.IsEnabled = false;
			btnApplyAuthorizationInfo.IsEnabled = false;
			BTW_HEADSET_CONTACT_ACCESS access = m_btwConfig.GetContactAccess();

			// The access value is turned back into radio state. ALL checks rb3 and disables
			// chkRB4. DIALED checks rb4 and clears chkRB4. Any other value, such as MISSED, checks
			// rb4 and enables chkRB4 without changing whether it is checked.
			if (access == BTW_HEADSET_CONTACT_ACCESS.BTW_CONTACT_ACCESS_ALL) {
				rb3.IsChecked = true;
				chkRB4.IsEnabled = false;
			}
			else if (access == BTW_HEADSET_CONTACT_ACCESS.BTW_CONTACT_ACCESS_DIALED) {
				chkRB4.IsChecked = false;
				rb4.IsChecked = true;
			}
			else {
				chkRB4.IsEnabled = true;
				rb4.IsChecked = true;
			}

			// 0 selects rb6 and any other value selects rb7, matching how
			// onClickApplyApplicationInfo writes 0 or 1.
			int skypeApp = m_btwConfig.GetDefaultSkypeApplication();

			if (skypeApp == 0)
			{
				rb6.IsChecked = true;
			}
			else {
				rb7.IsChecked = true;
			}


			btnApplyNotificationInfo.IsEnabled = false;
			btnApplySCMS.IsEnabled = false;

			if (m_btwConfig.GetAudioNotification() != 0) {
				chkboxaudioNotify.IsChecked = true;
			}
			else {
				chkboxaudioNotify.IsChecked = false;
			}

			if (m_btwConfig.GetVisualNotification() != 0) {
				chkboxvisualNotify.IsChecked = true;
			}
			else {
				chkboxvisualNotify.IsChecked = false;
			}

			if (m_btwConfig.GetSCMSSetting() != 0) {
				chkboxSCMS.IsChecked = true;
			}
			else {
				chkboxSCMS.IsChecked = false;
			}

			// The trust radios come from the cached flag, so they show the last value applied in
			// this window rather than a fresh query.
			if (m_bIsDeviceTrusted)
				rbAlwaysAllow.IsChecked = true;
			else
				rbRequireConfirmation.IsChecked = true;

			m_btwConfig.ODS(false, "-MainWindow.UISetConfigState");
		}

		/// <summary>
		/// Runs the services pass and then the device-type pass, so the type rules add more
		/// collapses on top of the service rules. Both passes are skipped when the device address
		/// string equals "FFFFFF", compared without regard to case.
		/// </summary>
		private void UISetDeviceOperations() {
			m_btwConfig.ODS(false, "+MainWindow.UISetDeviceOperations");
			if (App.m_sdeviceAddr.ToUpper() != "FFFFFF") {
				UISetDeviceOperationsByServices();
				UISetDeviceOperationsByDeviceType();
			}
			m_btwConfig.ODS(false, "-MainWindow.UISetDeviceOperations");
		}

		/// <summary>
		/// Sets both radios explicitly so that exactly one of them is checked, whatever state the
		/// controls were in before.
		/// </summary>
		private void UISetDialupMode() {
			if (m_btwConfig.IsEnableManualConfiguration()) {
				rbAutoDial.IsChecked = false;
				rbManualDial.IsChecked = true;
			}
			else {
				rbAutoDial.IsChecked = true;
				rbManualDial.IsChecked = false;
			}
		}

		/// <summary>
		/// Collapses items whose backing service is not installed. It never makes anything visible
		/// again, so items it does not collapse keep their XAML visibility.
		/// </summary>
		private void UISetDeviceOperationsByServices() {
			m_btwConfig.ODS(false, "+MainWindow.UISetDeviceOperationsByServices: HF " + m_btwConfig.isHandsFreeInstalled() +
				", HS " + m_btwConfig.isHeadsetInstalled() +
				", AV " + m_btwConfig.isAudioSinkInstalled());

			// Headset-related entries are hidden only when both hands-free and headset services
			// are missing.
			if ((false == m_btwConfig.isHandsFreeInstalled()) && (false == m_btwConfig.isHeadsetInstalled())) {
				listItemConnectDisconnectHeadSet.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				txtEnableDisableSkypeVoiceReco.Visibility = Visibility.Collapsed;
			}

			// The HF/AV options expander is hidden when exactly one of audio sink and headset is
			// installed. It stays when both are present or both are absent, and hands-free plays
			// no part in this check.
			if (((m_btwConfig.isAudioSinkInstalled() == true) && (m_btwConfig.isHeadsetInstalled() == false)) ||
				((m_btwConfig.isAudioSinkInstalled() == false) && (m_btwConfig.isHeadsetInstalled() == true))) {

				expanderHFAVOptions.Visibility = Visibility.Collapsed;
			}
			if ((false == m_btwConfig.isHandsFreeInstalled()) && (false == m_btwConfig.isHeadsetInstalled())
				&& (false == m_btwConfig.isAudioSinkInstalled())) {
				expanderHeadsetType.Visibility = Visibility.Collapsed;
			}

			if (m_btwConfig.isAudioSourceInstalled() == false) {
				listItemAudioSource.Visibility = Visibility.Collapsed;
			}

			// The SCMS text stays visible only when an audio source or sink is installed and
			// IsSCMSVisible returns nonzero. Every other case collapses it.
			if (m_btwConfig.isAudioSourceInstalled() == true || m_btwConfig.isAudioSinkInstalled() == true) {
				if (m_btwConfig.IsSCMSVisible() == 0) {
					txtSCMSTSettings.Visibility = Visibility.Collapsed;
				}
			}
			else {
				txtSCMSTSettings.Visibility = Visibility.Collapsed;
			}

			if (m_btwConfig.isAudioSinkInstalled() == false) {
				listItemConnectDisconnect.Visibility = Visibility.Collapsed;
			}

			if (m_btwConfig.isFTPInstalled() == false) {
				listItemBrowseFiles.Visibility = Visibility.Collapsed;
			}

			// Send File is hidden only when FTP, BIP and OPP are all missing, since any one of
			// them is enough to keep it.
			if (m_btwConfig.isFTPInstalled() == false &&
				m_btwConfig.isBIPInstalled() == false &&
				m_btwConfig.isOPPInstalled() == false) {
				listItemSendFile.Visibility = Visibility.Collapsed;
				expanderFTP.Visibility = Visibility.Collapsed;
			}

			// Without dial-up, the items are both disabled and collapsed. With dial-up, the auto
			// or manual radio is synced from the configuration.
			if (m_btwConfig.isDialupInstalled() == false) {
				listItemConnectDisconnectDialup.IsEnabled = false;
				listItemConnectDisconnectDialup.Visibility = Visibility.Collapsed;
				txtConfigureBTDevice.Visibility = Visibility.Collapsed;
				listItemConnectDialModem.Visibility = Visibility.Collapsed;
			}
			else {
				UISetDialupMode();
			}

			// The address-book items depend on PIM sync or SyncML, and either one keeps them
			// visible.
			if ((m_btwConfig.isPIMSyncInstalled() == false) && (m_btwConfig.isSyncMLInstalled() == false)) {
				listItemBackupAddressBook.Visibility = Visibility.Collapsed;
				listItemRestoreAddressBook.Visibility = Visibility.Collapsed;
			}

			if ((m_btwConfig.isPIMSyncInstalled() == false) && (m_btwConfig.isSyncMLInstalled() == false)) {
				listItemSynctoComputer.Visibility = Visibility.Collapsed;
				txtSyncSettings.Visibility = Visibility.Collapsed;
			}
			if (m_btwConfig.isHeadsetAudioGatewayInstalled() == false) {
				listItemConnectDisconnectSpeakerPhone.Visibility = Visibility.Collapsed;
			}
			if (m_btwConfig.isVDPSourceInstalled() == false) {
				listItemConnectDisconnectVDPSource.Visibility = Visibility.Collapsed;
			}
			if (m_btwConfig.IsBUSActiveSyncSupported() == false) {
				listItemStartActiveSync.Visibility = Visibility.Collapsed;
			}

			// The LAP item stays when either PAN or NAP is installed.
			if (m_btwConfig.isPANInstalled() == false && m_btwConfig.isNAPInstalled() == false) {
				listItemConnectDisconnectLAP.Visibility = Visibility.Collapsed;
			}

			m_btwConfig.ODS(false, "-MainWindow.UISetDeviceOperationsByServices");
		}

		/// <summary>
		/// Second pass after UISetDeviceOperationsByServices. Mostly it collapses more items. The
		/// voice-recognition checkboxes, Separator_9 and grdConfigAndSettings are set either way,
		/// so they can be made visible here.
		/// </summary>
		private void UISetDeviceOperationsByDeviceType() {
			m_btwConfig.ODS(false, "+MainWindow.UISetDeviceOperationsByDeviceType");

			// Server and desktop types lose all headset and dial-modem configuration.
			if ((m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER) ||
				 (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_DESKTOPWORKSTATION)) {

				txtConfigureBTDevice.Visibility = Visibility.Collapsed;
				expanderHeadsetType.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				expanderSCMSSettings.Visibility = Visibility.Collapsed;
				expanderNotifications.Visibility = Visibility.Collapsed;
				listItemConnectDialModem.Visibility = Visibility.Collapsed;
			}
			else if (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SMARTPHONE) {
				expanderHeadsetType.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				expanderSCMSSettings.Visibility = Visibility.Collapsed;
				expanderNotifications.Visibility = Visibility.Collapsed;

			}
			else if (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET) {
				txtConfigureBTDevice.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				listItemConnectDialModem.Visibility = Visibility.Collapsed;
			}
			else if (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_MODEM) {
				expanderHeadsetType.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				expanderSCMSSettings.Visibility = Visibility.Collapsed;
				expanderNotifications.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				listItemConnectDialModem.Visibility = Visibility.Collapsed;
			}

			// The SCMS expander is collapsed by this check whatever the device type, whenever
			// IsSCMSVisible returns 0.
			if (m_btwConfig.IsSCMSVisible() == 0) {
				expanderSCMSSettings.Visibility = Visibility.Collapsed;
			}

			// Headset, hands-free and telephone types share one rule set. This includes hiding the
			// authorization expander, so the trust and hands-free-call settings are not reachable
			// for them.
			if ((m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET) ||
				 (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HANDSFREE) ||
				 (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TELEPHONE)) {

				txtConfigureBTDevice.Visibility = Visibility.Collapsed;
				listItemConnectDialModem.Visibility = Visibility.Collapsed;
				expanderHeadsetApplications.Visibility = Visibility.Collapsed;
				expanderNotifications.Visibility = Visibility.Collapsed;


				expanderAuthorizations.Visibility = Visibility.Collapsed;
			}

			// When an audio sink is installed together with hands-free or headset, the separate
			// headset connect item is hidden.
			if (m_btwConfig.isAudioSinkInstalled()) {
				if ((m_btwConfig.isHandsFreeInstalled()) || (m_btwConfig.isHeadsetInstalled())) {
					listItemConnectDisconnectHeadSet.Visibility = Visibility.Collapsed;
				}
			}

			// Both voice-recognition checkboxes are set together. For example, a HANDSFREE device
			// with hands-free installed shows them, while the same type without hands-free, and
			// every other type, hides them.
			if ((m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET) ||
				 (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HANDSFREE) ||
				 (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TELEPHONE)) {

				if (m_btwConfig.isHandsFreeInstalled()) {
					chkEnableDisableVR1.Visibility = chkEnableDisableVR.Visibility = Visibility.Visible;
				}
				else {
					chkEnableDisableVR1.Visibility = chkEnableDisableVR.Visibility = Visibility.Collapsed;
				}
			}
			else {
				chkEnableDisableVR1.Visibility = chkEnableDisableVR.Visibility = Visibility.Collapsed;
			}
			// For OTHER devices the whole config-and-settings grid and its separator are hidden.
			// Every other type explicitly restores them to Visible.
			if (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_OTHER) {
				Separator_9.Visibility = Visibility.Collapsed;
				grdConfigAndSettings.Visibility = Visibility.Collapsed;
				expanderNotifications.Visibility = Visibility.Collapsed;

			}
			else {
				Separator_9.Visibility = Visibility.Visible;
				grdConfigAndSettings.Visibility = Visibility.Visible;
			}
			m_btwConfig.ODS(false, "-MainWindow.UISetDeviceOperationsByDeviceType");
		}

		private string BeautifyRootFolder(string strRootFolder) {
			m_btwConfig.ODS(false, "+MainWindow.BeautifyRootFolder");

			string strRetRootFolder = strRootFolder;

			// An empty machine name makes OpenRemoteBaseKey open the local current-user hive.
			RegistryKey currentUserKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, "");
			RegistryKey shellFoldersKey = currentUserKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");

			// The documents path comes from the Personal value under the Explorer Shell Folders
			// key.
			string strDocumentsFolder = shellFoldersKey.GetValue("Personal") as string;
			string[] parts = strDocumentsFolder.Split('\\');

			if (strRetRootFolder.StartsWith(strDocumentsFolder)) {
				strRetRootFolder = strRetRootFolder.Replace(strDocumentsFolder, parts[(parts.Length) - 1]);
			}
			// Both registry handles are closed once the display string is built.
			shellFoldersKey.Close();
			currentUserKey.Close();
			m_btwConfig.ODS(false, "-MainWindow.BeautifyRootFolder");
			return strRetRootFolder;
		}

		/// <summary>
		/// Reads the file-exchange settings first so that the root folder query that follows comes
		/// after the read. The displayed folder is then shortened by BeautifyRootFolder.
		/// </summary>
		private void UISetFTPConfig() {
			m_btwConfig.ODS(false, "+MainWindow.UISetFTPConfig");
			m_btwConfig.ReadFileExchangeSettings();

			string strRootFolder = m_btwConfig.GetRootFolder();
			string strDisplayRootFolder = BeautifyRootFolder(strRootFolder);
			txtFTPFolderName.Text = strDisplayRootFolder;
			m_btwConfig.ODS(false, "-MainWindow.UISetFTPConfig");
		}

		/// <summary>
		/// Maps m_devType to a localized label. Server and desktop share the computer label, and
		/// the three headset-like types share the headset label. BTWConnect uses a btrez resource
		/// string, and any unlisted type gets the unknown-device label.
		/// </summary>
		private string uiGetDeviceTypeString() {
			string strDevType = null;
			switch (m_devType) {
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER:
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_DESKTOPWORKSTATION:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer);
					break;
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET:
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HANDSFREE:
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TELEPHONE:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset);
					break;
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_MODEM:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem);
					break;
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA);
					break;
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SMARTPHONE:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone);
					break;
				case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_BTWConnect: {
						wbtOSUtils wbtUtil = new wbtOSUtils();
						strDevType = wbtUtil.GetStringFromBtrez(11317);
					}
					break;
				default:
					strDevType = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice);
					break;
			}
			return strDevType;
		}


		/// <summary>
		/// Returns true only for server or desktop devices that have both an audio source and a
		/// headset audio gateway installed. Every other combination returns false.
		/// </summary>
		private bool OneButtonForAVandAG() {
			if ((m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER) ||
					(m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_DESKTOPWORKSTATION)) {

				if (m_btwConfig.isAudioSourceInstalled()) {
					if (m_btwConfig.isHeadsetAudioGatewayInstalled()) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns a state name as a string. The state counts only when g_prox_addr matches this
		/// window's device, so a proximity link to another device reads as disconnected.
		/// </summary>
		private string getProximityState() {
			// The device address is parsed as plain hex digits without a 0x prefix. For example,
			// "001122AABBCC" gives 0x001122AABBCC, which is then cast to long for the comparison
			// with g_prox_addr.
			long lAddr = (long)ulong.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);
			if ((g_prox_state == 3) && (lAddr == g_prox_addr))
				return "BTW_ITEM_STATE_CONNECTED";
			else if ((g_prox_state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING) && (lAddr == g_prox_addr))
				return "BTW_ITEM_STATE_CONNECTING";
			else
				return "BTW_ITEM_STATE_DISCONNECTED";
		}

		/// <summary>
		/// Clears the icon strip and adds one 16 by 16 image for each service reported as
		/// connected, in a fixed order. Each image reuses the Source of an existing icon, so two
		/// services can show the same picture.
		/// </summary>
		private void UpdateServiceIconStatus() {
			m_btwConfig.ODS(false, "+MainWindow.UpdateServiceIconStatus");
			SvcIconList iconList = ServiceIconlistBox.ItemsSource as SvcIconList;
			// Clearing first means icons for services that have since disconnected are removed on
			// every refresh.
			iconList.Clear();

			if (m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Dialup connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconConnectDisconnectDialup.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			if (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Headset connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconConnectDisconnectHeadset.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			// Music/audio and audio source both reuse the BT device icon, so each connected one
			// adds its own copy.
			if (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Music/Audio connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconConnectDisconnectBTDevice.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);

			}
			// A connected audio gateway adds an icon only when GetNeedSCO on App.m_btwConfig is
			// nonzero, and that icon is the headset icon. Otherwise it only traces and writes to
			// the console.
			if (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - AG connected.");
				System.Console.WriteLine("UpdateServiceIconStatus - AG connected, calling GetNeedSCO");
				if (App.m_btwConfig.GetNeedSCO() != 0) {
					m_btwConfig.ODS(false, "GetNeedSCO is not equal to 0");
					System.Console.WriteLine("GetNeedSCO is not equal to 0 (Console)");
					System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
					imgConnected.Source = iconConnectDisconnectHeadset.Source;
					imgConnected.Width = 16;
					imgConnected.Height = 16;
					iconList.addImage(imgConnected);
				}
				else {
					  m_btwConfig.ODS(false, "GetNeedSCO is equal to 0");
					  System.Console.WriteLine("GetNeedSCO is equal to 0 (Console)");
				}
			}
			if (m_btwConfig.getAudioSourceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Audio Source connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconConnectDisconnectBTDevice.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			if (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Video connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = icontxtVDPSource.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			if (m_btwConfig.getActiveSyncState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - ActiveSync connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconActiveSync.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			if (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Personal Area Network connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconSPP.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			if (m_btwConfig.getMapServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - SMS connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconSMS.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			// Proximity counts only when getProximityState returns the connected name for this
			// device's address.
			if (getProximityState() == "BTW_ITEM_STATE_CONNECTED") {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Proximity connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconProximity.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			// HID state comes from the m_bHidConnected field rather than a query to m_btwConfig.
			if (m_bHidConnected) {
				m_btwConfig.ODS(false, "UpdateServiceIconStatus - Hid remote connected.");
				System.Windows.Controls.Image imgConnected = new System.Windows.Controls.Image();
				imgConnected.Source = iconRemoteHid.Source;
				imgConnected.Width = 16;
				imgConnected.Height = 16;
				iconList.addImage(imgConnected);
			}
			m_btwConfig.ODS(false, "-MainWindow.UpdateServiceIconStatus");
		}
	}
}
