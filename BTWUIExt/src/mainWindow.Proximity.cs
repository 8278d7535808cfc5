/*
 * Sets up the main window's device page, choosing its operation groups and proximity controls by
 * device type and keeping them current as proximity notifications arrive. The per-type customize
 * methods set captions from string resources and build the file-transfer hyperlinks, each wired to
 * its click handler. UIRearrangeOperations fills oplist according to m_devType and calls
 * InitProximityUI for PDA, tag and unclassified devices. InitProximityUI reads the proximity
 * state, the permissions and a registry flag, sets the checkboxes, slider and reconnect controls,
 * and seeds g_prox_state and g_prox_addr. OnProximityChange then queues each notification to
 * UpdateProxUI, which compares the reported address with this window's device address and updates
 * the same shared fields along with g_device_connected and g_nUnlockEnabled.
 */
using System;
using System.Windows;
using wbtapiM;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Win32;
using MessageBox = System.Windows.Forms.MessageBox;


namespace BTWUIExt
{
    /// <summary>
    /// mainWindow
    /// </summary>
    public partial class mainWindow : Window
    {

        /// <summary>
        /// Customize the UI for camera type device and default camera features
        /// </summary>
        private void UICustomizeforCamera()
        {
            // The "+" and "-" trace entries bracket the work of the method, so its start and end
            // can be matched in the log output.
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforCamera");
            // Every caption comes from App.GetString by resource ID, so the camera page changes
            // only text and leaves control visibility as it was.
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringCameraMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringCameraMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringCameraMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionCamera);
            //Update FTP File Transfer Operations
            System.Windows.Media.Color hyperlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            // A single brush with a fixed RGB colour is shared by all five links so they look the
            // same.
            System.Windows.Media.Brush textForegroundBrush = new System.Windows.Media.SolidColorBrush(hyperlinkColor);
            // Each resource string is a format filled with a type label and then the device name
            // from m_btwConfig. The camera page passes the unknown-device label as its type label.
            string newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            // SetHyperLinkText puts the text into the given text block and returns the Hyperlink
            // it made, and the matching click handler is then attached to that link.
            Hyperlink linkDevtoPC = SetHyperLinkText(txtsynctoComputer, newText, textForegroundBrush);
            linkDevtoPC.Click += onClicksynctoComputer;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkBackup = SetHyperLinkText(txtBackupAddressBook, newText, textForegroundBrush);
            linkBackup.Click += onClickBackup;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkRestore = SetHyperLinkText(txtRestoreAddressBook, newText, textForegroundBrush);
            linkRestore.Click += onClickRestore;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkBrowse = SetHyperLinkText(txtBrowseFiles, newText, textForegroundBrush);
            linkBrowse.Click += onClickBrowse;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkSend = SetHyperLinkText(txtSendFiles, newText, textForegroundBrush);
            linkSend.Click += onClickSend;
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforCamera");
        }

