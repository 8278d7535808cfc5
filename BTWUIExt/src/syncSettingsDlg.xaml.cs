/*
 * Shows the accept flags of the given BTWConfig as check boxes and, on OK, stores the ticked
 * states back and writes them.
 */
using System.Windows;
using wbtapiM;

namespace BTWUIExt
{
    /// <summary>
    /// The PIM sync settings: which kinds of items synchronization accepts. They are saved on OK
    /// only; Cancel leaves them as they were.
    /// </summary>
    public partial class syncSettingsDlg : Window
    {
        private BTWConfig m_btwConfig;

        public syncSettingsDlg(BTWConfig btwConfig)
        {
            InitializeComponent();
            m_btwConfig = btwConfig;
            m_btwConfig.ODS(false, "+syncSettingsDlg.syncSettingsDlg");
            // Reads the stored settings first, so the getters below report them; any nonzero flag
            // ticks its box.
            m_btwConfig.ReadPIMSyncSettings();
            chkContacts.IsChecked = m_btwConfig.GetAcceptBizCards() != 0;
            chkCalendar.IsChecked = m_btwConfig.GetAcceptCalendarItems() != 0;
            chkEmail.IsChecked = m_btwConfig.GetAcceptEmailMessages() != 0;
            chkNotes.IsChecked = m_btwConfig.GetAcceptNotes() != 0;
            m_btwConfig.ODS(false, "-syncSettingsDlg.syncSettingsDlg");
        }

        private void onClickOK(object sender, RoutedEventArgs e)
        {
            m_btwConfig.ODS(false, "+syncSettingsDlg.onClickOK");
            // IsChecked is a nullable bool, so an indeterminate (null) box counts as unticked and
            // stores 0.
            m_btwConfig.SetAcceptBizCards(chkContacts.IsChecked == true ? 1 : 0);
            m_btwConfig.SetAcceptCalendarItems(chkCalendar.IsChecked == true ? 1 : 0);
            m_btwConfig.SetAcceptEmailMessages(chkEmail.IsChecked == true ? 1 : 0);
            m_btwConfig.SetAcceptNotes(chkNotes.IsChecked == true ? 1 : 0);
            // Runs after all four setters, so the write includes every box's state.
            m_btwConfig.WritePIMSyncSettings();
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
            m_btwConfig.ODS(false, "-syncSettingsDlg.onClickOK");
        }
    }
}
