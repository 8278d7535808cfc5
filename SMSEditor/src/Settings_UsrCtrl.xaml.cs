using System.Windows.Controls;

namespace SMSEditor
{
    /// <summary>
    /// Edits the options of AppSettings, inside the main window or in SettingsForm. The boxes show
    /// the current values; SaveSettingsData stores them, and the window then applies them with
    /// InitSettings(true). ContactsScreenView is not offered: the contacts open only inside the
    /// main window.
    /// </summary>
    public partial class Settings_UsrCtrl : UserControl
    {
        public Settings_UsrCtrl()
        {
            this.InitializeComponent();
            EnableAnimationCheckBox.IsChecked = AppSettings.EnableAnimation;
            EnableListViewItemToolTipCheckBox.IsChecked = AppSettings.EnableListViewItemToolTip;
            EnableLargeImageToolTipCheckBox.IsChecked = AppSettings.EnableLargeImageToolTip;
            EnableNormalToolTipCheckBox.IsChecked = AppSettings.EnableNormalToolTip;
            EnablePreserveSettingsCheckBox.IsChecked = AppSettings.EnablePreserveSettings;
            // The window compares the view with these localized texts.
            SettingsScreenViewComboBox.ItemsSource = new string[] {
                App.GetResourceString("Window_Inside_Main"),
                App.GetResourceString("Window_Default"),
                App.GetResourceString("Window_None") };
            SettingsScreenViewComboBox.SelectedItem = AppSettings.SettingsScreenView;
        }

        public bool SaveSettingsData()
        {
            App.LogTrace(false, "+Settings_UsrCtrl.SaveSettingsData", false);
            AppSettings.EnableAnimation = EnableAnimationCheckBox.IsChecked == true;
            AppSettings.EnableListViewItemToolTip = EnableListViewItemToolTipCheckBox.IsChecked == true;
            AppSettings.EnableLargeImageToolTip = EnableLargeImageToolTipCheckBox.IsChecked == true;
            AppSettings.EnableNormalToolTip = EnableNormalToolTipCheckBox.IsChecked == true;
            AppSettings.EnablePreserveSettings = EnablePreserveSettingsCheckBox.IsChecked == true;
            if (SettingsScreenViewComboBox.SelectedItem != null)
            {
                AppSettings.SettingsScreenView = (string)SettingsScreenViewComboBox.SelectedItem;
            }
            App.LogTrace(false, "-Settings_UsrCtrl.SaveSettingsData", false);
            return true;
        }
    }
}
