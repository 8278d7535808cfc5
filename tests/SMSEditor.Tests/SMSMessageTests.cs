using System;
using SMSEditor;
using Xunit;

namespace SMSEditor.Tests
{
    /// <summary>
    /// The message that the helper builds from a read callback, as the inbox list shows, sorts and
    /// searches it.
    /// </summary>
    public class SMSMessageTests
    {
        [Fact]
        public void DownloadedMessage_KeepsTheHelpersTimeStampAsADate()
        {
            // The helper passes the parsed time stamp as the current culture's text.
            DateTime stamp = new DateTime(2026, 12, 3, 7, 0, 0);
            SMSMessage message = new SMSMessage("Bob", "Running late", "+44(770) 090 0123", "1000", "2",
                DateTime.Now.Date.ToString(), false, stamp.ToString(), string.Empty, "GK");

            Assert.Equal(stamp, message.Received);
            Assert.Equal(2, Convert.ToInt32(message.ItemId));
            Assert.False(message.Read);
        }

        [Fact]
        public void MessageWithoutTextOrReadableStamp_CanStillBeSearchedAndSorted()
        {
            DateTime before = DateTime.Now;
            SMSMessage message = new SMSMessage(null, null, "+1(555) 123 4567", null, "0", null, true, "not a date", null, "GK");

            // The search calls Contains on every text, so none is null.
            Assert.All(new[] { message.Name, message.Body, message.ParentId, message.LastModified, message.To }, Assert.Empty);
            Assert.InRange(message.Received, before, DateTime.Now);
        }
    }
}
