// Stand-in for the Bluetooth stack's managed API (wbtapiM): BTWConfig, the configuration object of
// one paired remote device. It holds no Bluetooth code: the remote device is described by a section
// of devices.ini (keyed by its 12-digit hex address), and the stack's answers come from that
// description and from the state that the calls change, through the callbacks the program
// registered, on worker threads as the real stack does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        /// <summary>Set by the program before it disconnects on exit; callbacks are then ignored.</summary>
        public bool m_fShutdown = false;

        private readonly long m_bda;
        private bool m_fInitialized = false;
        private Dictionary<string, string> m_device = null;
        private _onServiceStatusChangeCallback m_svcCallback = null;
        private _onDeviceStatusChangeCallback m_devCallback = null;
        private object m_svcUserData = null;
        private object m_devUserData = null;
        private FileSystemWatcher m_devicesWatcher = null;
        private bool m_inRange = false;

        /// <summary>How long a change of the devices file is given to be written in full.</summary>
        private const int ChangeSettleMs = 200;

        public BTWConfig(long bda)
        {
            m_bda = bda;
        }

        /// <summary>
        /// The devices file: WBTAPIM_DEVICES names another one; by default devices.ini beside this
        /// assembly.
        /// </summary>
        public static string DevicesFile
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("WBTAPIM_DEVICES");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(typeof(BTWConfig).Assembly.Location), "devices.ini");
                }
                return path;
            }
        }

        /// <summary>
        /// Reads the [address] section of an ini file: key=value lines, ';' starts a comment. The
        /// file is read while others may hold it open, as an editor does while saving it.
        /// </summary>
        public static Dictionary<string, string> ReadDevice(string file, long bda)
        {
            string section = "[" + bda.ToString("X12") + "]";
            Dictionary<string, string> values = null;
            if (!File.Exists(file))
            {
                return null;
            }
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                string raw;
                while ((raw = reader.ReadLine()) != null)
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                    {
                        continue;
                    }
                    if (line.StartsWith("["))
                    {
                        if (values != null)
                        {
                            break;
                        }
                        if (string.Equals(line, section, StringComparison.OrdinalIgnoreCase))
                        {
                            values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        }
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (values != null && eq > 0)
                    {
                        values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            return values;
        }

        /// <summary>Writes values as the [address] section of an ini file, which it replaces.</summary>
        internal static void WriteDevice(string file, long bda, Dictionary<string, string> values)
        {
            StringBuilder text = new StringBuilder("[" + bda.ToString("X12") + "]\r\n");
            foreach (KeyValuePair<string, string> pair in values)
            {
                text.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text.ToString());
        }

        /// <summary>A value of the device's section, or the default when the key is absent.</summary>
        protected string DeviceValue(string key, string defaultValue)
        {
            string value;
            if (m_device != null && m_device.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        protected int DeviceInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(DeviceValue(key, null), out value) ? value : defaultValue;
        }

        /// <summary>A number of a device's section, read afresh from the devices file; 0 when absent.</summary>
        internal static int ReadDeviceInt(long bda, string key)
        {
            Dictionary<string, string> device = ReadDevice(DevicesFile, bda);
            string value;
            int number;
            return (device != null && device.TryGetValue(key, out value) && int.TryParse(value, out number)) ? number : 0;
        }

        /// <summary>Whether the device's comma-separated "services" list names this service.</summary>
        protected bool HasService(string service)
        {
            foreach (string s in DeviceValue("services", "").Split(','))
            {
                if (string.Equals(s.Trim(), service, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Only a device that the stack has paired (one listed in the devices file) opens.</summary>
        public BTW_CONFIG_RETCODE Initialize()
        {
            m_device = ReadDevice(DevicesFile, m_bda);
            if (m_device == null)
            {
                ODS(true, "BTWConfig.Initialize: device " + m_bda.ToString("X12") + " is not paired");
                return BTW_CONFIG_RETCODE.BTW_CONFIG_DEVICE_NOT_FOUND;
            }
            m_fInitialized = true;
            s_radioOff += OnRadioOff;
            // Unpairing the device (removing its section) is reported as the device going away; one
            // going out of range (inrange=0) drops all its links, and the proximity monitors are told
            // of the lock holder's link going out of range or coming back.
            m_inRange = InRange(m_bda);
            m_devicesWatcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(DevicesFile)), Path.GetFileName(DevicesFile));
            // The change is told while the editor still writes the file: it is read once the
            // write is done, and a change that cannot be read is left for the next one.
            m_devicesWatcher.Changed += delegate
            {
                Thread.Sleep(ChangeSettleMs);
                try
                {
                    if (ReadDevice(DevicesFile, m_bda) == null)
                    {
                        PostDeviceStatus();
                    }
                    else if (InRange(m_bda) != m_inRange)
                    {
                        m_inRange = !m_inRange;
                        if (!m_inRange)
                        {
                            OnRadioOff();
                        }
                        else
                        {
                            BTWProximity.Reconnect(m_bda);
                        }
                    }
                }
                catch (IOException e)
                {
                    ODS(true, "BTWConfig: " + DevicesFile + ": " + e.Message);
                }
            };
            m_devicesWatcher.EnableRaisingEvents = true;
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        public BTW_CONFIG_RETCODE Uninitialize()
        {
            m_fInitialized = false;
            s_radioOff -= OnRadioOff;
            if (m_devicesWatcher != null)
            {
                m_devicesWatcher.Dispose();
                m_devicesWatcher = null;
            }
            m_svcCallback = null;
            m_devCallback = null;
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        /// <summary>Debug output, as the stack's OutputDebugString tracing.</summary>
        public void ODS(bool isError, string text)
        {
            Trace.WriteLine((isError ? "ERROR " : "") + text, "wbtapiM");
        }

        public string getDeviceName()
        {
            return DeviceValue("name", m_bda.ToString("X12"));
        }

        public void SetCallbacks(_onServiceStatusChangeCallback svcCallback, ref object svcUserData,
                                 _onDeviceStatusChangeCallback devCallback, ref object devUserData)
        {
            m_svcCallback = svcCallback;
            m_svcUserData = svcUserData;
            m_devCallback = devCallback;
            m_devUserData = devUserData;
        }

        /// <summary>Runs a callback on a worker thread, as the stack does, unless shut down.</summary>
        protected void Post(Action callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (m_fInitialized)
                {
                    callback();
                }
            });
        }

        /// <summary>Reports a service's new status (0 = success) to the registered callback.</summary>
        protected void PostServiceStatus(int status)
        {
            Post(delegate
            {
                if (m_svcCallback != null)
                {
                    m_svcCallback(m_bda, m_svcUserData, status);
                }
            });
        }

        /// <summary>Reports that the device or the stack went away.</summary>
        protected void PostDeviceStatus()
        {
            Post(delegate
            {
                if (m_devCallback != null)
                {
                    m_devCallback(m_devUserData);
                }
            });
        }
    }
}
