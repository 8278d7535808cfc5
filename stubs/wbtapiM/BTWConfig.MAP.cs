// Stand-in for the Bluetooth stack's managed API (wbtapiM): the Message Access Profile (MAP) client
// and the phone at its other end. The phone's inbox is the text file that the device's "inbox" key
// names (beside devices.ini by default); a line appended to it while connected arrives as a new
// message. Carrier, signal and battery come from the device's section. Every answer goes to the
// callbacks the program registered, on a worker thread, with the SMSNotificationStatus numbers; a
// session opened or dropped is also reported through the service-status callback, as other links are.
using System;
using System.Collections.Generic;
using System.IO;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        // MAP notification statuses, as the callers number them.
        private const int MAP_NEW_MESSAGE = 0;
        private const int MAP_DOWNLOAD_COMPLETE = 3;
        private const int MAP_SEND_COMPLETE = 4;
        private const int MAP_MESSAGE_DELETED = 5;
        private const int MAP_PHONE_CARRIER = 7;
        private const int MAP_PHONE_SIGNAL = 9;
        private const int MAP_PHONE_BATTERY = 10;
        private const int MAP_STATUS_DISCONNECTED = 1;

        private static int s_lastMapHandle = 0;

        /// <summary>The MAP session state of this device.</summary>
        public BTW_ITEM_STATE m_MapState = BTW_ITEM_STATE.STATE_NOSESSION;

        private class PhoneMessage
        {
            public string TimeStamp, Sender, Name, Text;
            public bool Read;
        }

        private readonly object m_phoneLock = new object();
        private readonly List<PhoneMessage> m_inbox = new List<PhoneMessage>();
        // The indexes of the last download; a new message takes the next one.
        private List<PhoneMessage> m_listing = new List<PhoneMessage>();
        private int m_inboxLinesRead = 0;
        private FileSystemWatcher m_inboxWatcher = null;
        private int m_mapHandle = -1;
        private bool m_mapNotify = false;
        private _onMAPStateChangeCallback m_mapStateCallback = null;
        private _onMAPMsgNotifyCallback m_mapNotifyCallback = null;
        private _onMAPReadMsgCompleteCallback m_mapReadCallback = null;
        private object m_mapStateUserData = null;
        private object m_mapNotifyUserData = null;
        private object m_mapReadUserData = null;

        public void SetOnMAPStatusChangedCallback(_onMAPStateChangeCallback callback, ref object userData)
        {
            m_mapStateCallback = callback;
            m_mapStateUserData = userData;
        }

        public void SetOnMAPMsgNotifyCallback(_onMAPMsgNotifyCallback callback, ref object userData)
        {
            m_mapNotifyCallback = callback;
            m_mapNotifyUserData = userData;
        }

        public void SetOnMAPReadMsgCompleteCallback(_onMAPReadMsgCompleteCallback callback, ref object userData)
        {
            m_mapReadCallback = callback;
            m_mapReadUserData = userData;
        }

        private string InboxFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DevicesFile)), DeviceValue("inbox", "inbox.txt")); }
        }

        /// <summary>Opens a MAP session; the state callback brings its handle and Status 0.</summary>
        public BTW_CONFIG_RETCODE MAPConnectMessageServer()
        {
            if (!HasService("MAP"))
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED;
            }
            m_MapState = BTW_ITEM_STATE.BTW_STATE_CONNECTING;
            Post(delegate
            {
                // The phone's message access instance keeps its handle for a reconnect.
                if (m_mapHandle == -1)
                {
                    m_mapHandle = System.Threading.Interlocked.Increment(ref s_lastMapHandle);
                }
                if (!InRange(m_bda))
                {
                    m_MapState = BTW_ITEM_STATE.STATE_NOSESSION;
                    PostMapState(m_mapHandle, MAP_STATUS_DISCONNECTED);
                    return;
                }
                // The phone keeps its inbox from one session to the next (a deleted message stays
                // deleted, a read one read); lines added to the file in between join it.
                lock (m_phoneLock)
                {
                    ReadNewInboxLines();
                    m_listing = new List<PhoneMessage>(m_inbox);
                    m_MapState = BTW_ITEM_STATE.BTW_STATE_CONNECTED;
                }
                WatchInbox(true);
                if (m_mapStateCallback != null)
                {
                    m_mapStateCallback(m_bda, Convert.ToUInt32(DeviceValue("cod", "0"), 16), getDeviceName(), m_mapHandle, 0, m_mapStateUserData);
                }
                PostServiceStatus(0);
                Notify(MAP_PHONE_CARRIER, 0, DeviceValue("carrier", ""));
                Notify(MAP_PHONE_SIGNAL, DeviceInt("signal", 0), "");
                Notify(MAP_PHONE_BATTERY, DeviceInt("battery", 0), "");
            });
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        public BTW_CONFIG_RETCODE MAPDisconnectMessageServer(int handle)
        {
            if (!IsMapSession(handle))
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
            }
            DropMapSession();
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        /// <summary>Ends the session (a disconnect, or the phone going out of range) and reports it.</summary>
        private void DropMapSession()
        {
            if (m_MapState != BTW_ITEM_STATE.BTW_STATE_CONNECTED)
            {
                return;
            }
            WatchInbox(false);
            m_MapState = BTW_ITEM_STATE.STATE_NOSESSION;
            m_mapNotify = false;
            PostMapState(m_mapHandle, MAP_STATUS_DISCONNECTED);
            PostServiceStatus(0);
        }

        private void PostMapState(int handle, int status)
        {
            Post(delegate
            {
                if (m_mapStateCallback != null)
                {
                    m_mapStateCallback(m_bda, Convert.ToUInt32(DeviceValue("cod", "0"), 16), getDeviceName(), handle, status, m_mapStateUserData);
                }
            });
        }

        /// <summary>Turns the phone's new-message notifications on (1) or off.</summary>
        public bool MAPSetNotification(int handle, int on)
        {
            if (!IsMapSession(handle))
            {
                return false;
            }
            m_mapNotify = (on == 1);
            return true;
        }

        /// <summary>Lists the inbox; DOWNLOAD_COMPLETE brings the count, and indexes 0..count-1 can be read.</summary>
        public bool MAPDownloadMessage(int handle, int folder)
        {
            if (!IsMapSession(handle))
            {
                return false;
            }
            int count;
            lock (m_phoneLock)
            {
                m_listing = new List<PhoneMessage>(m_inbox);
                count = m_listing.Count;
            }
            Notify(MAP_DOWNLOAD_COMPLETE, count, "");
            return true;
        }

        /// <summary>Reads one listed message; a deleted or unknown index answers with an empty message.</summary>
        public bool MAPReadMessage(int handle, int index)
        {
            if (!IsMapSession(handle))
            {
                return false;
            }
            PhoneMessage msg = ListedMessage(index) ?? new PhoneMessage { Sender = "", Name = "", Text = "", TimeStamp = "" };
            Post(delegate
            {
                if (m_mapReadCallback != null)
                {
                    m_mapReadCallback(handle, index, msg.Sender, msg.Text, msg.TimeStamp, msg.Name,
                        (int)(msg.Read ? iSmsStatusType.SMS_STATUS_READ : iSmsStatusType.SMS_STATUS_UNREAD), m_mapReadUserData);
                }
            });
            return true;
        }

        /// <summary>Sends a message through the phone; SEND_COMPLETE brings 1 on success, 0 without a number.</summary>
        public bool MAPSendMessage(int handle, string number, string text)
        {
            if (!IsMapSession(handle))
            {
                return false;
            }
            Notify(MAP_SEND_COMPLETE, !string.IsNullOrEmpty(number) ? 1 : 0, "");
            return true;
        }

        /// <summary>
        /// Sets a listed message's status: indicator 1 is the deleted status, 0 the read status;
        /// value 1 sets it. MESSAGE_DELETED brings 1 on success, 0 for an unknown index.
        /// </summary>
        public bool MAPDeleteMessage(int handle, int index, int indicator, int value)
        {
            if (!IsMapSession(handle))
            {
                return false;
            }
            bool done = false;
            lock (m_phoneLock)
            {
                PhoneMessage msg = ListedMessage(index);
                if (msg != null)
                {
                    if (indicator == 1)
                    {
                        if (value == 1)
                        {
                            m_inbox.Remove(msg);
                            m_listing[index] = null;
                        }
                    }
                    else
                    {
                        msg.Read = (value == 1);
                    }
                    done = true;
                }
            }
            Notify(MAP_MESSAGE_DELETED, done ? 1 : 0, "");
            return true;
        }

        /// <summary>Remembers (1) this device as the last one whose messages were opened.</summary>
        public void MAPSaveConfig(int save)
        {
            if (save == 1)
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "wbtapiM");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "LastMAPDevice.txt"), m_bda.ToString("X12"));
            }
        }

        /// <summary>The stack's shortcut to the device's messages; the stand-in makes none, so there is none to delete.</summary>
        public void MapDeleteLink()
        {
        }

        private bool IsMapSession(int handle)
        {
            return m_fInitialized && handle != -1 && handle == m_mapHandle && m_MapState == BTW_ITEM_STATE.BTW_STATE_CONNECTED;
        }

        private PhoneMessage ListedMessage(int index)
        {
            lock (m_phoneLock)
            {
                return (index >= 0 && index < m_listing.Count) ? m_listing[index] : null;
            }
        }

        private void Notify(int status, int value1, string text)
        {
            int handle = m_mapHandle;
            Post(delegate
            {
                if (m_mapNotifyCallback != null)
                {
                    m_mapNotifyCallback(handle, status, value1, 0, text, m_mapNotifyUserData);
                }
            });
        }

        /// <summary>
        /// Adds the inbox file's lines past those already read; each is
        /// "yyyyMMddTHHmmss[+HHmm] TAB sender TAB name TAB read(0|1) TAB text", '#' starts a comment.
        /// Returns the messages added.
        /// </summary>
        private List<PhoneMessage> ReadNewInboxLines()
        {
            List<PhoneMessage> added = new List<PhoneMessage>();
            if (!File.Exists(InboxFile))
            {
                return added;
            }
            string text;
            using (FileStream fs = new FileStream(InboxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs))
            {
                text = reader.ReadToEnd();
            }
            // A last line without its end of line may still be being written: it is read once complete.
            string[] lines = text.Substring(0, text.LastIndexOf('\n') + 1).Split('\n');
            for (; m_inboxLinesRead < lines.Length - 1; m_inboxLinesRead++)
            {
                string[] fields = lines[m_inboxLinesRead].TrimEnd('\r').Split(new[] { '\t' }, 5);
                if (fields.Length == 5 && !fields[0].StartsWith("#"))
                {
                    PhoneMessage msg = new PhoneMessage { TimeStamp = fields[0], Sender = fields[1], Name = fields[2], Read = fields[3] == "1", Text = fields[4] };
                    m_inbox.Add(msg);
                    added.Add(msg);
                }
            }
            return added;
        }

        private void WatchInbox(bool on)
        {
            if (m_inboxWatcher != null)
            {
                m_inboxWatcher.Dispose();
                m_inboxWatcher = null;
            }
            if (!on || !File.Exists(InboxFile))
            {
                return;
            }
            m_inboxWatcher = new FileSystemWatcher(Path.GetDirectoryName(InboxFile), Path.GetFileName(InboxFile));
            m_inboxWatcher.Changed += delegate { OnInboxChanged(); };
            m_inboxWatcher.EnableRaisingEvents = true;
        }

        /// <summary>Lines appended to the inbox file arrive as new messages, each with its new index.</summary>
        private void OnInboxChanged()
        {
            lock (m_phoneLock)
            {
                List<PhoneMessage> added;
                try
                {
                    added = ReadNewInboxLines();
                }
                catch (IOException)
                {
                    // The writer still holds the file; its next change reads the lines.
                    return;
                }
                foreach (PhoneMessage msg in added)
                {
                    m_listing.Add(msg);
                    if (m_mapNotify)
                    {
                        Notify(MAP_NEW_MESSAGE, m_listing.Count - 1, "");
                    }
                }
            }
        }
    }
}
