/*
 * Sets up a device window's images and texts according to the device type in m_devType.
 * UICustomizeIcons picks an icon file and index from the device type and the OS version, extracts
 * bitmaps into a Resources folder, and loads them by siteoforigin pack URIs into the image
 * controls and the window icon. The bitmap files must be written before those URIs are resolved.
 * The UICustomizefor* methods fill the title, summary and captions from App.GetString, and
 * SetHyperLinkText turns five text blocks into links that each get a Click handler. All of them
 * share m_btwConfig for logging and device data, m_wbtosUtils for icon extraction, and the named
 * controls of the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Permissions;
using System.Windows.Interop;
using System.Security;
using Microsoft.Win32;
using wbtapiM;
using System.Windows.Shell;
using System.Globalization;
using System.Reflection;

namespace BTWUIExt
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class mainWindow : System.Windows.Window
    {
        /// <summary>
        /// Works out an icon source file, an icon index and a base file name for the current device
        /// type, then writes bitmaps and an .ico file and shows them. A platform-supplied icon wins
        /// when one is returned and can be extracted. Otherwise a built-in table or a per-OS choice
        /// is used. Each image or icon is read back from disk after it is written, so the
        /// extraction steps must run before the BitmapImage and BitmapFrame loads further down.
        /// </summary>
        private void UICustomizeIcons()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeIcons");
            // The two arrays are parallel: the same position pairs a base file name with an icon
            // index. For example, position 1 pairs "phone_reg" with 159. Positions 3 and 11 share
            // 160, and positions 4 and 5 share 172.
            string[] deviceFileName = { "unknown_reg", "phone_reg", "modem_reg", "computer_reg", "monoheadset_reg", "stereo_reg", "universal_reg", "pda_reg", "hifiAudio_reg", "Camera_reg", "keyboard_reg", "laptop_reg" };
            int[] deviceIconIndex = { 151, 159, 154, 160, 172, 172, 173, 166, 171, 158, 200, 160 };

            // These defaults stay in force for any branch that does not overwrite them: index 151
            // in bthprops.cpl, saved under the name unknown_reg.
            int deviceindex = 151; //Unknown
            string deviceFile = deviceFileName[0];
            string windir = System.Environment.GetEnvironmentVariable("windir");
            string iconSourcePath = windir + "\\system32\\bthprops.cpl";
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Device Type = " + m_devType.ToString());

            // The version is read once and tested two ways: "6.1 or later" for the platform icons,
            // and "exactly 6.1" inside the switch.
            var OS = Environment.OSVersion;
            string platformIconFile = "";
            int platformIconIndex = 0;
            // The true condition covers 6.1 and every later version. Below 6.1, platformIconFile
            // stays empty, so the platform-icon extraction further down is skipped.
            if (OS.Version.Major > 6 || (OS.Version.Major == 6 && OS.Version.Minor >= 1))
            {
                // An empty file name from the config means no platform icon, and the extraction at
                // the platform check below is then skipped.
                platformIconFile = m_btwConfig.GetDeviceIconFilename();
                platformIconIndex = m_btwConfig.GetDeviceIconIndex();
                m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  WIN7 DEVICE:" + platformIconFile + " INDEX:" + platformIconIndex.ToString());
            }

            // Each case sets the output name and the index, and some cases also move
            // iconSourcePath. The branches that test Major == 6 && Minor == 1 match only 6.1, so
            // any later version takes their else path with the table entries.
            switch (m_devType)
            {
                case BTW_DEVICE_TYPE.WBT_DEVICE_PHONE:
                    deviceFile = deviceFileName[1];
                    deviceindex = deviceIconIndex[1];
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_MODEM:
                    deviceFile = deviceFileName[2];
                    deviceindex = deviceIconIndex[2];
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_COMPUTER:
                    deviceFile = deviceFileName[3];
                    deviceindex = deviceIconIndex[3];
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_LAPTOP:
                    deviceFile = deviceFileName[11];
                    deviceindex = deviceIconIndex[11];
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_KEYBOARD:
                    deviceFile = deviceFileName[10];
                    deviceindex = deviceIconIndex[10];
                    // Keyboard is the one type read from main.cpl, at table index 200. The same
                    // index is used again in the main.cpl fallback further down.
                    iconSourcePath = windir + "\\system32\\main.cpl";
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_AUDIO:
                case BTW_DEVICE_TYPE.WBT_DEVICE_HEADSET:
                    // On 6.1 the icon is index 2033 in DDORes.dll and deviceFile keeps its initial
                    // unknown_reg. A headset on 6.1 therefore writes unknown_reg.bmp and
                    // unknown_reg.ico.
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        deviceindex = 2033;
                        iconSourcePath = windir + "\\system32\\DDORes.dll";
                    }
                    else
                    {
                        deviceFile = deviceFileName[5];
                        // A zero result keeps the stereo table entry (172 in bthprops.cpl). A
                        // non-zero result switches to index 110 in FunctionDiscoveryFolder.dll,
                        // while the output name stays stereo_reg.
                        if (BTWConfig.BTIsVersionPresent(2, 1) == 0)
                            deviceindex = deviceIconIndex[5];
                        else
                        {
                            deviceindex = 110;
                            iconSourcePath = windir + "\\system32\\FunctionDiscoveryFolder.dll";
                        }
                    }
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_VIDEO:
                    // Video shares index 2033 in DDORes.dll with audio on 6.1. Elsewhere it uses
                    // universal_reg with index 173 from bthprops.cpl, and it has no
                    // BTIsVersionPresent check.
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        deviceindex = 2033;
                        iconSourcePath = windir + "\\system32\\DDORes.dll";
                    }
                    else
                    {
                        deviceFile = deviceFileName[6];
                        deviceindex = deviceIconIndex[6];
                    }
                    break;
                // Peripheral takes table position 7, pda_reg with index 166, on every OS version.
                case BTW_DEVICE_TYPE.WBT_DEVICE_PERIPHERAL:
                    deviceFile = deviceFileName[7];
                    deviceindex = deviceIconIndex[7];
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_ENHANCED_DATA_RATE_AUDIO_SOURCE:
                    // Traced example: on 6.1 this is index 2011 in DDORes.dll. Otherwise it is
                    // hifiAudio_reg with 171 from bthprops.cpl when BTIsVersionPresent(2, 1) is
                    // zero, or with 104 from FunctionDiscoveryFolder.dll when it is not.
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        deviceindex = 2011;
                        iconSourcePath = windir + "\\system32\\DDORes.dll";
                    }
                    else
                    {
                        deviceFile = deviceFileName[8];
                        if (BTWConfig.BTIsVersionPresent(2, 1) == 0)
                            deviceindex = deviceIconIndex[8];
                        else
                        {
                            deviceindex = 104;
                            iconSourcePath = windir + "\\system32\\FunctionDiscoveryFolder.dll";
                        }
                    }
                    break;
                case BTW_DEVICE_TYPE.WBT_DEVICE_GAME_CONTROLLER:
                    // Game controller uses table position 9, which is Camera_reg with index 158.
                    // Its DDORes index on 6.1 is 2553, and its FunctionDiscoveryFolder index is
                    // 105.
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        deviceindex = 2553;
                        iconSourcePath = windir + "\\system32\\DDORes.dll";
                    }
                    else
                    {
                        deviceFile = deviceFileName[9];
                        if (BTWConfig.BTIsVersionPresent(2, 1) == 0)
                            deviceindex = deviceIconIndex[9];
                        else
                        {
                            deviceindex = 105;
                            iconSourcePath = windir + "\\system32\\FunctionDiscoveryFolder.dll";
                        }
                    }
                    break;
                // NOT_KNOWN and every type without its own case fall in here, the camera type
                // included. They get 2001 in DDORes.dll on 6.1, or the unknown table entry (151)
                // or index 119 elsewhere.
                case BTW_DEVICE_TYPE.WBT_DEVICE_NOT_KNOWN:
                default:
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        deviceindex = 2001;
                        iconSourcePath = windir + "\\system32\\DDORes.dll";
                    }
                    else
                    {
                        deviceFile = deviceFileName[0];
                        if (BTWConfig.BTIsVersionPresent(2, 1) == 0)
                            deviceindex = deviceIconIndex[0];
                        else
                        {
                            deviceindex = 119;
                            iconSourcePath = windir + "\\system32\\FunctionDiscoveryFolder.dll";
                        }
                    }
                    break;
            }


            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Creating Directory .\\resources\\");
            // This is the application folder, which the siteoforigin pack URIs read from.
            // Create() does nothing if the folder already exists.
            DirectoryInfo resourcesDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "resources\\");
            // Stays zero unless the platform icon loads below. A zero handle later triggers the
            // per-type fallback that loads an icon handle.
            IntPtr pIcon = IntPtr.Zero;

            resourcesDir.Create();
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Creating Directory .\\resources\\ - created");
            // The bitmaps are written under the folder of the executing assembly. The .ico file
            // further down goes under the AppDomain base folder that was just created.
            string myloc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string BaseDirectory = Path.GetDirectoryName(myloc);
            bool bRet = false;
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Extracting desktop_reg");
            // The computer bitmap always comes from bthprops.cpl at the computer table index
            // (160). It ignores iconSourcePath, which the switch may have redirected.
            bRet = m_wbtosUtils.ExtractIconToBitmap(deviceIconIndex[3], windir + "\\system32\\bthprops.cpl", BaseDirectory + "\\Resources\\desktop_reg.bmp");
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Completed extracting desktop_reg retVal = " + bRet.ToString());
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Extracting device icon " + deviceFile + " from " + iconSourcePath + " at index " + deviceindex);
            // Reset so that a success from the computer bitmap cannot be mistaken for a success
            // from the device bitmap.
            bRet = false;
            if (platformIconFile.Length > 0)
            {
                // The platform icon is written under the device's own base name. On success it
                // replaces the source and the index, and it also supplies the window-icon handle.
                // That is why the fallback at the zero-handle check is skipped.
                bRet = m_wbtosUtils.ExtractIconToBitmap(platformIconIndex, platformIconFile, BaseDirectory + "\\Resources\\" + deviceFile + ".bmp");
                if (bRet)
                {
                    iconSourcePath = platformIconFile;
                    deviceindex = platformIconIndex;
                    pIcon = m_wbtosUtils.LoadIconFromPath(platformIconFile, (uint)platformIconIndex);
                }
            }

            // Runs when there is no platform icon file, or when its extraction failed. It writes
            // the same .bmp path from the source and index picked by the switch.
            if (bRet == false)
            {
                bRet = m_wbtosUtils.ExtractIconToBitmap(deviceindex, iconSourcePath, BaseDirectory + "\\Resources\\" + deviceFile + ".bmp");
            }
            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Completed extracting device icon retVal = " + bRet.ToString());

            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Setting desktop reg");
            // From here on, bRet only records whether the local-device bitmap desktop_reg2.bmp was
            // written, and that decides which computer image is shown.
            bRet = false;
            if (OS.Version.Major > 6 || (OS.Version.Major == 6 && OS.Version.Minor >= 1))
            {

                string localIconFile = m_btwConfig.GetLocalDeviceIconFilename();
                int localIconIndex = m_btwConfig.GetLocalDeviceIconIndex();
                m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  WIN7 LOCAL DEVICE:" + localIconFile + " INDEX:" + localIconIndex.ToString());
                // An empty local file name leaves bRet false, so the computer image falls back to
                // desktop_reg.bmp.
                if (localIconFile.Length > 0)
                {
                    bRet = m_wbtosUtils.ExtractIconToBitmap(localIconIndex, localIconFile, BaseDirectory + "\\Resources\\desktop_reg2.bmp");
                }
            }



            // UriSource must be set between BeginInit and EndInit. Each image below gets a new
            // BitmapImage built in the same way.
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            if (bRet == true)
                imageSource.UriSource = new Uri("pack://siteoforigin:,,,/Resources/desktop_reg2.bmp", UriKind.RelativeOrAbsolute);
            else
                imageSource.UriSource = new Uri("pack://siteoforigin:,,,/Resources/desktop_reg.bmp", UriKind.RelativeOrAbsolute);
            imageSource.EndInit();
            imageComputer.Source = imageSource;

            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Setting device icon " + deviceFile);
            imageSource = new BitmapImage();
            imageSource.BeginInit();
            // The camera type shows a packaged application resource and ignores the bitmap
            // extracted for it. Every other type reads the .bmp it just wrote under its deviceFile
            // name.
            if (m_devType != BTW_DEVICE_TYPE.WBT_DEVICE_CAMERA)
                imageSource.UriSource = new Uri("pack://siteoforigin:,,,/Resources/" + deviceFile + ".bmp", UriKind.RelativeOrAbsolute);
            else
                imageSource.UriSource = new Uri("pack://application:,,/Resources/Proximity_Fob_32x32.ico", UriKind.RelativeOrAbsolute);
            imageSource.EndInit();
            imageBTDevice.Source = imageSource;
            // The same control is published through App.m_imageDevice, and the same BitmapImage is
            // also given to the operations image.
            App.m_imageDevice = imageBTDevice;
            imageDeviceOperations.Source = imageSource;

            m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Setting config icon ");

            imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new Uri("pack://application:,,/Resources/config.ico", UriKind.RelativeOrAbsolute);
            imageSource.EndInit();
            imageConfigSettings.Source = imageSource;

            // This block runs only when the platform icon did not produce a handle. It loads a
            // handle from the same kind of source that the switch picked for the bitmap, except in
            // the final else.
            if (pIcon.Equals(IntPtr.Zero))
            {
                // These five types are the ones whose switch cases choose DDORes.dll on 6.1, or
                // choose between bthprops.cpl and FunctionDiscoveryFolder.dll elsewhere.
                if (m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_HEADSET ||
                    m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_AUDIO ||
                    m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_ENHANCED_DATA_RATE_AUDIO_SOURCE ||
                    m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_NOT_KNOWN ||
                    m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_GAME_CONTROLLER)
                {
                    if (OS.Version.Major == 6 && OS.Version.Minor == 1)
                    {
                        // On 6.1 the switch takes every one of these types to DDORes.dll.
                        pIcon = m_wbtosUtils.LoadIconFromDDORes((uint)deviceindex);
                    }
                    else
                    {
                        // The same BTIsVersionPresent(2, 1) test as in the switch, so the index
                        // chosen there is paired with the matching file here.
                        if (BTWConfig.BTIsVersionPresent(2, 1) == 0)
                            pIcon = m_wbtosUtils.LoadIconFrombthProps((uint)deviceindex);
                        else
                            pIcon = m_wbtosUtils.LoadIconFromFuncDiscFolder((uint)deviceindex);
                    }
                }
                else if (m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_KEYBOARD)
                {
                    m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Getting device icon from main.cpl");
                    pIcon = m_wbtosUtils.LoadIconFromMainCPL((uint)deviceindex);
                }
                else
                {
                    // Every other type ends here, phone, modem, computer, video and camera among
                    // them. For example, a phone bitmap comes from index 159, while its window
                    // icon is loaded from index 151 in bthprops.cpl.
                    m_btwConfig.ODS(false, "MainWindow.UICustomizeIcons.  Set Unknown icon (151)");
                    deviceindex = 151;
                    pIcon = m_wbtosUtils.LoadIconFrombthProps((uint)deviceindex);
                }
            }

            // Wraps the native handle from whichever branch above produced it. The handle is then
            // saved as the .ico file that the window icon is read from.
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(pIcon);
            try
            {
                // Disposing the Icon and the stream ends the use of both, even when Save fails.
                // FileMode.Create overwrites an .ico left by an earlier run.
                using (icon)
                using (FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "resources\\" + deviceFile + ".ico", FileMode.Create))
                    icon.Save(fs);
            }
            catch (Exception ex)
            {
                // A failed save is only logged, and setup continues to the window icon.
                m_btwConfig.ODS(true, ex.ToString());
            }

            // The camera type again uses the packaged resource. Every other type reads the .ico
            // written just above, so if that save failed, whatever file already exists at that
            // path is what gets loaded.
            if (m_devType == BTW_DEVICE_TYPE.WBT_DEVICE_CAMERA)
            {
                Uri iconUri = new Uri("pack://application:,,/Resources/Proximity_Fob_32x32.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }
            else
            {
                Uri iconUri = new Uri("pack://siteoforigin:,,,/Resources/" + deviceFile + ".ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeIcons");
        }


        /// <summary>
        /// Replaces the block's text, then wraps all of it in a single Hyperlink, without an
        /// underline and with the class's hover handlers attached. The Hyperlink is returned so
        /// that the caller can attach its own Click handler.
        /// </summary>
        private Hyperlink SetHyperLinkText(TextBlock textBlock, String sText, Brush foreground)
        {
            m_btwConfig.ODS(false, "+MainWindow.SetHyperLinkText");
            // The text is set first so that ContentStart and ContentEnd span exactly the new
            // string when the Hyperlink is built over that range.
            textBlock.Text = sText;
            Hyperlink hlinkObj = new Hyperlink(textBlock.ContentStart, textBlock.ContentEnd);
            hlinkObj.TextDecorations = null;
            hlinkObj.MouseEnter += new MouseEventHandler(onMouseEnter_Hyperlink);
            hlinkObj.MouseLeave += new MouseEventHandler(onMouseLeave_Hyperlink);
            hlinkObj.Foreground = foreground;
            m_btwConfig.ODS(false, "-MainWindow.SetHyperLinkText");
            return hlinkObj;
        }

        /// <summary>
        /// Fills the captions with the computer-specific strings and builds the five action links.
        /// Each link's text is a localized template filled with the device-type word and the device
        /// name from m_btwConfig.
        /// </summary>
        private void UICustomizeforComputer()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforComputer");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringComputerMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringComputerMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringComputerMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionComputer);

            // The brush is built from the RGB value 71, 117, 151 and shared by all five links. The
            // same color is rebuilt in each of the other UICustomizefor* methods.
            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            // Of the customizers shown here, only the computer one sets this connect/disconnect
            // text, and it starts with the disconnected string.
            txtConnectDisconnectBTDevice.Text = App.GetString(App.BTWUIExtResourceIDS.stringAudioSinkOperationDisconnected);
            // The template is filled with two arguments, the localized computer type word and the
            // device name. The resulting link runs onClicksynctoComputer.
            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            // The same pattern is repeated for backup, restore, browse and send. Each block reuses
            // the device-type word, and each link gets its own Click handler.
            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeComputer), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforComputer");
        }

        /// <summary>
        /// Same layout as the computer version, but with hands-free captions and the headset type
        /// word in every link. It does not touch the connect/disconnect text.
        /// </summary>
        private void UICustomizeforMonoHeadset()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforMonoHeadset");
            // The hands-free caption set is used for the title, summary and operations text, while
            // the FTP caption is the headset one.
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringHandsFreeMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionHeadset);

            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforMonoHeadset");
        }

        /// <summary>
        /// Builds the same five links with the headset type word as the mono version, but with its
        /// own summary and operations caption.
        /// </summary>
        private void UICustomizeforStereoHeadset()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforStereoHeadset");
            // The title here is the general message caption, not a stereo-specific one.
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringGeneralMessageCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringStereoHstMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringStereoHstMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionHeadset);

            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforStereoHeadset");
        }

        /// <summary>
        /// The phone version adds the proximity unlock text, the ActiveSync line and a visible
        /// hands-free checkbox on top of the usual five links.
        /// </summary>
        private void UICustomizeforPhone()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforPhone");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringPhoneMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringPhoneMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringPhoneMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionPhone);
            // The proximity text is set only in this method among those shown, and it uses the
            // unlock string.
            txtProximityLockUnlock.Text = App.GetString(App.BTWUIExtResourceIDS.stringUnlockPC);

            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);

            // This uses the same two-argument pattern as the links, but it is plain text with no
            // hyperlink or handler.
            txtStartActiveSync.Text = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringStartActiveSync), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypePhone), m_btwConfig.getDeviceName());

            // The checkbox is made visible only in the phone setup.
            chkboxAllowHFCalls.Visibility = Visibility.Visible;



            String TextString = String.Empty;
            TextString = App.GetString(App.BTWUIExtResourceIDS.stringAllowHFCallsText);
            // The checkbox content is replaced only when the UI culture name is not exactly
            // "en-US". Under en-US it keeps the content it already has.
            if (CultureInfo.CurrentUICulture.Name != "en-US")
        {
                    TextString = String.Format(App.GetString(App.BTWUIExtResourceIDS.stringUseThisComputerAsHeadsetOrSpeaker));
            chkboxAllowHFCalls.Content = TextString;
        }

            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforPhone");
        }

        /// <summary>
        /// Only collapses the two headset expanders. It sets no text, builds no links and writes no
        /// log lines.
        /// </summary>
        private void UICustomizeForKeyboard()
        {
            expanderHeadsetApplications.Visibility = Visibility.Collapsed;
            expanderHeadsetType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same five-link layout, with modem captions and the modem type word.
        /// </summary>
        private void UICustomizeforModem()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforModem");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringModemMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringModemMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringModemMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionModem);

            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeModem), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforModem");
        }

        /// <summary>
        /// Same five-link layout, with the universal-headset captions and the headset type word
        /// shared with the mono and stereo versions.
        /// </summary>
        private void UICustomizeforUniversalHeadset()
        {
            m_btwConfig.ODS(false, "+MainWindow.UICustomizeforUniversalHeadset");
            txtWindowMainTitle.Text = App.GetString(App.BTWUIExtResourceIDS.stringUniversalHstMainWindowCaption);
            txtSummary.Text = App.GetString(App.BTWUIExtResourceIDS.stringUniversalHstMainWindowSummary);
            txtOperationsCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringUniversalHstMainWindowOperationsCaption);
            txtFTPFolderCaption.Text = App.GetString(App.BTWUIExtResourceIDS.stringFTPFolderCaptionHeadset);

            Color hlinkColor = new Color();
            hlinkColor = System.Windows.Media.Color.FromRgb(71, 117, 151);
            SolidColorBrush strokeBrush = new SolidColorBrush(hlinkColor);

            string sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSynchronizeItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            Hyperlink hlink = SetHyperLinkText(txtsynctoComputer, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClicksynctoComputer);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBackupItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName()); ;
            hlink = SetHyperLinkText(txtBackupAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBackup);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringRestoreItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtRestoreAddressBook, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickRestore);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringBrowseItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtBrowseFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickBrowse);

            sText = string.Format(App.GetString(App.BTWUIExtResourceIDS.stringSendFileItems), App.GetString(App.BTWUIExtResourceIDS.stringDeviceTypeHeadset), m_btwConfig.getDeviceName());
            hlink = SetHyperLinkText(txtSendFiles, sText, strokeBrush);
            hlink.Click += new RoutedEventHandler(onClickSend);
            m_btwConfig.ODS(false, "-MainWindow.UICustomizeforUniversalHeadset");
        }
    }
}
