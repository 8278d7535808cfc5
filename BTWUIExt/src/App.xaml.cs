using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using wbtapiM;

namespace BTWUIExt
{
    /// <summary>
    /// Interaction logic for App.xaml: reads the command line, opens the device's configuration
    /// and then the device window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The keys of the strings in Strings.xaml: each member's name is its resource key.
        /// </summary>
        public enum BTWUIExtResourceIDS
        {
            StringConnected, StringDisconnected, StringDisconnecting,
            stringAllowHFCallsText, stringAudioSinkOperationConnected, stringAudioSinkOperationDisconnected,
            stringBackupItems, stringBrowseItems,
            stringCameraMainWindowCaption, stringCameraMainWindowOperationsCaption, stringCameraMainWindowSummary,
            stringChangeFTPFolderCaption, stringComputerAsSpeakerPhone,
            stringComputerMainWindowCaption, stringComputerMainWindowOperationsCaption, stringComputerMainWindowSummary,
            stringConnect, stringConnectToLAP, stringConnecting, stringConnectionError, stringConnecttoDialup,
            stringDeviceTypeComputer, stringDeviceTypeHeadset, stringDeviceTypeModem, stringDeviceTypePDA, stringDeviceTypePhone,
            stringDisableVRSkype, stringDisconnect, stringDisconnectAudioSource, stringDisconnectFromDialup,
            stringDisconnectFromLAP, stringEnableVRSkype, stringErrorConnectingDevice,
            stringFTPFolderCaptionCamera, stringFTPFolderCaptionComputer, stringFTPFolderCaptionHeadset,
            stringFTPFolderCaptionModem, stringFTPFolderCaptionPDA, stringFTPFolderCaptionPhone,
            stringFTPFolderCaptionUnknownDevice,
            stringFindMe, stringFindTheDevice, stringGeneralMessageCaption, stringHFConnected, stringHFDisconnected,
            stringHandsFreeConnected, stringHandsFreeDisconnected,
            stringHandsFreeMainWindowCaption, stringHandsFreeMainWindowOperationsCaption, stringHandsFreeMainWindowSummary,
            stringModemMainWindowCaption, stringModemMainWindowOperationsCaption, stringModemMainWindowSummary,
            stringNoPIMSEnabled,
            stringPDAMainWindowCaption, stringPDAMainWindowOperationsCaption, stringPDAMainWindowSummary,
            stringPhoneMainWindowCaption, stringPhoneMainWindowOperationsCaption, stringPhoneMainWindowSummary,
            stringProximityDeviceAndAudioConnect, stringProximityDeviceAndHeadsetConnect, stringProximityDeviceConnectNew,
            stringProximityExpanderHeader, stringProximityInactive, stringProximityOperations,
            stringProximityPowerSaveHibernate, stringProximityPowerSaveLock, stringProximityPowerSaveSleep,
            stringProximityPowerSaveSliderHeader, stringProximityPowerSaveTurnOffDisplay, stringProximityReconnect,
            stringProximitySliderHeader, stringProximityTitle, stringProximityUseDeviceNew,
            stringRestoreItems, stringSMSBtnConnect, stringSMSBtnDisconnect, stringSMSConnect, stringSMSDisconnect,
            stringSMSSliderToolTip, stringSMSTitle, stringSendFileItems, stringStartActiveSync, stringStartVideoCapture,
            stringStereoHStConnected, stringStereoHStDisconnected,
            stringStereoHstMainWindowOperationsCaption, stringStereoHstMainWindowSummary,
            stringStopComputerAsSpeakerPhone, stringStopVideoCapture, stringSync, stringSyncFailed, stringSynchronizeItems,
            stringUniversalHstMainWindowCaption, stringUniversalHstMainWindowOperationsCaption,
            stringUniversalHstMainWindowSummary,
            stringUnknownDevice, stringUnknownDeviceMainWindowCaption, stringUnknownDeviceMainWindowOperationsCaption,
            stringUnknownDeviceMainWindowSummary,
            stringUnlockPC, stringUseThisComputerAsHeadsetOrSpeaker, stringUseThisComputerAsSpeakerSystem
        }

        /// <summary>
        /// Whether the computer keeps an audio (SCO) link to the device, as NeedSCO takes it. Other
        /// code compares GetNeedSCO() with 0, so "not needed" must stay 0.
        /// </summary>
        public enum NeedSCOOption
        {
            SCO_NOT_NEEDED = 0,
            SCO_NEEDED = 1
        }

        public delegate void MAPStateCallBackHandler(long bda,
                                                      uint cod,
                                                      string strBdName,
                                                      int Handle,
                                                      int Status,
                                                      object userData);
        /// <summary>
        /// Raised from the MAP state callback on the stack's worker thread; the window subscribes
        /// when it builds its SMS group and updates itself through its Dispatcher.
        /// </summary>
        public static event MAPStateCallBackHandler MAPStateCallBackEvent;

