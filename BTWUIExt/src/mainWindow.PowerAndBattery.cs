namespace BTWUIExt
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using wbtapiM;


    /// <summary>
    /// Interaction logic for mainWindow.xaml
    /// </summary>
    public partial class mainWindow : Window
    {
        #region  Service Callback functions - Power/Message Processing 
        /// <summary>
        /// Registers the power mode handler and the window message hook once the window is loaded
        /// </summary>
        /// <param name="sender">This is the object of the host Window.</param>
        /// <param name="e">the routed event arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            var helper = new WindowInteropHelper(this);
            // The window handle exists only once the window is loaded, so the hook is added here
            // and not in the constructor.
            var source = HwndSource.FromHwnd(helper.Handle);
            source.AddHook(this.MessageProc);
            return;
        }
        #endregion
        #region Basic GUI Connection and support methods

        /// <summary>
        /// Dispose all variable and unregister all events
        /// </summary>
         private void Dispose()
        {
            m_btwConfig.ODS(false, "+MainWindow.Dispose");
            // This removes the handler added in Window_Loaded. A new delegate matches the earlier
            // one because delegates compare by target and method. SystemEvents is static, so while
            // the handler stays attached it keeps this window reachable.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            GC.SuppressFinalize(this);
            m_btwConfig.ODS(false, "-MainWindow.Dispose");
            return;
        }

         /// <summary>
        /// This routine works as a call back to check power mode
        /// </summary>
        /// <param name="sender">This is the object of the host Window.</param>
        /// <param name="e">this is the power management variable</param>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.SystemEvents_PowerModeChanged");
            // Only Suspend closes the UI; Resume and StatusChange are ignored.
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                //Close the UI if the system goes to sleep
                UIExit();
            }
            m_btwConfig.ODS(false, "-MainWindow.SystemEvents_PowerModeChanged");
            return;
        }


        /// <summary>
        /// This method checks if the headset service is already connected or connecting. If so, the user is told that the sync failed.
        /// </summary>
        /// <returns>false if a connection is active or starting, otherwise true</returns>
        private bool CheckIfSyncStarted()
        {
            // The first field of this GUID equals uFindService, and both are passed together to
            // GetConnectionStats, so change them as a pair.
            System.Guid uSyncServiceUUID = new System.Guid(0x1104, 0, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);
            ushort uFindService = (ushort)BTW_SRVICE_UUID.UUID_SERVCLASS_IRMC_SYNC;
            string message = "";
            BTW_ITEM_STATE serviceConnectionState = m_btwConfig.GetConnectionStats(uSyncServiceUUID, uFindService);
            m_btwConfig.ODS(false, string.Format("MainWindow.onClicksynctoComputer- StateVal: {0}", serviceConnectionState));
             // Only Connected and Connecting block the sync; every other state falls through and
             // returns true.
             if (serviceConnectionState.Equals(BTW_ITEM_STATE.BTW_ITEM_STATE_Connected) || 
                 serviceConnectionState.Equals(BTW_ITEM_STATE.BTW_ITEM_STATE_Connecting))
             {
                 // Exactly one of these two checks matches, so message is always set before it is
                 // shown.
                 if (serviceConnectionState.Equals(BTW_ITEM_STATE.BTW_ITEM_STATE_Connected))
                 {
                    message = string.Format("Device {0} is already {1}", m_btwConfig.getDeviceName(), 
                        App.GetString(App.BTWUIExtResourceIDS.StringConnected));
                 }
                 if (serviceConnectionState.Equals(BTW_ITEM_STATE.BTW_ITEM_STATE_Connecting))
                 {
                    message = string.Format("Device {0} is {1}", m_btwConfig.getDeviceName(),
                        App.GetString(App.BTWUIExtResourceIDS.stringConnecting));
                 }
                 // The message box is shown on this window, and false is returned only after the
                 // user dismisses it.
                 App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringSyncFailed), message, MessageBoxButton.OK);
                 return false;
             }
             return true;
            
        } // End of CheckIfSyncStarted()


        /// <summary>
        /// Routine to read the battery value on the proximity
        /// </summary>
        public void GetBatteryLevelThread()
        {
            m_btwConfig.ODS(false, "+MainWindow.GetBatteryLevelThread");
            g_dwBatteryLevel = m_btwConfig.ProxGetBatteryLevel();

            // update the headset status in the window from the main window thread
            m_btwConfig.ODS(false, "+MainWindow.GetBatteryLevelThread + UISetDeviceState() *** ");
            // UISetDeviceState touches window controls, so it must run on the dispatcher thread.
            // BeginInvoke queues it and returns without waiting for it to run.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UISetDeviceState));
            m_btwConfig.ODS(false, "+MainWindow.GetBatteryLevelThread - UISetDeviceState() *** ");
            m_btwConfig.ODS(false, "-MainWindow.GetBatteryLevelThread - Level: " + g_dwBatteryLevel.ToString());
            m_btwConfig.ODS(false, "-MainWindow.GetBatteryLevelThread");
            return;
        }


        /// <summary>
        /// Routine to get the proximity battery level while in the device mode
        /// </summary>
        public void GetProximityDeviceBatteryLevel()
        {
            m_btwConfig.ODS(false, "+MainWindow.GetProximityDeviceBatteryLevel");
            
            // The level is read on a separate thread so the UI thread is not held up. The thread
            // is never joined, so this method returns before the level is known. It is a
            // foreground thread, so it keeps the process alive until the read finishes.
            Thread deviceModeBatteryThread = new Thread(GetBatteryLevelThread);
            deviceModeBatteryThread.SetApartmentState(ApartmentState.STA);
            deviceModeBatteryThread.Start();
            m_btwConfig.ODS(false, "-MainWindow.GetProximityDeviceBatteryLevel");
            return;
        }


        /// <summary>
        /// get the value in the registry to test supported audio service
        /// </summary>
        /// <returns>the ConnectHeadset value of the device, or 0 if it is not found</returns>
         private int SupportedAudioService()
        {
            int connectHeadset = 0;
            string devicesKeyName = "Software\\Widcomm\\BTConfig\\Devices\\";
            RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            string separator = ":";
            // App.m_sdeviceAddr must hold at least twelve characters. They are joined as six pairs
            // separated by colons to form the device subkey name.
            string deviceKeyName = string.Concat(new object[] {
                devicesKeyName,
                App.m_sdeviceAddr[0], App.m_sdeviceAddr[1], separator,
                App.m_sdeviceAddr[2], App.m_sdeviceAddr[3], separator,
                App.m_sdeviceAddr[4], App.m_sdeviceAddr[5], separator,
                App.m_sdeviceAddr[6], App.m_sdeviceAddr[7], separator,
                App.m_sdeviceAddr[8], App.m_sdeviceAddr[9], separator,
                App.m_sdeviceAddr[10], App.m_sdeviceAddr[11] });

            RegistryKey deviceKey = hklm.OpenSubKey(deviceKeyName);
            if (deviceKey != null)
            {
                m_btwConfig.ODS(false, "-MainWindow.SupportedAudioService - Found device.");
                object objValue = deviceKey.GetValue("ConnectHeadset");
                if (objValue != null)
                {
                    m_btwConfig.ODS(false, "-MainWindow.SupportedAudioService - Got value.");
                    // The cast needs a DWORD value; any other registry type throws here instead of
                    // returning 0.
                    connectHeadset = (int)objValue;
                }
                else
                {
                    m_btwConfig.ODS(false, "-MainWindow.SupportedAudioService - Did not get value.");
                }
                deviceKey.Close();
            }
            hklm.Close();
            return connectHeadset;
        }
        #endregion
    }
}
