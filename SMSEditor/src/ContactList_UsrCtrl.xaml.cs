using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SMSEditor
{
    /// <summary>
    /// The contacts panel's list: it shows the list that Contact last built (the inbox's senders,
    /// filtered by the contacts search), and Done takes the number of the selected one.
    /// </summary>
    public partial class ContactList_UsrCtrl : UserControl
    {
        private delegate void VoidDelegate();

        public ContactList_UsrCtrl()
        {
            this.InitializeComponent();
            // The window keeps this control for its whole life, so the static event holding it
            // costs nothing.
            Contact.ContactListChangedEvent += new Contact.ContactListChangedHandler(Contact_ContactListChangedEvent);
        }

        public List<SMSMessage> SelectedContacts
        {
            get
            {
                List<SMSMessage> selected = new List<SMSMessage>();
                foreach (SMSMessage contact in ContactsListView.SelectedItems)
                {
                    selected.Add(contact);
                }
                return selected;
            }
        }

        /// <summary>
        /// The list is rebuilt on the helper's callback thread as well; BeginInvoke does not hold
        /// that thread while the UI is busy.
        /// </summary>
        private void Contact_ContactListChangedEvent(List<SMSMessage> contactList)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                App.LogTrace(false, "+ContactList_UsrCtrl.Contact_ContactListChangedEvent", false);
                ContactsListView.ItemsSource = contactList;
                App.LogTrace(false, "-ContactList_UsrCtrl.Contact_ContactListChangedEvent", false);
            }));
        }
    }
}