        /// <summary>
        /// Hex Bluetooth device address from /deviceAddr, 12 digits with no colons.
        /// </summary>
        public static string m_sdeviceAddr = null;
        public static string m_callingNumber = null;
        public static string m_Filenames = null;
        public static bool m_testSendFiles = false;
        public static bool m_testBrowseFiles = false;
        public static bool m_testUseCompAsSpeakerPhone = false;
        public static bool m_testPlayAudioOnMyCompThroughOtherComp = false;
        public static bool m_testPlayAudioOnOtherCompThroughMyComp = false;
        public static bool m_testBackUpContactsAndCalendar = false;
        public static bool m_testRestoreBackedUpContacts = false;
        public static bool m_testSyncronizeContactsAndCalendar = false;
        public static bool m_testBrowseFileExchangeSettingsFolder = false;
        public static bool m_testUsePhoneToConnectToInternetAutoDial = false;
        public static bool m_testUsePhoneToConnectToInternetManualDial = false;
        public static bool m_testCallNumber = false;
        public static bool m_testHangupCall = false;
        /// <summary>
        /// Set by any /test argument: the window then runs the job instead of waiting for the
        /// user, and a failure ends the run with its exit code instead of showing a message.
        /// </summary>
        public static bool m_testMode = false;

        public static System.Windows.Controls.Image m_imageDevice = null;
        /// <summary>
        /// The device's configuration, shared with the window. It is set before the window opens
        /// and stays set until the process ends, because its users call ODS on it unguarded.
        /// </summary>
        public static BTWConfig m_btwConfig = null;

        /// <summary>Exit code of a start refused for its command line (TEST_INVALID_ARGS).</summary>
        private const int EXIT_INVALID_ARGS = -3;
        /// <summary>Exit code of a device that cannot be opened (TEST_FAIL).</summary>
        private const int EXIT_FAIL = -1;

