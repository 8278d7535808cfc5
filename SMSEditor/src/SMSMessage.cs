using System;

namespace SMSEditor
{
    /// <summary>
    /// One inbox message, as BTW_SMS_EventHelper builds it from a read callback. The inbox list
    /// binds to Name, Received and Body, styles rows on Read, and sorts on the property names.
    /// </summary>
    public class SMSMessage
    {
        public string Name { get; private set; }
        public string Body { get; private set; }
        public string From { get; private set; }
        public string ParentId { get; private set; }
        /// <summary>
        /// The phone's index of the message as text; delete and mark-read send it back through
        /// Convert.ToInt32.
        /// </summary>
        public string ItemId { get; private set; }
        public string LastModified { get; private set; }
        /// <summary>
        /// Settable, because viewing a message marks it read before the list is refreshed.
        /// </summary>
        public bool Read { get; set; }
        /// <summary>
        /// A date, not text, so the Received column sorts by time. The helper hands it over as
        /// the current culture's text of the parsed time stamp.
        /// </summary>
        public DateTime Received { get; private set; }
        public string To { get; private set; }

        /// <summary>
        /// Received is converted as the helper's own sort converts it. The last argument (the
        /// helper passes "GK") is read by nobody, so it is not kept.
        /// </summary>
        public SMSMessage(string name, string body, string from, string parentId, string itemId,
            string lastModified, bool read, string received, string to, string owner)
        {
            Name = name;
            Body = body;
            From = from;
            ParentId = parentId;
            ItemId = itemId;
            LastModified = lastModified;
            Read = read;
            Received = Convert.ToDateTime(received);
            To = to;
        }
    }
}
