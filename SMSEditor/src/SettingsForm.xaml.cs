using System.Windows;
using System.Windows.Input;

namespace SMSEditor
{
    /// <summary>
    /// The settings in a dialog of their own, for SettingsScreenView other than inside the main
    /// window. ShowDialog returns true once the settings are saved, and the window then applies
    /// them; Cancel (or Esc) returns false.
    /// </summary>
    public partial class SettingsForm : Window
    {
        public SettingsForm(Window owner, WindowStyle windowStyle)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.WindowStyle = windowStyle;
        }

        private void SettingsOKButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+SettingsForm.SettingsOKButton_Click", false);
            this.DialogResult = SettingsUsrCtrl.SaveSettingsData();
            App.LogTrace(false, "-SettingsForm.SettingsOKButton_Click", false);
        }

        /// <summary>
        /// Without a border the dialog has no title bar, so it is dragged by its body.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
