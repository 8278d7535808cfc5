/*
 * Fills the main window's localized texts and hides empty groups, runs timer and status callbacks
 * on the UI thread, and handles clicks and proximity settings. UIPresentationUpdate hides single
 * items first and then collapses each group whose items are all collapsed. Timer and native
 * callbacks may arrive off the UI thread, so they only post work with Dispatcher.BeginInvoke.
 * Service and device status callbacks reach the window by casting userData back to mainWindow.
 * They then use testResult and testShowErrorMsg to choose between showing an error and shutting
 * the application down with an exit code. The proximity handlers share g_prox_state, g_prox_addr,
 * g_nUnlockEnabled and g_strEnableCfrm, so the user must confirm before proximity moves from one
 * device to another.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

using System.Threading;
using System.Diagnostics;
using System.Globalization;
using wbtapiM;

namespace BTWUIExt
{
    public partial class mainWindow : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Works in a fixed order: item-level hides come before the group checks, so each group
        /// sees its items' final state. For example, the sync item is collapsed when all PIM lists
        /// are empty, and the backup/restore group check later reads that result. Moving the group
        /// checks above the item hides would leave empty group headers visible.
        /// </summary>
        private void UIPresentationUpdate()
        {
           
            // Handlers bracket their bodies with ODS trace calls, "+" on entry and "-" on exit, so
            // a trace shows call nesting; a return after the "+" line leaves no matching "-" line.
            m_btwConfig.ODS(false, "+MainWindow.UIPresentationUpdate");
            setSkypeVRLink();
            txtEnableDisableSkypeVoiceReco.Visibility = Visibility.Collapsed;
            // GetStringFromBtrez returns a string from the resource table for a numeric ID; one
            // local instance serves every lookup in this method.
            wbtOSUtils OSUtils = new wbtOSUtils();
            chkEnableDisableHFText.Text = OSUtils.GetStringFromBtrez(12505);
            chkEnableDisableStereoHSText.Text = OSUtils.GetStringFromBtrez(12504);
            
            // Only non en-US UI cultures replace the header text; under en-US the text from the
            // markup stays.
            if ((System.Globalization.CultureInfo.CurrentUICulture.Name) != "en-US")
            {
                ExpanderHeaderAudioSvcsText.Text = OSUtils.GetStringFromBtrez(1024);
            }
            
            // The resource string is used as a format string, so its {0} placeholder receives the
            // device name; both labels get the same text.
            chkEnableDisableVR1Text.Text = String.Format(OSUtils.GetStringFromBtrez(15974), m_btwConfig.getDeviceName());
            chkEnableDisableVR1TextB.Text = String.Format(OSUtils.GetStringFromBtrez(15974), m_btwConfig.getDeviceName());
            // The chained assignment gives both checkboxes the same value from the configuration.
            chkEnableDisableVR1.IsChecked = chkEnableDisableVR.IsChecked= m_btwConfig.IsVRSkypeIntegrationEnabled() ;
            if ((listItemConnectDisconnect.Visibility == Visibility.Visible) && (listItemConnectDisconnectHeadSet.Visibility == Visibility.Visible))
            {
                chkEnableDisableVR1.Visibility = Visibility.Collapsed;
            }
            // The sync entries are hidden only when all four PIM store lists are empty; one
            // non-empty list keeps them visible.
            if((m_btwConfig.m_PhoneStorePIMs.Count == 0)&&(m_btwConfig.m_CalendarStorePIMs.Count == 0)&&(m_btwConfig.m_MessageStorePIMs.Count == 0)&&(m_btwConfig.m_NotesStorePIMs.Count == 0))
            {
                txtSyncSettings.Visibility = Visibility.Collapsed;
                listItemSynctoComputer.Visibility = Visibility.Collapsed;
            }
            if (IsOKToShowCallNumber() == false)
            {
                listItemConnectDialModem.Visibility = Visibility.Collapsed;
            }
            // The whole configuration grid collapses only when all five of its sections are
            // collapsed.
            if ( (expanderFTP.Visibility == Visibility.Collapsed) && (expanderHeadsetApplications.Visibility == Visibility.Collapsed) && 
                 (expanderHeadsetType.Visibility == Visibility.Collapsed) && (expanderNotifications.Visibility == Visibility.Collapsed) &&
                 (txtSCMSTSettings.Visibility == Visibility.Collapsed) )
            {
                grdConfigAndSettings.Visibility = Visibility.Collapsed;
            }

            // txtSyncSettings may have been collapsed just above, so this check must come after
            // the PIM check.
            if ((txtConfigureBTDevice.Visibility == Visibility.Collapsed) && (txtSyncSettings.Visibility == Visibility.Collapsed))
            {
                txtTasks.Visibility = Visibility.Collapsed;
            }
            // The text is set whether or not txtTasks stays visible.
            txtTasks.Text = OSUtils.GetStringFromBtrez(34944);

            // The block's current text serves as the format string, so the first call consumes its
            // placeholder.
            this.txtBlkRB_3.Text = String.Format(this.txtBlkRB_3.Text, m_btwConfig.getDeviceName());
            this.txtBlkRB_4.Text = OSUtils.GetStringFromBtrez(14935);
            
            // If the device type lookup or the formatting throws, the caption falls back to the
            // raw resource string, without formatting.
            try
            {
                txtFTPFolderCaption.Text = String.Format(OSUtils.GetStringFromBtrez(2400), this.uiGetDeviceTypeString());
            }
            catch
            {
                txtFTPFolderCaption.Text = OSUtils.GetStringFromBtrez(2400);
            }

			// Hide empty groups
			//

			if ((listItemConnectDisconnectDialup.Visibility == Visibility.Collapsed) &&
                (listItemConnectDialModem.Visibility == Visibility.Collapsed))
			{
                // The dial modem item may already have been hidden by the IsOKToShowCallNumber
                // check, which can leave this group empty.
                listItemNetworkInternetGroup.Visibility = Visibility.Collapsed;
			}

			// The audio group is hidden only when both of its items are collapsed.
			if ((listItemAudioSource.Visibility == Visibility.Collapsed) &&
				(listItemConnectDisconnect.Visibility == Visibility.Collapsed))
			{
				listItemAudioGroup.Visibility = Visibility.Collapsed;
			}

			// The headset group is hidden only when both the headset and speaker phone items are
			// collapsed.
			if ((listItemConnectDisconnectHeadSet.Visibility == Visibility.Collapsed) &&
				(listItemConnectDisconnectSpeakerPhone.Visibility == Visibility.Collapsed))
			{
				listItemHeadsetGroup.Visibility = Visibility.Collapsed;
			}

            // The communication group also counts the port list box as one of its items.
            if ((listItemConnectDisconnectLAP.Visibility == Visibility.Collapsed) &&
                (portListBox.Visibility == Visibility.Collapsed))
            {
                listItemCommunicationGroup.Visibility = Visibility.Collapsed;
            }

			// The sync item checked here may have been collapsed earlier by the PIM list check.
			if ((listItemBackupAddressBook.Visibility == Visibility.Collapsed) &&
                (listItemRestoreAddressBook.Visibility == Visibility.Collapsed) && 
				(listItemSynctoComputer.Visibility == Visibility.Collapsed))
			{
                listItemBackupRestoreGroup.Visibility = Visibility.Collapsed;
			}

            if ((listItemBrowseFiles.Visibility == Visibility.Collapsed) &&
                (listItemSendFile.Visibility == Visibility.Collapsed))
            {
                listItemFileTransferGroup.Visibility = Visibility.Collapsed;
            }
            
			// The video and ActiveSync groups each hold one item, so the group follows that item
			// alone.
			if (listItemConnectDisconnectVDPSource.Visibility == Visibility.Collapsed)
			{
				listItemVideoGroup.Visibility = Visibility.Collapsed;
			}
            
			if (listItemStartActiveSync.Visibility == Visibility.Collapsed)
			{
				listItemActiveSyncGroup.Visibility = Visibility.Collapsed;
			}

            
            // The checkbox is refreshed from configuration on every call, after the layout
            // changes.
            chkboxAllowHFCalls.IsChecked = m_btwConfig.GetAllowHFCalls();

            m_btwConfig.ODS(false, "-MainWindow.UIPresentationUpdate");
        }

        /// <summary>
        /// BeginInvoke returns at once, so the exit trace line can be written before the logo frame
        /// actually changes on the UI thread.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.OnTimedEvent");
            imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(TimerDelegate));
            m_btwConfig.ODS(false, "-MainWindow.OnTimedEvent");
        }

        /// <summary>
        /// Posts UISetDeviceState through imageLink1's dispatcher on each headset timer tick.
        /// </summary>
        private void OnHeadsetTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.OnHeadsetTimedEvent");
            imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UISetDeviceState));
            m_btwConfig.ODS(false, "-MainWindow.OnHeadsetTimedEvent");
        }

        /// <summary>
        /// Posts one fade step of the help icon animation to the window's dispatcher per tick.
        /// </summary>
        private void OnHelpImageTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.OnHelpImageTimedEvent");
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHelpImageDelegate(HelpImageTimerDelegate));
            m_btwConfig.ODS(false, "-MainWindow.OnHelpImageTimedEvent");
        }
		
        /// <summary>
        /// Shows the logo frame for the current counter and then advances it. When the counter
        /// passes 20 it wraps to 1. For example, a count of 20 loads bt_logo20.bmp, increments to
        /// 21 and resets to 1, so frames cycle 1 through 20 after the first wrap.
        /// </summary>
        private void TimerDelegate()
        {
            m_btwConfig.ODS(false, "+MainWindow.TimerDelegate");
            BitmapImage logoFrame = new BitmapImage();
            logoFrame.BeginInit();
            // Builds a pack URI to an application resource whose file name includes the counter.
            logoFrame.UriSource = new Uri("pack://application:,,/Resources/bt_logo" + m_nElapsedCount.ToString() + ".bmp", UriKind.RelativeOrAbsolute);
            logoFrame.EndInit();
            imageLink2.Source = logoFrame;
            m_nElapsedCount++;
            if (m_nElapsedCount > 20)
            {
                m_nElapsedCount = 1;
            }
            m_btwConfig.ODS(false, "-MainWindow.TimerDelegate");
        }

        /// <summary>
        /// Runs one step of a cross-fade on each tick. Only the branch whose help icon equals
        /// feCurrentHelpElement changes anything, and if no branch matches, the tick has no effect.
        /// In the matching branch the normal icon fades by 0.05 until it reaches about 0.30, while
        /// its help icon gains 0.05. For example, a normal icon at 1.0 takes about 14 ticks to
        /// reach its floor.
        /// </summary>
        private void HelpImageTimerDelegate()
        {
            m_btwConfig.ODS(false, "+MainWindow.HelpImageTimerDelegate");
            if (feCurrentHelpElement == iconHelpBrowseFiles) 
            {
                if (iconBrowseFiles.Opacity > 0)
                {
                    if (iconBrowseFiles.Opacity > .30)
                    {
                        // The 0.30 check sets a floor, so the normal icon stays partly visible
                        // behind the help icon.
                        iconBrowseFiles.Opacity -= .05;
                    }
                    // This increase is gated only by the outer check, so the help icon keeps
                    // gaining opacity on every tick even after the normal icon has stopped fading.
                    iconHelpBrowseFiles.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpBackAndSync) 
            {
                if (iconBackupAddressBook.Opacity > 0)
                {
                    if (iconBackupAddressBook.Opacity > .30)
                    {
                        iconBackupAddressBook.Opacity -= .05;
                    }
                    iconHelpBackAndSync.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpInternet) 
            {
                if (iconConnectDisconnectDialup.Opacity > 0)
                {
                    if (iconConnectDisconnectDialup.Opacity > .30)
                    {
                        iconConnectDisconnectDialup.Opacity -= .05;
                    }
                    iconHelpInternet.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpHeadset) 
            {
                if (iconConnectDisconnectHeadset.Opacity > 0)
                {
                    if (iconConnectDisconnectHeadset.Opacity > .30)
                    {
                        iconConnectDisconnectHeadset.Opacity -= .05;
                    }
                    iconHelpHeadset.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpMusicAudio) 
            {
                if (iconConnectDisconnectBTDevice.Opacity > 0)
                {
                    if (iconConnectDisconnectBTDevice.Opacity > .30)
                    {
                        iconConnectDisconnectBTDevice.Opacity -= .05;
                    }
                    iconHelpMusicAudio.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpVideo) 
            {
                if (icontxtVDPSource.Opacity > 0)
                {
                    if (icontxtVDPSource.Opacity > .30)
                    {
                        icontxtVDPSource.Opacity -= .05;
                    }
                    iconHelpVideo.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpPan) 
            {
                if (iconSPP.Opacity > 0)
                {
                    if (iconSPP.Opacity > .30)
                    {
                        iconSPP.Opacity -= .05;
                    }
                    iconHelpPan.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpActiveSync)
            {
                if (iconActiveSync.Opacity > 0)
                {
                    if (iconActiveSync.Opacity > .30)
                    {
                        iconActiveSync.Opacity -= .05;
                    }
                    iconHelpActiveSync.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpProximity)
            {
                if (iconProximity.Opacity > 0)
                {
                    if (iconProximity.Opacity > .30)
                    {
                        iconProximity.Opacity -= .05;
                    }
                    iconHelpProximity.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpSMS)
            {
                if (iconSMS.Opacity > 0)
                {
                    if (iconSMS.Opacity > .30)
                    {
                        iconSMS.Opacity -= .05;
                    }
                    iconHelpSMS.Opacity += .05;
                }
            }
            else if (feCurrentHelpElement == iconHelpRemoteHid)
            {
                if (iconRemoteHid.Opacity > 0)
                {
                    if (iconRemoteHid.Opacity > .30)
                    {
                        iconRemoteHid.Opacity -= .05;
                    }
                    iconHelpRemoteHid.Opacity += .05;
                }
            }
            m_btwConfig.ODS(false, "-MainWindow.HelpImageTimerDelegate");

        }

        /// <summary>
        /// Receives the native status callback; userData must be the mainWindow instance, or the
        /// cast throws InvalidCastException. The work runs on the callback's thread, and the
        /// instance method posts its UI changes to the dispatcher.
        /// </summary>
        public static void OnServiceStatusChange(long bda, object userData,  Int32 lStatus)
        {
            mainWindow mw = (mainWindow)userData;
            mw.OnServiceStatusChangeInt(bda, lStatus);
        }
        /// <summary>
        /// Maps testResult to the process exit code: TEST_PASS gives 0, TEST_FAIL gives -1,
        /// TEST_SERVICE_NOT_SUPPORTED gives -2 and TEST_INVALID_ARGS gives -3. Any other value uses
        /// Application.Shutdown's default of 0. Callers post this method to the UI thread.
        /// </summary>
        public void UIShutdown()
        {   
            m_btwConfig.ODS(false, "+MainWindow.UIShutdown");
            if (testResult == TESTRESULT.TEST_PASS)
            {
                Application.Current.Shutdown(0);
            }
            else if (testResult == TESTRESULT.TEST_FAIL)
            {
                Application.Current.Shutdown(-1);
            }
            else if (testResult == TESTRESULT.TEST_SERVICE_NOT_SUPPORTED)
            {
                Application.Current.Shutdown(-2);
            }
            else if (testResult == TESTRESULT.TEST_INVALID_ARGS)
            {
                Application.Current.Shutdown(-3);
            }
            else 
            {
                Application.Current.Shutdown();
            }
            m_btwConfig.ODS(false, "-MainWindow.UIShutdown");
        }
        /// <summary>
        /// Sets testResult to TEST_FAIL first, so a shutdown reached from here, directly or later,
        /// exits with -1. When testShowErrorMsg is false, no message is shown and the application
        /// shuts down immediately.
        /// </summary>
        private void UIShowMessage()
        {
            testResult = TESTRESULT.TEST_FAIL;
            m_btwConfig.ODS(false, "+MainWindow.UIShowMessage");
            if (testShowErrorMsg ) 
            {
				if (!m_fShowMessageFromBtrez)
				{
                    // Without the flag, the generic connection-error text is shown, formatted with
                    // the device name.
                    String strMessage = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringErrorConnectingDevice), m_btwConfig.getDeviceName());
                    App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringConnectionError), strMessage, MessageBoxButton.OK);
				}
				else
				{
                    wbtOSUtils OSUtils = new wbtOSUtils();
                    // With the flag set, the text comes from the resource table instead of the
                    // application's own strings.
                    App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringConnectionError), OSUtils.GetStringFromBtrez(11025), MessageBoxButton.OK);
					// Clearing the flag returns the next error to the generic text;
					// OnServiceStatusChangeInt sets the flag again for each unexpected status.
					m_fShowMessageFromBtrez = false;
				}
            }
            else
            {
                UIShutdown();
            }
            m_btwConfig.ODS(false, "-MainWindow.UIShowMessage");
        }

        /// <summary>
        /// Ignores events that arrive before the window is initialized or that carry another
        /// device's address. It then refreshes the device state display and sorts the status into
        /// three outcomes: show an error, shut down with a failure, or shut down with a pass once
        /// no service is in transition.
        /// </summary>
        public void OnServiceStatusChangeInt(long bda, Int32 nStatus)
        {
            if (m_bWindowInitialized == false)
            {
                m_btwConfig.ODS(false, "OnServiceStatusChangeInt m_bWindowInitialized == false ");
                return;
            }
            if (bda != m_mybdAddr)
            {
                return;
            }

            m_btwConfig.ODS(false, "+MainWindow.OnServiceStatusChangeInt: " + nStatus.ToString());
            // after we shutdown BTWRuntime, some service status events will still 
            // come. so we have to make sure that this mainwindow doesn't get
            // shutdown multiple times.
            if (m_btwConfig.m_fShutdown)
            {
                m_btwConfig.ODS(false, " MainWindow BTWConfig m_fShutdown");
                return;
            }

            // Pass is assumed first; the error branches below, or UIShowMessage, change it to
            // fail.
            testResult = TESTRESULT.TEST_PASS;
            imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UISetDeviceState));

            if ( nStatus != 0 )
            {
                long status = nStatus;
                // A negative Int32 sign-extends when widened to long, so the mask keeps only the
                // low 32 bits, which lets it compare against the unsigned constants. For example,
                // nStatus -1 becomes long -1, and the mask turns it into 4294967295.
                status &= 0xFFFFFFFF;

                if (status == 2164261249)       /* Device has an error and needs troubleshooting */
				{
					// This status shows the generic connection message, because
					// m_fShowMessageFromBtrez is not set on this path.
					imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UIShowMessage));
				}
				else if (	status != 2164261281   /* Device is not connected */
							&&  status != 1
                            &&  status != 2164261332   /* Device does not support this service */
							&&  status != 0x80004005
							&&  status != 10       /* Bad Environment */
							&&  status != 11       /* Bad Format */
							&&  status != 22 )
				{
                    // A status outside the listed set counts as unexpected, so the flag makes
                    // UIShowMessage use the resource-table text.
                    m_btwConfig.ODS(false, "+MainWindow.show error:" + status.ToString());
					m_fShowMessageFromBtrez = true;
					imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UIShowMessage));
				} 
                else if (testShowErrorMsg == false)
                {
                    // A listed status with messages turned off ends the process with -1. With
                    // messages on, a listed status causes only the state refresh posted above.
                    testResult = TESTRESULT.TEST_FAIL;
                    imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UIShutdown));
                }
            }

            // we should shut down if 
            // a) we don't have to worry about showing error message 
            // b) and , no any service status is Enabling
            else if (testShowErrorMsg == false) 
            {
                // Checks all seven services for ENABLING and DISABLING. If any one is still in
                // transition, nothing happens, and shutdown waits for a zero-status event that
                // finds them all settled.
                if (((m_btwConfig.getDialupConnectionState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getStereoHeadsetServiceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getHeadsetServiceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getAGServiceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getAudioSourceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getVDPSourceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING) &&
                    (m_btwConfig.getLAPServiceState() != BTW_ITEM_STATE.ITEM_STATE_ENABLING))
                    &&
                    ((m_btwConfig.getDialupConnectionState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getStereoHeadsetServiceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getHeadsetServiceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getAudioSourceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getVDPSourceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getLAPServiceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING) &&
                    (m_btwConfig.getAGServiceState() != BTW_ITEM_STATE.ITEM_STATE_DISABLING)))
                {

                    // The result is set again here so that this shutdown path exits with 0.
                    testResult = TESTRESULT.TEST_PASS;
                    imageLink1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHeadSetStatusDelegate(UIShutdown));
                }
            }

            m_btwConfig.ODS(false, "-MainWindow.OnServiceStatusChangeInt");
        }
        /// <summary>
        /// Runs UIExit on a new thread so the callback returns without waiting on DialupComplete.
        /// </summary>
        public static void onDeviceStatusChange(Object userData) 
        {
            mainWindow mw = (mainWindow)userData;
            mw.m_btwConfig.ODS(false, "+onDeviceStatusChange");
            Thread objThread = new Thread(new ThreadStart(mw.UIExit));
            objThread.Start();
            mw.m_btwConfig.ODS(false, "-onDeviceStatusChange");
        }
        /// <summary>
        /// Blocks on DialupComplete with no timeout, then posts UIShutdown to the UI thread. The
        /// exit code comes from testResult at the moment UIShutdown runs.
        /// </summary>
        public void UIExit()
        {
            m_btwConfig.ODS(false, "+UIExit");
            DialupComplete.WaitOne();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ExitDelegate(UIShutdown));
            m_btwConfig.ODS(false, "-UIExit");
        }
        /// <summary>
        /// Clears the selection right after each change, so list entries act like buttons and
        /// clicking the same entry again still raises a new selection.
        /// </summary>
        public void onSelectionChanged(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onSelectionChanged");
            ListBox listBox = sender as ListBox;
            listBox.SelectedIndex = -1;
            m_btwConfig.ODS(false, "-MainWindow.onSelectionChanged");
        }
        /// <summary>
        /// Enables only the Apply button of the group that holds the clicked control; senders
        /// outside these groups change nothing.
        /// </summary>
        public void  onClickRB(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickRB");
            if (sender == rb3 || sender == rb4 || sender == chkRB4)
            {
                // chkRB4 can be used only while rb4 is selected. Any change in this group
                // enables its Apply button.
                if (rb4.IsChecked == true)
                {
                    chkRB4.IsEnabled = true;
                }
                else
                {
                    chkRB4.IsEnabled = false;
                }
                btnApplyTypeInfo.IsEnabled = true;
            }
            else if(sender == rb6 || sender == rb7)
            {
                btnApplyApplicationInfo.IsEnabled = true;
            }
            else if (sender == rbRequireConfirmation || sender == rbAlwaysAllow)
            {
                btnApplyAuthorizationInfo.IsEnabled = true;
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickRB");
        }
        /// <summary>
        /// GetWindowsDirectory writes into a buffer with a capacity of 255 and returns the number
        /// of characters written. ToString(0, nRslt) takes exactly that many, and Explorer is
        /// started from that directory with the /E switch and a shell namespace argument.
        /// </summary>
        public void onClickComputer(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickComputer");
            StringBuilder strBuf = new StringBuilder(255);
            int nRslt = GetWindowsDirectory(strBuf, 255);
            string windowsDirectory = strBuf.ToString(0, nRslt);
            Process p = new Process();
            p.StartInfo.FileName = windowsDirectory  + "\\Explorer.exe";
            p.StartInfo.Arguments = "/E,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            p.Start();
            m_btwConfig.ODS(false, "-MainWindow.onClickComputer");
        }
        /// <summary>
        /// Hands-free and dial-up devices open modem configuration. Generic and all other device
        /// types browse files, but only when FTP is installed and the browse item is visible;
        /// otherwise the click does nothing.
        /// </summary>
        public void onClickBTDevice(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickBTDevice");
            switch (m_devType)
            {
                case BTW_DEVICE_TYPE.BTW_GENERIC_DEVICE:
                    if ((m_btwConfig.isFTPInstalled() == true) && (listItemBrowseFiles.Visibility == Visibility.Visible))
                    {
                        m_btwConfig.BrowseDeviceFiles();
                    }
                    break;
                case BTW_DEVICE_TYPE.BTW_HANDS_FREE_DEVICE:
                    m_btwConfig.ConfigureModem();
                    break;
                case BTW_DEVICE_TYPE.BTW_DIAL_UP_NET_WORKING_DEVICE:
                    m_btwConfig.ConfigureModem();
                    break;
                default:
                    if ((m_btwConfig.isFTPInstalled() == true) && (listItemBrowseFiles.Visibility == Visibility.Visible))
                    {
                        m_btwConfig.BrowseDeviceFiles();
                    }
                    break;
            }
            m_btwConfig.ODS(false, "-MainWindow.onClickBTDevice");
        }
        /// <summary>
        /// Opens the help file at index.htm through WinForms Help with no parent control.
        /// </summary>
        public void onClickHelp(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickHelp");
            System.Windows.Forms.Help.ShowHelp(null, m_strHelpFilePath, "index.htm");
            m_btwConfig.ODS(false, "-MainWindow.onClickHelp");
        }
        /// <summary>
        /// The dialog is owned by this window and shares the same m_btwConfig; ShowDialog blocks
        /// until it closes.
        /// </summary>
        public void onClickSyncSettings(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.onClickSyncSettings");
            syncSettingsDlg syncSettingsdlg = new syncSettingsDlg(m_btwConfig);
            syncSettingsdlg.Owner = this;
            syncSettingsdlg.ShowDialog();
            m_btwConfig.ODS(false, "-MainWindow.onClickSyncSettings");
        }

        /// <summary>
        /// Returns the 8 bytes of x in the machine's byte order, as BitConverter does.
        /// </summary>
        public static Byte[] GetBytes(long x)
        {
            return BitConverter.GetBytes(x);
        }

        /// <summary>
        /// A state of 0 disables and ignores addr; any other state enables for addr. This unlock
        /// path passes 1 as the second argument, where the proximity checkbox path passes 0.
        /// </summary>
        public void SetProxUnlock(long addr, int state)
        {
            if (state == 0)
            {
                //Disable Credential Provider
                m_btw_prox.ProximityDisable(1);
            }
            else
            {
                m_btw_prox.ProximityEnable(addr, 1);
            }
        }
        /// <summary>
        /// Posted after the credentials call returns non-zero, so the unlock checkbox ends up
        /// unchecked.
        /// </summary>
        private void UpdateProxUnlock()
        {
            chkProximityEnableUnlock.IsChecked = false;
        }

        /// <summary>
        /// App.m_sdeviceAddr is parsed as bare hex digits; for example "0A1B2C3D4E5F" gives
        /// 0x0A1B2C3D4E5F. A "0x" prefix or a non-hex character makes Parse throw FormatException.
        /// </summary>
        public void onClickEnableDisableProximityUnlock(Object sender, RoutedEventArgs e)
        {
            //Retrieve Address
            long addr = (long)UInt64.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);
            if (chkProximityEnableUnlock.IsChecked == true)
            {
                //Check whether device is alredy used
                if ((g_prox_state != BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF) || (g_nUnlockEnabled == 1))
                {
                    // Confirmation is asked only when proximity or unlock is already active for a
                    // different address; the same device skips the prompt.
                    if (addr != g_prox_addr)
                    {
                        String thisDevName = m_btwConfig.getDeviceName();
                        String proxDevName = m_btwConfig.getDeviceName(g_prox_addr);

                        // The confirmation format is cached in g_strEnableCfrm: first from the
                        // resource table, then from the application's own strings if that lookup
                        // is empty. Argument {0} receives this device's name and {1} the current
                        // proximity device's name.
                        if (g_strEnableCfrm == "")
                        {
                            wbtOSUtils OSUtils = new wbtOSUtils();
                            g_strEnableCfrm = OSUtils.GetStringFromBtrez(16010);
                            if (g_strEnableCfrm == "")
                            {
                                g_strEnableCfrm = App.GetString(App.BTWUIExtResourceIDS.stringProximityUseDeviceNew);
                            }
                        }

                        MessageBoxResult result = App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption), String.Format(g_strEnableCfrm, thisDevName, proxDevName), MessageBoxButton.YesNo);

                        // A result of None is treated like No, so the checkbox is unchecked and
                        // nothing is enabled.
                        if (result.Equals(MessageBoxResult.No) || result.Equals(MessageBoxResult.None))
                        {
                            chkProximityEnableUnlock.IsChecked = false;
                            return;
                        }
                    }
                }

                Process currentProcess = Process.GetCurrentProcess();
                // The handle of the current process's main window is passed to the credentials
                // call.
                IntPtr processHandle = currentProcess.MainWindowHandle;
                long BDAddr = (long)UInt64.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);
                try
                {
                    // Unlock is enabled and g_nUnlockEnabled and g_prox_addr are recorded only
                    // when the call returns 0. Any other return posts UpdateProxUnlock to uncheck
                    // the box.
                    byte result = BtwProxGetCredentials(processHandle, BDAddr);
                    ProxODS("Btwuiext: BtwProxGetCredentials returns " + result);

                    if (result == 0)
                    {
                        /* OK */
                        SetProxUnlock(BDAddr, 1);
                        g_nUnlockEnabled = 1;
                        g_prox_addr = addr;
                    }
                    else
                    {
                        chkProximityEnableUnlock.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateProxUnlockDelegate(UpdateProxUnlock));
                    }
                }
                catch
                {
                    // Any exception from the credentials call or from enabling hides the checkbox;
                    // the g_ fields stay as they were.
                    chkProximityEnableUnlock.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Unchecking clears the flag and disables unlock without checking which device
                // owns it; g_prox_addr keeps its last value.
                g_nUnlockEnabled = 0;
                SetProxUnlock(0, 0);
            }
        }

        /// <summary>
        /// Maps combo index 0 to 3 onto an image, and any index outside that range is treated as 0.
        /// For example, -1 with no selection shows the proximity icon, while 2 loads sleep.jpg.
        /// </summary>
        private void ChangeProximityActionIcon()
        {
            int selected = comboPowerSave.SelectedIndex;
            if ((selected < 0) || (selected > 3))
            {
                selected = 0;
            }

            if (selected == 0)
            {
                this.ProximityLockImage.Source = iconProximity.Source;                
            }
            else
            {
                BitmapImage actionImage = new BitmapImage();
                actionImage.BeginInit();
                if (selected == 1)
                {
                    actionImage.UriSource = new Uri("pack://application:,,/Resources/display_off.jpg", UriKind.RelativeOrAbsolute);
                }
                else if (selected == 2)
                {
                    actionImage.UriSource = new Uri("pack://application:,,/Resources/sleep.jpg", UriKind.RelativeOrAbsolute);
                }
                else if (selected == 3)
                {
                    actionImage.UriSource = new Uri("pack://application:,,/Resources/hibernate.jpg", UriKind.RelativeOrAbsolute);
                }
                actionImage.EndInit();
                this.ProximityLockImage.Source = actionImage;
            }
        }

        /// <summary>
        /// Reacts only when this window's device is the current proximity device. The icon update
        /// is posted, so it runs after this handler. onClickEnableDisableProximity is then reused
        /// to save the chosen option and apply the enable state again.
        /// </summary>
        public void OnComboPowerSaveSelectionChanged(Object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+MainWindow.OnComboPowerSaveSelectionChanged");

            //Check the device we are configuring.
            long BDAddr = (long)UInt64.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);

            if (BDAddr != g_prox_addr)
            {
                m_btwConfig.ODS(false, "-MainWindow.OnComboPowerSaveSelectionChanged - Not current device");
                return;
            }

            this.ProximityLockImage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateProxActionIconDelegate(ChangeProximityActionIcon));

            onClickEnableDisableProximity(sender, e);

            m_btwConfig.ODS(false, "-MainWindow.OnComboPowerSaveSelectionChanged");
        }

        public void onClickEnableDisableProximity(Object sender, RoutedEventArgs e)
        {
            ProxODS("Btwuiext: onClickEnableDisableProximity");
            // Changes are ignored until m_bWindowInitialized is set, so nothing is saved or
            // enabled during setup.
            if (m_bWindowInitialized == false)
            {
                m_btwConfig.ODS(false, "onClickEnableDisableProximity m_bWindowInitialized == false ");
                return;
            }


            // When power save applies, the proximity checkbox controls whether the combo is
            // enabled. Unchecking resets the selection to 0, so the value saved is 0. An
            // out-of-range index is saved as 0.
            if (IsProximityPowerSaveEnabled())
            {
                if (chkEnableDisableProximity.IsChecked == true)
                {
                    comboPowerSave.IsEnabled = true;
                }
                else
                {
                    comboPowerSave.IsEnabled = false;
                    comboPowerSave.SelectedIndex = 0;
                }

                int selected = comboPowerSave.SelectedIndex;
                if ((selected < 0) || (selected > 3))
                {
                    selected = 0;
                }

                SaveProximityPowerSaveOption(selected);
            }
            if (chkEnableDisableProximity.IsChecked == true)
            {
                ProxODS("chkEnableDisableProximity is checked");

                // With the AG service enabled, SCO is requested. Otherwise hands-free devices get
                // SCO_NOT_NEEDED, and other device types leave the SCO setting unchanged.
                if (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.ITEM_STATE_ENALBED) 
                {
                    App.m_btwConfig.NeedSCO((uint)App.NeedSCOOption.SCO_NEEDED);
                }
                else if (m_devType == BTW_DEVICE_TYPE.BTW_HANDS_FREE_DEVICE)
                {
                    App.m_btwConfig.NeedSCO((uint)App.NeedSCOOption.SCO_NOT_NEEDED);
                }


                //Check the device we are configuring.
                long BDAddr = (long)UInt64.Parse(App.m_sdeviceAddr, NumberStyles.AllowHexSpecifier);
                //Check whether device is alredy used
                if ((g_prox_state != BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF) || (g_nUnlockEnabled == 1))
                {
                    // As with unlock, the user must confirm before proximity moves from another
                    // address to this device; a refusal unchecks the box and returns before
                    // enabling.
                    if (BDAddr != g_prox_addr)
                    {
                        ProxODS("Proximity state set, Unlock enabled");
                        String thisDevName = m_btwConfig.getDeviceName();
                        String proxDevName = m_btwConfig.getDeviceName(g_prox_addr);

                        if (g_strEnableCfrm == "")
                        {
                            wbtOSUtils OSUtils = new wbtOSUtils();
                            g_strEnableCfrm = OSUtils.GetStringFromBtrez(16010);
                            if (g_strEnableCfrm == "")
                            {
                                g_strEnableCfrm = App.GetString(App.BTWUIExtResourceIDS.stringProximityUseDeviceNew);
                            }
                        }

                        MessageBoxResult result = App.ShowMessage(this, App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption), String.Format(g_strEnableCfrm, thisDevName, proxDevName), MessageBoxButton.YesNo);
                    
                        if (result.Equals(MessageBoxResult.No) || result.Equals(MessageBoxResult.None))
                        {
                            chkEnableDisableProximity.IsChecked = false;
                            return;
                        }
                    }
                }

                // Enabled only after the confirmation step, for the address parsed from
                // App.m_sdeviceAddr.
                m_btw_prox.ProximityEnable(BDAddr, 0);
            }
            else
            {
                // Disabling gives hands-free devices SCO_NEEDED again, then turns proximity off
                // and hides the reconnect button and the inactive text.
                if (m_devType == BTW_DEVICE_TYPE.BTW_HANDS_FREE_DEVICE)
                {
                    App.m_btwConfig.NeedSCO((uint)App.NeedSCOOption.SCO_NEEDED);
                }
                m_btw_prox.ProximityDisable(0);
                btnProximityReconnect.Visibility = Visibility.Collapsed;
                txtProximityInactive.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike the BeginInvoke calls elsewhere in this class, Invoke blocks the calling thread
        /// until the UI thread has reset the cursor.
        /// </summary>
        public void OnVRResetConfigCallback(Object userdata) 
        {
            m_btwConfig.ODS(false, "+MainWindow.OnVRResetConfigCallback");

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidDelegate(
            delegate
            {
                this.Cursor = Cursors.Arrow;
            }));
            m_btwConfig.ODS(false, "-MainWindow.OnVRResetConfigCallback");
        }
    }
}
