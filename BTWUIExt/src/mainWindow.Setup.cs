using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using wbtapiM;

namespace BTWUIExt
{
    /// <summary>
    /// mainWindow: the constructor, the Closing handler, and the fields, constants, delegates and
    /// native imports that the other parts of this class share.
    /// </summary>
    public partial class mainWindow : Window
    {
        #region Constants and native imports

        /// <summary>Window message that carries the power notifications seen by MessageProc.</summary>
        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>WM_POWERBROADCAST's wParam when the system is about to suspend.</summary>
        private const int PBT_APMSUSPEND = 0x0004;

        /// <summary>
        /// HKCU key of the saved window placement. The device address is appended, so each
        /// device's window opens where it was last closed.
        /// </summary>
        private const string strWindowPosSubKey = @"Software\BTWUIExt\WindowPos\";
        private const string strWindowStateValueName = "WindowState";
        private const string strLeftValueName = "Left";
        private const string strTopValueName = "Top";
        private const string strWidthValueName = "Width";
        private const string strHeightValueName = "Height";

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowsDirectory(StringBuilder lpBuffer, int uSize);

        /// <summary>
        /// Asks the credential provider to store the user's logon credentials for unlocking with
        /// this device. Returns 0 when they were obtained.
        /// </summary>
        private static byte BtwProxGetCredentials(IntPtr hWnd, long bdAddr) { return BtwProxCredential.BtwProxGetCredentials(hWnd, bdAddr); }

        /// <summary>Called only as a probe that the credential provider is installed.</summary>
        private static int DllCanUnloadNow() { return BtwProxCredential.DllCanUnloadNow(); }

        #endregion

        #region Delegates

        // Targets of Dispatcher.BeginInvoke/Invoke: the UI is updated from callbacks and timers
        // that arrive on worker threads.
        public delegate void UpdateHeadSetStatusDelegate();
        public delegate void UpdateHelpImageDelegate();
        public delegate void UpdateProxActionIconDelegate();
        public delegate void UpdateProxUnlockDelegate();
        public delegate void ExitDelegate();
        public delegate void UpdateProxUIDelegate(int state, long addr);

        #endregion

        #region Fields

        private BTWConfig m_btwConfig = null;
        private BTW_DEVICE_TYPE m_devType;
        private wbtOSUtils m_wbtosUtils = null;
        private BTWProximity m_btw_prox = null;
        private AllowedDragFormats m_allowedDataTypes = null;
        private DialedNumberList m_phoneNumberList = null;

        /// <summary>This window's device address, to pick its own events among the stack's.</summary>
        private long m_mybdAddr = 0;
        /// <summary>One of BTWConfig.BTW_PROXIMITY_OFF/_LOCK/_UNLOCK/_LOCK_AND_UNLOCK.</summary>
        private int m_proximity_mode = BTWConfig.BTW_PROXIMITY_OFF;
        /// <summary>Set once the constructor has built the UI; events that come earlier are dropped.</summary>
        private bool m_bWindowInitialized = false;

        // Drag and drop: the drop is handled on a worker thread, which reads these.
        private object m_sender = null;
        private DragEventArgs m_args = null;
        private int m_MapHandle = 0;

        /// <summary>
        /// The outcome of the last action, which becomes the exit code in test mode.
        /// testShowErrorMsg is false only in test mode: failures then end the run instead of
        /// showing a message.
        /// </summary>
        private TESTRESULT testResult = TESTRESULT.TEST_PASS;
        private bool testShowErrorMsg = false;

        // m_animationTimer runs the connecting animation, m_headsetTimer polls the headset
        // battery, m_HelpImageTimer fades a service icon into its help icon.
        private System.Timers.Timer m_animationTimer = null;
        private System.Timers.Timer m_headsetTimer = null;
        private System.Timers.Timer m_HelpImageTimer = null;
        private int m_nElapsedCount = 1;
        private int m_nElapsedCountHS = 0;

        /// <summary>Held unsignalled while a dial-up click runs, so that UIExit waits for it.</summary>
        private ManualResetEvent DialupComplete = null;
        private DateTime StartTime;
        private bool fConnected = false;
        private Image feCurrentHelpElement = null;

        // Proximity state, as the last notification or ProximityIsEnabled gave it.
        private bool g_device_connected = false;
        private uint g_dwBatteryLevel = 0;
        private int g_nProxSupported = 0;
        private int g_nUnlockEnabled = 0;
        private long g_prox_addr = 0;
        private int g_prox_state = 0;
        private string g_strEnableCfrm = "";

        private bool m_bBluetoothRadioStatus = false;
        private bool m_bHidConnected = false;
        private bool m_bIconHSInitialized = false;
        private bool m_bIsDeviceTrusted = false;
        private bool m_fShowMessageFromBtrez = false;

        private string m_strHelpFilePath = string.Empty;
        private string m_strTurnBluetoothAdapterOn = string.Empty;
        private string m_strTurnBluetoothAdapterOff = string.Empty;

        #endregion

        #region Construction and closing

