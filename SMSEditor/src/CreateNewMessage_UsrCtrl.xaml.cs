using System.Windows;
using System.Windows.Controls;

namespace SMSEditor
{
    /// <summary>
    /// The new message's recipient and body boxes and the To button that opens the contacts.
    /// The window wires the To button and the body's TextChanged, sizes the body, and sends.
    /// Both boxes show a placeholder in italics while empty; the window's validation takes the
    /// italic placeholder text as no input.
    /// </summary>
    public partial class CreateNewMessage_UsrCtrl : UserControl
    {
        public string stringCreateNewMessageTo = App.GetResourceString("Create_Message_To");
        public string stringCreateNewMessageBody = App.GetResourceString("Create_Message_Body");

        /// <summary>
        /// The window passes itself; everything it needs from this control it reads from the
        /// named boxes, so the owner is not kept.
        /// </summary>
        public CreateNewMessage_UsrCtrl(BTW_SMS_Inbox owner)
        {
            this.InitializeComponent();
            PlaceholderTextBox_LostFocus(CreateNewMessageToTextBox, null);
            PlaceholderTextBox_LostFocus(CreateNewMessageBodyTextBox, null);
        }

        private string Placeholder(TextBox textBox)
        {
            return textBox == CreateNewMessageToTextBox ? stringCreateNewMessageTo : stringCreateNewMessageBody;
        }

        private void PlaceholderTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == Placeholder(textBox) && textBox.FontStyle == FontStyles.Italic)
            {
                textBox.Text = string.Empty;
            }
            textBox.FontStyle = FontStyles.Normal;
        }

        private void PlaceholderTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text.Length <= 0)
            {
                textBox.FontStyle = FontStyles.Italic;
                textBox.Text = Placeholder(textBox);
            }
        }

        /// <summary>
        /// Text put in from outside (the contact picked in the contacts panel) is real input, so
        /// it loses the placeholder's italics.
        /// </summary>
        private void PlaceholderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text != Placeholder(textBox))
            {
                textBox.FontStyle = FontStyles.Normal;
            }
        }
    }
}
