// Stand-in for the Bluetooth stack's managed API (wbtapiM): what BTWConfig tells of the remote
// device and of the local adapter, and the device's settings. The device's type, installed
// services and readings come from its section of devices.ini; the settings the program changes
// are kept per device in %APPDATA%\wbtapiM\<address>\settings.ini (read back on the next run),
// where the devices.ini section gives their first values.
using System;
using System.Collections.Generic;
using System.IO;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        // Proximity states reported to _onProximityChangeCallback. 1 and 3 are also the states
        // of the proximity monitor itself (reconnecting, and active with the link up).
        public const int BTW_PROXIMITY_CONNECTION_STATE_OFF = 0;
        public const int BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING = 1;
        public const int BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED = 2;
        public const int BTW_PROXIMITY_CONNECTION_STATE_CONNECTED = 4;
        public const int BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED_UNINTENTIONALLY = 5;
        public const int BTW_PROXIMITY_CONNECTION_STATE_POWERSAVE = 6;
        public const int BTW_PROXIMITY_CONNECTION_STATE_ENABLED = 7;
        public const int BTW_PROXIMITY_CONNECTION_STATE_DISABLED = 8;

        // Proximity modes: lock, unlock or both (flags).
        public const int BTW_PROXIMITY_OFF = 0;
        public const int BTW_PROXIMITY_LOCK = 1;
        public const int BTW_PROXIMITY_UNLOCK = 2;
        public const int BTW_PROXIMITY_LOCK_AND_UNLOCK = 3;

        /// <summary>The Bluetooth specification version the stand-in stack implements (2.1 + EDR).</summary>
        private static readonly Version s_stackVersion = new Version(2, 1);

        /// <summary>The local radio; it starts on with each process.</summary>
        private static bool s_radioOn = true;

        /// <summary>Raised when the radio is switched off; every open device loses its links.</summary>
        private static event Action s_radioOff;

        private readonly object m_settingsLock = new object();
        private Dictionary<string, string> m_settings = null;
        private uint m_needSCO = 0;
        private int m_audioServices = (int)(BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV | BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF);

        /// <summary>The folder holding this device's settings and, by default, its files.</summary>
        private string DeviceDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "wbtapiM", m_bda.ToString("X12")); }
        }

        private string SettingsFile
        {
            get { return Path.Combine(DeviceDataFolder, "settings.ini"); }
        }

        /// <summary>The device's settings, read from its settings file on first use.</summary>
        private Dictionary<string, string> Settings
        {
            get
            {
                lock (m_settingsLock)
                {
                    if (m_settings == null)
                    {
                        m_settings = ReadDevice(SettingsFile, m_bda) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                    return m_settings;
                }
            }
        }

        /// <summary>A setting: the saved value, else the devices.ini value, else the default.</summary>
        private string Setting(string key, string defaultValue)
        {
            string value;
            lock (m_settingsLock)
            {
                if (Settings.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return DeviceValue(key, defaultValue);
        }

        private int SettingInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(Setting(key, null), out value) ? value : defaultValue;
        }

        private void SetSetting(string key, object value)
        {
            lock (m_settingsLock)
            {
                Settings[key] = Convert.ToString(value);
            }
        }

        /// <summary>Writes the settings to the device's settings file, as an [address] section.</summary>
        private void SaveSettings()
        {
            try
            {
                lock (m_settingsLock)
                {
                    WriteDevice(SettingsFile, m_bda, Settings);
                }
            }
            catch (Exception e)
            {
                ODS(true, "BTWConfig.SaveSettings: " + e.Message);
            }
        }

        /// <summary>Reads these settings again from the settings file, dropping unsaved changes.</summary>
        private void ReloadSettings(params string[] keys)
        {
            Dictionary<string, string> saved = ReadDevice(SettingsFile, m_bda);
            lock (m_settingsLock)
            {
                foreach (string key in keys)
                {
                    string value;
                    if (saved != null && saved.TryGetValue(key, out value))
                    {
                        Settings[key] = value;
                    }
                    else
                    {
                        Settings.Remove(key);
                    }
                }
            }
        }

        // ---- The device ----

        /// <summary>The device's type: devices.ini "type", a BTW_DEVICE_TYPE name with or without its prefix.</summary>
        public BTW_DEVICE_TYPE GetDeviceType()
        {
            string name = DeviceValue("type", "");
            BTW_DEVICE_TYPE type;
            if (Enum.TryParse(name, true, out type) || Enum.TryParse("BTW_DEVICE_TYPE_" + name, true, out type))
            {
                return type;
            }
            return BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_UNKNOWN;
        }

        /// <summary>The name of another paired device, or its address when it is not paired.</summary>
        public string getDeviceName(long bda)
        {
            Dictionary<string, string> device = ReadDevice(DevicesFile, bda);
            string name;
            return (device != null && device.TryGetValue("name", out name)) ? name : bda.ToString("X12");
        }

        /// <summary>The local adapter's name: the computer's.</summary>
        public string getComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>Whether a device is within reach: devices.ini "inrange" (1 unless 0), read afresh.</summary>
        internal static bool InRange(long bda)
        {
            Dictionary<string, string> device = ReadDevice(DevicesFile, bda);
            string value;
            return s_radioOn && device != null && !(device.TryGetValue("inrange", out value) && value == "0");
        }

        // The device's icons live in the stand-in's resources (wbtOSUtils.GetBtRezFullPath).
        public string GetDeviceIconFilename()
        {
            return new wbtOSUtils().GetBtRezFullPath();
        }

        public int GetDeviceIconIndex()
        {
            return wbtOSUtils.DeviceIconId(GetDeviceType());
        }

        public string GetLocalDeviceIconFilename()
        {
            return new wbtOSUtils().GetBtRezFullPath();
        }

        public int GetLocalDeviceIconIndex()
        {
            return wbtOSUtils.DeviceIconId(BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_COMPUTER);
        }

        /// <summary>Nonzero when the stack implements this Bluetooth version.</summary>
        public static int BTIsVersionPresent(int major, int minor)
        {
            return s_stackVersion >= new Version(major, minor) ? 1 : 0;
        }

        // ---- Installed services: the device's devices.ini "services" list ----

        public bool isHandsFreeInstalled() { return HasService("HFP"); }
        public bool isHeadsetInstalled() { return HasService("HSP"); }
        public bool isAudioSinkInstalled() { return HasService("A2DP-Sink"); }
        public bool isAudioSourceInstalled() { return HasService("A2DP-Source"); }
        public bool isFTPInstalled() { return HasService("FTP"); }
        public bool isBIPInstalled() { return HasService("BIP"); }
        public bool isOPPInstalled() { return HasService("OPP"); }
        public bool isDialupInstalled() { return HasService("DUN"); }
        public bool isPIMSyncInstalled() { return HasService("IrMC"); }
        public bool isSyncMLInstalled() { return HasService("SyncML"); }
        public bool isHeadsetAudioGatewayInstalled() { return HasService("AG"); }
        public bool isVDPSourceInstalled() { return HasService("VDP"); }
        public bool isPANInstalled() { return HasService("PANU"); }
        public bool isNAPInstalled() { return HasService("NAP"); }
        public bool IsBUSActiveSyncSupported() { return HasService("ActiveSync"); }
        public int IsSCMSVisible() { return HasService("SCMS-T") ? 1 : 0; }
        public bool ShowSmsUI() { return HasService("MAP"); }
        public bool IsHidDeviceAllowed() { return HasService("HID"); }
        public int IsFindMeSupported() { return HasService("FindMe") ? 1 : 0; }

        /// <summary>Whether the device runs iOS: devices.ini "os".</summary>
        public bool IsPeeriOS()
        {
            return string.Equals(DeviceValue("os", ""), "iOS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The proximity support of the device: devices.ini "proximity", 0 none, 1 the loss of its
        /// audio link, 2 its headset link, 3 its signal strength.
        /// </summary>
        internal int ProximityLevel
        {
            get { return DeviceInt("proximity", 0); }
        }

        public int IsProximityLockAllowed() { return ProximityLevel > 0 ? 1 : 0; }
        public int IsProximityUnlockAllowed() { return ProximityLevel > 0 ? 1 : 0; }

        // ---- Battery: devices.ini "batterylevel", in percent, read afresh at each call as InRange is ----

        /// <summary>The headset's battery level over its audio link; 0 while no such link is up.</summary>
        public uint GapGetBatteryLevel()
        {
            if (getHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED ||
                getStereoHeadsetServiceState() == BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                return (uint)Math.Max(0, ReadDeviceInt(m_bda, "batterylevel"));
            }
            return 0;
        }

        /// <summary>The battery level read over the proximity link; 1359 (internal error) when it cannot be read.</summary>
        public uint ProxGetBatteryLevel()
        {
            int level = ReadDeviceInt(m_bda, "batterylevel");
            return (ProximityLevel > 0 && level > 0 && InRange(m_bda)) ? (uint)level : 1359u;
        }

        // ---- Local adapter ----

        /// <summary>The stand-in stack has one local adapter, which the user may switch.</summary>
        public bool IsBTAdapterEnabled()
        {
            return true;
        }

        public static bool IsDeviceEnabled()
        {
            return s_radioOn;
        }

        public static void BluetoothEnableRadio(bool on)
        {
            s_radioOn = on;
            Action radioOff = s_radioOff;
            if (!on && radioOff != null)
            {
                radioOff();
            }
        }

        /// <summary>With the radio off, or the device out of range, every link of the device is gone, and the proximity monitors are told the lock holder's link is down.</summary>
        private void OnRadioOff()
        {
            DropMapSession();
            bool dropped = false;
            lock (m_states)
            {
                foreach (Svc svc in new List<Svc>(m_states.Keys))
                {
                    dropped |= m_states[svc] != BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED;
                    m_states[svc] = BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED;
                }
            }
            if (dropped)
            {
                PostServiceStatus(STATUS_DEVICE_NOT_CONNECTED);
            }
            BTWProximity.Reconnect(m_bda);
        }

        // ---- Settings ----

        public bool IsDeviceTrusted() { return SettingInt("trusted", 0) != 0; }
        public void SetDeviceTrust(bool trusted) { SetSetting("trusted", trusted ? 1 : 0); }
        public bool GetAllowHFCalls() { return SettingInt("allowhfcalls", 1) != 0; }
        public void SetAllowHFCalls(bool allow) { SetSetting("allowhfcalls", allow ? 1 : 0); }
        public int GetSCMSSetting() { return SettingInt("scms", 0); }
        public void SetSCMSSetting(int on) { SetSetting("scms", on); }
        public BTW_HEADSET_CONTACT_ACCESS GetContactAccess() { return (BTW_HEADSET_CONTACT_ACCESS)SettingInt("contactaccess", 0); }
        public void SetContactAccess(BTW_HEADSET_CONTACT_ACCESS access) { SetSetting("contactaccess", (int)access); }
        public int GetDefaultSkypeApplication() { return SettingInt("skypeapp", 0); }
        public void SetDefaultSkypeApplication(int app) { SetSetting("skypeapp", app); }
        public int GetAudioNotification() { return SettingInt("audionotify", 1); }
        public void SetAudioNotification(int on) { SetSetting("audionotify", on); }
        public int GetVisualNotification() { return SettingInt("visualnotify", 1); }
        public void SetVisualNotification(int on) { SetSetting("visualnotify", on); }

        /// <summary>The mono and stereo headset settings share the device's settings file.</summary>
        public void SaveMonoHeadsetConfig() { SaveSettings(); }
        public void SaveStereoHeadsetConfig() { SaveSettings(); }

        /// <summary>The audio services (BTM_BR_SUPPORTED_SERVICES) offered to the device, both at first; applied at once, the choice lasts for the process.</summary>
        public void UpdateSupportedAudioService(int services)
        {
            m_audioServices = services;
        }

        private bool AudioServiceOffered(BTM_BR_SUPPORTED_SERVICES service)
        {
            return (m_audioServices & (int)service) != 0;
        }

        /// <summary>Whether calls need the audio (SCO) link routed to the computer; it lasts for the process.</summary>
        public uint GetNeedSCO() { return m_needSCO; }
        public void NeedSCO(uint need) { m_needSCO = need; }

        private _onVRResetConfigCallback m_vrResetCallback = null;

        public bool IsVRSkypeIntegrationEnabled() { return SettingInt("vrskype", 0) != 0; }

        public void SetOnVRResetConfigCallback(_onVRResetConfigCallback callback)
        {
            m_vrResetCallback = callback;
        }

        public void EnableVRSkypeIntegration() { SetVRSkypeIntegration(1); }
        public void DisableVRSkypeIntegration() { SetVRSkypeIntegration(0); }

        /// <summary>Applies and keeps the voice recognition setting, then tells the registered callback.</summary>
        private void SetVRSkypeIntegration(int on)
        {
            SetSetting("vrskype", on);
            SaveSettings();
            Post(delegate
            {
                if (m_vrResetCallback != null)
                {
                    m_vrResetCallback(null);
                }
            });
        }

        /// <summary>Manual configuration: the user dials; otherwise the device connects automatically. Kept at once.</summary>
        public bool IsEnableManualConfiguration() { return SettingInt("manualconfig", 0) != 0; }

        public void EnableManualConfiguration(bool manual)
        {
            SetSetting("manualconfig", manual ? 1 : 0);
            SaveSettings();
        }
    }
}
