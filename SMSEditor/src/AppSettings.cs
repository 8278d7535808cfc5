using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Threading;

namespace SMSEditor
{
    /// <summary>
    /// The program's settings and the phone's last reported status. GetAppConfig reads them at
    /// startup and SetAppConfig writes them on exit, as name=value lines in
    /// %APPDATA%\SMSEditor\SMSEditor.settings; a value missing from the file keeps its default
    /// here. The window applies them as they are, so every default is usable.
    /// </summary>
    public static class AppSettings
    {
        // Phone status, updated by the helper's notifications and shown at the next start.
        public static string CarrierName = string.Empty;
        public static int PhoneSignalStrength = 0;
        public static int BatteryLevel = 0;

        // Layout, restored by BTW_SMS_Inbox.GetAppConfig and saved by its SetAppConfig.
        public static double WindowLocationTop = 100;
        public static double WindowLocationLeft = 100;
        public static double WindowSizeWidth = 640;
        public static double WindowSizeHeight = 480;
        public static double GridViewFromColumnWidth = 120;
        public static double GridViewReceivedColumnWidth = 130;
        public static double GridViewMessageColumnWidth = 250;
        public static string SortMessageLastHeaderClicked = "Received";
        public static string SortMessageLastDirection = "Descending";
        /// <summary>
        /// An application resource key of a brush, not a brush.
        /// </summary>
        public static string WindowBackground = "BTWBlackSolidBrush";

        // Options, edited in Settings_UsrCtrl.
        public static bool EnableAnimation = true;
        public static bool EnableListViewItemToolTip = true;
        public static bool EnableLargeImageToolTip = true;
        public static bool EnableNormalToolTip = false;
        /// <summary>
        /// True keeps the saved layout, sort and background: the window then stores none of its
        /// changes.
        /// </summary>
        public static bool EnablePreserveSettings = false;
        /// <summary>
        /// Only in the settings file, since turning it off hides the settings screen itself.
        /// </summary>
        public static bool EnableSettingsScreen = true;
        /// <summary>
        /// Outlook contacts are not read, so this stays false unless the file says otherwise.
        /// </summary>
        public static bool InsertOutlookContacts = false;
        /// <summary>
        /// The window compares the views with the localized texts of Window_Inside_Main,
        /// Window_Default and Window_None, so they hold those texts.
        /// </summary>
        public static string ContactsScreenView = App.GetResourceString("Window_Inside_Main");
        public static string SettingsScreenView = App.GetResourceString("Window_Inside_Main");

        /// <summary>
        /// Shared timer for the window's battery cycle; it is not a setting and is not saved.
        /// </summary>
        public static DispatcherTimer timer = new DispatcherTimer();

        private static string SettingsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SMSEditor", "SMSEditor.settings");
            }
        }

        /// <summary>
        /// A setting is any public static field of type string, int, double or bool.
        /// </summary>
        private static bool IsSetting(FieldInfo field)
        {
            return field.FieldType == typeof(string) || field.FieldType == typeof(int) ||
                field.FieldType == typeof(double) || field.FieldType == typeof(bool);
        }

        /// <summary>
        /// A missing or unreadable file keeps the defaults; a line that does not name a setting
        /// or does not parse is skipped.
        /// </summary>
        public static void GetAppConfig()
        {
            App.LogTrace(false, "+AppSettings.GetAppConfig", false);
            try
            {
                if (File.Exists(SettingsFile))
                {
                    foreach (string line in File.ReadAllLines(SettingsFile))
                    {
                        int eq = line.IndexOf('=');
                        FieldInfo field = eq > 0 ? typeof(AppSettings).GetField(line.Substring(0, eq), BindingFlags.Public | BindingFlags.Static) : null;
                        if (field != null && IsSetting(field))
                        {
                            try
                            {
                                field.SetValue(null, Convert.ChangeType(line.Substring(eq + 1), field.FieldType, CultureInfo.InvariantCulture));
                            }
                            catch (FormatException)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-AppSettings.GetAppConfig", false);
        }

        public static void SetAppConfig()
        {
            App.LogTrace(false, "+AppSettings.SetAppConfig", false);
            try
            {
                System.Text.StringBuilder text = new System.Text.StringBuilder();
                foreach (FieldInfo field in typeof(AppSettings).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (IsSetting(field))
                    {
                        text.AppendLine(field.Name + "=" + Convert.ToString(field.GetValue(null), CultureInfo.InvariantCulture));
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, text.ToString());
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-AppSettings.SetAppConfig", false);
        }
    }
}