        /// <summary>
        /// Builds the window for the device that App opened: registers the stack's callbacks,
        /// creates the timers, then lays out the UI in the order its data flows (the icons are
        /// set before they are copied, the visibilities before UIPresentationUpdate reads them).
        /// </summary>
        public mainWindow()
        {
            InitializeComponent();
            m_btwConfig = App.m_btwConfig;
            m_btwConfig.ODS(false, "+MainWindow.mainWindow");
            m_wbtosUtils = new wbtOSUtils();

            // The address is bare hex with no colons, parsed the way the rest of this class does.
            m_mybdAddr = (long)UInt64.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);
            m_devType = m_btwConfig.GetDeviceType();

            // Lock and unlock are each allowed by the stack's configuration; InitProximityUI
            // may later drop unlock when its credential provider is missing.
            bool bLockAllowed = (m_btwConfig.IsProximityLockAllowed() != 0);
            bool bUnlockAllowed = (m_btwConfig.IsProximityUnlockAllowed() != 0);
            if (bLockAllowed && bUnlockAllowed)
            {
                m_proximity_mode = BTWConfig.BTW_PROXIMITY_LOCK_AND_UNLOCK;
            }
            else if (bLockAllowed)
            {
                m_proximity_mode = BTWConfig.BTW_PROXIMITY_LOCK;
            }
            else if (bUnlockAllowed)
            {
                m_proximity_mode = BTWConfig.BTW_PROXIMITY_UNLOCK;
            }
            else
            {
                m_proximity_mode = BTWConfig.BTW_PROXIMITY_OFF;
            }

            m_btw_prox = new BTWProximity();
            m_btw_prox.SetOnProximityChangeCallback(OnProximityChange);

            // Both callbacks cast their user data back to this window.
            object userData = this;
            m_btwConfig.SetCallbacks(OnServiceStatusChange, ref userData, onDeviceStatusChange, ref userData);

            // The timers start disabled; UISetDeviceState and the help-icon hover set their
            // intervals and enable them.
            m_animationTimer = new System.Timers.Timer();
            m_animationTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            m_headsetTimer = new System.Timers.Timer();
            m_headsetTimer.Elapsed += new ElapsedEventHandler(OnHeadsetTimedEvent);
            m_HelpImageTimer = new System.Timers.Timer();
            // 14 ticks of 0.05 fade the icon to 0.30, so a fade takes about 0.7 s.
            m_HelpImageTimer.Interval = 50;
            m_HelpImageTimer.Elapsed += new ElapsedEventHandler(OnHelpImageTimedEvent);

            // Signalled while no dial-up click is running; UIExit waits on it.
            DialupComplete = new ManualResetEvent(true);

            m_phoneNumberList = new DialedNumberList(App.m_sdeviceAddr);
            RefreshPhoneMRUCombo();
            m_allowedDataTypes = new AllowedDragFormats();
            ServiceIconlistBox.ItemsSource = new SvcIconList();

            m_strHelpFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BTWUIExt.chm");
            m_strTurnBluetoothAdapterOn = "Turn Bluetooth adapter on";
            m_strTurnBluetoothAdapterOff = "Turn Bluetooth adapter off";

            // Outside test mode failures are shown to the user; in test mode they end the run.
            testShowErrorMsg = !App.m_testMode;

            SetMainWindowSizeAndPos();
            UICustomizeIcons();
            ShowServiceIconsonUI();
            SetProximityImages();
            UICustomizeForDeviceType();
            UIRearrangeOperations();
            UISetDeviceOperations();
            UISetConfigState();
            UISetFTPConfig();
            UIPresentationUpdate();
            UISetDeviceState();
            // Only headphones show the level that the proximity service reads.
            if (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADPHONES)
            {
                GetProximityDeviceBatteryLevel();
            }

            m_bWindowInitialized = true;

