using System;
using System.Collections.Generic;
using SMSEditor;
using Xunit;

namespace SMSEditor.Tests
{
    /// <summary>
    /// The contacts panel of a new message (pick a recipient, search the contacts), as the window
    /// feeds Contact with its message list. Contact keeps the last filter in a static field, so
    /// these tests share one class and run one after another.
    /// </summary>
    public class ContactTests
    {
        private static SMSMessage Message(string name, string from, DateTime received, string itemId)
        {
            return new SMSMessage(name, "text " + itemId, from, "1000", itemId, DateTime.Now.Date.ToString(), false, received.ToString(), string.Empty, "GK");
        }

        private static readonly List<SMSMessage> Inbox = new List<SMSMessage>
        {
            Message("Bob", "+44(770) 090 0123", new DateTime(2026, 12, 3, 7, 0, 0), "2"),
            Message("+1(555) 987 6543", "+1(555) 987 6543", new DateTime(2026, 12, 2, 18, 42, 5), "1"),
            Message("Alice", "+1(555) 123 4567", new DateTime(2026, 12, 1, 9, 15, 0), "0"),
            // An older message of Bob's, under the name his phone gave it then.
            Message("Robert", "+44(770) 090 0123", new DateTime(2026, 11, 30, 8, 0, 0), "3"),
        };

        [Fact]
        public void PickingARecipient_ListsEachSenderOnceByNameWithItsNewestMessage()
        {
            List<SMSMessage> contacts = Contact.GetAllContactLists(string.Empty, Inbox);

            Assert.Equal(new[] { "+1(555) 987 6543", "Alice", "Bob" }, contacts.ConvertAll(c => c.Name));
            Assert.Equal("+44(770) 090 0123", contacts[2].From);
            Assert.Empty(Contact.GetAllContactLists(string.Empty, new List<SMSMessage>()));
        }

        [Fact]
        public void SearchingContacts_MatchesNameOrNumberInAnyCase_AndStaysAppliedWhenMessagesArrive()
        {
            List<SMSMessage> shown = null;
            Contact.ContactListChangedHandler handler = delegate(List<SMSMessage> list) { shown = list; };
            Contact.ContactListChangedEvent += handler;
            try
            {
                Assert.Equal(new[] { "Alice" }, Contact.GetAllContactLists(" aLi ", Inbox).ConvertAll(c => c.Name));
                Assert.Equal(new[] { "Bob" }, Contact.GetAllContactLists("(770)", Inbox).ConvertAll(c => c.Name));
                Assert.Empty(Contact.GetAllContactLists("Robert", Inbox));

                // A list update (a new message from Alice) keeps the search, and the panel gets the result.
                List<SMSMessage> updated = new List<SMSMessage>(Inbox);
                updated.Add(Message("Alice", "+1(555) 123 4567", new DateTime(2026, 12, 4, 10, 0, 0), "4"));
                Contact.GetAllContactLists("alice", Inbox);
                List<SMSMessage> contacts = Contact.GetSMSMessagesContacts(updated);

                Assert.Same(contacts, shown);
                Assert.Equal("4", Assert.Single(contacts).ItemId);
            }
            finally
            {
                Contact.ContactListChangedEvent -= handler;
                Contact.GetAllContactLists(string.Empty, Inbox);
            }
        }
    }
}