        /// <summary>
        /// Customize the UI for Proximity Tag device type and default unknown Proximity device features
        /// </summary>
        private void UICustomizeforProximityFob()
        {
            // This page supplies the Find Me texts and the unlock caption, then trims the
            // proximity controls to what m_btwConfig allows.
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforProximityFob");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDeviceMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDeviceMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringProximityOperations);
            textBlockFindMeTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringFindMe);
            btnFindMeConnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringFindMe);
            txtProximityLockUnlock.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnlockPC);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionUnknownDevice);

            // Both permission checks return an int in which 0 means not allowed. Any non-zero
            // value counts as allowed.
            int bLockAllowed = m_btwConfig.IsProximityLockAllowed();
            int bUnlockAllowed = m_btwConfig.IsProximityUnlockAllowed();

            // When lock is not allowed, the lock checkbox, the expander and the reconnect message
            // and button are all Collapsed, so they take no layout space.
            if (bLockAllowed == 0)
            {
                m_btwConfig.ODS(false, "bLockAllowed = false");
                chkEnableDisableProximity.Visibility = Visibility.Collapsed;
                ProxExpander.Visibility = Visibility.Collapsed;
                txtProximityInactive.Visibility = Visibility.Collapsed;
                btnProximityReconnect.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_btwConfig.ODS(false, "bLockAllowed = true");
            }
            if (bUnlockAllowed == 0)
            {
                m_btwConfig.ODS(false, "bUnlockAllowed = false");
                // The unlock checkbox is Hidden rather than Collapsed, so it keeps its place in
                // the layout.
                chkProximityEnableUnlock.Visibility = Visibility.Hidden;
            }
            else
            {
                m_btwConfig.ODS(false, "bUnlockAllowed = true");
            }
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforProximityFob");
        }

        /// <summary>
        /// Customize the UI for unknown device type and generic unknown device features
        /// </summary>
        private void UICustomizeforUnknownDevice()
        {
            // This method matches UICustomizeforCamera except for the caption resources. The links
            // still use the unknown-device type label.
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforUnknownDevice");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDeviceMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDeviceMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnknownDeviceMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionUnknownDevice);
            //Update FTP File Transfer Operations
            System.Windows.Media.Color hyperlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            System.Windows.Media.Brush textForegroundBrush = new System.Windows.Media.SolidColorBrush(hyperlinkColor);
            // The arguments are in the same order as on the camera page: the type label first,
            // then the device name.
            string newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkDevtoPC = SetHyperLinkText(txtsynctoComputer, newText, textForegroundBrush);
            linkDevtoPC.Click += onClicksynctoComputer;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkBackup = SetHyperLinkText(txtBackupAddressBook, newText, textForegroundBrush);
            linkBackup.Click += onClickBackup;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkRestore = SetHyperLinkText(txtRestoreAddressBook, newText, textForegroundBrush);
            linkRestore.Click += onClickRestore;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkBrowse = SetHyperLinkText(txtBrowseFiles, newText, textForegroundBrush);
            linkBrowse.Click += onClickBrowse;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringUnknownDevice), m_btwConfig.getDeviceName());
            Hyperlink linkSend = SetHyperLinkText(txtSendFiles, newText, textForegroundBrush);
            linkSend.Click += onClickSend;
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforUnknownDevice");
        }

        /// <summary>
        /// Customize the UI for PDA device type
        /// </summary>
        private void UICustomizeforPDA()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforPDA");
            // The PDA page also sets the unlock caption and the ActiveSync text, which the camera
            // and unknown pages leave untouched.
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringPDAMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringPDAMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringPDAMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionPDA);
            txtProximityLockUnlock.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnlockPC);
            //Update FTP File Transfer Operations
            System.Windows.Media.Color hyperlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            System.Windows.Media.Brush textForegroundBrush = new System.Windows.Media.SolidColorBrush(hyperlinkColor);
            // Here the link formats take the PDA type label in place of the unknown-device label.
            string newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA), m_btwConfig.getDeviceName());
            Hyperlink linkDevtoPC = SetHyperLinkText(txtsynctoComputer, newText, textForegroundBrush);
            linkDevtoPC.Click += onClicksynctoComputer;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA), m_btwConfig.getDeviceName());
            Hyperlink linkBackup = SetHyperLinkText(txtBackupAddressBook, newText, textForegroundBrush);
            linkBackup.Click += onClickBackup;
            newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA), m_btwConfig.getDeviceName());
            Hyperlink linkRestore = SetHyperLinkText(txtRestoreAddressBook, newText, textForegroundBrush);
            linkRestore.Click += onClickRestore;
            newText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA), m_btwConfig.getDeviceName());
            Hyperlink linkBrowse = SetHyperLinkText(txtBrowseFiles, newText, textForegroundBrush);
            linkBrowse.Click += onClickBrowse;
            newText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePDA), m_btwConfig.getDeviceName());
            Hyperlink linkSend = SetHyperLinkText(txtSendFiles, newText, textForegroundBrush);
            linkSend.Click += onClickSend;
            // The ActiveSync text is built from the phone type label and the device name.
            txtStartActiveSync.Text = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringStartActiveSync),
                App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName());
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforPDA");
        }

        /// <summary>
        /// The handler only logs the stored state against the new one and queues UpdateProxUI
        /// through BeginInvoke at Normal priority. It returns without waiting, and the controls are
        /// updated later on the checkbox's dispatcher thread in the order the notifications were
        /// queued.
        /// </summary>
        public void OnProximityChange(int status, Int64 addr)
        {
            ProxODS(String.Concat("Btwuiext: OnProximityChange, cur_state = ", g_prox_state,
                            " new state= ", status, " addr = ", addr));
            chkEnableDisableProximity.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateProxUIDelegate(UpdateProxUI), 
                status, addr);
        }

        /// <summary>
        /// UpdateProxUI turns one proximity notification into control and field changes. Connection
        /// events touch only this window's device, while the other states decide which device owns
        /// proximity by comparing addresses.
        /// </summary>
        private void UpdateProxUI(int state, Int64 prox_addr)
        {
            // App.m_sdeviceAddr is parsed as hex digits into a UInt64 and cast to Int64 so it can
            // be compared with the reported address. For example, "0A1B2C3D4E5F" gives
            // 0x0A1B2C3D4E5F. A string that is not hex makes Parse throw.
            Int64 dev_addr = (Int64)(System.UInt64.Parse(App.m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier));
            ProxODS(String.Concat("Btwuiext: UpdateProxUI(), state = ", state, "new_dev=", dev_addr, " cur_dev=", prox_addr));
            // The reconnect button is enabled again on every notification, whatever the state.
            btnProximityReconnect.IsEnabled = true;
            // A power-save notification only refreshes the device state display and returns. The
            // checkboxes, stored state and power-save combo stay as they were.
            if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_POWERSAVE)
            {
                UISetDeviceState();
                return;
            }
            // The three connection events act only when the address is this device's. Each of them
            // returns early, so the power-save combo logic at the end is skipped.
            if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED || 
                state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_CONNECTED ||
                state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED_UNINTENTIONALLY)
            {
                if (dev_addr == prox_addr)
                {
                    // g_device_connected becomes true only for CONNECTED. Both kinds of disconnect
                    // set it false.
                    g_device_connected = (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_CONNECTED) ? true : false;
                    if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED_UNINTENTIONALLY || 
                        state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED)
                    {
                        // On either disconnect, a stored state equal to 3 is reset to OFF. Any
                        // other stored state is kept.
                        if (g_prox_state == 3)
                        {
                            g_prox_state = BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF;
                        }
                    }
                    UISetDeviceState();
                }
                return;
            }
            else if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF)
            {
                // OFF unchecks the lock box, hides the reconnect message and button and records
                // the state. g_prox_addr is left unchanged.
                chkEnableDisableProximity.IsChecked = false;
                txtProximityInactive.Visibility = Visibility.Collapsed;
                btnProximityReconnect.Visibility = Visibility.Collapsed;
                g_prox_state = state;
            }
            else if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISABLED)
            {
                // DISABLED clears the unlock flag and unchecks the unlock box whatever the
                // reported address is.
                g_nUnlockEnabled = 0;
                if (chkProximityEnableUnlock.IsChecked == true)
                {
                    chkProximityEnableUnlock.IsChecked = false;
                }
            }
            else if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_ENABLED)
            {
                // ENABLED sets the unlock flag. If another device is reported, its address is
                // stored and both boxes are cleared. For this device only the unlock box is
                // checked.
                g_nUnlockEnabled = 1;
                if (dev_addr != prox_addr)
                {
                    g_prox_addr = prox_addr;
                    if (chkEnableDisableProximity.IsChecked == true)
                    {
                        chkEnableDisableProximity.IsChecked = false;
                    }
                    if (chkProximityEnableUnlock.IsChecked == true)
                    {
                        chkProximityEnableUnlock.IsChecked = false;
                    }
                    txtProximityInactive.Visibility = Visibility.Collapsed;
                    btnProximityReconnect.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (chkProximityEnableUnlock.IsChecked == false)
                    {
                        chkProximityEnableUnlock.IsChecked = true;
                    }
                }
            }
            else
            {
                // Any other state, such as RECONNECTING, is handled here. A different address
                // clears both boxes and hides the reconnect controls.
                if (dev_addr != prox_addr)
                {
                    if (chkEnableDisableProximity.IsChecked == true)
                    {
                        chkEnableDisableProximity.IsChecked = false;
                    }
                    if (chkProximityEnableUnlock.IsChecked == true)
                    {
                        chkProximityEnableUnlock.IsChecked = false;
                    }
                    txtProximityInactive.Visibility = Visibility.Collapsed;
                    btnProximityReconnect.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // For this device the controls change only when the state differs from the
                    // stored one, so repeated notifications with the same state leave them as they
                    // are. On a change, the lock box is checked and the reconnect controls show
                    // only for RECONNECTING.
                    if (state != g_prox_state)
                    {
                        if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING)
                        {
                            txtProximityInactive.Visibility = Visibility.Visible;
                            btnProximityReconnect.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            txtProximityInactive.Visibility = Visibility.Collapsed;
                            btnProximityReconnect.Visibility = Visibility.Collapsed;
                        }
                        chkEnableDisableProximity.IsChecked = true;
                    }
                }
                // The address and state are stored for either device, so the next notification is
                // compared against them.
                g_prox_addr = prox_addr;
                g_prox_state = state;
            }
            // When power save is enabled, the combo follows the lock box. Unchecking the box also
            // sets the combo back to its first entry.
            if (IsProximityPowerSaveEnabled())
            {
                comboPowerSave.IsEnabled = (bool)chkEnableDisableProximity.IsChecked ? true : false;
                if (chkEnableDisableProximity.IsChecked == false) comboPowerSave.SelectedIndex = 0;
            }

            // Every path that reaches here ends with one device-state refresh after all the
            // control changes.
            UISetDeviceState();
        }

        /// <summary>
        /// The inactive message and the reconnect button show together only in RECONNECTING and are
        /// Collapsed for every other status.
        /// </summary>
        private void UpdateProxReconnect(int status)
        {
            if (status == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING)
            {
                txtProximityInactive.Visibility = Visibility.Visible;
                btnProximityReconnect.Visibility = Visibility.Visible;
            }
            else
            {
                txtProximityInactive.Visibility = Visibility.Collapsed;
                btnProximityReconnect.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This resets the lock part of the page to OFF in the window only. It makes no call to the
        /// proximity layer here.
        /// </summary>
        private void UpdateProxCheck()
        {
            ProxODS(String.Concat("UpdateProxCheck"));
            g_prox_state = BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF;
            chkEnableDisableProximity.IsChecked = false;
            txtProximityInactive.Visibility = Visibility.Collapsed;
            btnProximityReconnect.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// InitProximityUI runs after the groups are rebuilt. It decides whether the proximity and
        /// Find Me groups appear and sets each proximity control from the current mode, permissions
        /// and reported state.
        /// </summary>
        private void InitProximityUI()
        {

            m_btwConfig.ODS(false, "+MainWindow.InitProximityUI");
            // These stay zero when the mode is OFF. Nothing after the Find Me step reads them in
            // that case, because the method returns first.
            Int64 dev_addr = 0;
            int state = 0;
            Int64 prox_addr = 0;
            int lock_enabled;
            int unlock_enabled;

            // With the mode OFF, reading the state is skipped, but control still goes on to the
            // Find Me step.
            if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_OFF)
            {
                m_btwConfig.ODS(false, "MainWindow.InitProximityUI - proximity mode is 0");
            }
            else
            {
                lock_enabled = m_btwConfig.IsProximityLockAllowed();
                unlock_enabled = m_btwConfig.IsProximityUnlockAllowed();
                // This parses the device address the same way as UpdateProxUI, so the later
                // address comparisons use matching values.
                dev_addr = (Int64)(System.UInt64.Parse(App.m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier));
                try
                {
                    // With an empty machine name, OpenRemoteBaseKey opens the local machine's
                    // hive. A missing key leaves regKey null and the GetValue call then throws,
                    // and a value of another type fails the int cast. Any such exception is
                    // caught, so g_nUnlockEnabled keeps its earlier value.
                    using (RegistryKey remoteregKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
                    using (RegistryKey regKey = remoteregKey.OpenSubKey("SOFTWARE\\Talvalio\\BTConfig\\Proximity"))
                        g_nUnlockEnabled = (int)regKey.GetValue("enable_unlock");
                }
                catch (Exception ex)
                {
                    String msg = ex.Message;
                }
                int isconn = 0;
                // ProximityIsEnabled is given this device's address and fills, through out
                // parameters, the state, the address it reports, the support value stored in
                // g_nProxSupported and a connected flag, where 1 means connected.
                m_btw_prox.ProximityIsEnabled(out state, out prox_addr, dev_addr, out g_nProxSupported, out isconn);
                g_device_connected = (isconn == 1) ? true : false;
                ProxODS(String.Concat("Btwuiext: ProximityIsEnabled() state=", state, " dev=", prox_addr, " connected = ", isconn));
                // A support value of 0 returns before the Find Me step, so neither the proximity
                // group nor the Find Me group is added, and no proximity control is set.
                if (g_nProxSupported == 0)
                {
                    //disable the whole proximity support.
                    m_btwConfig.ODS(false, "+MainWindow.InitProximityUI");
                    return;
                }
                //add proximity group to list
                if (lock_enabled > 0 || unlock_enabled > 0)
                {
                    // The proximity content is initialised before its group is added, and only
                    // when lock or unlock is permitted.
                    InitProximityContent();
                    oplist.Items.Add(listItemProximityGroup);
                }
            }
            // The Find Me step runs in OFF mode as well as in the others, so a device can show
            // Find Me without proximity.
            if (m_btwConfig.IsFindMeSupported() != 0)
            {
                m_btwConfig.ODS(false, "-MainWindow.UIRearrangeOperations - FindMe supported");
                m_btwConfig.ODS(false, "-MainWindow.UIRearrangeOperations - Find Me content initialized");
                oplist.Items.Add(listItemFindMeGroup);
                String newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringFindTheDevice),m_btwConfig.getDeviceName());
                txtFindMeAction.Text = newText;
            }
            else
            {
                m_btwConfig.ODS(false, "-MainWindow.UIRearrangeOperations - FindMe not supported");
                // If the group is not in the list, Remove does nothing, so this is harmless after
                // UIRearrangeOperations has already removed it.
                oplist.Items.Remove(listItemFindMeGroup);
            }

            // From here on, the controls are set only in the lock and unlock modes.
            if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_OFF)
            {
                return;
            }

            if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_LOCK ||
               m_proximity_mode == BTWConfig.BTW_PROXIMITY_LOCK_AND_UNLOCK)
            {
                if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_LOCK)
                {
                    // In lock-only mode the unlock checkbox is Hidden, so it keeps its layout
                    // space.
                    chkProximityEnableUnlock.Visibility = Visibility.Hidden;
                }
                double rssiLock = 2;
                // The callee assigns rssiLock. A reported 2 collapses the lock expander, and any
                // other value becomes the slider's lower value.
                m_btw_prox.ProximityGetRSSILock(dev_addr, out rssiLock);
                if (rssiLock == 2)
                {
                    ProxExpander.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Lock_SliderUsrCtrl.IsEnabled = true;
                    // The reported RSSI value sets the lower thumb of the lock slider control,
                    // which is enabled first.
                    Lock_SliderUsrCtrl.LowerSlider.Value = rssiLock;
                }
                // The stored state and address become the baseline that UpdateProxUI compares
                // later notifications against.
                g_prox_state = state;
                g_prox_addr = prox_addr;
                String newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityDeviceConnectNew),m_btwConfig.getDeviceName());
                // If the formatted text is empty, the checkbox text keeps whatever it had before.
                if (!String.IsNullOrEmpty(newText))
                {
                    txtEnableDisableProximity.Text = newText;
                }
                // The lock box is checked only when the reported address is this device's and the
                // state is not OFF. In that case the reconnect message and button show only for
                // RECONNECTING.
                if (prox_addr == dev_addr && state != BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF)
                {
                    chkEnableDisableProximity.IsChecked = true;
                    if (state == BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING)
                    {
                        txtProximityInactive.Visibility = Visibility.Visible;
                        btnProximityReconnect.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    chkEnableDisableProximity.IsChecked = false;
                }
                // Two support values each replace the checkbox text. The test for 2 runs after the
                // LINKLOSS test, so if both match, the headset text is the one left showing.
                if (g_nProxSupported == (int)PROXIMITY_SUPPORTED.LINKLOSS)
                {
                    String str_newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityDeviceAndAudioConnect),m_btwConfig.getDeviceName());
                    if (!String.IsNullOrEmpty(str_newText))
                    {
                        txtEnableDisableProximity.Text = str_newText;
                    }
                }
                if (g_nProxSupported == 2)
                {
                    String str_newText = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringProximityDeviceAndHeadsetConnect),m_btwConfig.getDeviceName());
                    if (!String.IsNullOrEmpty(str_newText))
                    {
                        txtEnableDisableProximity.Text = str_newText;
                    }
                }
            }
            // The unlock part runs for unlock-only and for lock-and-unlock modes.
            if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_UNLOCK ||
                m_proximity_mode == BTWConfig.BTW_PROXIMITY_LOCK_AND_UNLOCK)
            {
                if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_UNLOCK)
                {
                    // Unlock-only mode hides the lock checkbox, its text and the expander, but
                    // they keep their layout space.
                    chkEnableDisableProximity.Visibility = Visibility.Hidden;
                    txtEnableDisableProximity.Visibility = Visibility.Hidden;
                    ProxExpander.Visibility = Visibility.Hidden;
                }
                try
                {
                    // An exception from this call or from the checkbox updates hides the unlock
                    // box and lowers the mode: lock-and-unlock becomes lock-only and unlock-only
                    // becomes OFF. The later mode checks in this method see the lowered value.
                    DllCanUnloadNow();
                    // The unlock box is checked only when this device is the one reported and the
                    // unlock flag, from the registry or set earlier, is 1.
                    if (prox_addr == dev_addr && g_nUnlockEnabled == 1)
                    {
                        chkProximityEnableUnlock.IsChecked = true;
                    }
                    else
                    {
                        chkProximityEnableUnlock.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    String msg = ex.Message;
                    chkProximityEnableUnlock.Visibility = Visibility.Hidden;
                    if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_LOCK_AND_UNLOCK)
                    {
                        m_proximity_mode = BTWConfig.BTW_PROXIMITY_LOCK;
                    }
                    else
                    {
                        m_proximity_mode = BTWConfig.BTW_PROXIMITY_OFF;
                    }
                }
            }
            if (m_proximity_mode == BTWConfig.BTW_PROXIMITY_UNLOCK)
            {
                // In unlock-only mode the unlock checkbox moves to grid row 0, the row the hidden
                // lock controls were using.
                chkProximityEnableUnlock.SetValue(Grid.RowProperty, 0);
            }
            if (IsProximityPowerSaveEnabled())
            {
                // The combo is filled first and then enabled only while the lock box is checked,
                // the same rule that UpdateProxUI applies later.
                LoadPowerSaveCombo();
                comboPowerSave.IsEnabled = chkEnableDisableProximity.IsChecked.Value ? true : false;
            }
            m_btwConfig.ODS(false, "-MainWindow.InitProximityUI");
        }

        /// <summary>
        /// Rearrange groups and controls based on device type
        /// </summary>
        private void UIRearrangeOperations()
        {
            // Groups / controls common to PC / PDA
            if ((m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_COMPUTER) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADPHONE) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_CAMERA) ||
                (m_devType == BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TAG))
            {
                // The listed types start from an empty list. For audio, unclassified and unknown
                // devices the existing items stay, and only the removals below apply to them.
                oplist.Items.Clear(); //Clear all lists since we are going to enable all
            }

            //Remove proximity group if not enabled for the device
            if (m_devType != BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA)
            {
                // The proximity group is removed for every type except PDA here. InitProximityUI
                // can still add it back for tag and unclassified devices.
                oplist.Items.Remove(listItemProximityGroup); //Proximity lock / unlock is disabled for all but PDA
            }

            //Remove SMS group if not enabled for the device
            if (m_devType != BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA)
            {
                // The SMS group stays only for PDA, and there it is added back below only when
                // ShowSmsUI agrees.
                oplist.Items.Remove(listItemSMSGroup); //SMS Send receive disabled for all but PDA
            }
            m_btwConfig.ODS(false, "Remove Find Me list item");
            // The Find Me and HID groups are removed for every type. Later branches add them back
            // through InitProximityUI or the HID checks.
            oplist.Items.Remove(listItemFindMeGroup);
            oplist.Items.Remove(listItemRemoteHidGroup);

            string strTextType = String.Format("Dev type = {0}", m_devType);
            // The order of the Add calls in each case is the order in which the groups appear in
            // oplist.
            switch (m_devType)
            {
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA:
                    m_btwConfig.ODS(false, "Phone type");
                    oplist.Items.Add(listItemNetworkInternetGroup);
                    oplist.Items.Add(listItemBackupRestoreGroup);
                    oplist.Items.Add(listItemFileTransferGroup);
                    oplist.Items.Add(listItemHeadsetGroup);
                    oplist.Items.Add(listItemAudioGroup);
                    oplist.Items.Add(listItemCommunicationGroup);
                    oplist.Items.Add(listItemVideoGroup);
                    oplist.Items.Add(listItemActiveSyncGroup);

                    /* Skip SMS UI for non-GSM. */
                    if (m_btwConfig.ShowSmsUI())
                    {
                        // The SMS content is initialised before its group is added, so the group
                        // is complete when it is shown.
                        InitSMSContent();
                        oplist.Items.Add(listItemSMSGroup);
                    }

                    // InitProximityUI runs after the other PDA groups, so the proximity and Find
                    // Me groups appear after them and before the HID group.
                    InitProximityUI();
                    /* Skip HID UI for non-GSM. */
                    if (m_btwConfig.IsHidDeviceAllowed())
                    {
                        // The HID content is prepared only when IsHidDeviceAllowed returns true,
                        // and then its group goes at the end of the list.
                        InitHidContent();
                        oplist.Items.Add(listItemRemoteHidGroup);
                    }
                    break;

                // Computers and servers get the same groups in a different order than PDA.
                // InitProximityUI is not called for them, so they get no proximity or Find Me
                // group.
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_COMPUTER:
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER:
                    m_btwConfig.ODS(false, "Laptop or computer type");
                    oplist.Items.Add(listItemFileTransferGroup);
                    oplist.Items.Add(listItemBackupRestoreGroup);
                    oplist.Items.Add(listItemHeadsetGroup);
                    oplist.Items.Add(listItemAudioGroup);
                    oplist.Items.Add(listItemNetworkInternetGroup);
                    oplist.Items.Add(listItemCommunicationGroup);
                    oplist.Items.Add(listItemVideoGroup);

                    /* Skip HID UI for non-GSM. */
                    if (m_btwConfig.IsHidDeviceAllowed())
                    {
                        InitHidContent();
                        oplist.Items.Add(listItemRemoteHidGroup);
                    }
                    break;

                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADPHONE:
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET:
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_CAMERA:
                    {
                        // Headphone, headset and camera devices get the same groups as computers,
                        // starting with headset and audio, and without proximity or HID.
                        oplist.Items.Add(listItemHeadsetGroup);
                        oplist.Items.Add(listItemAudioGroup);
                        oplist.Items.Add(listItemFileTransferGroup);
                        oplist.Items.Add(listItemBackupRestoreGroup);
                        oplist.Items.Add(listItemNetworkInternetGroup);
                        oplist.Items.Add(listItemCommunicationGroup);
                        oplist.Items.Add(listItemVideoGroup);
                        break;
                    }
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TAG:
                        // A tag gets only what InitProximityUI adds: the proximity group and the
                        // Find Me group, each when allowed.
                        InitProximityUI();
                    break;
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_UNCLASSIFIED:
                    // Unclassified devices get the proximity setup and then the HID group when it
                    // is allowed.
                    InitProximityUI();
                    if (m_btwConfig.IsHidDeviceAllowed())
                    {
                        InitHidContent();
                        oplist.Items.Add(listItemRemoteHidGroup);
                    }
                    break;
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_AUDIO:
                    m_btwConfig.ODS(false, "Portable audio device type");
                    // Audio devices get the HID group only when both IsPeeriOS and
                    // IsHidDeviceAllowed return true. Otherwise no groups are added for them.
                    if (m_btwConfig.IsPeeriOS() && m_btwConfig.IsHidDeviceAllowed())
                    {
                        m_btwConfig.ODS(false, "Apple iOS device type");
                        //Apple iOS Devices shows HID.
                        InitHidContent();
                        oplist.Items.Add(listItemRemoteHidGroup);
                    }
                    break;
                case BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_UNKNOWN:
                default:
                    m_btwConfig.ODS(false, "Unknown device type");
                    // Unknown and any unlisted type follow the same HID-only rule as audio
                    // devices.
                    if (m_btwConfig.IsPeeriOS() && m_btwConfig.IsHidDeviceAllowed())
                    {
                        m_btwConfig.ODS(false, "Apple iOS device type");
                        //Apple iOS Devices shows HID.
                        InitHidContent();
                        oplist.Items.Add(listItemRemoteHidGroup);
                    }
                    break;
            }
        }
    }
}
