/*
 * Fills the main window's SMS and Proximity panels with localized text, and reads and writes
 * proximity power-save settings and per-device window placement in the registry. It also reacts to
 * MAP state callbacks by moving SMS button updates onto the UI thread, and styles the window for
 * the connected device's type and supported audio services. Service icons are built by saving icon
 * bitmaps to a resources folder beside the executable and then loading them back as WPF images.
 * State shared across these methods is m_btwConfig for logging and device queries,
 * App.m_sdeviceAddr as the hex device address, and the controls themselves. SetProximityImages
 * copies iconProximity.Source, which only ShowServiceIconsonUI assigns, so that method must run
 * first for the lock image to appear.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using Microsoft.Win32;
using wbtapiM;
using WindowWrapper = System.Windows.Interop.HwndSource;
using System.Windows.Input;

namespace BTWUIExt
{
  /// <summary>
  /// Interaction logic for mainWindow.xaml
  /// </summary>

  public partial class mainWindow : Window
	{     
		#region private methods for SMS
		
        /// <summary>
        /// Parameterless delegate type that SetSMSContent wraps around its anonymous method so the
        /// method can be passed to Dispatcher.Invoke.
        /// </summary>
        [ComVisible(true)]
        public delegate void VoidDelegate();
        /// <summary>
        /// Subscribes the MAP state handler and then sets the SMS title, prompt and button caption.
        /// Each string is applied only when the resource is non-empty, so a missing resource leaves
        /// the XAML default in place. Every call adds another subscription, so calling it twice
        /// makes the handler run twice per event.
        /// </summary>
        private void InitSMSContent()
        {          
            App.MAPStateCallBackEvent += new App.MAPStateCallBackHandler(App_MAPStateCallBackEvent);
            string str = string.Empty;
            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSTitle));
            if (str != string.Empty)
            {
                textBlockSMSTitle.Text = str;
            }

            str = string.Empty;
            // The device name fills the resource's first placeholder; for example a resource
            // "Connect to {0}" with device name "Phone" gives "Connect to Phone".
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSConnect), m_btwConfig.getDeviceName());
            if (str != string.Empty)
            {
                txtSMSAction.Text = str;
            }
            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnConnect));
            if (str != string.Empty)
            {
                btnSMSConnect.Content = str;
            }                       
        }
        #endregion

        #region private methods for Proximity
        
        /// <summary>
        /// Copies the computer image and the proximity icon into the Proximity panel. A null source
        /// is skipped, so the panel keeps whatever image it already had.
        /// </summary>
        private void SetProximityImages()
        {
            if (imageComputer.Source != null)
            {
                ProximityMyComputerImage.Source = imageComputer.Source;
            }
            if (iconProximity.Source != null)
            {
                ProximityLockImage.Source = iconProximity.Source;
            }
        }
        
        /// <summary>
        /// Returns the stored power-save action, which LoadPowerSaveCombo uses directly as a combo
        /// index. A missing key or value yields 0, the first entry (Lock).
        /// </summary>
        private int GetProximityPowerSaveOption()
        {            
            m_btwConfig.ODS(false, "+MainWindow.GetProximityPowerSaveOption");
            int powerSaveOption = 0;
            string strValueName = "PowerSaveOption";
            // An empty machine name makes OpenRemoteBaseKey open the local machine's hive rather
            // than a remote one.
            RegistryKey rk_localMachine = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "");
            RegistryKey rk_sub = rk_localMachine.OpenSubKey(@"SOFTWARE\Talvalio\BTConfig\Proximity");
            if (rk_sub != null)
            {
                Object regValue = rk_sub.GetValue(strValueName);
                if (regValue != null)
                {
                    // The unboxing cast requires the value to be stored as a DWORD; a value of any
                    // other registry type throws here, and nothing in this method catches it.
                    powerSaveOption = (int)regValue;
                }
                rk_sub.Close();
            }
            rk_localMachine.Close();
            m_btwConfig.ODS(false, "-MainWindow.GetProximityPowerSaveOption");
            return powerSaveOption;
        }
        /// <summary>
        /// Writes the power-save action as a DWORD under the machine-wide Proximity key. It returns
        /// true only when SetValue succeeds; a failure to create the key or write the value is
        /// logged and gives false.
        /// </summary>
        private bool SaveProximityPowerSaveOption(int powerSaveOption)
        {            
            m_btwConfig.ODS(false, "+MainWindow.SaveProximityPowerSaveOption");
            bool bSaved = false;
            string strValueName = "PowerSaveOption";
            RegistryKey rk_localMachine = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "");
            RegistryKey rk_sub = null;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise; writing under
                // LocalMachine needs write access to that hive, and a refusal lands in the catch
                // with rk_sub still null.
                rk_sub = rk_localMachine.CreateSubKey(@"SOFTWARE\Talvalio\BTConfig\Proximity");
            }
            catch (System.Exception e)
            {
                m_btwConfig.ODS(true, e.ToString());
            }
            if (rk_sub != null)
            {
                try
                {
                    rk_sub.SetValue(strValueName, powerSaveOption, RegistryValueKind.DWord);
                    bSaved = true;
                }
                catch (System.Exception e)
                {
                    m_btwConfig.ODS(true, "Error saving config to registry." + e.ToString());
                }
                rk_sub.Close();
            }
            rk_localMachine.Close();
            m_btwConfig.ODS(false, "-MainWindow.SaveProximityPowerSaveOption");
            return bSaved;
        }
        /// <summary>
        /// Reports whether proximity is configured to control power state: true only when
        /// EnablePowerSave exists and is non-zero, false when the key or value is absent. The
        /// registry is read anew on each call, and InitProximityContent calls it twice.
        /// </summary>
        private bool IsProximityPowerSaveEnabled()
        {
            m_btwConfig.ODS(false, "+MainWindow.IsProximityPowerSaveEnabled");
            bool bEnabled = false;
            string strValueName = "EnablePowerSave";
            int enablePowerSave = 0;
  
            RegistryKey rk_localMachine = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "");
            RegistryKey rk_sub = rk_localMachine.OpenSubKey(@"SOFTWARE\Talvalio\BTConfig\Proximity");
            if (rk_sub != null)
            {
                Object regValue = rk_sub.GetValue(strValueName); // Get the enable power save switch
                if (regValue != null)
                {
                    enablePowerSave = (int)regValue;
                    if (enablePowerSave != 0)
                    {
                        m_btwConfig.ODS(false, "MainWindow.IsProximityPowerSaveEnabled - returning false");
                        bEnabled = true;
                    }
                }
                rk_sub.Close();
            }
            rk_localMachine.Close();
            m_btwConfig.ODS(false, "-MainWindow.IsProximityPowerSaveEnabled");
            return bEnabled;
        }
        /// <summary>
        /// Sets the Proximity panel's texts, chooses the slider header by power-save state, shows
        /// or hides the power-save controls, configures slider stepping and hooks the slider's
        /// change handler. As in InitSMSContent, empty resource strings leave the existing control
        /// text untouched.
        /// </summary>
        private void InitProximityContent()
        {            
            string str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityTitle));
            if (str != string.Empty)
            {
                textBlockProximityTitle.Text = str;
            }

            str = string.Empty;
            // The device name is substituted into the resource's placeholder, the same way as the
            // SMS prompt.
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityDeviceConnectNew), m_btwConfig.getDeviceName());
            if (str != string.Empty)
            {
                txtEnableDisableProximity.Text = str;
            }

            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityInactive));
            if (str != string.Empty)
            {
                txtProximityInactive.Text = str;
            }

            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityReconnect));
            if (str != string.Empty)
            {
                btnProximityReconnect.Content = str;
            }            
            
            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityExpanderHeader));
            if (str != string.Empty)
            {
                ProxExpander.Header = str;
            }
            str = string.Empty;
            // The slider header wording depends on whether power-save control is enabled.
            if (this.IsProximityPowerSaveEnabled())
            {
                str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityPowerSaveSliderHeader));
            }
            else
            {
                str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximitySliderHeader));
            }
            if (str != string.Empty)
            {
                textBlockProxSlider.Text = str;
            }
            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSSliderToolTip));
            if (str != string.Empty)
            {
                Lock_SliderUsrCtrl.LowerSlider.ToolTip = str;
            }
            wbtapiM.wbtOSUtils wbtOSUtils = new wbtapiM.wbtOSUtils();

            // The wake-up settings text is taken from a string resource loaded by ID through
            // wbtOSUtils rather than from App.GetString.
            txtChangeWakeUpSettings.Text = wbtOSUtils.GetStringFromBtrez(16314);

            // When power save is enabled the combo is shown but stays disabled, so it displays the
            // stored choice without letting it be edited here. When power save is disabled, both
            // the combo and the wake-up link are collapsed.
            if (IsProximityPowerSaveEnabled())
            {
                comboPowerSave.IsEnabled = false;
                comboPowerSave.Visibility = System.Windows.Visibility.Visible;

                txtChangeWakeUpSettings.IsEnabled = true;
                txtChangeWakeUpSettings.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // If power state settings are not configured to be controlled by Proximity, hide combo and launcher
                comboPowerSave.IsEnabled = false;
                comboPowerSave.Visibility = System.Windows.Visibility.Collapsed;

                txtChangeWakeUpSettings.IsEnabled = false;
                txtChangeWakeUpSettings.Visibility = System.Windows.Visibility.Collapsed;
            }                        
            // With ticks every 0.5 and snapping on, a drag to 2.3 settles on 2.5, the nearest
            // tick. Keyboard and page steps move by the same 0.5.
            Lock_SliderUsrCtrl.LowerSlider.LargeChange = 0.5;
            Lock_SliderUsrCtrl.LowerSlider.SmallChange = 0.5;
            Lock_SliderUsrCtrl.LowerSlider.TickFrequency = 0.5;
            Lock_SliderUsrCtrl.LowerSlider.IsSnapToTickEnabled = true;

            // The handler is attached after the slider is configured. Each call to this method
            // adds one more subscription.
            Lock_SliderUsrCtrl.LowerSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Lock_Slider_ValueChanged);
        }
		/// <summary>
		/// Sends the lock threshold to the proximity API on each slider change, including every
		/// snapped step while dragging.
		/// </summary>
		private void Lock_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			long bdAddr;
			// The address string is parsed as hex, for example "001122AABBCC" becomes
			// 0x001122AABBCC. Parsing throws on an empty or non-hex string or on more than 16 hex
			// digits. The unchecked cast to long keeps all 64 bits, and a 12-digit address fits
			// without sign change.
			bdAddr = (long)ulong.Parse(App.m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier);
			ProxODS("Btwuiext: sliderProxRSSI_ValueChanged value= " + Lock_SliderUsrCtrl.LowerSlider.Value);
			m_btw_prox.ProximitySetRSSILock(bdAddr, Lock_SliderUsrCtrl.LowerSlider.Value);		
		}
        #endregion
        #region Private methods for MAP State Callback
        /// <summary>
        /// Handles MAP connection changes. The handle is stored before the shutdown check, so it is
        /// recorded even when the UI is not updated. Status 0 is treated as connected and shows the
        /// Disconnect caption; every other status shows Connect.
        /// </summary>
        private void App_MAPStateCallBackEvent(long bda, uint cod, string strBdName, Int32 Handle, Int32 Status, object userData)
        {
            m_MapHandle = Handle;
            if (m_btwConfig.m_fShutdown)
            {
                m_btwConfig.ODS(false, " MainWindow BTWConfig m_fShutdown");
                return ;
            }
            if (Status == 0)
            {
                // SetSMSContent marshals the update onto the window's dispatcher, so this handler
                // may be invoked from any thread.
                SetSMSContent(App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnDisconnect).Trim(),
                                System.Windows.Visibility.Visible);
                m_btwConfig.ODS(false, "-MapEvent connected");
            }
            else
            {
                SetSMSContent(App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnConnect).Trim(),
                                System.Windows.Visibility.Visible);
                m_btwConfig.ODS(false, "-MapEvent Disconnected");
            }
        }
        /// <summary>
        /// Chooses between the two SMS UI states by comparing the trimmed caption with the trimmed
        /// Connect resource. A match shows the connect prompt, and any other string, including an
        /// empty one, shows the disconnect prompt and caption. The null checks skip the update if
        /// the controls do not exist yet.
        /// </summary>
        private void SetSMSConnectButtonContent(string str, System.Windows.Visibility enumVisibility)
        {
            if (btnSMSConnect != null && txtSMSAction != null)
            {
                if (str.Trim() == App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnConnect).Trim())
                {
                    txtSMSAction.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSConnect),
                        m_btwConfig.getDeviceName());
                    btnSMSConnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnConnect).Trim();
                }
                else
                {
                    txtSMSAction.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSMSDisconnect),
                        m_btwConfig.getDeviceName());
                    btnSMSConnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnDisconnect).Trim();
                }
            }
        }
        private void SetSMSContent(string str, System.Windows.Visibility enumVisibility)
        {                        
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI thread
            // has run the update at Normal priority.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new VoidDelegate(
                    delegate
                    {
                        SetSMSConnectButtonContent(str, enumVisibility);
                    }
                ));            
        }
        /// <summary>
        /// Returns false only when the device's DisableCallNumber value exists and is non-zero. A
        /// missing key or value means the call number may be shown.
        /// </summary>
        private bool IsOKToShowCallNumber()
        {
            m_btwConfig.ODS(false, "+MainWindow.IsOKToShowCallNumber");
            bool bIsOk = true;
            string strValueName = "DisableCallNumber";
            int disableCallNumber = 0;

            string strConfigInfoSubKey = @"Software\Talvalio\BTConfig\Devices\";
            RegistryKey rk_localMachine = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "");

            // The device key name inserts a colon after every two characters of the address, for
            // example "001122AABBCC" gives Devices\00:11:22:AA:BB:CC. The address must have at
            // least 12 characters, or indexing throws.
            string cln = ":";
            // format dev address
            string format_dev_str = strConfigInfoSubKey + App.m_sdeviceAddr[0] + App.m_sdeviceAddr[1] + cln + App.m_sdeviceAddr[2] +
                                    App.m_sdeviceAddr[3] + cln + App.m_sdeviceAddr[4] + App.m_sdeviceAddr[5] + cln +
                                    App.m_sdeviceAddr[6] + App.m_sdeviceAddr[7] + cln + App.m_sdeviceAddr[8] +
                                    App.m_sdeviceAddr[9] + cln + App.m_sdeviceAddr[10] + App.m_sdeviceAddr[11];

            RegistryKey rk_sub = rk_localMachine.OpenSubKey(format_dev_str);
            if (rk_sub != null)
            {
                Object regValue = rk_sub.GetValue(strValueName);
                if (regValue != null)
                {
                    disableCallNumber = (int)regValue;
                    if (disableCallNumber != 0)
                    {
                        m_btwConfig.ODS(false, "MainWindow.IsOKToShowCallNumber - returning false");
                        bIsOk = false;
                    }
                }
                rk_sub.Close();
            }
            rk_localMachine.Close();
            m_btwConfig.ODS(false, "-MainWindow.IsOKToShowCallNumber");
            return bIsOk;
        }
        /// <summary>
        /// Restores the window state saved for this device, keyed under strWindowPosSubKey plus the
        /// device address. With no saved key the window opens centred and sized to its content
        /// width.
        /// </summary>
        private void SetMainWindowSizeAndPos()
        {
            m_btwConfig.ODS(false, "+MainWindow.SetMainWindowSizeAndPos");

            Microsoft.Win32.RegistryKey rk_currentUser = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, "");
            string strWindowPosSubKeyPerBda = strWindowPosSubKey + App.m_sdeviceAddr;
            RegistryKey rk_sub = rk_currentUser.OpenSubKey(strWindowPosSubKeyPerBda);
            if (rk_sub != null)
            {
                // The stored DWORD is unboxed straight into WindowState, whose values are Normal
                // 0, Minimized 1 and Maximized 2.
                WindowState winState = (WindowState)rk_sub.GetValue(strWindowStateValueName);

                // Use WindowStartupLocation so user can move the window if Left/Top were custom set. We don't want to override them on startup.
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;


                // A maximized window does not restore Left, Top, Width or Height; those values are
                // read only for the Normal state.
                if (winState == WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else if (winState == WindowState.Normal)
                {
                    try
                    {
                        // The values are parsed in order, so a failure on one keeps the values
                        // already applied and skips the rest before being logged.
                        this.Left = int.Parse(rk_sub.GetValue(strLeftValueName).ToString());
                        this.Top = int.Parse(rk_sub.GetValue(strTopValueName).ToString());

                        this.Width = int.Parse(rk_sub.GetValue(strWidthValueName).ToString());
                        this.Height = int.Parse(rk_sub.GetValue(strHeightValueName).ToString());
                    }
                    catch (System.Exception e)
                    {
                        m_btwConfig.ODS(true, "Error getting config from registry." + e.ToString());
                    }
                }
                else if (winState == WindowState.Minimized)
                {
                    // Don't minimize on startup, especially when shell was launched with command from browser; because user can't tell what happened
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    // A saved Minimized state opens the window centred and sized like a window
                    // with no saved state, instead of minimized.
                    this.SizeToContent = System.Windows.SizeToContent.Width;
                }                
                rk_sub.Close();
            }
            else
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                this.SizeToContent = System.Windows.SizeToContent.Width;
            }
            rk_currentUser.Close();
            m_btwConfig.ODS(false, "-MainWindow.SetMainWindowSizeAndPos");
        }
        /// <summary>
        /// Saves the window state and bounds under the per-device key that SetMainWindowSizeAndPos
        /// reads. All five values are written even when the window is maximized.
        /// </summary>
        private void SaveMainWindowSizeAndPos()
        {
            m_btwConfig.ODS(false, "+MainWindow.SaveMainWindowSizeAndPos");

            Microsoft.Win32.RegistryKey rk_currentUser = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, "");
            string strWindowPosSubKeyPerBda = strWindowPosSubKey + App.m_sdeviceAddr;
            RegistryKey rk_sub = null;
            try
            {
                rk_sub = rk_currentUser.CreateSubKey(strWindowPosSubKeyPerBda);
            }
            catch (System.Exception e)
            {
                m_btwConfig.ODS(true, e.ToString());
            }
            if (rk_sub != null)
            {
                try
                {
                    // With the DWord kind, SetValue converts each value to a 32-bit integer. The
                    // enum is stored as its number, and a double such as Left 100.6 is stored as
                    // 101, which SetMainWindowSizeAndPos later parses back as 101.
                    rk_sub.SetValue(strWindowStateValueName, this.WindowState, RegistryValueKind.DWord);

                    // A value that cannot be converted to a 32-bit integer throws, is logged in
                    // the catch, and skips the writes after it.
                    rk_sub.SetValue(strLeftValueName, this.Left, RegistryValueKind.DWord);
                    rk_sub.SetValue(strTopValueName, this.Top, RegistryValueKind.DWord);

                    rk_sub.SetValue(strWidthValueName, this.Width, RegistryValueKind.DWord);
                    rk_sub.SetValue(strHeightValueName, this.Height, RegistryValueKind.DWord);
                }
                catch (System.Exception e)
                {
                    m_btwConfig.ODS(true, "Error saving config to registry." + e.ToString());
                }                 
                rk_sub.Close();
            }
            rk_currentUser.Close();
            m_btwConfig.ODS(false, "-MainWindow.SaveMainWindowSizeAndPos");
        }
        /// <summary>
        /// Rebuilds the last-dialled combo from m_phoneNumberList in list order, so item 0 is the
        /// list's first entry and becomes the shown text. An empty list leaves the text empty.
        /// </summary>
        private void RefreshPhoneMRUCombo()
        {
            m_btwConfig.ODS(false, "+MainWindow.RefreshPhoneMRUCombo");
            comboLastDialedNumbers.Text = "";
            comboLastDialedNumbers.Items.Clear();
            for (int i = 0; i < m_phoneNumberList.Count; i++)
            {
                // The cast in the log line requires every entry to be a string.
                m_btwConfig.ODS(false, "MainWindow.RefreshPhoneMRUCombo. Got phone num: " + (string)m_phoneNumberList[i]);
                comboLastDialedNumbers.Items.Insert(i, m_phoneNumberList[i]);
            }
            if (comboLastDialedNumbers.Items.Count > 0)
                 comboLastDialedNumbers.Text = comboLastDialedNumbers.Items.GetItemAt(0) as string;
            m_btwConfig.ODS(false, "-MainWindow.RefreshPhoneMRUCombo");
        }
        /// <summary>
        /// Fills the power-save combo in a fixed order, Lock 0, Turn off display 1, Sleep 2 and
        /// Hibernate 3, so the stored option value maps directly to SelectedIndex. When a resource
        /// string is empty, a built-in English label is used instead.
        /// </summary>
        private void LoadPowerSaveCombo()
        {
            m_btwConfig.ODS(false, "+MainWindow.LoadPowerSaveCombo");
            comboPowerSave.Text = "";
            comboPowerSave.Items.Clear();
            string str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityPowerSaveLock));
            if (str == string.Empty)
            {
                str = "Lock";
            }
            comboPowerSave.Items.Insert(0, str);
            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityPowerSaveTurnOffDisplay));
            if (str == string.Empty)
            {
                str = "Turn off display";
            }
            comboPowerSave.Items.Insert(1, str);

            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityPowerSaveSleep));
            if (str == string.Empty)
            {
                str = "Sleep";
            }
            comboPowerSave.Items.Insert(2, str);

            str = string.Empty;
            str = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityPowerSaveHibernate));
            if (str == string.Empty)
            {
                str = "Hibernate";
            }
            comboPowerSave.Items.Insert(3, str);

            // With no stored option, GetProximityPowerSaveOption returns 0 and Lock is selected.
            comboPowerSave.SelectedIndex = this.GetProximityPowerSaveOption();
            m_btwConfig.ODS(false, "-MainWindow.LoadPowerSaveCombo");
        }
        // Set images, background colors, hide unused items, etc. based on which type of remote device we are connected to.
        private void UICustomizeForDeviceType()
        {
            // Styling shared by all devices is applied first, then the per-type customization,
            // then the audio checkboxes, the trusted flag and the adapter toggle.
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeForDeviceType");
            wbtapiM.wbtOSUtils wbtOSUtils = new wbtapiM.wbtOSUtils();

            	// set computer name
            txtMyComputerName.Text = m_btwConfig.getComputerName();
            // The extension text comes from a network-centre string resource loaded by ID.
            txtMyComputerNameExt.Text = wbtOSUtils.GetStringFromNetCenter(507);

            // set sheet title to show device name
            Color topLeftBlueColor = Color.FromRgb(198, 231, 239);
            this.Title = m_btwConfig.getDeviceName();

            // set color for backup/restore bg
            txtBackupAddressBook.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            txtRestoreAddressBook.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            txtBrowseFiles.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            txtSendFiles.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            txtsynctoComputer.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            expanderNotifications.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            expanderFTP.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            expanderHeadsetType.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);
            expanderHeadsetApplications.Background = new LinearGradientBrush(topLeftBlueColor, Colors.White, 0.0);

            // shade of grey is Color.FromRgb(233, 228, 233);
            Color topLeftGreyColor = Color.FromRgb(233, 228, 233);

            // set color for group list items
            listItemNetworkInternetGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemAudioGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemHeadsetGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemCommunicationGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemVideoGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemActiveSyncGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            portListBox.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);

            // The SCMS expander is collapsed here before any device-specific method runs, yet its
            // header text is still reused below for the settings hyperlink.
            expanderSCMSSettings.Visibility = System.Windows.Visibility.Collapsed;

            // set color for FindMe group item
            listItemProximityGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemFindMeGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemSMSGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);
            listItemRemoteHidGroup.Background = new LinearGradientBrush(Colors.White, topLeftGreyColor, 0.0);

            SolidColorBrush whiteBrush = new SolidColorBrush();
            whiteBrush.Color = Colors.White;

            // Header.ToString requires the expander's header to be set; a null header would throw
            // here.
            string settingText = expanderSCMSSettings.Header.ToString();
            Hyperlink hlSettings = SetHyperLinkText(txtSCMSTSettings, settingText, whiteBrush);
            hlSettings.Click += new System.Windows.RoutedEventHandler(onClickSCMSTSettings);

            // Device types without a case here get no type-specific customization. LAPTOP and
            // COMPUTER share one path.
            switch (m_devType)
            {
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PHONE:
                    // PHONE device
                    UICustomizeforPhone();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_MODEM:
                    // MODEM device
                    UICustomizeforModem();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_KEYBOARD:
                    // Keyboard device   
                    UICustomizeForKeyboard();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA:
                    // PDA or Palm Pilot
                    UICustomizeforPDA();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_LAPTOP:
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_COMPUTER:
                    // LAPTOP and computer device
                    UICustomizeforComputer();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_MONO_HEADSET:
                    // MONO_HEADSET device                 
                    UICustomizeforMonoHeadset();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_STEREO_HEADSET:
                    // STEREO_HEADSET device
                    UICustomizeforStereoHeadset();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HELMET:
                    // HELMET device
                    UICustomizeforUniversalHeadset();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_CAMERA:
                    // CAMERA device
                    UICustomizeforCamera();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_FOB:
                    // Proximity FOB
                    UICustomizeforProximityFob();
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_DONT_CARE:
                    // Unknown device, so simply hide items which are not applicable
                    UICustomizeforUnknownDevice();
                    break;
            }


            // AV-only devices get stereo checked and locked with hands-free unchecked. HF-only
            // devices get hands-free checked and locked with stereo unchecked. Any other result
            // checks both and leaves their IsEnabled state as it was.
            switch (SupportedAudioService())
            {
                case (int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV:
                    chkEnableDisableHF.IsChecked = false;
                    chkEnableDisableStereoHS.IsChecked = true;
                    this.chkEnableDisableStereoHS.IsEnabled = false;
                    break;

                case (int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF:
                    chkEnableDisableHF.IsChecked = true; this.chkEnableDisableHF.IsEnabled = false;
                    chkEnableDisableStereoHS.IsChecked = false;
                    break;

                default:
                    chkEnableDisableHF.IsChecked = true; chkEnableDisableStereoHS.IsChecked = true;
                    break;
            }

            // m_bIsDeviceTrusted is refreshed from the configuration on each customization pass.
            if (m_btwConfig.IsDeviceTrusted())
            {
                m_bIsDeviceTrusted = true;
            }
            else
            {
                m_bIsDeviceTrusted = false;
            }

            // The adapter toggle appears only when the adapter is enabled. Its text offers the
            // opposite of the radio's current state: a radio that is on shows the turn-off string.
            // m_bBluetoothRadioStatus is updated only in this branch.
            if (m_btwConfig.IsBTAdapterEnabled())
            {
                this.txtTurnAdapterOnOff.Visibility = System.Windows.Visibility.Visible;
                m_bBluetoothRadioStatus = BTWConfig.IsDeviceEnabled();
                if (m_bBluetoothRadioStatus)
                {
                    this.txtTurnAdapterOnOff.Text = m_strTurnBluetoothAdapterOff;
                }
                else
                {
                    this.txtTurnAdapterOnOff.Text = m_strTurnBluetoothAdapterOn;
                }
            }
            else
            {
                this.txtTurnAdapterOnOff.Visibility = System.Windows.Visibility.Collapsed;
            }

            m_btwConfig.ODS(false, "-MainWindow.UICustomizeForDeviceType");
        }
        /// <summary>
        /// Builds the Proximity icon by saving a resource icon to resources\Proximityicon.bmp
        /// beside the executable and loading it back through a site-of-origin pack URI. The
        /// BitmapImage is returned even when loading fails, so callers never receive null.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage GetProximityBmp()
        {
            IntPtr hicon;
            System.Drawing.Icon ico;
            try
            {
                // The icon is loaded by numeric ID through m_wbtosUtils.
                hicon = m_wbtosUtils.LoadIconFrombtrez(16001);

                ico = System.Drawing.Icon.FromHandle(hicon);
                // The icon is written to the application folder, the site of origin it is read back
                // from below. Any failure here is ignored, and whatever copy of the file already
                // exists is loaded.
                ico.ToBitmap().Save(AppDomain.CurrentDomain.BaseDirectory + "resources\\Proximityicon.bmp");
            }
            catch(Exception ex)
            {

            }

            System.Windows.Media.Imaging.BitmapImage bi;
            bi = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                bi.BeginInit();
                // For a desktop application, siteoforigin resolves to the executable's folder, so
                // this URI points at the file saved above.
                bi.UriSource = new Uri("pack://siteoforigin:,,/Resources/Proximityicon.bmp", UriKind.RelativeOrAbsolute);                
                bi.EndInit();
            }
            catch (Exception ex)
            {
                m_btwConfig.ODS(false, "MainWindow.GetProximityBmp error");
            }
            return bi;
        }
        /// <summary>
        /// Uses the same save-then-load pattern as GetProximityBmp, with SMSicon.bmp. A failure
        /// while saving is ignored silently, and only a load failure is logged.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage GetSMSBmp()
        {
            IntPtr hicon;
            System.Drawing.Icon ico;
            try
            {
                hicon = m_wbtosUtils.LoadIconFrombtrez(20758);

                ico = System.Drawing.Icon.FromHandle(hicon);
                ico.ToBitmap().Save(AppDomain.CurrentDomain.BaseDirectory + "resources\\SMSicon.bmp");
            }
            catch (Exception ex)
            {

            }

            System.Windows.Media.Imaging.BitmapImage bi;
            bi = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                bi.BeginInit();
                bi.UriSource = new Uri("pack://siteoforigin:,,/Resources/SMSicon.bmp", UriKind.RelativeOrAbsolute);
                bi.EndInit();
            }
            catch (Exception ex)
            {
                m_btwConfig.ODS(false, "MainWindow.GetSMSBmp error");
            }
            return bi;
        }
        // ---- Overlaying of text is not possible; so taking a different approach of building different BMP files to show different texts in service icons -/
        private System.Windows.Media.Imaging.BitmapImage GetServiceBitmap(wbtapiM.BTW_SRVICE_UUID UUID, string strService)
        {           
            // GetServiceIcon and FromHandle run outside the try, and EndInit below has no catch,
            // so exceptions from any of them propagate to ShowServiceIconsonUI.
            IntPtr hicon = m_wbtosUtils.GetServiceIcon(UUID);
            System.Drawing.Icon ico = System.Drawing.Icon.FromHandle(hicon);

            try
            {               
                // The file name is the service key plus "icon.bmp", e.g. "sync" gives
                // resources\syncicon.bmp in the application folder. A failed save leaves any earlier
                // copy in place to be loaded below.
                ico.ToBitmap().Save(AppDomain.CurrentDomain.BaseDirectory + "resources\\" + strService + "icon.bmp");
            }
            catch
            {
                // Can't edit or save to directory; maybe if Program Files is read-only.
            }
            System.Windows.Media.Imaging.BitmapImage bi;
            bi = new System.Windows.Media.Imaging.BitmapImage();

            // BeginInit and EndInit bracket the UriSource assignment, so the image is loaded from
            // the file as it stands once EndInit runs.
            bi.BeginInit();
            bi.UriSource = new Uri("pack://siteoforigin:,,/Resources/" + strService + "icon.bmp", UriKind.RelativeOrAbsolute);               
            bi.EndInit();
            return bi;
        }
        /// <summary>
        /// Assigns every service icon on the window, writing one bitmap file per service key as a
        /// side effect. An exception from any GetServiceBitmap call ends the method, leaving later
        /// icons unset. The log lines between steps mark how far it got.
        /// </summary>
        private void ShowServiceIconsonUI()
        {
            m_btwConfig.ODS(false, "+MainWindow.ShowServiceIconsonUI");
            // Service icon images
            System.Windows.Media.Imaging.BitmapImage syncImage;
            // The sync image is one BitmapImage shared by the backup, restore and sync-to-computer
            // icons, and the FTP image is shared by browse and send.
            syncImage = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_IRMC_SYNC, "sync");
             iconBackupAddressBook.Source = syncImage;

             System.Windows.Media.Imaging.BitmapImage ftpImage;
             ftpImage = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_OBEX_FILE_TRANSFER, "FTP");
            iconBrowseFiles.Source = ftpImage;

             // The audio-source UUID is used for two keys, so AudioSourceicon.bmp and
             // Audioicon.bmp hold the same icon.
             iconConnectDisconnectAudioSource.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_AUDIO_SOURCE, "AudioSource");

             iconConnectDisconnectBTDevice.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_AUDIO_SOURCE, "Audio");


            iconConnectDisconnectDialup.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_DIALUP_NETWORKING, "dialup");

            // The hands-free UUID likewise serves both the btdevice key and the speakerphone key
            // below.
            iconConnectDisconnectHeadset.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_HANDSFREE, "btdevice");

            iconRestoreAddressBook.Source = syncImage;
            iconSendFiles.Source = ftpImage;

            iconSPP.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_SERIAL_PORT, "SPP");

            iconsynctoComputer.Source = syncImage;

            m_btwConfig.ODS(false, "MainWindow.ShowServiceIconsonUI t");
            //------- Icons required for Dialup ------//
            GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_AUDIO_SINK, "DialModem");

            icontxtLAP.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_PANU, "PAN");

            icontxtspeakerPhone.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_HANDSFREE, "speakerphone");

            icontxtVDPSource.Source = GetServiceBitmap(BTW_SRVICE_UUID.UUID_SERVCLASS_VIDEO_SOURCE, "videosource");

            // iconProximity is set here, and SetProximityImages copies it into the Proximity
            // panel.
            iconProximity.Source = GetProximityBmp();

            iconSMS.Source = GetSMSBmp();

            //---FindMe icon ---//
            System.Windows.Media.Imaging.BitmapImage findMeImage;
            findMeImage = new System.Windows.Media.Imaging.BitmapImage();
            findMeImage.BeginInit();
            // The FindMe, ActiveSync and remote HID icons use application pack URIs, so they come
            // from resources built into the assembly rather than files written at runtime.
            findMeImage.UriSource = new Uri("pack://application:,,/Resources/findme.ico", UriKind.RelativeOrAbsolute);
            findMeImage.EndInit();
            iconFindMe.Source = findMeImage;

            //---ActiveSync icon ---//
            System.Windows.Media.Imaging.BitmapImage activeSyncImage = new System.Windows.Media.Imaging.BitmapImage();
            activeSyncImage.BeginInit();
            activeSyncImage.UriSource = new Uri("pack://application:,,/Resources/activesync.ico", UriKind.RelativeOrAbsolute);
            activeSyncImage.EndInit();
            iconActiveSync.Source = activeSyncImage;
            
            //---Remote Hid icon ---//
            m_btwConfig.ODS(false, "MainWindow.ShowServiceIconsonUI y");
            System.Windows.Media.Imaging.BitmapImage remoteHidImage;
            remoteHidImage = new System.Windows.Media.Imaging.BitmapImage();
            remoteHidImage.BeginInit();
            remoteHidImage.UriSource = new Uri("pack://application:,,/Resources/hid_reg.ico", UriKind.RelativeOrAbsolute);
            remoteHidImage.EndInit();
            iconRemoteHid.Source = remoteHidImage;
            m_btwConfig.ODS(false, "-MainWindow.ShowServiceIconsonUI");
        }
        #endregion
    }
}
