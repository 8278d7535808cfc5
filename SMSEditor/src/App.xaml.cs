/*
 * Parses the command line for a device address and optional test switches, and refuses to start a
 * second copy for the same device. It then builds a BTWConfig for that address, which AppInit uses
 * to register callbacks and start a MAP message-server connection. The native callbacks are
 * filtered by the session handle latched in m_lHandle and re-raised as static events for window
 * code to subscribe to. app_Startup must create m_btwConfig before AppInit or the callbacks run,
 * since those dereference it without a null check. app_Exit sets the shutdown flag, disconnects,
 * deletes the link and uninitializes, and LogTrace writes nothing while m_btwConfig is null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Resources;
using wbtapiM;
namespace SMSEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

		/// <summary>
		/// Used by IsAppAlreadyRunning to give focus to the window of the copy already running.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		// Constants defined in Windows API
		private const int SW_HIDE = 0;
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
		private const int SW_SHOWMAXIMIZED = 3;
		private const int SW_SHOWNOACTIVATE = 4;
		/// <summary>
		/// Passed to ShowWindowAsync to bring a minimized window back to its earlier size and
		/// position.
		/// </summary>
		private const int SW_RESTORE = 9;
		private const int SW_SHOWDEFAULT = 10;

		/// <summary>
		/// Posts the show request to the target window's thread and returns without waiting for it.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		/// <summary>
		/// True when the window is minimized, which is the only case where IsAppAlreadyRunning asks
		/// for a restore.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool IsIconic(IntPtr hWnd);

		/// <summary>
		/// Raised by onMsgNotify with the status, both values and the text passed through
		/// unchanged, only for the current session handle.
		/// </summary>
		public delegate void SMSCallbackCountHandler(int lStatus,
												   int lValue1,
												   int lValue2,
												   string lpMsg,
												   object userData);
		public static event SMSCallbackCountHandler SMSCallbackCountEvent;
		/// <summary>
		/// Raised by onMsgRead once per message read on the current session handle, whether or not
		/// the sender is empty.
		/// </summary>
		public delegate void SMSCallbackMsgHandler(int lIndex,
													  string lpSender,
													  string lpMsg,
													  string TimeStamp,
													  string name,
													  int iStatus,
													  object userData);
		public static event SMSCallbackMsgHandler SMSCallbackMsgEvent;
		/// <summary>
		/// Raised by OnMapStateCallBack for every status update it accepts, after any Status 0
		/// callback registration is done.
		/// </summary>
		public delegate void MAPStateCallBackHandler(long bda,
													  uint cod,
													  string strBdName,
													  int Handle,
													  int Status,
													  object userData);
		public static event MAPStateCallBackHandler MAPStateCallBackEvent;
		/// <summary>
		/// Carries localized status-bar text; raise it through CallAPPSMSStatusBarStatusEvent,
		/// which skips the call when nobody subscribed.
		/// </summary>
		public delegate void APPSMSStatusBarStatusHandler(string str);
		public static event APPSMSStatusBarStatusHandler APPSMSStatusBarStatusEvent;
		/// <summary>
		/// Raised by onMsgRead after each read on the current handle, even when SMSCallbackMsgEvent
		/// has no subscriber.
		/// </summary>
		public delegate void SMSWaitHandler(int lHandle,
												   int lIndex);
		public static event SMSWaitHandler SMSWaitHandlerEvent;

		/// <summary>
		/// Hex text from /deviceAddr; null until parsed, and the value FFFFFF in any case makes
		/// startup skip creating BTWConfig.
		/// </summary>
		public static string m_sdeviceAddr = null;
        public static string m_callingNumber = null;
        /// <summary>
        /// Built by app_Startup from /testSetFilenames as a run of quoted names, each semicolon in
        /// the argument closing one quote and opening the next.
        /// </summary>
        public static string m_Filenames = null;
        public static string m_testSMSMessage = null;
        /// <summary>
        /// Each flag below is set to true only by app_Startup when its /test value or /testSet
        /// argument appears; no code here resets it.
        /// </summary>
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
        public static bool m_testSetNumber = false;
        public static bool m_testCallNumber = false;
        public static bool m_testHangupCall = false;
        public static bool m_testFilenames = false;
        public static bool m_testSendMessage = false;
        public static bool m_testClose = false;

        public static System.Windows.Controls.Image m_imageDevice = null;
        /// <summary>
        /// Null when the address is FFFFFF or Initialize failed; AppInit, SMSMAPConnect and the
        /// callbacks need it to be non-null.
        /// </summary>
        public static BTWConfig m_btwConfig = null;
        public static string m_DeviceName = string.Empty;
        /// <summary>
        /// Makes app_Exit show the usage message, covering no arguments, a malformed argument and a
        /// missing device address alike.
        /// </summary>
        private static bool m_fInvalidCommandline = false;
        /// <summary>
        /// -1 until the first accepted OnMapStateCallBack stores its handle; notifications and
        /// reads for any other handle are dropped.
        /// </summary>
        public static int m_lHandle = -1;
        private BTW_CONFIG_RETCODE m_appStartupRetCode;

		 /// <summary>
		 /// Another instance counts as running when its command line contains this process name and
		 /// the device address argument, in any case. The first match is brought to the front, and
		 /// true is returned so the caller can exit.
		 /// </summary>
		 public static bool IsAppAlreadyRunning()
		{
			LogTrace(false, "+App.IsAppAlreadyRunning", false);
			bool retVal = false;
			// Stays empty when no address was given, and since every string contains the empty
			// string, only the process-name test then decides a match.
			string deviceAddrArgv = "";

			if (App.m_sdeviceAddr != null)
			{
				deviceAddrArgv = App.m_sdeviceAddr.ToLower();
			}

			Process currentProcess = Process.GetCurrentProcess();
			Process[] allProcesses = Process.GetProcesses();
			ManagementScope scope = new ManagementScope();
			// WMI is queried because Process objects do not expose another process's command line.
			ObjectQuery query = new ObjectQuery("Select * from Win32_Process");
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
			ManagementObjectCollection processes = searcher.Get();
			foreach (ManagementObject item in processes)
			{
				int processId = int.Parse(item["ProcessId"].ToString());
				if (currentProcess.Id != processId)
				{

					// Lowercased to match the lowercased command line, so an executable path in
					// any case still matches.
					string processName = currentProcess.ProcessName.ToLower();
					Object CommandLineObj = item["CommandLine"];
					if (CommandLineObj != null)
					{
						string commandLine = CommandLineObj.ToString().ToLower();
						if (commandLine.Contains(processName) && commandLine.Contains(deviceAddrArgv))
						{
							// WMI gives only the process ID, so the matching Process is looked up
							// to reach its MainWindowHandle.
							foreach (Process p in allProcesses)
							{
								if (p.Id == processId)
								{
									// bring the window to front and restore it from minimized state
									IntPtr handle = p.MainWindowHandle;
									if (IsIconic(handle))
									{
										ShowWindowAsync(handle, SW_RESTORE);
									}
									// Bring to front
									SetForegroundWindow(handle);
								}
							}
							retVal = true;
							// Stops at the first matching process; any later copies are neither
							// restored nor focused.
							break;
						}
					}
				}
			}
			processes.Dispose();
			searcher.Dispose();
			LogTrace(false, "-App.IsAppAlreadyRunning", false);
			return retVal;
		}
        private void app_Startup(object sender, StartupEventArgs e)
        {
            LogTrace(false, "+App.app_Startup", false);
			AppSettings.GetAppConfig();
			if (e.Args.Length == 0)
            {
                // app_Exit shows the usage once, as for a malformed argument.
                m_fInvalidCommandline = true;
                this.Shutdown();
                App.LogTrace(false, "-App.app_Startup  - No command line arguments", false);
                return;
            }
            // Accepts /name=value anywhere in an argument, with both parts made of word
            // characters, e.g. /deviceAddr=0012AB34CD56 gives argname /deviceAddr and argvalue
            // 0012AB34CD56.
            string strPattern = @"(?<argname>/\w+)=(?<argvalue>\w+)";
            Match m;
            foreach (string arg in e.Args)
            {
                m = Regex.Match(arg, strPattern);
                if (m.Success)
                {
                    // Names that match the pattern but are not listed are ignored, as are unknown
                    // /test values.
                    switch (m.Groups["argname"].Value)
                    {
                        case "/deviceAddr":
                            m_sdeviceAddr = m.Groups["argvalue"].Value;
                            break;
                        case "/test":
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
                                case "Close":
                                    m_testClose = true;
                                    break;
                            }
                            break;
                        case "/testSetNumber":
                            m_callingNumber = m.Groups["argvalue"].Value;
                            m_testSetNumber = true;
                            break;
                        case "/testSetFilenames":
                            // Skips the 18 characters of "/testSetFilenames=" and keeps the raw
                            // rest, so dots and semicolons the regex would stop at are kept, e.g.
                            // a.txt;b.txt becomes "a.txt""b.txt".
                            m_Filenames = arg.Substring(18);
                            m_Filenames = "\"" + m_Filenames.Replace(";", "\"\"") + "\"";
                            m_testFilenames = true;
                            break;
                        case "/testSetMessage":
                            // Skips the 16 characters of "/testSetMessage=" and keeps the rest of
                            // the argument verbatim, including spaces and punctuation.
                            m_testSMSMessage = arg.Substring(16);
                            m_testSendMessage = true;
                            break;
                    }
                }
                else
                {
                    // One argument without the /name=value form aborts the whole startup, even if
                    // earlier ones were valid.
                    m_fInvalidCommandline = true;
                    this.Shutdown();
                    App.LogTrace(false, "-App.app_Startup  - Invalid command line arguments", false);
                    return;
                }
            }
            // Arguments without a device address are reported as invalid, as a malformed one is.
            if (m_sdeviceAddr == null)
            {
                m_fInvalidCommandline = true;
                this.Shutdown();
                App.LogTrace(false, "-App.app_Startup  - No device address", false);
                return;
            }
            if (IsAppAlreadyRunning())
            {
				// AllowHexSpecifier takes bare hex digits with no 0x prefix, e.g. 0012AB34CD56;
				// UInt64.Parse throws if the text is not hex.
				m_btwConfig = new BTWConfig((long)(UInt64.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier)));
				if (m_btwConfig != null)
				{
					m_btwConfig = null;
				}
				this.Shutdown();
                App.LogTrace(false, "-App.app_Startup  - App Already Running", false);
                return;
            }
			// FFFFFF, compared without regard to case, leaves m_btwConfig null, so m_DeviceName
			// stays empty and LogTrace writes nothing.
			if (m_sdeviceAddr.ToUpper() != "FFFFFF")
            {
				m_btwConfig = new BTWConfig((long)(UInt64.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier)));
				m_appStartupRetCode = m_btwConfig.Initialize();
				m_btwConfig.ODS(false, "Aftrer m_btwConfig.Initialize()");
				// On any result other than CONFIG_SUCCESS the config is uninitialized and cleared
				// before shutdown, so app_Exit will not disconnect it again.
				if (m_appStartupRetCode != BTW_CONFIG_RETCODE.CONFIG_SUCCESS)
				{
					if (m_btwConfig != null)
					{
						m_btwConfig.Uninitialize();
						m_btwConfig = null;
					}
					this.Shutdown();
					App.LogTrace(false, "-App.app_Startup  - appStartupRetCode != BTW_CONFIG_RETCODE.CONFIG_SUCCESS", false);
					return;
				}
			}
            if (m_btwConfig != null)
            {
                m_DeviceName = m_btwConfig.getDeviceName();
            }
        }

        /// <summary>
        /// Only the exact culture names he-IL and ar-SA switch the window to right-to-left; others
        /// such as ar-EG stay left-to-right.
        /// </summary>
        public static void SetFlowDirection(Window w)
        {
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "he-IL" ||
                System.Globalization.CultureInfo.CurrentUICulture.Name == "ar-SA")
                w.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            else
                w.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }
        /// <summary>
        /// Changes both the UI culture used for resources and the formatting culture, but only on
        /// the calling thread.
        /// </summary>
        private static void SetFrenchCulture()
        {
            string ln = "fr-FR";

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ln);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(ln);
        }

        /// <summary>
        /// Runs the same teardown as the Exit event; passing null is fine because app_Exit never
        /// reads its event arguments.
        /// </summary>
        private void Dispose()
        {
            app_Exit(this, null);
        }
        /// <summary>
        /// Created on first use; when it already exists AppInit and OnMapStateCallBack call Init on
        /// it again instead of replacing it.
        /// </summary>
        private static BTW_SMS_EventHelper objBTW_SMS_EventHelper = null;
       public static void AppInit()
        {
            LogTrace(false, "+App.AppInit", false);
            // register device properties callback.
			object userData = new object();
			// The same userData object is passed by reference to every registration, so all
			// callbacks receive that one object back.
			m_btwConfig.SetCallbacks(OnServiceStatusChange, ref userData, onDeviceStatusChange, ref userData);
            // set MAP callback function.
            m_btwConfig.SetOnMAPStatusChangedCallback(new _onMAPStateChangeCallback(App.OnMapStateCallBack), ref userData);
			// Only the notify callback is set here; the read-complete callback is registered once
			// OnMapStateCallBack sees Status 0.
			m_btwConfig.SetOnMAPMsgNotifyCallback(onMsgNotify,ref userData);
			if (objBTW_SMS_EventHelper == null)
            {
                objBTW_SMS_EventHelper = new BTW_SMS_EventHelper();
            }
            else
            {
                objBTW_SMS_EventHelper.Init();
            }
            // A connect that reports authentication pending ends the process at once with exit
            // code 0, skipping the normal Exit path.
            if (SMSMAPConnect(userData) == false)
            {
                System.Environment.Exit(0);
            }
            App.LogTrace(false, "-App.AppInit", false);
        }
        public static void OnServiceStatusChange(long bda, object userData, int lStatus)
        {

        }
        /// <summary>
        /// Any device status change uninitializes the config and ends the process.
        /// </summary>
        public static void onDeviceStatusChange(object userData)
        {
            App.LogTrace(false, "+App.onDeviceStatusChange", false);
            m_btwConfig.Uninitialize();
            System.Environment.Exit(0);
            App.LogTrace(false, "-App.onDeviceStatusChange", false);
        }
        public static bool SMSMAPConnect(object obj)
        {
            LogTrace(false, "+App.SMSMAPConnect", false);
            bool retVal = false;

            // Any state other than STATE_NOSESSION means an earlier session exists, so it is
            // disconnected before a new connect starts.
            if (m_btwConfig.m_MapState != BTW_ITEM_STATE.STATE_NOSESSION)
            {
                App.SMSMAPDisconnect();
            }
            App.LogTrace(false, "m_MapState" + m_btwConfig.m_MapState, true);
            App.CallAPPSMSStatusBarStatusEvent(App.GetResourceString("Connecting"));
            BTW_CONFIG_RETCODE ret = m_btwConfig.MAPConnectMessageServer();
            App.LogTrace(false, "After Calling MAPConnectMessageServer", false);
            App.LogTrace(false, "BTW_CONFIG_RETCODE" + ret, true);
            // Only SMS_AUTHENTICATION_PENDING counts as failure; any other return code gives true.
            if (BTW_CONFIG_RETCODE.SMS_AUTHENTICATION_PENDING != ret)
            {
                retVal = true;
            }
            else
            {
                App.CallAPPSMSStatusBarStatusEvent(App.GetResourceString("Connect_SMS_Error"));
                retVal = false;
            }
            App.LogTrace(false, "-App.SMSMAPConnect", false);
            return retVal;
        }
        public static void CallAPPSMSStatusBarStatusEvent(string str)
        {
            if (APPSMSStatusBarStatusEvent != null)
                APPSMSStatusBarStatusEvent(str);
        }
        public static void SMSMAPDisconnect()
        {
            App.LogTrace(false, "+App.SMSMAPDisconnect", false);
            if (m_btwConfig != null)
            {
                // Uses m_lHandle as it stands, which is -1 if no state callback has arrived yet.
                m_btwConfig.MAPDisconnectMessageServer(m_lHandle);
            }
            App.LogTrace(false, "-App.SMSMAPDisconnect", false);
        }
        public static void onMsgNotify(int lHandle, int lStatus, int lValue1, int lValue2,
            string lpMsg, object userData)
        {
            // Checked before logging, so notifications for another session leave no trace; before
            // the first state callback only handle -1 passes.
            if (lHandle != m_lHandle)
            {
                return;
            }
            App.LogTrace(false, "+App.onMsgNotify", false);
            if (SMSCallbackCountEvent != null)
            {
                App.LogTrace(false, "onMsgNotify   status = "  + lStatus + " lValue1 = " + lValue1 + " lValue2 = " + lValue2 + " lpMsg = " + lpMsg, true);
                App.LogTrace(false, "Before SMSCallbackCountEvent", false);
                SMSCallbackCountEvent(lStatus, lValue1, lValue2, lpMsg, userData);
                App.LogTrace(false, "After SMSCallbackCountEvent", false);
            }
            App.LogTrace(false, "-App.onMsgNotify", false);
        }
        public static void onMsgRead(int lHandle, int lIndex, string lpSender,
                    string lpMsg, string TimeStamp, string name, int iStatus, object userData)
        {
            App.LogTrace(false, "+App.onMsgRead", false);
            // ignore all reading message not on this handle.
            if (lHandle != m_lHandle)
            {
                return;
            }
            if (SMSCallbackMsgEvent != null)
            {
                App.LogTrace(false, "onMsgRead   lIndex = " + lIndex + " lpSender = " + lpSender + " Message = " + lpMsg + " TimeStamp = " + TimeStamp + " name = " + name + " iStatus = " + iStatus + "", true);
                // Both branches raise the event with the same arguments; an empty or null sender
                // only changes the log text.
                if (!String.IsNullOrEmpty(lpSender))
                {
                    App.LogTrace(false, "Before SMSCallbackMsgEvent", false);
                    SMSCallbackMsgEvent(lIndex, lpSender, lpMsg, TimeStamp, name, iStatus, userData);
                    App.LogTrace(false, "After SMSCallbackMsgEvent", false);
                    // A 10 ms pause after each message.
                    Thread.Sleep(10);
                }
                else
                {
                    App.LogTrace(false, "Message sender is empty.  Calling SMSCallbackMsgEvent", false);
                    SMSCallbackMsgEvent(lIndex, lpSender, lpMsg, TimeStamp, name, iStatus, userData);
                    App.LogTrace(false, "After SMSCallbackMsgEvent", false);
                    Thread.Sleep(10);
                }
            }
            if (SMSWaitHandlerEvent != null)
            {
                SMSWaitHandlerEvent(lHandle, lIndex);
            }
            App.LogTrace(false, "-App.onMsgRead", false);
        }

        public void app_Exit(object sender, ExitEventArgs e)
        {
            App.LogTrace(false, "+App.app_Exit", false);
            AppSettings.SetAppConfig();
            // Shows the usage message after settings are saved; the flag is set only by
            // app_Startup on a bad command line.
            if (m_fInvalidCommandline)
            {
                System.Windows.Forms.MessageBox.Show(GetResourceString("No_Command_Line_Arguments"));
            }

            if (m_btwConfig != null)
            {
                App.LogTrace(false, "Before MAPDisconnectMessageServer", false);
                // Set before disconnecting so OnMapStateCallBack returns at once for any state
                // callback raised during teardown.
                m_btwConfig.m_fShutdown = true;
                m_btwConfig.MAPDisconnectMessageServer(m_lHandle);
                App.LogTrace(false, "delete shortcut file", false);
                // Disconnect comes first, then the link is deleted, and Uninitialize runs last.
                m_btwConfig.MapDeleteLink();
                App.LogTrace(false, "After MAPDisconnectMessageServer", false);
                m_btwConfig.Uninitialize();
            }
            App.LogTrace(false, "-App.app_Exit", false);
        }
        public static void OnMapStateCallBack(long bda, uint cod, string strBdName, int Handle, int Status, object userData)
        {
            App.LogTrace(false, "+App.OnMapStateCallBack", false);

            // After app_Exit has begun, state updates are neither latched nor forwarded to
            // subscribers.
            if (m_btwConfig.m_fShutdown)
            {
                return;
            }

            // The first callback decides the session, e.g. with m_lHandle at -1 a callback for
            // handle 5 stores 5 and a later one for handle 7 is ignored.
            if (App.m_lHandle == -1)
            {
                App.m_lHandle = Handle;
            }
            else if (App.m_lHandle != Handle)
            {
                App.LogTrace(false, "OnMapStateCallBack() Ignore un-intended status update", true);
                return;
            }
            // Status 0 registers the notify and read-complete callbacks for the latched session;
            // other statuses are only forwarded.
            if (Status == 0)
            {
                App.LogTrace(false, "Before registering SetOnMAPMsgNotifyCallback and SetOnMAPReadMsgCompleteCallback", true);
                m_btwConfig.SetOnMAPMsgNotifyCallback(onMsgNotify, ref userData);
                m_btwConfig.SetOnMAPReadMsgCompleteCallback(onMsgRead, ref userData);
                if (objBTW_SMS_EventHelper == null)
                {
                    objBTW_SMS_EventHelper = new BTW_SMS_EventHelper();
                }
                else
                {
                    objBTW_SMS_EventHelper.Init();
                }
                App.LogTrace(false, "After registering SetOnMAPMsgNotifyCallback and SetOnMAPReadMsgCompleteCallback", true);
            }
            if (MAPStateCallBackEvent != null)
            {
                App.LogTrace(false, "Before MAPStateCallBackEvent", false);
                MAPStateCallBackEvent(bda, cod, strBdName, Handle, Status, userData);
                App.LogTrace(false, "After MAPStateCallBackEvent", false);
            }

            App.LogTrace(false, "-App.OnMapStateCallBack", false);
        }
        public static string GetResourceString(string key)
        {
            App.LogTrace(false, "+App.GetResourceString -" + key, false);
            string outStr = string.Empty;
            try
            {
                // FindResource throws when the key is missing; the catch logs it as an error and
                // the method returns an empty string instead.
                outStr = Application.Current.FindResource(key).ToString();
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + System.Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-App.GetResourceString -" + key, false);
            return outStr;
        }
        public static void LogTrace(bool IsError, string trace, bool isDebug)
        {
            // Formats the handle, e.g. 5 gives "Dev handle: (5) +App.AppInit", while -1 is shown
            // as Unassigned.
            string handleText = m_lHandle.ToString();
            // Output goes through BTWConfig.ODS, so nothing is logged before the config exists or
            // when the address was FFFFFF.
            if (m_btwConfig != null)
            {
                if (handleText.Equals("-1"))
                {
                    handleText = "Unassigned";
                }
                m_btwConfig.ODS(IsError, "Dev handle: (" + handleText + ") " + trace);
            }
        }

	}
}
