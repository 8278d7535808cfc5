namespace BTWUIExt
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using wbtapiM;

    /// <summary>
    /// Interaction logic for mainWindow.xmal
    /// </summary>
    public partial class mainWindow : Window
    {
        #region Audio event handlers

        /*********************************************************************************
         * User Interface event handlers
         * ********************************************************************************/

        /// <summary>
        /// called when the HF checkbox is Clicked
        /// </summary>
        public void onClickSetUnsetHFAudioOption(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSetUnsetHFAudioOption");

            // A null IsChecked fails this test and falls to the else branch. So an indeterminate
            // box is handled as a fresh check of HF.
            if ((chkEnableDisableHF.IsChecked == false) && (chkEnableDisableHF.IsChecked.HasValue))
            {
                m_btwConfig.ODS(false, "SupportedAudioService - Unchecking HF");

                // check if AV is also checked, no point in allowing unchecking of HF, if enabled.
                if ((chkEnableDisableStereoHS.IsChecked == true && chkEnableDisableStereoHS.IsChecked.HasValue))
                {
                    // disable the AV check option too, since we uncheck the HF option
                    chkEnableDisableHF.IsChecked = false;
                    // With HF cleared, AV is the only audio service left. Its box is disabled so
                    // the user cannot clear both, and the supported set becomes AV alone.
                    chkEnableDisableStereoHS.IsEnabled = false;

                    App.m_btwConfig.UpdateSupportedAudioService(
                        (int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV);
                }
                else
                {
                    // Update the supported audio services. UPdate HF only
                    App.m_btwConfig.UpdateSupportedAudioService(
                        (int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF);
                }
            }
            else
            {
                m_btwConfig.ODS(false, "SupportedAudioService - Checking HF");

                // HF is just checked
                chkEnableDisableHF.IsChecked = true;

                // Re-checking HF with AV still checked turns the AV box back on and advertises
                // both services. The value sent is the bitwise OR of the two flags.
                if ((chkEnableDisableStereoHS.IsChecked == true && chkEnableDisableStereoHS.IsChecked.HasValue))
                {
                    // enable the AV check option
                    chkEnableDisableStereoHS.IsEnabled = true;

                    // if AV is checked, enable both
                    App.m_btwConfig.UpdateSupportedAudioService(
                        (int)(BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV | BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF));
                }
                else
                {
                    // disable AV, since AV is not checked
                    chkEnableDisableStereoHS.IsEnabled = false;

                    // else, update with only HF
                    App.m_btwConfig.UpdateSupportedAudioService(
                        (int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF);
                }
            }

            m_btwConfig.ODS(false, "-MainWindow.onClickSetUnsetHFAudioOption");
        }

        /// <summary>
        /// called when the AV checkbox is checked
        /// </summary>
        public void onClickSetUnsetAVAudioOption(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSetUnsetAVAudioOption");

            if ((chkEnableDisableStereoHS.IsChecked == false) && (chkEnableDisableStereoHS.IsChecked.HasValue))
            {
                if ((chkEnableDisableHF.IsChecked == true) && (chkEnableDisableHF.IsChecked.HasValue))
                {
                    // uncheck the AV option
                    chkEnableDisableStereoHS.IsChecked = false;
                    // Mirror of the HF handler. With AV cleared, HF is the last service, so its
                    // box is locked and only HF is advertised.
                    chkEnableDisableHF.IsEnabled = false;
                    App.m_btwConfig.UpdateSupportedAudioService((int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF);
                }
                else
                {
                    // update service code to AV
                    App.m_btwConfig.UpdateSupportedAudioService((int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV);
                }
            }
            else
            {
                // AV is just checked
                chkEnableDisableStereoHS.IsChecked = true;

                // Re-checking AV while HF is checked re-enables the HF box and advertises AV | HF.
                if ((chkEnableDisableHF.IsChecked == true) && (chkEnableDisableHF.IsChecked.HasValue))
                {
                    // enable the HF check option
                    chkEnableDisableHF.IsEnabled = true;

                    // if HF is checked, enable both
                    App.m_btwConfig.UpdateSupportedAudioService(
                        (int)(BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV | BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF));
                }
                else
                {
                    // disable HF, since HF is not checked
                    chkEnableDisableHF.IsEnabled = false;

                    // else, update with only AV
                    App.m_btwConfig.UpdateSupportedAudioService((int)BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV);
                }
            }
        }

        /// <summary>
        /// called when the VR checkbox is checked
        /// </summary>
        public void onClickEnableDisableVoiceReco(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickEnableDisableVoiceReco");
            /* Disable the VR setting, when either HS OR AG is connected. Headset check is added to resolve:
             * When A2DP is streaming and passing through HS gateway, disabling VR somehow manages to break intermediate connections.
             * Telling the user that VR can't be disabled when headset is connected is more sensible and avoids confusion. */
            if ((m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED) ||
                (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED))
            {
                // VR cannot be toggled while the headset or AG service is connected. Changing it
                // then could disturb links passing through the headset gateway.
                m_btwConfig.ODS(false, "MainWindow.onClickEnableDisableVoiceReco Headset or AG connected");
                // The resource string carries a format slot that receives the device name.
                wbtOSUtils OSUtils = new wbtOSUtils();
                string sMessage = OSUtils.GetStringFromBtrez(15975u);
                App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption), string.Format(sMessage, m_btwConfig.getDeviceName()), MessageBoxButton.OK, UIMessage.DefaultFirstButton);
                // Both VR checkboxes are reset from the stored integration state, so the click
                // that raised this has no lasting effect.
                chkEnableDisableVR1.IsChecked = chkEnableDisableVR.IsChecked = m_btwConfig.IsVRSkypeIntegrationEnabled();
                m_btwConfig.ODS(false, "-MainWindow.onClickEnableDisableVoiceReco");
                return;
            }

            // The reset callback is registered before the setting is toggled, so the result of the
            // toggle can reach this window.
            m_btwConfig.SetOnVRResetConfigCallback(this.OnVRResetConfigCallback);

            this.Cursor = Cursors.Wait;
            // This flips the stored state, whichever way the checkbox currently shows.
            if (m_btwConfig.IsVRSkypeIntegrationEnabled() == true)
            {
                m_btwConfig.ODS(false, "MainWindow.onClickEnableDisableVoiceReco: VR Skype integration enabled");
                m_btwConfig.DisableVRSkypeIntegration();
            }
            else
            {
                m_btwConfig.ODS(false, "MainWindow.onClickEnableDisableVoiceReco: VR Skype Integration disabled");
                m_btwConfig.EnableVRSkypeIntegration();
            }

            m_btwConfig.ODS(false, "-MainWindow.onClickEnableDisableVoiceReco");            
        }

        /// <summary>
        /// called when page loads,reset the skype VR link, since voiceagent state might get changed
        /// </summary>
        public void setSkypeVRLink()
        {
            SolidColorBrush hyperlinkBrush = new SolidColorBrush(Colors.White);
            string linkText = null;

            // The link offers the opposite of the current state: "disable" while integration is
            // on, "enable" while it is off.
            if (m_btwConfig.IsVRSkypeIntegrationEnabled() == true)
            {
                linkText = App.GetString(App.BTWUIExtResourceIDS.stringDisableVRSkype);
            }
            else
            {
                linkText = App.GetString(App.BTWUIExtResourceIDS.stringEnableVRSkype);
            }
            Hyperlink modifyLink = SetHyperLinkText(txtEnableDisableSkypeVoiceReco, linkText, hyperlinkBrush);
            modifyLink.Click += new RoutedEventHandler(onClickEnableDisableVoiceReco);
        }

        /// <summary>
        /// called when the SCMS-T checkbox is Clicked
        /// </summary>
        public void onClickSCMSTSettings(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSCMSTSettings");
            // The prompt text is the SCMS checkbox's own caption.
            MessageBoxResult messageResult = App.ShowMessage(this,
                App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                chkboxSCMS.Content.ToString(),
                MessageBoxButton.YesNo);
            // Any answer other than Yes, including closing the box, stores 0. The value is then
            // saved with the stereo headset configuration.
            if (messageResult == MessageBoxResult.Yes)
            {
                m_btwConfig.SetSCMSSetting(1);
            }
            else
            {
                m_btwConfig.SetSCMSSetting(0);
            }
            m_btwConfig.SaveStereoHeadsetConfig();
            m_btwConfig.ODS(false, "-MainWindow.onClickSCMSTSettings");
        }
        #endregion

        #region user interface event handlers

        /***********************************************************
         * User interface event handlers
         * *********************************************************/

        /// <summary>
        /// called when the user clicks on browse button for FTP root folder
        /// folder browse dialog is displayed to set FTP Root folder
        /// </summary>
        public void onBrowse(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onBrowse");
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = m_btwConfig.GetRootFolder();
            dialog.Description = App.GetString(App.BTWUIExtResourceIDS.stringChangeFTPFolderCaption);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the displayed text is shortened; the full path is stored. For example, a
                // 200-character path shows its first 128 characters plus "...", 131 characters in
                // all.
                if (dialog.SelectedPath.Length > 128)
                {
                    string newSelectedPath = dialog.SelectedPath.Substring(0, 128);

                    newSelectedPath = newSelectedPath + "...";

                    // display truncated folder name
                    txtFTPFolderName.Text = newSelectedPath;
                }
                else
                {
                    // display folder name
                    txtFTPFolderName.Text = dialog.SelectedPath;
                }

                // update the FTP root folder name
                m_btwConfig.SetRootFolder(dialog.SelectedPath);
                // The new root folder is persisted straight away, not on window close.
                m_btwConfig.WriteFileExchangeSettings();
            }

            m_btwConfig.ODS(false, "-MainWindow.onBrowse");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for VDP Source
        /// establish a connection to VDP Source connection
        /// </summary>
        public void onClickVDPSource(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickVDPSource");
            BTW_CONFIG_RETCODE retCode = BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
            // testResult is reset to TEST_PASS at the start of every action, so it reflects only
            // the latest click.
            testResult = TESTRESULT.TEST_PASS;
            if (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                retCode = m_btwConfig.DisconnectVDPSource();
                btnConnectDisconnectVDPSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
            }
            else if (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                retCode = m_btwConfig.ConnectVDPSource();
                btnConnectDisconnectVDPSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
            }

            if (BTW_CONFIG_RETCODE.BTW_CONFIG_VDP_STACK_NOAVCTPCONNECTION == retCode)
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    wbtOSUtils oSUtils = new wbtOSUtils();
                    App.ShowMessage(
                        this,
                        App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                        oSUtils.GetStringFromBtrez(15978u),
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            UISetDeviceState();
            m_btwConfig.ODS(false, "-MainWindow.onClickVDPSource");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for LAP
        /// establish a connection to LAP connection
        /// </summary>
        public void onClickLAP(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickLAP");
            BTW_CONFIG_RETCODE retCode = BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
            testResult = TESTRESULT.TEST_PASS;

            // If the LAP state is neither connected nor unconnected (pending, in progress),
            // nothing is called. retCode stays SUCCESS and no failure is recorded.
            if (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                retCode = m_btwConfig.ConnectLAP();
            }
            else if (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                retCode = m_btwConfig.DisconnectLAP();
            }

            if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                testResult = TESTRESULT.TEST_FAIL;
                // With testShowErrorMsg false, a failure closes the UI through UIShutdown instead
                // of showing a message. This holds for every handler here.
                if (!testShowErrorMsg)
                {
                    UIShutdown();
                }
            }
            UISetDeviceState();
            m_btwConfig.ODS(false, "-MainWindow.onClickLAP");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for SPP
        /// establish a connection to SPP connection
        /// </summary>
        public void onClickSPP(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button
        /// establish a connection to AG connection
        /// </summary>
        public void onClickSpeakerPhone(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSpeakerPhone");
            testResult = TESTRESULT.TEST_PASS;
            BTW_CONFIG_RETCODE retCode = BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;

            if (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                 //Checking value of GetNeedSCO as false means, GetSCO is called from CHS and True means called from HF
                if (App.m_btwConfig.GetNeedSCO() == (uint)BTWUIExt.App.NeedSCOOption.SCO_NOT_NEEDED)
                {
                    m_btwConfig.ODS(false, "+MainWindow.onClickSpeakerPhone - GetNeedSCO is equal to zero.");

                    btnConnectDisconnectSpeakerPhone.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                    (txtspeakerPhone).Text = string.Format(App.GetString(
                        App.BTWUIExtResourceIDS.stringStopComputerAsSpeakerPhone),
                        uiGetDeviceTypeString(),
                        m_btwConfig.getDeviceName());

                    // A first click while the AG link is up and SCO is not needed does not stop
                    // the speakerphone. It only switches to SCO_NEEDED, relabels the button and
                    // returns. Only a later click, with SCO already needed, reaches
                    // StopComputerSpeakerPhone.
                    App.m_btwConfig.NeedSCO((uint)BTWUIExt.App.NeedSCOOption.SCO_NEEDED);

                    UISetDeviceState();

                    return;
                }
                m_btwConfig.ODS(false, "+MainWindow.onClickSpeakerPhone - GetNeedSCO is NOT equal to zero.");

                // Stopping the speakerphone while link-loss proximity is on needs the user's
                // consent. Proximity is disabled first, then the speakerphone is stopped.
                if (chkEnableDisableProximity.IsChecked == true && g_nProxSupported == (int)PROXIMITY_SUPPORTED.LINKLOSS)
                {
                    wbtOSUtils oSUtils = new wbtOSUtils();

                    //Prompt the user if they want to disable Proximity
                    if (App.ShowMessage(this,
                        App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                        oSUtils.GetStringFromBtrez(16011u),//prompt to disbale 
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        m_btw_prox.ProximityDisable(0);
                    }
                    else
                    {
                        // Declining to disable link-loss proximity leaves the speakerphone
                        // running. This returns before UISetDeviceState and before the exit trace.
                        return ;
                    }
                }

                retCode = m_btwConfig.StopComputerSpeakerPhone();
            }
            else if (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                // The speakerphone cannot start while any audio path is busy. That covers stereo
                // or plain headset connected, pending or in progress, and AV/HF or stereo
                // connected. An in-progress connection blocks it just as a finished one does.
                if (true == m_btwConfig.IsAVorHFConnected() ||
                    m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED ||
                    m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_PENDING ||
                    m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_IN_PROGRESS ||
                    m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED ||
                    m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_PENDING ||
                    m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_IN_PROGRESS ||
                    m_btwConfig.IsStereoConnected() == true)
                {
                    wbtOSUtils OSUtils = new wbtOSUtils();
                    string sMessage = OSUtils.GetStringFromBtrez(12297u);
                    // The error text is two resource strings joined by a single space.
                    sMessage = sMessage + " " + OSUtils.GetStringFromBtrez(11292u);

                    App.ShowMessage(this,
                        App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                        sMessage,
                        MessageBoxButton.OK);

                    // Returns without UISetDeviceState, so the button and state text stay as they
                    // were.
                    return;
                }

                retCode = m_btwConfig.StartComputerSpeakerPhone();
            }
            if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    wbtOSUtils OSUtils = new wbtOSUtils();
                    App.ShowMessage(
                        this,
                        App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                        OSUtils.GetStringFromBtrez(15977u),
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }

            UISetDeviceState();
            m_btwConfig.ODS(false, "-MainWindow.onClickSpeakerPhone");
        }

        /// <summary>
        /// This function gets called when Sync to mobile device link is clicked
        /// </summary>
        public void onClicksynctoComputer(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClicksynctoComputer");
            testResult = TESTRESULT.TEST_PASS;

            // The sync state is checked once before reading settings and again after the dialog is
            // built. The device state can change in between, and a changed state abandons the sync
            // silently.
            if (!CheckIfSyncStarted())
            {
                // device state has been changed after pin exchange
                return;
            }

             //initializing and checking the PIM saved settings. 
            m_btwConfig.ReadPIMSyncSettings();
            // At least one of contacts, calendar, mail or notes must be enabled. If all four are
            // 0, no sync dialog opens.
            if (m_btwConfig.GetAcceptBizCards() == 0 &&
                m_btwConfig.GetAcceptCalendarItems() == 0 &&
                m_btwConfig.GetAcceptEmailMessages() == 0 &&
                m_btwConfig.GetAcceptNotes() == 0)
            {
                testResult = TESTRESULT.TEST_FAIL;
                // launch the popup box.
                if (testShowErrorMsg)
                {
                    App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringSync),
                        App.GetString(App.BTWUIExtResourceIDS.stringNoPIMSEnabled), MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            else
            {
                syncSessionConfig syncSessionConfig = new syncSessionConfig(m_btwConfig);
                syncSessionConfig.Owner = this;

                if (!CheckIfSyncStarted())
                {
                    // device state has been changed after pin exchange
                    return;
                }

                // Modal: this handler does not continue until the sync dialog closes.
                syncSessionConfig.ShowDialog();
            }
            m_btwConfig.ODS(false, "-MainWindow.onClicksynctoComputer");
        }
        /// <summary>
        /// Opens a sync session and starts syncing the selected item types
        /// </summary>
        public void SynctoComputer(bool Contacts, bool Calendar, bool Email, bool Notes)
        {
            m_btwConfig.ODS(false, "+MainWindow.SynctoComputer");
            testResult = TESTRESULT.TEST_PASS;

            // The dialog is built before the sync check. If the check fails, it is dropped without
            // being shown.
            syncSessionConfig syncSessionConfig = new syncSessionConfig(m_btwConfig);
            syncSessionConfig.Owner = this;

            if (!CheckIfSyncStarted())
            {
                // device state has been changed after pin exchange
                return;
            }
            // Shown modeless before onSync so the window is visible while the sync runs. The order
            // must stay Show, then onSync.
            syncSessionConfig.Show();
            syncSessionConfig.onSync(Contacts, Calendar, Email, Notes);
            m_btwConfig.ODS(false, "-MainWindow.SynctoComputer");
        }

        /// <summary>
        /// This function is a call back from Dialup enable/disable auto-connect to verify if user has consent to stop
        /// connection or not.
        /// </summary>
        public static bool onDialupDisableAutoConnectConfirm(Object userData)
        {
            // The state object must be a mainWindow. Any other type makes this cast throw
            // InvalidCastException.
            mainWindow mw = (mainWindow)userData;
            return mw.onDialupDisableAutoConnectConfirmInt();
        }

        public bool onDialupDisableAutoConnectConfirmInt()
        {
            bool retVal = false;

            wbtOSUtils OSUtils = new wbtOSUtils();
            string sMessage = OSUtils.GetStringFromBtrez(15400u);

            // The second button is the default, so pressing Enter answers No and the connection is
            // kept. Only an explicit Yes returns true.
            MessageBoxResult messageResult = App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption),
                string.Format(sMessage, uiGetDeviceTypeString()),
                MessageBoxButton.YesNo,
                UIMessage.DefaultSecondButton);
            if (messageResult == MessageBoxResult.Yes)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for Dialup
        /// establish a connection to DialUp connection
        /// </summary>
        public void onClickConnectDisconnectDialup(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickConnectDisconnectDialup");
            testResult = TESTRESULT.TEST_PASS;

            // DialupComplete is reset on entry and set only after the UI is refreshed. Anything
            // waiting on it is released once per click. No path in this method returns early, so
            // it is always set again.
            DialupComplete.Reset();
            BTW_CONFIG_RETCODE retCode = BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
            if (m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                retCode = m_btwConfig.DisconnectFromInternet();
            }
            else if (m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                //Check the current state of manual and auto dialup options and modify it, if user has selected otherwise
                bool bManual = m_btwConfig.IsEnableManualConfiguration();
                // Auto or manual mode is written back only when the radio selection differs from
                // the stored setting. If neither radio is checked, the stored mode is left as it
                // is.
                if (rbAutoDial.IsChecked == true && rbAutoDial.IsChecked.HasValue)
                {
                    if (bManual == true)
                    {
                        m_btwConfig.EnableManualConfiguration(false);
                    }
                }

                if (rbManualDial.IsChecked == true && rbManualDial.IsChecked.HasValue)
                {
                    if (bManual == false)
                    {
                        m_btwConfig.EnableManualConfiguration(true);
                    }
                }
                // The wait cursor covers the ConnectToInternet call. The confirmation callback may
                // open a Yes/No box during that call.
                this.Cursor = Cursors.Wait;

                // This window is passed as the state object. The static
                // onDialupDisableAutoConnectConfirm casts it back to mainWindow, so the two must
                // stay paired.
                retCode = m_btwConfig.ConnectToInternet(mainWindow.onDialupDisableAutoConnectConfirm, this);

                this.Cursor = Cursors.Arrow;
            }
            if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                string errMessage = null;
                // Of the failing codes, only DUN_STACK_NOINTCONNECTION sets TEST_FAIL and reports.
                // Any other non-success code leaves testResult at TEST_PASS and shows nothing.
                if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION)
                {
                    testResult = TESTRESULT.TEST_FAIL;
                    if (testShowErrorMsg)
                    {
                        errMessage = string.Format(
                            App.GetString(App.BTWUIExtResourceIDS.stringErrorConnectingDevice), m_btwConfig.getDeviceName());
                        App.ShowMessage(
                            this,
                            App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                            errMessage,
                            MessageBoxButton.OK);
                    }
                    else
                    {
                        UIShutdown();
                    }
                }
            }
            UISetDeviceState();
            UISetDialupMode();
            DialupComplete.Set();
            m_btwConfig.ODS(false, "-MainWindow.onClickConnectDisconnectDialup");
        }

        /// <summary>
        /// Dial the typed or selected phone number
        /// This calls btConfig.dll method and reports status
        /// </summary>
        public void onClickDialNumber(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickDialNumber");
            testResult = TESTRESULT.TEST_PASS;

            // Input is trimmed before use. A blank or whitespace-only entry counts as TEST_FAIL
            // but shows no message.
            if (comboLastDialedNumbers.Text.Trim() != "")
            {
                this.Cursor = Cursors.Wait;
                // The second argument is 1 for dialling. onClickHangup passes an empty number and
                // 0.
                BTW_CONFIG_RETCODE retCode = m_btwConfig.DialNumber(comboLastDialedNumbers.Text.Trim(), 1);
                this.Cursor = Cursors.Arrow;

                if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
                {
                    // Only numbers that dialled successfully are added to the recent-numbers list
                    // and saved.
                    m_phoneNumberList.AddItemtoList(comboLastDialedNumbers.Text.Trim());
                    m_phoneNumberList.SaveList();

                    // refresh the MRU combobox
                    RefreshPhoneMRUCombo();
                }
                else
                {
                    testResult = TESTRESULT.TEST_FAIL;
                    if (testShowErrorMsg)
                    {
                        if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION)
                        {
                            string errMessage = string.Format(
                                App.GetString(App.BTWUIExtResourceIDS.stringErrorConnectingDevice), m_btwConfig.getDeviceName());
                            App.ShowMessage(
                                this,
                                App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                                errMessage,
                                MessageBoxButton.OK);
                        }
                        else if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOCALLMANAGER)
                        {
                            wbtOSUtils OSUtils = new wbtOSUtils();
                            // This message is built by appending the device name, not by
                            // string.Format.
                            string strNotConnectedMessage = OSUtils.GetStringFromBtrez(14934u)
                                + m_btwConfig.getDeviceName();
                            App.ShowMessage(
                                this,
                                App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                                strNotConnectedMessage,
                                MessageBoxButton.OK);
                        }
                        else
                        {
                            wbtOSUtils OSUtils = new wbtOSUtils();
                            string errMessage = string.Format(OSUtils.GetStringFromBtrez(2362u), m_btwConfig.getDeviceName());
                            App.ShowMessage(
                                this,
                                App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                                errMessage,
                                MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        UIShutdown();
                    }
                }
            }
            else
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (!testShowErrorMsg)
                {
                    UIShutdown();
                }
            }

            m_btwConfig.ODS(false, "-MainWindow.onClickDialNumber");
        }

        /// <summary>
        /// Hangup the current call
        /// This calls btwConfig.dll method and reports status
        /// </summary>
        public void onClickHangup(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickHangup");

            this.Cursor = Cursors.Wait;
            // Hang-up reuses DialNumber with an empty number and 0.
            BTW_CONFIG_RETCODE retCode = m_btwConfig.DialNumber("", 0);
            // Set after the call, so every branch below starts from TEST_PASS.
            testResult = TESTRESULT.TEST_PASS;

            if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION)
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    string errMessage = string.Format(
                        App.GetString(App.BTWUIExtResourceIDS.stringErrorConnectingDevice), m_btwConfig.getDeviceName());
                    App.ShowMessage(
                        this,
                        App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                        errMessage,
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            else if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOCALLMANAGER)
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    wbtOSUtils OSUtils = new wbtOSUtils();
                    string strNotConnectedMessage = OSUtils.GetStringFromBtrez(14934u)
                        + m_btwConfig.getDeviceName();
                    App.ShowMessage(
                        this,
                        App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                        strNotConnectedMessage,
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            else if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                testResult = TESTRESULT.TEST_FAIL;
                if (testShowErrorMsg)
                {
                    wbtOSUtils OSUtils = new wbtOSUtils();
                    string errMessage = string.Format(OSUtils.GetStringFromBtrez(2362u), m_btwConfig.getDeviceName());
                    App.ShowMessage(
                        this,
                        App.GetString(App.BTWUIExtResourceIDS.stringConnectionError),
                        errMessage,
                        MessageBoxButton.OK);
                }
                else
                {
                    UIShutdown();
                }
            }
            // The cursor is restored on every path, because no branch above returns.
            this.Cursor = Cursors.Arrow;
            m_btwConfig.ODS(false, "-MainWindow.onClickHangup");
        }

        /// <summary>
        /// called when the user clicks on the hyperlink, which is a link to help file
        /// hand pointer and underline are displayed when mouse pointer is on the link
        /// </summary>
        public void onMouseEnter_Hyperlink(object sender, RoutedEventArgs e)
        {
            // Attach only to Hyperlink events. Any other sender leaves hyperlink null.
            Hyperlink hyperlink = sender as Hyperlink;
            hyperlink.TextDecorations = TextDecorations.Underline;
            // Only these four links change colour on hover. The leave handler must name the same
            // four so they get their colour back.
            if ((sender == this.hypSendFiles) || 
                (sender == this.hypRestoreAddressBook) ||
                (sender == this.hypBackupAddressBook) ||
                (sender == this.hypSynctoComputer))
            {
                hyperlink.Foreground = Brushes.CornflowerBlue;
            }          
        }

        /// <summary>
        /// called when the user clicks on the hyperlink, which is a link to help file
        /// hand pointer and underline are removed when mouse pointer leaves the link
        /// </summary>
        public void onMouseLeave_Hyperlink(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            hyperlink.TextDecorations = null;
            if ((sender == this.hypSendFiles) ||
                (sender == this.hypRestoreAddressBook) ||
                (sender == this.hypBackupAddressBook) ||
                (sender == this.hypSynctoComputer)) 
            {
                // The fixed colour set here is what these four links show after the pointer
                // leaves.
                hyperlink.Foreground = new SolidColorBrush(Color.FromRgb(71, 117,151));
            }            
        }

        /// <summary>
        /// called when the user clicks on the textblock, which is a link to help file
        /// underline is displayed when mouse pointer is on the link
        /// </summary>
        public void onMouseEnter_TextBlock(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            textBlock.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// called when the user clicks on the hyperlink, which is a link to help file
        /// hand pointer and underline are removed when mouse pointer leaves the link
        /// </summary>
        public void onMouseLeave_TextBlock(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            textBlock.TextDecorations = null;
        }

        /// <summary>
        /// called when the user clicks on the '?' symbol, image is displayed after a particular interval
        /// </summary>
        public void onMouseEnter_Image(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onMouseEnter");
            // TopHelp only changes opacity (1.0 on enter, 0.5 on leave) and never starts the
            // timer.
            feCurrentHelpElement = sender as Image;

            // change the top help resource image accordingly
            if (feCurrentHelpElement == this.TopHelp)
            {
                (this.TopHelp).Opacity = 1.0;
            }

            // The timer starts only when it is not already running. Only the listed help icons
            // start it.
            if (m_HelpImageTimer.Enabled == false)   // to check if the timer has been already started
            {
                if ((feCurrentHelpElement == this.iconHelpBrowseFiles) ||
                    (feCurrentHelpElement == this.iconHelpBackAndSync) ||
                    (feCurrentHelpElement == this.iconHelpInternet) ||
                    (feCurrentHelpElement == this.iconHelpHeadset) ||
                    (feCurrentHelpElement == this.iconHelpMusicAudio) ||
                    (feCurrentHelpElement == this.iconHelpVideo) ||
                    (feCurrentHelpElement == this.iconHelpPan) ||
                    (feCurrentHelpElement == this.iconHelpActiveSync) ||
                    (feCurrentHelpElement == this.iconHelpProximity) ||
                    (feCurrentHelpElement == this.iconHelpSMS) ||
                    (feCurrentHelpElement == this.iconHelpRemoteHid))
                {
                    // to make sure that only help images will trigger the timer
                    m_HelpImageTimer.Enabled = true;
                    this.Cursor = Cursors.Hand;
                }
            }

            m_btwConfig.ODS(false, "-MainWindow.onMouseEnter");
        }

        /// <summary>
        /// called when the mouse moves away from the '?' symbol, image is hidden
        /// </summary>
        public void onMouseLeave_Image(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onMouseLeave");
            feCurrentHelpElement = sender as Image;

            // change the top help resource image accordingly
            if (feCurrentHelpElement == this.TopHelp)
            {
                (this.TopHelp).Opacity = 0.5;
            }
            // The swap is undone only if the timer is running. The hovered help icon is hidden (0)
            // and its normal icon is shown again (1).
            if (m_HelpImageTimer.Enabled == true)  // to check if the timer has been already started
            {
                if (feCurrentHelpElement == this.iconHelpBrowseFiles)
                {
                    (iconBrowseFiles).Opacity = 1.00;
                    (iconHelpBrowseFiles).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpBackAndSync)
                {
                    (iconBackupAddressBook).Opacity = 1.00;
                    (iconHelpBackAndSync).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpInternet)
                {
                    (iconConnectDisconnectDialup).Opacity = 1.00;
                    (iconHelpInternet).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpHeadset)
                {
                    (iconConnectDisconnectHeadset).Opacity = 1.00;
                    (iconHelpHeadset).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpMusicAudio)
                {
                    (iconConnectDisconnectBTDevice).Opacity = 1.00;
                    (iconHelpMusicAudio).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpVideo)
                {
                    (icontxtVDPSource).Opacity = 1.00;
                    (iconHelpVideo).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpPan)
                {
                    (iconSPP).Opacity = 1.00;
                    (iconHelpPan).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpActiveSync)
                {
                    (iconActiveSync).Opacity = 1.00;
                    (iconHelpActiveSync).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpProximity)
                {
                    (iconProximity).Opacity = 1.00;
                    (iconHelpProximity).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpSMS)
                {
                    (iconSMS).Opacity = 1.00;
                    (iconHelpSMS).Opacity = 0.00;
                }
                else if (feCurrentHelpElement == this.iconHelpRemoteHid)
                {
                    (iconRemoteHid).Opacity = 1.00;
                    (iconHelpRemoteHid).Opacity = 0.00;
                }
                // The timer stops whenever it was running, whichever element the pointer left.
                m_HelpImageTimer.Enabled = false;
                this.Cursor = Cursors.Arrow;
            }

            m_btwConfig.ODS(false, "-MainWindow.onMouseLeave");
            #endregion              // User Interface event handlers
        }
    }
}