        /// <summary>
        /// The window opens only when the device's configuration is ready: on every failure the
        /// application shuts down with no StartupUri, so no window is built on a missing device.
        /// </summary>
        private void app_Startup(object sender, StartupEventArgs e)
        {
            // Each argument must look like /name=value; only the leading word characters of the
            // value are captured, so "/deviceAddr=00AA11" gives "00AA11".
            string strPattern = @"(?<argname>/\w+)=(?<argvalue>\w+)";
            Match m;
            foreach (string arg in e.Args)
            {
                m = Regex.Match(arg, strPattern);
                if (!m.Success)
                {
                    RefuseCommandLine();
                    return;
                }
                switch (m.Groups["argname"].Value)
                {
                    case "/deviceAddr":
                        m_sdeviceAddr = m.Groups["argvalue"].Value;
                        break;
                    // A /test value not listed here is ignored. Each argument sets one switch, so
                    // several switches need several /test arguments.
                    case "/test":
                        m_testMode = true;
                        switch (m.Groups["argvalue"].Value)
                        {
                            case "BrowseFiles":
                                m_testBrowseFiles = true;
                                break;
                            case "SendFiles":
                                m_testSendFiles = true;
                                break;
                            case "CallNumber":
                                m_testCallNumber = true;
                                break;
                            case "HangupCall":
                                m_testHangupCall = true;
                                break;
                            case "BackUpContactsAndCalendar":
                                m_testBackUpContactsAndCalendar = true;
                                break;
                            case "RestoreBackedUpContacts":
                                m_testRestoreBackedUpContacts = true;
                                break;
                            case "SyncronizeContactsAndCalendar":
                                m_testSyncronizeContactsAndCalendar = true;
                                break;
                            case "UseCompAsSpeakerPhone":
                                m_testUseCompAsSpeakerPhone = true;
                                break;
                            case "PlayAudioOnMyCompThroughOtherComp":
                                m_testPlayAudioOnMyCompThroughOtherComp = true;
                                break;
                            case "PlayAudioOnOtherCompThroughMyComp":
                                m_testPlayAudioOnOtherCompThroughMyComp = true;
                                break;
                            case "BrowseFileExchangeSettingsFolder":
                                m_testBrowseFileExchangeSettingsFolder = true;
                                break;
                            case "UsePhoneToConnectToInternetUsingAutoDial":
                                m_testUsePhoneToConnectToInternetAutoDial = true;
                                break;
                            case "UsePhoneToConnectToInternetUsingManualDial":
                                m_testUsePhoneToConnectToInternetManualDial = true;
                                break;
                            // Close runs no job: the window closes as soon as it is set up.
                            case "Close":
                                break;
                        }
                        break;
                    case "/testSetNumber":
                        m_callingNumber = m.Groups["argvalue"].Value;
                        break;
                    case "/testSetFilenames":
                        // 18 is the length of "/testSetFilenames=", so the full text after "=" is
                        // kept. ";" separates file names, and each name ends up quoted, e.g.
                        // a.txt;b.txt becomes "a.txt""b.txt".
                        m_Filenames = arg.Substring(18);
                        m_Filenames = "\"" + m_Filenames.Replace(";", "\"\"") + "\"";
                        break;
                }
            }
            // Every use of the window parses the address as hex, and some split it into its six
            // bytes by position, so there is no start without exactly 12 hex digits.
            if (m_sdeviceAddr == null || !Regex.IsMatch(m_sdeviceAddr, "^[0-9A-Fa-f]{12}$"))
            {
                RefuseCommandLine();
                return;
            }
            // The address is parsed as hex, e.g. "0A1B2C3D4E5F" becomes 0x0A1B2C3D4E5F, and cast
            // to long keeping the same bits.
            m_btwConfig = new BTWConfig((long)(UInt64.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier)));
            m_btwConfig.ODS(false, "+App.app_Startup");
            if (m_btwConfig.Initialize() != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                m_btwConfig.Uninitialize();
                this.Shutdown(EXIT_FAIL);
                m_btwConfig.ODS(false, "-App.app_Startup - Initialize failed");
                return;
            }
            object userData = new object();
            m_btwConfig.SetOnMAPStatusChangedCallback(new _onMAPStateChangeCallback(App.OnMapStateCallBack), ref userData);
            this.StartupUri = new Uri("mainWindow.xaml", UriKind.Relative);
            m_btwConfig.ODS(false, "-App.app_Startup");
        }

        /// <summary>
        /// Ends a start whose command line is missing or malformed. The usage is shown unless a
        /// test run asked for no message boxes.
        /// </summary>
        private void RefuseCommandLine()
        {
            if (!m_testMode)
            {
                MessageBox.Show("Usage: BTWUIExt.exe /deviceAddr=<12 hex digits of the device's address> [/test=<job>]", "BTWUIExt");
            }
            this.Shutdown(EXIT_INVALID_ARGS);
        }

        /// <summary>
        /// m_fShutdown is set first, so that the window ignores the status callbacks that come
        /// while the stack lets go of the device.
        /// </summary>
        private void app_Exit(object sender, ExitEventArgs e)
        {
            if (m_btwConfig != null)
            {
                m_btwConfig.ODS(false, "+App.app_Exit");
                m_btwConfig.m_fShutdown = true;
                m_btwConfig.Uninitialize();
                m_btwConfig.ODS(false, "-App.app_Exit");
            }
        }

        /// <summary>
        /// The MAP state callback: it only passes the state on to the window's subscription.
        /// Nothing is passed on once the application is shutting down.
        /// </summary>
        public static void OnMapStateCallBack(long bda, uint cod, string strBdName, int Handle, int Status, object userData)
        {
            m_btwConfig.ODS(false, "+App.OnMapStateCallBack");
            if (m_btwConfig.m_fShutdown)
            {
                return;
            }
            MAPStateCallBackHandler handler = MAPStateCallBackEvent;
            if (handler != null)
            {
                handler(bda, cod, strBdName, Handle, Status, userData);
            }
            m_btwConfig.ODS(false, "-App.OnMapStateCallBack");
        }

        /// <summary>
        /// The string of Strings.xaml whose key is the member's name. Some are format strings
        /// ({0} device name, or {0} device type word and {1} device name), the others are used as
        /// they are. A missing key is traced and gives an empty string.
        /// </summary>
        public static string GetString(BTWUIExtResourceIDS id)
        {
            string str = Application.Current.TryFindResource(id.ToString()) as string;
            if (str == null)
            {
                m_btwConfig.ODS(true, "App.GetString: no resource " + id.ToString());
                str = string.Empty;
            }
            return str;
        }

        public static MessageBoxResult ShowMessage(Window owner, string caption, string text, MessageBoxButton button)
        {
            return ShowMessage(owner, caption, text, button, UIMessage.DefaultFirstButton);
        }

        /// <summary>
        /// A message box over the window. defaultButton picks the button that Enter presses: the
        /// first (OK or Yes) or the second (Cancel or No).
        /// </summary>
        public static MessageBoxResult ShowMessage(Window owner, string caption, string text, MessageBoxButton button, UIMessage defaultButton)
        {
            m_btwConfig.ODS(false, "+App.ShowMessage");
            MessageBoxResult defaultResult;
            bool second = (defaultButton == UIMessage.DefaultSecondButton);
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    defaultResult = second ? MessageBoxResult.Cancel : MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    defaultResult = second ? MessageBoxResult.No : MessageBoxResult.Yes;
                    break;
                default:
                    defaultResult = MessageBoxResult.OK;
                    break;
            }
            MessageBoxResult result = MessageBox.Show(owner, text, caption, button, MessageBoxImage.None, defaultResult);
            m_btwConfig.ODS(false, "-App.ShowMessage");
            return result;
        }

        /// <summary>
        /// Whether any process of this name runs, for any user or device; the name is given
        /// without ".exe".
        /// </summary>
        public static bool IsApplicationAlreadyRunning(string processName)
        {
            m_btwConfig.ODS(false, "+App.IsApplicationAlreadyRunning " + processName);
            Process[] processes = Process.GetProcessesByName(processName);
            m_btwConfig.ODS(false, "-App.IsApplicationAlreadyRunning " + processes.Length);
            return processes.Length > 0;
        }
    }
}
