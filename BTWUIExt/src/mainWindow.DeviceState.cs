/*
 * Refreshes the main window to match the Bluetooth service states reported by m_btwConfig, and
 * records when the system suspends. UISetDeviceState reads each service state and, when any
 * service is connecting or disconnecting, shows that status with the animation timer and returns
 * early. Otherwise it works out an overall connected flag, draws the link images and headset
 * battery gauge, then relabels each per-service button and caption. The battery part writes icon
 * bitmaps to disk and runs under a named mutex. MessageProc is a window message hook that only
 * notes the suspend time.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Controls; 
using Microsoft.Win32;
using wbtapiM;
using System.Security.Principal;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace BTWUIExt
{
    public partial class mainWindow
    {
        /// <summary>
        /// Writes WPF controls directly, so it has to run on the UI thread. fConnected is a field,
        /// so its value from the previous call matters: the connecting branch reads it before this
        /// call resets it. The order of sections is significant because later sections overwrite
        /// what earlier ones set, for example the speakerphone caption and the battery display.
        /// </summary>
        private void UISetDeviceState()
        {
            // The state getters are queried again in each test below rather than cached, so these
            // log lines and the decisions that follow are separate reads.
            m_btwConfig.ODS(false, "+MainWindow.UISetDeviceState");
            m_btwConfig.ODS(false, "Audio Sink  = " + m_btwConfig.getStereoHeadsetServiceState().ToString());
            m_btwConfig.ODS(false, "Headset  = " + m_btwConfig.getHeadsetServiceState().ToString());
            m_btwConfig.ODS(false, "AG Service  = " + m_btwConfig.getAGServiceState().ToString());
            m_btwConfig.ODS(false, "Dialup  = " + m_btwConfig.getDialupConnectionState().ToString());
            m_btwConfig.ODS(false, "Audio source= " + m_btwConfig.getAudioSourceState().ToString());
            m_btwConfig.ODS(false, "Video Source= " + m_btwConfig.getVDPSourceState().ToString());
            m_btwConfig.ODS(false, "Proximity State= " + getProximityState());
            m_btwConfig.ODS(false, "LAP = " + m_btwConfig.getLAPServiceState().ToString());

            // Read once and cached in the field; both the overall connected test and the HID
            // button label at the end use this value rather than querying again.
            m_bHidConnected = m_btwConfig.IsHidServiceConnected(false);

            // Any service still connecting, with proximity compared as a string, puts the window
            // into a transitional display and ends the method here, so none of the per-service
            // buttons below are updated during the transition.
            if ((m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getAudioSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTING) ||
                (getProximityState() == "BTW_ITEM_STATE_CONNECTING"))
            {
                // When an earlier call left fConnected true and proximity is connecting, the
                // connected display is kept and only the service icons are refreshed. For example,
                // a proximity reconnect while a headset stays connected leaves the link images and
                // battery gauge untouched.
                if ((fConnected == true) && (getProximityState() == "BTW_ITEM_STATE_CONNECTING"))
                {
                    m_btwConfig.ODS(false, "MainWindow.UISetDeviceState:  fConnected=true and Connecting");
                    UpdateServiceIconStatus();
                    return;
                }
                else
                {
                    // Restarts the count at 1 and enables m_animationTimer at 200 ms; the battery
                    // gauge is cleared because no level is read in this state.
                    m_nElapsedCount = 1;
                    txtMyBTDeviceName.Text = m_btwConfig.getDeviceName();
                    txtMyBTDeviceNameExt.Text = "(" + App.GetString(App.BTWUIExtResourceIDS.stringConnecting) + ")";
                    m_animationTimer.Interval = 200;
                    m_animationTimer.Enabled = true;
                    txtHeadsetBatteryLevel.Text = "";
                    imageBTDeviceBattery.Source = null;
                    UpdateServiceIconStatus();
                    // The not-connected link images are loaded only when no link image is set yet;
                    // an image already shown stays in place while connecting.
                    if (imageLink1.Source == null)
                    {
                        BitmapImage notConnectedImage = new BitmapImage();

                        // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                        notConnectedImage.BeginInit();
                        notConnectedImage.UriSource = new Uri("pack://application:,,/Resources/NotConnected.jpg", UriKind.RelativeOrAbsolute);
                        notConnectedImage.EndInit();

                        BitmapImage notConnectedNoXImage = new BitmapImage();

                        // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                        notConnectedNoXImage.BeginInit();
                        notConnectedNoXImage.UriSource = new Uri("pack://application:,,/Resources/NotConnectedNoX.jpg", UriKind.RelativeOrAbsolute);
                        notConnectedNoXImage.EndInit();

                        // NotConnected.jpg goes in the middle and NotConnectedNoX.jpg on both
                        // sides, the same layout the fully disconnected branch below uses.
                        imageLink1.Source = notConnectedNoXImage;
                        imageLink2.Source = notConnectedImage;
                        imageLink3.Source = notConnectedNoXImage;
                    }
                }
                return;
            }

            // Same transitional handling for services being torn down, with the disconnecting
            // caption. Proximity state is not part of this test, and unlike the connecting branch
            // the link images are left as they are.
            if ((m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getAudioSourceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING) ||
                (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_STATE_DISCONNECTING))
            {
                m_nElapsedCount = 1;
                txtMyBTDeviceName.Text = m_btwConfig.getDeviceName();
                txtMyBTDeviceNameExt.Text = "(" + App.GetString(App.BTWUIExtResourceIDS.StringDisconnecting) + ")";
                m_animationTimer.Interval = 200;
                m_animationTimer.Enabled = true;
                txtHeadsetBatteryLevel.Text = "";
                imageBTDeviceBattery.Source = null;
                UpdateServiceIconStatus();
                return;
            }

            // From here on every service is in a steady state, and fConnected is rebuilt from
            // scratch.
            fConnected = false;
            // AudioSinkInstalled becomes true only when an audio sink is installed, a hands-free
            // or headset service is installed, and the separate headset list item is collapsed.
            // The hands-free captions near the end use it to choose between two strings.
            bool AudioSinkInstalled = false;
            if (m_btwConfig.isAudioSinkInstalled())
            {
                if ((m_btwConfig.isHandsFreeInstalled()) || (m_btwConfig.isHeadsetInstalled()))
                {
                    if (listItemConnectDisconnectHeadSet.Visibility == Visibility.Collapsed)
                    {
                        AudioSinkInstalled = true;
                   
                        // Stereo and headset connections are also in the broader test below, so
                        // fConnected ends the same whether or not this nested branch runs.
                        if ((m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) || (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED))
                        {
                            fConnected = true;
                        }
                    }
                }
            }

            // fConnected ends true if any listed service, the proximity link, the
            // g_device_connected flag or the cached HID state is connected.
            if ((m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getAudioSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getActiveSyncState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getMapServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (getProximityState() == "BTW_ITEM_STATE_CONNECTED") ||
                (g_device_connected) ||
                (m_bHidConnected))
            {
                fConnected = true;
            }

            // A named mutex is shared across processes, so anything else opening this name is
            // serialized with the battery icon extraction and display below. The wait gives up
            // after 1000 ms and execution continues either way. mutexOwned records whether the
            // mutex was acquired, so that the release happens only when it is owned, because
            // ReleaseMutex throws on a mutex the thread does not own.
            Mutex mtxBTWUISetDeviceState = new Mutex(false, "BTWUISetDeviceState");
            bool mutexOwned = mtxBTWUISetDeviceState.WaitOne(1000, false);
            m_btwConfig.ODS(false, "Mutex BTWUISetDeviceState Wait");
          
            /*** The following is a temp workaround until a better fix is found in the BTW code ***/
            if ((m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) && (App.m_btwConfig.GetNeedSCO() == (uint)App.NeedSCOOption.SCO_NOT_NEEDED))
            {
                // The SCO setting is switched to needed only when the proximity checkbox is
                // ticked. This happens before UpdateServiceIconStatus, so the icon refresh and the
                // AG section later, which reads GetNeedSCO again, both see the new value.
                if (chkEnableDisableProximity.IsChecked == true)
                {
                    m_btwConfig.ODS(false, "MainWindow.UISetDeviceState a workaround to show correct HS icon");
                    App.m_btwConfig.NeedSCO((uint)App.NeedSCOOption.SCO_NEEDED);
                }
            }

            UpdateServiceIconStatus();

            // battText and img stay empty and null unless a headset service is connected and
            // reports a nonzero level, so the gauge is cleared in every other connected case.
            if (fConnected)
            {
                string battText = "";
                BitmapImage img = null;
                if ((m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED))
                {
                    uint batteryLevel = m_btwConfig.GapGetBatteryLevel();
                
                    m_btwConfig.ODS(false, "Headset Battery Level= " + batteryLevel.ToString());
                    // A level of zero is treated as a reading not yet available, not as an empty
                    // battery.
                    if (batteryLevel == 0)
                    {
                        m_btwConfig.ODS(false, "Headset Battery Level checking" + m_nElapsedCountHS.ToString());
                       
                        // Zero readings start a 1000 ms retry timer and count the tries. With the
                        // counter at 0, ten consecutive zero readings raise it to 10, and the next
                        // zero reading stops the timer. The counter is not reset here, so further
                        // zero readings keep the timer off until a nonzero level arrives.
                        if (m_nElapsedCountHS < 10)
                        {
                            if (m_headsetTimer.Enabled == false)
                            {
                                m_headsetTimer.Interval = 1000;
                                m_headsetTimer.Enabled = true;
                            }
                            m_nElapsedCountHS++;
                        }
                        else
                        {
                            m_headsetTimer.Enabled = false;
                            m_btwConfig.ODS(false, "Headset Battery Level checking timer has stopped");
                        }
                    }
                    else if (batteryLevel != 0)
                    {
                        // A real level after retries resets the counter and stops the fast timer
                        // so it can be restarted below at 60000 ms; if the slow timer is already
                        // running it is left untouched.
                        if(m_nElapsedCountHS > 0)
                        {
                            m_nElapsedCountHS = 0;
                            m_headsetTimer.Enabled = false;
                        }

                        if (m_headsetTimer.Enabled == false)
                        {
                            m_headsetTimer.Interval = 60000;
                            m_headsetTimer.Enabled = true;
                        }
                        
                        /// this must be called after we get the battery level so the resouces defined in the btrez.dll is available to retrieve the proper string...

                        wbtOSUtils osUtils = new wbtOSUtils();
                        // The text is the btrez string, a space, then the level; for example,
                        // level 80 gives the string followed by " 80%".
                        battText = osUtils.GetStringFromBtrez(10247) + " " + batteryLevel.ToString() + "%"; 

                        // The icons are extracted on the first nonzero reading after
                        // m_bIconHSInitialized is cleared. They are written into a Resources
                        // folder beside this assembly, and each result is only logged, so a failed
                        // extraction leaves that bitmap missing without stopping the refresh.
                        if (m_bIconHSInitialized == false)
                        {
                            m_bIconHSInitialized = true;

                            string executablepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            string path = System.IO.Path.GetDirectoryName(executablepath);
                            string btRezFullPath = m_wbtosUtils.GetBtRezFullPath();

                            // Extract the battery icons from the btrez dll and put them at the proper location for future use!!!
                            bool retVal = m_wbtosUtils.ExtractIconToBitmap(2009, btRezFullPath, path + @"\Resources\battery_0.bmp"); // No battery
                            m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                            retVal = m_wbtosUtils.ExtractIconToBitmap(2011, btRezFullPath, path + @"\Resources\battery_1.bmp"); // 1 bar
                            m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                            retVal = m_wbtosUtils.ExtractIconToBitmap(2012, btRezFullPath, path + @"\Resources\battery_2.bmp"); // 2 bars
                            m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                            retVal = m_wbtosUtils.ExtractIconToBitmap(2013, btRezFullPath, path + @"\Resources\battery_3.bmp"); // 3 bars
                            m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                            retVal = m_wbtosUtils.ExtractIconToBitmap(2010, btRezFullPath, path + @"\Resources\battery_4.bmp"); // Full
                            m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                        }

                        // Maps the percentage onto five bitmaps: below 6 gives 0, 6 to 35 gives 1,
                        // 36 to 65 gives 2, 66 to 94 gives 3, and 95 or more gives 4. For example,
                        // 50 selects battery_2.bmp.
                        int index = 0;
                        if (batteryLevel < 6)
                        {
                            index = 0;
                        }
                        else if (batteryLevel < 36)
                            index = 1;
                        else if (batteryLevel < 66)
                            index = 2;
                        else if (batteryLevel < 95)
                            index = 3;
                        else
                            index = 4;
                     
                        img = new BitmapImage();
                        img.BeginInit();
                        // siteoforigin loads the bitmap from disk rather than from embedded
                        // resources, so it has to resolve to the same folder the icons were
                        // extracted into.
                        img.UriSource = new Uri("pack://siteoforigin:,,,/Resources/battery_" + index + ".bmp", UriKind.RelativeOrAbsolute);
                        img.EndInit();
                    }
                }

                // Connected layout: stops the animation, shows the connected caption and swaps all
                // three link images to the connected set. New BitmapImage objects are built on
                // every call.
                Console.WriteLine("Entered Connected state");
                m_animationTimer.Enabled = false;

                txtMyBTDeviceName.Text = m_btwConfig.getDeviceName();
                txtMyBTDeviceNameExt.Text = "(" + App.GetString(App.BTWUIExtResourceIDS.StringConnected) + ")";

                BitmapImage connectedImage = new BitmapImage();

                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                connectedImage.BeginInit();
                connectedImage.UriSource = new Uri("pack://application:,,/Resources/Connected.bmp", UriKind.RelativeOrAbsolute);
                connectedImage.EndInit();

                BitmapImage blueConnectedImage = new BitmapImage();

                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                blueConnectedImage.BeginInit();
                blueConnectedImage.UriSource = new Uri("pack://application:,,/Resources/BlueConnected.jpg", UriKind.RelativeOrAbsolute);
                blueConnectedImage.EndInit();

                imageLink1.Source = connectedImage;
                imageLink2.Source = blueConnectedImage;
                imageLink3.Source = connectedImage;

                // Set last in this branch, so the display always reflects this call's battery
                // result, clearing any earlier gauge when no level was read.
                txtHeadsetBatteryLevel.Text = battText;
                imageBTDeviceBattery.Source = img;
            }
            else
            {
                // Not connected: the headset battery timer is stopped and the gauge is cleared.
                // m_nElapsedCountHS is not reset here, so a later zero reading continues from its
                // current count.
                m_headsetTimer.Enabled = false;
                txtMyBTDeviceName.Text = m_btwConfig.getDeviceName();
                txtMyBTDeviceNameExt.Text = "(" + App.GetString(App.BTWUIExtResourceIDS.StringDisconnected) + ")";

                BitmapImage notConnectedImage = new BitmapImage();

                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                notConnectedImage.BeginInit();
                notConnectedImage.UriSource = new Uri("pack://application:,,/Resources/NotConnected.jpg", UriKind.RelativeOrAbsolute);
                notConnectedImage.EndInit();

                BitmapImage notConnectedNoXImage = new BitmapImage();

                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                notConnectedNoXImage.BeginInit();
                notConnectedNoXImage.UriSource = new Uri("pack://application:,,/Resources/NotConnectedNoX.jpg", UriKind.RelativeOrAbsolute);
                notConnectedNoXImage.EndInit();

                imageLink1.Source = notConnectedNoXImage;
                imageLink2.Source = notConnectedImage;
                imageLink3.Source = notConnectedNoXImage;

                txtHeadsetBatteryLevel.Text = "";
                imageBTDeviceBattery.Source = null;
            }

            // Runs after both the connected and disconnected layouts, so for headphone devices
            // with a usable g_dwBatteryLevel it overrides the gauge set above, even when
            // fConnected is false. The value 1359 is excluded along with zero.
            if (((g_dwBatteryLevel > 0) && (g_dwBatteryLevel != 1359)) && (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADPHONES))
            {
                m_btwConfig.ODS(false, "-MainWindow.GetBatteryLevelThread - Level: " + g_dwBatteryLevel);
                // Clearing the flag just before testing it means the icons are extracted again
                // every time this block runs, and the headset path above will also extract them
                // again on its next nonzero reading.
                m_bIconHSInitialized = false;
                BitmapImage img = null;
                wbtOSUtils osUtils = new wbtOSUtils();
                // This text has a different form from the headset text above; for example, 42
                // gives the string followed by ": (42%)".
                string battText = osUtils.GetStringFromBtrez(10253)+ ": (" + g_dwBatteryLevel + "%)"; // IDR_WORD_BATTERY
                if (m_bIconHSInitialized == false)
                {
                    m_bIconHSInitialized = true;

                    string executablepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    string path = System.IO.Path.GetDirectoryName(executablepath);
                    string btRezFullPath = m_wbtosUtils.GetBtRezFullPath();

                    // Extract the battery icons from the btrez dll and put them at the proper location for future use!!!
                    bool retVal = m_wbtosUtils.ExtractIconToBitmap(2009, btRezFullPath, path + @"\Resources\battery_0.bmp"); // No battery
                    m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                    retVal = m_wbtosUtils.ExtractIconToBitmap(2011, btRezFullPath, path + @"\Resources\battery_1.bmp"); // 1 bar
                    m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                    retVal = m_wbtosUtils.ExtractIconToBitmap(2012, btRezFullPath, path + @"\Resources\battery_2.bmp"); // 2 bars
                    m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                    retVal = m_wbtosUtils.ExtractIconToBitmap(2013, btRezFullPath, path + @"\Resources\battery_3.bmp"); // 3 bars
                    m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                    retVal = m_wbtosUtils.ExtractIconToBitmap(2010, btRezFullPath, path + @"\Resources\battery_4.bmp"); // Full
                    m_btwConfig.ODS(false, "Completed extracting battery icon retVal = " + retVal.ToString());
                }

                // Same thresholds as the headset gauge: 5 selects battery_0.bmp and 95 or more
                // selects battery_4.bmp.
                int index = 0;
                if (g_dwBatteryLevel < 6)
                {
                    index = 0;
                }
                else if (g_dwBatteryLevel < 36)
                    index = 1;
                else if (g_dwBatteryLevel < 66)
                    index = 2;
                else if (g_dwBatteryLevel < 95)
                    index = 3;
                else
                    index = 4;

                m_btwConfig.ODS(false, "Before init of bitmap source");
                img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri("pack://siteoforigin:,,,/Resources/battery_" + index + ".bmp", UriKind.RelativeOrAbsolute);
                img.EndInit();
                m_btwConfig.ODS(false, "After init of bitmap source");

                txtHeadsetBatteryLevel.Text = battText;
                imageBTDeviceBattery.Source = img;
            }
            // Released only if the wait succeeded; Close then frees this process's handle to the
            // named mutex in both cases.
            if (mutexOwned)
            {
                mtxBTWUISetDeviceState.ReleaseMutex();
            }
            mtxBTWUISetDeviceState.Close();
            m_btwConfig.ODS(false, "Mutex BTWUISetDeviceState Released");
            
            // Per-service sections follow, and each sets its button to Disconnect or Connect and
            // its caption from the current state. Most of them also stop the animation timer, so
            // after this path it is always off.
            if ((m_btwConfig.getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED) ||
                (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED))
            {
                Console.WriteLine("Stereo Headset Service Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);

                // Captions by device type: a hands-free device uses the HandsFree string when
                // AudioSinkInstalled is true and the StereoHSt string otherwise. A headset uses
                // the HandsFree string. Any other type uses a format that takes the device type
                // string and the name.
                if (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HANDSFREE)
                {
                    if (AudioSinkInstalled == true)
                    {
                        txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeConnected), m_btwConfig.getDeviceName());
                    }
                    else
                    {
                        txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStereoHStConnected), m_btwConfig.getDeviceName());
                    }
                }
                else if (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADSET)
                {
                    txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeConnected), m_btwConfig.getDeviceName());
                }
                else
                {
                    txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringAudioSinkOperationConnected), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                }

                // This speakerphone caption is replaced by the AG section below whenever a headset
                // audio gateway is installed, because that section runs later.
                txtspeakerPhone.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStopComputerAsSpeakerPhone), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }
            else
            {
                Console.WriteLine("Stereo Headset Service Entered Disconnected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnect.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);

                if (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HANDSFREE)
                {
                    if (AudioSinkInstalled == true)
                    {
                        txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeDisconnected), m_btwConfig.getDeviceName());
                    }
                    else
                    {
                        txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStereoHStDisconnected), m_btwConfig.getDeviceName());
                    }
                }
                else if (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADSET)
                {
                    txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeDisconnected), m_btwConfig.getDeviceName());
                }
                else
                {
                    txtConnectDisconnectBTDevice.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringAudioSinkOperationDisconnected), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                }
                
                // Without an installed headset audio gateway the speakerphone row is collapsed;
                // nothing in this method makes it visible again.
                if (!m_btwConfig.isHeadsetAudioGatewayInstalled()) //a2dp and no 
                {
                    listItemConnectDisconnectSpeakerPhone.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The start caption shown here is set again by the AG section below.
                    txtspeakerPhone.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringComputerAsSpeakerPhone), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                }
            }

            // Mono headset section: only its own button and caption change here.
            if (m_btwConfig.getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("Mono Headset Service Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectHeadset.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);

                // Phones and headset audio gateways get the HF captions, which also include the
                // device type string.
                if ((m_devType == BTW_DEVICE_TYPE.BTM_DEV_PHONE) || (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADSETAUDIOGATEWAY))
                {
                    txtConnectDisconnectHeadset.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHFConnected), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                }
                else
                {
                    txtConnectDisconnectHeadset.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeConnected), m_btwConfig.getDeviceName());
                }
          }
            else
            {
                Console.WriteLine("Mono Headset Service Entered Disconnected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectHeadset.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);

                if ((m_devType == BTW_DEVICE_TYPE.BTM_DEV_PHONE) || (m_devType == BTW_DEVICE_TYPE.BTM_DEV_HEADSETAUDIOGATEWAY))
                {
                    txtConnectDisconnectHeadset.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHFDisconnected), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                } 
                else
                {
                    txtConnectDisconnectHeadset.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeDisconnected), m_btwConfig.getDeviceName());
                }    
            }

            if(m_btwConfig.getAGServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("AG Service Entered Connected state");
                m_animationTimer.Enabled = false;

                // The same collapse as above, repeated so the row stays hidden whichever AG state
                // applies.
                if (!m_btwConfig.isHeadsetAudioGatewayInstalled())
                {
                    listItemConnectDisconnectSpeakerPhone.Visibility = Visibility.Collapsed;
                }
                else
                {

                    Console.WriteLine("UISetDeviceState::Calling GetNeedSCO");
                    // A nonzero NeedSCO value shows the stop caption with Disconnect, and zero
                    // shows the start caption with Connect. The value read here can be one just
                    // changed by the SCO adjustment before the icon refresh.
                    if (App.m_btwConfig.GetNeedSCO() != 0)
                    {
                        Console.WriteLine("UISetDeviceState::Need SCO value is not equal to zero");
                        btnConnectDisconnectSpeakerPhone.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                        txtspeakerPhone.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStopComputerAsSpeakerPhone), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                    }
                    else
                    {
                        Console.WriteLine("UISetDeviceState::Need SCO value is 0");
                        btnConnectDisconnectSpeakerPhone.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                        txtspeakerPhone.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringComputerAsSpeakerPhone), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                    }
                }
            }
            else
            {
                m_animationTimer.Enabled = false;
                if (!m_btwConfig.isHeadsetAudioGatewayInstalled())
                {
                    listItemConnectDisconnectSpeakerPhone.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnConnectDisconnectSpeakerPhone.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                    txtspeakerPhone.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringComputerAsSpeakerPhone), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
                }
            }

            // Dialup only changes the expander header text and its button.
            if(m_btwConfig.getDialupConnectionState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("Dialup Service Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectDialup.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                ExpanderHeaderText.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringDisconnectFromDialup), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }
            else
            {
                m_animationTimer.Enabled = false;
                btnConnectDisconnectDialup.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                ExpanderHeaderText.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringConnecttoDialup), uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }

            // The audio source and VDP captions are both formats that take the device type string
            // and the device name.
            if(m_btwConfig.getAudioSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("Audio Source Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectAudioSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                txtConnectDisconnectAudioSource.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringDisconnectAudioSource),
                    uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }
            else
            {
                m_animationTimer.Enabled = false;
                btnConnectDisconnectAudioSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                txtConnectDisconnectAudioSource.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringUseThisComputerAsSpeakerSystem),
                    uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }

            if(m_btwConfig.getVDPSourceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("VDP Source Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectVDPSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                txtVDPSource.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStopVideoCapture),
                    uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }
            else
            {
                m_animationTimer.Enabled = false;
                btnConnectDisconnectVDPSource.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                txtVDPSource.Text = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringStartVideoCapture),
                    uiGetDeviceTypeString(), m_btwConfig.getDeviceName());
            }


            // ActiveSync and the MAP section below only relabel their buttons and leave the
            // animation timer alone.
            if (m_btwConfig.getActiveSyncState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                m_btwConfig.ODS(false, "ActiveSync Entered Connected state");
                btnConnectDisconnectActiveSync.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
            }
            else
            {
                btnConnectDisconnectActiveSync.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
            }

			if (m_btwConfig.getMapServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                m_btwConfig.ODS(false, "Map Service Entered connected state");
                // The SMS control is made visible in both states; the label is trimmed before
                // SetSMSContent receives it.
                SetSMSContent(App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnDisconnect).Trim(), Visibility.Visible);
            }
            else 
            {
                SetSMSContent(App.GetString(App.BTWUIExtResourceIDS.stringSMSBtnConnect).Trim(), Visibility.Visible);
                m_btwConfig.ODS(false, "Map Service Entered disconnected state");
            }

            // The port list is collapsed on every steady-state refresh.
            portListBox.Visibility = Visibility.Collapsed; 


            if (m_btwConfig.getLAPServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                Console.WriteLine("LAP Entered Connected state");
                m_animationTimer.Enabled = false;
                btnConnectDisconnectLAP.Content = App.GetString(App.BTWUIExtResourceIDS.stringDisconnect);
                // With NAP installed, the caption comes from btrez strings instead of the
                // application's own resources.
                if (m_btwConfig.isNAPInstalled())
                {
                    wbtOSUtils osUtils = new wbtOSUtils();
                    //It differs from the CLI 'Access Point' displayed in BTVista!!! 'Disconnect from LAP'
                    txtLAP.Text = osUtils.GetStringFromBtrez(11108); 
                }
                else
                {
                    txtLAP.Text = App.GetString(App.BTWUIExtResourceIDS.stringDisconnectFromLAP);
                }
            }
            else
            {
                m_animationTimer.Enabled = false;
                btnConnectDisconnectLAP.Content = App.GetString(App.BTWUIExtResourceIDS.stringConnect);
                // The same NAP choice for the disconnected caption.
                if (m_btwConfig.isNAPInstalled())
                {
                    wbtOSUtils osUtils = new wbtOSUtils();
                    //It differs from the CLI 'Access Point' displayed in BTVista!!! 'Connect to LAP'
                    txtLAP.Text = osUtils.GetStringFromBtrez(11103);
                }
                else
                {
                    txtLAP.Text = App.GetString(App.BTWUIExtResourceIDS.stringConnectToLAP);
                }
            }           
           
            // Uses the HID state cached at the start of the method, not a fresh query.
            SetHidDeviceConnectButtonContent(m_bHidConnected);

            // While either service is in any state other than disconnected, both checkboxes are
            // locked. Otherwise, when both are ticked both stay editable, and when only one is
            // ticked that one is locked and the other enabled. When neither is ticked their
            // enabled state is left as it was. IsChecked is a nullable bool, so an indeterminate
            // box counts as unticked.
            if ((m_btwConfig.getStereoHeadsetServiceState() != BTW_ITEM_STATE.BTW_STATE_DISCONNECTED) ||
                (m_btwConfig.getHeadsetServiceState() != BTW_ITEM_STATE.BTW_STATE_DISCONNECTED))
            {
                m_btwConfig.ODS(false, "HF or A2DP is connected, check boxes disabled");
                chkEnableDisableStereoHS.IsEnabled = false; 
                chkEnableDisableHF.IsEnabled = false;
            }
            else
            {
                if ((chkEnableDisableHF.IsChecked == true) && (chkEnableDisableStereoHS.IsChecked == true))
                {
                    chkEnableDisableHF.IsEnabled = true;
                    chkEnableDisableStereoHS.IsEnabled = true;
                }
                else if (chkEnableDisableHF.IsChecked == true)
                {
                    //Disable HF checkbox to prevent from disconnecting HF and a2dp/avrcp simutaneously
                    chkEnableDisableHF.IsEnabled = false;
                    chkEnableDisableStereoHS.IsEnabled = true;
                }
                else if (chkEnableDisableStereoHS.IsChecked == true)
                {
                    chkEnableDisableStereoHS.IsEnabled = false;
                    chkEnableDisableHF.IsEnabled = true;
                }

            }
                

            m_btwConfig.ODS(false, "-MainWindow.UISetDeviceState");
        }

        /// <summary>
        /// Window message hook with the HwndSourceHook signature that only observes messages. It
        /// never sets handled and always returns zero, so every message still reaches other hooks
        /// and default processing.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (msg == WM_POWERBROADCAST)
            {
                m_btwConfig.ODS(false, "Received WM_POWERBROADCAST message");

                // wParam carries the power event code; only the suspend event is acted on, and
                // other power events are just logged above.
                if (wParam.ToInt32() == PBT_APMSUSPEND) // System is suspending operation
                {
                    m_btwConfig.ODS(false, "Suspend message");
                    // StartTime is overwritten on each suspend, so it holds only the most recent
                    // one.
                    StartTime = DateTime.Now;
                    m_btwConfig.ODS(false, "-MainWindow.MessageProc - System suspend at: " + StartTime.ToString());
                }                               
            }
            return IntPtr.Zero;
        }
    }
}
