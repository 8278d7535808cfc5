using System;
using System.Collections.Generic;

namespace SMSEditor
{
    /// <summary>
    /// The contacts that the new-message panel offers: one entry per sender of the inbox, the
    /// sender's newest message standing for it (its Name and From). The list is rebuilt from the
    /// window's message list on each update, on the callback thread, and the contacts panel
    /// follows it through ContactListChangedEvent. It uses no WPF type and so does not trace
    /// through App.LogTrace.
    /// </summary>
    public static class Contact
    {
        public delegate void ContactListChangedHandler(List<SMSMessage> contactList);
        /// <summary>
        /// Raised on the thread that rebuilt the list, with a new list each time.
        /// </summary>
        public static event ContactListChangedHandler ContactListChangedEvent;

        /// <summary>
        /// The last search text; a list update keeps it, so a search stays applied while new
        /// messages arrive.
        /// </summary>
        private static string m_filter = string.Empty;
        private static readonly object m_lock = new object();

        /// <summary>
        /// Rebuilds the contacts from the messages, keeping the last search text.
        /// </summary>
        public static List<SMSMessage> GetSMSMessagesContacts(List<SMSMessage> smsMessageList)
        {
            return GetAllContactLists(m_filter, smsMessageList);
        }

        /// <summary>
        /// One entry per sender number, from the message with the newest Received, sorted by
        /// name. Only the entries whose name or number contains the filter (any case) are kept;
        /// an empty filter keeps all.
        /// </summary>
        public static List<SMSMessage> GetAllContactLists(string filter, List<SMSMessage> smsMessageList)
        {
            List<SMSMessage> contactList = new List<SMSMessage>();
            lock (m_lock)
            {
                m_filter = (filter ?? string.Empty).Trim();
                Dictionary<string, SMSMessage> senders = new Dictionary<string, SMSMessage>();
                // The helper changes its list on the callback thread, so a copy is walked.
                foreach (SMSMessage smsMessage in smsMessageList.ToArray())
                {
                    SMSMessage known;
                    if (!senders.TryGetValue(smsMessage.From, out known) || known.Received < smsMessage.Received)
                    {
                        senders[smsMessage.From] = smsMessage;
                    }
                }
                foreach (SMSMessage smsMessage in senders.Values)
                {
                    if (smsMessage.Name.IndexOf(m_filter, StringComparison.CurrentCultureIgnoreCase) >= 0
                        || smsMessage.From.IndexOf(m_filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        contactList.Add(smsMessage);
                    }
                }
                contactList.Sort(delegate(SMSMessage contact1, SMSMessage contact2)
                {
                    return string.Compare(contact1.Name, contact2.Name, StringComparison.CurrentCultureIgnoreCase);
                });
            }
            if (ContactListChangedEvent != null)
            {
                ContactListChangedEvent(contactList);
            }
            return contactList;
        }
    }
}