            // Test mode: the job given by /test=<job> runs once the window is shown, so that a
            // message it shows has a visible owner.
            if (App.m_testMode)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ExitDelegate(UIRunTestJob));
            }

            m_btwConfig.ODS(false, "-MainWindow.mainWindow");
        }

        /// <summary>
        /// Saves the window placement, stops the timers so no tick reaches a closed window, and
        /// removes the power handler.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.Window_Closing");
            SaveMainWindowSizeAndPos();
            m_animationTimer.Enabled = false;
            m_headsetTimer.Enabled = false;
            m_HelpImageTimer.Enabled = false;
            Dispose();
            m_btwConfig.ODS(false, "-MainWindow.Window_Closing");
        }

        #endregion

        #region Link handlers: browse, send, backup, restore

        /// <summary>
        /// Browse files link: opens the device's folders, as a click on the device image does.
        /// </summary>
        public void onClickBrowse(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickBrowse");
            testResult = TESTRESULT.TEST_PASS;
            if (m_btwConfig.isFTPInstalled() == true)
            {
                m_btwConfig.BrowseDeviceFiles();
            }
            else
            {
                testResult = TESTRESULT.TEST_SERVICE_NOT_SUPPORTED;
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickBrowse");
        }

        /// <summary>
        /// Send files link: the chosen files are sent as dropped files are, quoted and separated
        /// by spaces, unless another transfer is running.
        /// </summary>
        public void onClickSend(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSend");
            testResult = TESTRESULT.TEST_PASS;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog(this) == true)
            {
                SendFiles(syncSessionConfig.QuotedNames(dialog.FileNames));
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickSend");
        }

        /// <summary>
        /// Sends quoted file names to the device, or tells the user that a transfer is already
        /// running (btrez 11032, or its English text); a test run fails instead, with no message.
        /// </summary>
        private void SendFiles(string sFileNames)
        {
            if (!(App.IsApplicationAlreadyRunning("btsendto_explorer")))
            {
                m_btwConfig.SendFileToDevice(sFileNames);
            }
            else
            {
                testResult = TESTRESULT.TEST_FAIL;
                string ftpMsg = m_wbtosUtils.GetStringFromBtrez(11032);
                if (ftpMsg.Length == 0)
                {
                    ftpMsg = "FTP in progress...Please try again later.";
                }
                if (testShowErrorMsg)
                {
                    System.Windows.Forms.MessageBox.Show(ftpMsg);
                }
            }
        }

        /// <summary>
        /// This computer's folder for the device's PIM backup; each device has its own, named by
        /// its address.
        /// </summary>
        private string PIMBackupFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BTWUIExt", "Backup", App.m_sdeviceAddr);
        }

        /// <summary>
        /// Backup link: the device's contacts and calendar items are saved as files in its backup
        /// folder on this computer, from which the restore link sends them back.
        /// </summary>
        public void onClickBackup(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickBackup");
            testResult = TESTRESULT.TEST_PASS;

            // A running sync holds the device's PIM service.
            if (!CheckIfSyncStarted())
            {
                return;
            }

            BTW_CONFIG_RETCODE retCode = m_btwConfig.BackupPIMItems(PIMBackupFolder());
            if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                testResult = (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED) ? TESTRESULT.TEST_SERVICE_NOT_SUPPORTED : TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                        String.Format(App.GetString(App.BTWUIExtResourceIDS.stringErrorConnectingDevice), m_btwConfig.getDeviceName()),
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickBackup");
        }

        /// <summary>
        /// Restore link: the contacts (vCards) of the device's last backup are sent back to it,
        /// as the send link sends files.
        /// </summary>
        public void onClickRestore(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickRestore");
            testResult = TESTRESULT.TEST_PASS;

            if (!CheckIfSyncStarted())
            {
                return;
            }

            string folder = PIMBackupFolder();
            string sFileNames = Directory.Exists(folder) ? syncSessionConfig.QuotedNames(Directory.GetFiles(folder, "*.vcf")) : "";

            if (sFileNames.Length > 0)
            {
                SendFiles(sFileNames);
            }
            else
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                        String.Format("No backup of {0} was found on this computer.", m_btwConfig.getDeviceName()),
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickRestore");
        }

        #endregion

        #region Settings check boxes

        /// <summary>
        /// A click on a notification, SCMS-T or hands-free calls check box enables the Apply
        /// button of its group, as onClickRB does for the radio buttons; Apply saves the change.
        /// </summary>
        public void onClickSettingsCheckBox(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSettingsCheckBox");
            if (sender == chkboxaudioNotify || sender == chkboxvisualNotify)
            {
                btnApplyNotificationInfo.IsEnabled = true;
            }
            else if (sender == chkboxSCMS)
            {
                btnApplySCMS.IsEnabled = true;
            }
            else if (sender == chkboxAllowHFCalls)
            {
                btnApplyAuthorizationInfo.IsEnabled = true;
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickSettingsCheckBox");
        }

        #endregion

        #region Remote HID group

        /// <summary>
        /// Fills the remote HID group: its action text names the device, and its button shows
        /// the connect or disconnect caption for the current state.
        /// </summary>
        private void InitHidContent()
        {
            m_btwConfig.ODS(false, "+MainWindow.InitHidContent");
            // No string resource names the HID service, so the title keeps its markup text and
            // only the device name is filled in here.
            txtHidAction.Text = string.Format("Use {0} as a remote control for this computer", m_btwConfig.getDeviceName());
            m_bHidConnected = m_btwConfig.IsHidServiceConnected(false);
            SetHidDeviceConnectButtonContent(m_bHidConnected);
            m_btwConfig.ODS(false, "-MainWindow.InitHidContent");
        }

        /// <summary>The HID button offers the opposite of the current state.</summary>
        private void SetHidDeviceConnectButtonContent(bool connected)
        {
            if (connected)
            {
                btnHidConnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
            }
            else
            {
                btnHidConnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
            }
        }

        #endregion

        /// <summary>
        /// The wake-up settings link of the proximity power-save options: Windows' power options,
        /// where the computer's sleep and wake-up behaviour is set.
        /// </summary>
        public void onClickChangeWakeUpSettings(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickChangeWakeUpSettings");
            System.Diagnostics.Process.Start("control.exe", "powercfg.cpl");
            m_btwConfig.ODS(false, "-MainWindow.onClickChangeWakeUpSettings");
        }

        /// <summary>Proximity trace, through the stack's debug output.</summary>
        private void ProxODS(string text)
        {
            m_btwConfig.ODS(false, text);
        }
    }
}
