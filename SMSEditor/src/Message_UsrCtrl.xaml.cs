using System.Windows.Controls;

namespace SMSEditor
{
    /// <summary>
    /// One message in the view panel. DrawMessages fills ContactName, ContactFrom, ContactDate and
    /// ContactMessage and makes them bold for an unread message.
    /// </summary>
    public partial class Message_UsrCtrl : UserControl
    {
        public Message_UsrCtrl()
        {
            this.InitializeComponent();
        }
    }
}
