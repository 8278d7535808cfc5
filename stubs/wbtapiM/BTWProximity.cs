// Stand-in for the Bluetooth stack's managed API (wbtapiM): BTWProximity, the proximity monitor
// that locks the computer when a chosen device goes away and unlocks it for a chosen device. One
// device at a time holds the lock and one the unlock; they, the lock thresholds and the monitor's
// state are kept in %APPDATA%\wbtapiM\proximity.ini, so every window sees them. The monitor is
// active (state 3) while the lock holder is in range (devices.ini "inrange") and reconnecting
// (1) while not. Changes are reported to every registered callback on a worker thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace wbtapiM
{
    public class BTWProximity
    {
        /// <summary>The monitor's state while the lock holder's link is up.</summary>
        private const int STATE_ACTIVE = 3;

        /// <summary>The threshold that means the device gives no signal strength to lock on.</summary>
        private const double NO_RSSI_LOCK = 2;

        /// <summary>The lock threshold of a device until one is set.</summary>
        private const double DEFAULT_RSSI_LOCK = 1;

        private static readonly object s_lock = new object();
        private static readonly List<BTWProximity> s_monitors = new List<BTWProximity>();
        private _onProximityChangeCallback m_callback = null;

        public BTWProximity()
        {
        }

        private static string StateFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "wbtapiM", "proximity.ini"); }
        }

        /// <summary>The monitor's values (lock, unlock, rssi.ADDRESS), kept as the [000000000000] section.</summary>
        private static Dictionary<string, string> Load()
        {
            return BTWConfig.ReadDevice(StateFile, 0) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private static long Address(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? long.Parse(value, NumberStyles.HexNumber) : 0;
        }

        private static int Level(long addr)
        {
            return addr == 0 ? 0 : BTWConfig.ReadDeviceInt(addr, "proximity");
        }

        /// <summary>Registers the callback told of every proximity change; it is told at once of the unlock holder (ENABLED), so a window shows its Unlock after a restart.</summary>
        public void SetOnProximityChangeCallback(_onProximityChangeCallback callback)
        {
            long unlockAddr;
            lock (s_lock)
            {
                m_callback = callback;
                if (!s_monitors.Contains(this))
                {
                    s_monitors.Add(this);
                }
                unlockAddr = Address(Load(), "unlock");
            }
            if (unlockAddr != 0)
            {
                ThreadPool.QueueUserWorkItem(delegate { callback(BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_ENABLED, unlockAddr); });
            }
        }

        /// <summary>Reports state changes, in order, to every registered callback on a worker thread.</summary>
        private static void Report(long addr, params int[] states)
        {
            List<_onProximityChangeCallback> callbacks = new List<_onProximityChangeCallback>();
            lock (s_lock)
            {
                foreach (BTWProximity monitor in s_monitors)
                {
                    if (monitor.m_callback != null)
                    {
                        callbacks.Add(monitor.m_callback);
                    }
                }
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                foreach (int state in states)
                {
                    foreach (_onProximityChangeCallback callback in callbacks)
                    {
                        callback(state, addr);
                    }
                }
            });
        }

        /// <summary>The lock holder's link is set up again: active when in range, else still reconnecting.</summary>
        private static void ReportLink(long addr)
        {
            if (BTWConfig.InRange(addr))
            {
                Report(addr, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_CONNECTED, STATE_ACTIVE);
            }
            else
            {
                Report(addr, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING);
            }
        }

        /// <summary>
        /// The monitor's state, the device holding proximity (the lock holder, else the unlock
        /// holder), the proximity support of devAddr (0 none, 1 the loss of its audio link, 2 its
        /// headset link, 3 its signal strength) and whether devAddr's proximity link is up (1).
        /// </summary>
        public void ProximityIsEnabled(out int state, out long proxAddr, long devAddr, out int supported, out int isConnected)
        {
            Dictionary<string, string> values;
            lock (s_lock)
            {
                values = Load();
            }
            long lockAddr = Address(values, "lock");
            bool linkUp = lockAddr != 0 && BTWConfig.InRange(lockAddr);
            state = lockAddr == 0 ? BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF : (linkUp ? STATE_ACTIVE : BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_RECONNECTING);
            proxAddr = lockAddr != 0 ? lockAddr : Address(values, "unlock");
            supported = Level(devAddr);
            isConnected = (linkUp && lockAddr == devAddr) ? 1 : 0;
        }

        /// <summary>The signal-strength lock threshold of the device; 2 when it locks by other means.</summary>
        public void ProximityGetRSSILock(long addr, out double threshold)
        {
            threshold = NO_RSSI_LOCK;
            if (Level(addr) == 3)
            {
                string value;
                lock (s_lock)
                {
                    threshold = Load().TryGetValue("rssi." + addr.ToString("X12"), out value) ? double.Parse(value, CultureInfo.InvariantCulture) : DEFAULT_RSSI_LOCK;
                }
            }
        }

        public void ProximitySetRSSILock(long addr, double threshold)
        {
            lock (s_lock)
            {
                Dictionary<string, string> values = Load();
                values["rssi." + addr.ToString("X12")] = threshold.ToString(CultureInfo.InvariantCulture);
                BTWConfig.WriteDevice(StateFile, 0, values);
            }
        }

        /// <summary>Makes the device the lock holder (0) or the unlock holder (1), in place of any other.</summary>
        public void ProximityEnable(long addr, int unlock)
        {
            lock (s_lock)
            {
                Dictionary<string, string> values = Load();
                values[unlock == 1 ? "unlock" : "lock"] = addr.ToString("X12");
                BTWConfig.WriteDevice(StateFile, 0, values);
            }
            if (unlock == 1)
            {
                Report(addr, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_ENABLED);
            }
            else
            {
                ReportLink(addr);
            }
        }

        /// <summary>Stops the lock (0) or the unlock (1), for whichever device holds it.</summary>
        public void ProximityDisable(int unlock)
        {
            long addr;
            lock (s_lock)
            {
                Dictionary<string, string> values = Load();
                string key = unlock == 1 ? "unlock" : "lock";
                addr = Address(values, key);
                values.Remove(key);
                BTWConfig.WriteDevice(StateFile, 0, values);
            }
            if (unlock == 1)
            {
                Report(addr, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISABLED);
            }
            else if (addr != 0)
            {
                Report(addr, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_DISCONNECTED, BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_OFF);
            }
        }

        /// <summary>Sets up the lock holder's link again, or tells of it going out of range or back; false when the device does not hold the lock.</summary>
        internal static bool Reconnect(long addr)
        {
            lock (s_lock)
            {
                if (Address(Load(), "lock") != addr)
                {
                    return false;
                }
            }
            ReportLink(addr);
            return true;
        }
    }
}
