namespace BTWUIExt
{
    using System;
    using System.Windows;
    using wbtapiM;

    /// <summary>
    /// The connect buttons that UISetDeviceState labels from the service states, and the test
    /// mode that runs one job given on the command line.
    /// </summary>
    public partial class mainWindow
    {
        #region Connect and disconnect buttons

        /// <summary>
        /// called when the user clicks on connect/disConnect button for the device's audio
        /// (stereo audio while its box is ticked, else the hands-free headset). The button shows
        /// Disconnect while either audio service is connected.
        /// </summary>
        public void onClickConnectDisconnect(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickConnectDisconnect");
            BTW_CONFIG_RETCODE retCode = BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
            testResult = TESTRESULT.TEST_PASS;

            if (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                retCode = m_btwConfig.DisconnectStereoHeadset();
            }
            else if (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                retCode = m_btwConfig.DisconnectHeadset();
            }
            else if (m_btwConfig.isAudioSinkInstalled() && chkEnableDisableStereoHS.IsChecked == true)
            {
                if (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
                {
                    retCode = m_btwConfig.ConnectStereoHeadset();
                }
            }
            else if (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                retCode = m_btwConfig.ConnectHeadset();
            }

            UIConnectResult(retCode);
            m_btwConfig.ODS(false, "-MainWindow.onClickConnectDisconnect");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for the headset (hands-free)
        /// </summary>
        public void onClickConnectDisconnectHeadset(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickConnectDisconnectHeadset");
            testResult = TESTRESULT.TEST_PASS;
            UIConnectResult(ConnectOrDisconnect(m_btwConfig.getHeadsetServiceState(), m_btwConfig.ConnectHeadset, m_btwConfig.DisconnectHeadset));
            m_btwConfig.ODS(false, "-MainWindow.onClickConnectDisconnectHeadset");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for the audio source
        /// (this computer as the speaker system of the device)
        /// </summary>
        public void onClickConnectDisconnectAudioSource(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickConnectDisconnectAudioSource");
            testResult = TESTRESULT.TEST_PASS;
            UIConnectResult(ConnectOrDisconnect(m_btwConfig.getAudioSourceState(), m_btwConfig.ConnectAudioSource, m_btwConfig.DisconnectAudioSource));
            m_btwConfig.ODS(false, "-MainWindow.onClickConnectDisconnectAudioSource");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button (or the link) for ActiveSync
        /// </summary>
        public void onClickConnectDisconnectActiveSync(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickConnectDisconnectActiveSync");
            testResult = TESTRESULT.TEST_PASS;
            UIConnectResult(ConnectOrDisconnect(m_btwConfig.getActiveSyncState(), m_btwConfig.ConnectActiveSync, m_btwConfig.DisconnectActiveSync));
            m_btwConfig.ODS(false, "-MainWindow.onClickConnectDisconnectActiveSync");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for SMS. The MAP session's
        /// state comes back through App.MAPStateCallBackEvent, which relabels the button; the
        /// session is closed with the handle that event brought.
        /// </summary>
        public void onClickSMSConnect(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSMSConnect");
            testResult = TESTRESULT.TEST_PASS;
            UIConnectResult(ConnectOrDisconnect(m_btwConfig.getMapServiceState(), m_btwConfig.MAPConnectMessageServer,
                                                delegate { return m_btwConfig.MAPDisconnectMessageServer(m_MapHandle); }));
            m_btwConfig.ODS(false, "-MainWindow.onClickSMSConnect");
        }

        /// <summary>
        /// called when the user clicks on the Find Me button: the device alerts
        /// </summary>
        public void onClickFindMe(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickFindMe");
            testResult = TESTRESULT.TEST_PASS;
            UIConnectResult(m_btwConfig.FindMeAlert());
            m_btwConfig.ODS(false, "-MainWindow.onClickFindMe");
        }

        /// <summary>
        /// called when the user clicks on the proximity Reconnect button, shown while the
        /// proximity link reconnects; the new link state arrives through OnProximityChange.
        /// </summary>
        public void onClickProximityReconnect(object sender, RoutedEventArgs e)
        {
            ProxODS("+MainWindow.onClickProximityReconnect");
            testResult = TESTRESULT.TEST_PASS;
            btnProximityReconnect.IsEnabled = false;
            UIConnectResult(m_btwConfig.ProximityReconnect());
            ProxODS("-MainWindow.onClickProximityReconnect");
        }

        /// <summary>
        /// called when the user clicks on connect/disConnect button for the remote HID
        /// </summary>
        public void onClickHidConnect(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickHidConnect");
            BTW_CONFIG_RETCODE retCode;
            testResult = TESTRESULT.TEST_PASS;

            if (m_btwConfig.IsHidServiceConnected(false))
            {
                retCode = m_btwConfig.DisconnectHidDevice();
            }
            else
            {
                retCode = m_btwConfig.ConnectHidDevice();
            }

            UIConnectResult(retCode);
            m_btwConfig.ODS(false, "-MainWindow.onClickHidConnect");
        }

        /// <summary>
        /// Connects an unconnected service or disconnects a connected one; a service that is
        /// still connecting or disconnecting is left as it is (success, nothing to report).
        /// </summary>
        private static BTW_CONFIG_RETCODE ConnectOrDisconnect(BTW_ITEM_STATE state, Func<BTW_CONFIG_RETCODE> connect, Func<BTW_CONFIG_RETCODE> disconnect)
        {
            if (state == BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED)
            {
                return connect();
            }
            if (state == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED)
            {
                return disconnect();
            }
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        /// <summary>
        /// A failed call fails the test and shows the connection error, or ends a test run
        /// (UIShowMessage); the buttons are then relabelled from the service states.
        /// </summary>
        private void UIConnectResult(BTW_CONFIG_RETCODE retCode)
        {
            if (retCode != BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                m_btwConfig.ODS(false, "MainWindow.UIConnectResult: " + retCode.ToString());
                UIShowMessage();
            }
            UISetDeviceState();
        }

        #endregion

        #region Test mode

        /// <summary>
        /// Test mode runs the job that /test=&lt;job&gt; chose, once the window is shown. Its
        /// result is the exit code (UIShutdown): a failure ends the run at once, a connection
        /// that the stack is setting up ends it when its service status arrives
        /// (OnServiceStatusChangeInt), and any other job ends it here when it returns.
        /// </summary>
        private void UIRunTestJob()
        {
            m_btwConfig.ODS(false, "+MainWindow.UIRunTestJob");
            bool bWaitForStatus = false;
            testResult = TESTRESULT.TEST_PASS;

            if (App.m_testBrowseFiles)
            {
                onClickBrowse(this, null);
            }
            else if (App.m_testSendFiles)
            {
                if (App.m_Filenames == null)
                {
                    testResult = TESTRESULT.TEST_INVALID_ARGS;
                }
                else if (!m_btwConfig.isFTPInstalled() && !m_btwConfig.isOPPInstalled() && !m_btwConfig.isBIPInstalled())
                {
                    // The send link is shown only with one of these services (UISetDeviceOperationsByServices).
                    testResult = TESTRESULT.TEST_SERVICE_NOT_SUPPORTED;
                }
                else
                {
                    SendFiles(App.m_Filenames);
                }
            }
            else if (App.m_testCallNumber)
            {
                if (App.m_callingNumber != null)
                {
                    comboLastDialedNumbers.Text = App.m_callingNumber;
                    onClickDialNumber(this, null);
                }
                else
                {
                    testResult = TESTRESULT.TEST_INVALID_ARGS;
                }
            }
            else if (App.m_testHangupCall)
            {
                onClickHangup(this, null);
            }
            else if (App.m_testBackUpContactsAndCalendar)
            {
                onClickBackup(this, null);
            }
            else if (App.m_testRestoreBackedUpContacts)
            {
                onClickRestore(this, null);
            }
            else if (App.m_testSyncronizeContactsAndCalendar)
            {
                if (!m_btwConfig.isPIMSyncInstalled() && !m_btwConfig.isSyncMLInstalled())
                {
                    // The sync link is shown only with one of these services (UISetDeviceOperationsByServices).
                    testResult = TESTRESULT.TEST_SERVICE_NOT_SUPPORTED;
                }
                else
                {
                    SynctoComputer(true, true, false, false);
                }
            }
            else if (App.m_testUseCompAsSpeakerPhone)
            {
                onClickSpeakerPhone(this, null);
                bWaitForStatus = IsSettling(m_btwConfig.getAGServiceState());
            }
            else if (App.m_testPlayAudioOnMyCompThroughOtherComp)
            {
                onClickConnectDisconnect(this, null);
                bWaitForStatus = IsSettling(m_btwConfig.getStereoHeadsetServiceState()) || IsSettling(m_btwConfig.getHeadsetServiceState());
            }
            else if (App.m_testPlayAudioOnOtherCompThroughMyComp)
            {
                onClickConnectDisconnectAudioSource(this, null);
                bWaitForStatus = IsSettling(m_btwConfig.getAudioSourceState());
            }
            else if (App.m_testUsePhoneToConnectToInternetAutoDial || App.m_testUsePhoneToConnectToInternetManualDial)
            {
                rbAutoDial.IsChecked = App.m_testUsePhoneToConnectToInternetAutoDial;
                rbManualDial.IsChecked = !App.m_testUsePhoneToConnectToInternetAutoDial;
                onClickConnectDisconnectDialup(this, null);
                bWaitForStatus = IsSettling(m_btwConfig.getDialupConnectionState());
            }
            else if (App.m_testBrowseFileExchangeSettingsFolder)
            {
                onBrowse(this, null);
            }

            // A job that a service status follows is ended by that status, unless it failed.
            if (!bWaitForStatus || testResult != TESTRESULT.TEST_PASS)
            {
                UIShutdown();
            }
            m_btwConfig.ODS(false, "-MainWindow.UIRunTestJob");
        }

        /// <summary>
        /// Whether a service is connecting or disconnecting: only then does a status follow, when
        /// it settles. A call that changed nothing (refused, declined, the speakerphone's first
        /// click) or that is done at once (dialling, hanging up) sends none to wait for.
        /// </summary>
        private static bool IsSettling(BTW_ITEM_STATE state)
        {
            return state == BTW_ITEM_STATE.BTW_STATE_CONNECTING || state == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING;
        }

        #endregion
    }
}
