using System.Collections;
using System.Windows;
using wbtapiM;

namespace BTWUIExt
{
    /// <summary>
    /// The synchronization session: the user picks the kinds of items (those that the sync
    /// settings accept are ticked) and onSync sends the computer's items of those kinds to the
    /// device. The test path shows it modeless and calls onSync directly.
    /// </summary>
    public partial class syncSessionConfig : Window
    {
        private BTWConfig m_btwConfig;

        public syncSessionConfig(BTWConfig btwConfig)
        {
            InitializeComponent();
            m_btwConfig = btwConfig;
            m_btwConfig.ODS(false, "+syncSessionConfig.syncSessionConfig");
            Title = App.GetString(App.BTWUIExtResourceIDS.stringSync);
            btnSync.Content = App.GetString(App.BTWUIExtResourceIDS.stringSync);
            txtDevice.Text = m_btwConfig.getDeviceName();
            m_btwConfig.ReadPIMSyncSettings();
            chkContacts.IsChecked = m_btwConfig.GetAcceptBizCards() != 0;
            chkCalendar.IsChecked = m_btwConfig.GetAcceptCalendarItems() != 0;
            chkEmail.IsChecked = m_btwConfig.GetAcceptEmailMessages() != 0;
            chkNotes.IsChecked = m_btwConfig.GetAcceptNotes() != 0;
            m_btwConfig.ODS(false, "-syncSessionConfig.syncSessionConfig");
        }

        private void onClickSync(object sender, RoutedEventArgs e)
        {
            onSync(chkContacts.IsChecked == true, chkCalendar.IsChecked == true,
                   chkEmail.IsChecked == true, chkNotes.IsChecked == true);
        }

        /// <summary>
        /// Sends the stored items of the chosen kinds to the device in one transfer, as a drop of
        /// their files would. With nothing to send it says so and sends nothing.
        /// </summary>
        public void onSync(bool contacts, bool calendar, bool email, bool notes)
        {
            m_btwConfig.ODS(false, "+syncSessionConfig.onSync");
            string sFileNames = "";
            if (contacts)
            {
                sFileNames += QuotedNames(m_btwConfig.m_PhoneStorePIMs);
            }
            if (calendar)
            {
                sFileNames += QuotedNames(m_btwConfig.m_CalendarStorePIMs);
            }
            if (email)
            {
                sFileNames += QuotedNames(m_btwConfig.m_MessageStorePIMs);
            }
            if (notes)
            {
                sFileNames += QuotedNames(m_btwConfig.m_NotesStorePIMs);
            }
            if (sFileNames.Length == 0)
            {
                txtStatus.Text = App.GetString(App.BTWUIExtResourceIDS.stringNoPIMSEnabled);
            }
            else
            {
                m_btwConfig.SendFileToDevice(sFileNames);
                txtStatus.Text = "The items are being sent to " + m_btwConfig.getDeviceName() + ".";
                btnSync.IsEnabled = false;
            }
            m_btwConfig.ODS(false, "-syncSessionConfig.onSync");
        }

        /// <summary>The files, each quoted and followed by a space, as SendFileToDevice takes them; the window's send and restore links use it too.</summary>
        internal static string QuotedNames(IEnumerable store)
        {
            string sFileNames = "";
            foreach (object file in store)
            {
                sFileNames += "\"" + file + "\" ";
            }
            return sFileNames;
        }
    }
}
