/*
 * A WPF window that shows the SMS messages of a connected phone and stacks five panels in one
 * window: inbox, view-and-reply, create, contacts and settings. ShowGrid switches between the
 * panels, either with storyboards or by setting Visibility. Static events from BTW_SMS_EventHelper
 * and App push message lists, connection state, battery, signal and carrier values, and the
 * handlers route control updates through Dispatcher.Invoke. listSMSMessage is the shared message
 * list: the list-update handler replaces it, the ListView binds to it, search filters it, and
 * button enablement reads its count together with whether the disconnected image is showing. Sends
 * and deletes go through a modal NotificationWindow that gets a command type and an object array
 * of arguments. Closing runs SafeClose and Window_Closing, and a registered broadcast window
 * message starts a connect when its address matches the local device address.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Interop;
using System.ComponentModel;
using Microsoft.Win32;

namespace SMSEditor
{
    /// <summary>
    /// Interaction logic for BTW_SMS_Inbox.xaml
    /// </summary>
    public partial class BTW_SMS_Inbox : Window
    {
        // Window messages
        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// The wParam value of WM_POWERBROADCAST that WndProc treats as the suspend notice. That
        /// path only records and logs SuspendTime. The shutdown on suspend happens in
        /// SystemEvents_PowerModeChanged.
        /// </summary>
        private const int PBT_APMSUSPEND = 4;
        
        // Data
        private int iMessageMaxLength = 160;
        /// <summary>
        /// Placeholder prompt for the reply box, shown in italic. Every check compares both the
        /// text and the Italic style. A reply the user typed that happens to equal the prompt is in
        /// Normal style, so it is not treated as empty.
        /// </summary>
        private string stringViewAndReplyMessageReply = App.GetResourceString("Reply_Message");
        private Random rd = new Random();
        /// <summary>
        /// Read once, when the field is initialised. ShowGrid chooses between storyboards and plain
        /// Visibility changes on this flag. InitSettings does not read it again, so a changed
        /// animation setting takes effect only for a new window.
        /// </summary>
        private bool IsAnimationEnabled = AppSettings.EnableAnimation;
        /// <summary>
        /// These four flags start true and IsInboxMessageGridVisible starts false. As a result, the
        /// first animated ShowGrid(Inbox) runs the hide storyboard of every other panel and the
        /// show storyboard of the inbox. Only the animated path updates the flags.
        /// </summary>
        private bool IsSettingsGridVisible = true;
        private bool IsContactsGridVisible = true;
        private bool IsViewAndReplyMessageGridVisible = true;
        private bool IsCreateNewMessageGridVisible = true;
        /// <summary>
        /// The message list that is bound to the inbox ListView.
        /// BTW_SMS_EventHelper_SMSUpdatedMessageListEvent replaces the reference with the list the
        /// event carries. Search filters it into a separate list, and its Count decides which
        /// buttons are enabled.
        /// </summary>
        public  List<SMSMessage> listSMSMessage = new List<SMSMessage>();
        /// <summary>
        /// Static, so every window instance shares it. GetAppConfig sets it from
        /// AppSettings.InsertOutlookContacts.
        /// </summary>
        public static Boolean IsOutlookContactsIncluded = false;

        /// <summary>
        /// Resource key of the current background brush. The theme menu and SetWindowBackground
        /// write it, and SetAppConfig stores it. It is static, so the last value written by any
        /// instance is the one saved.
        /// </summary>
        public static string sWindowBackground = "BTWBlackSolidBrush";
        /// <summary>
        /// Minute timer for the clock. Window_Loaded creates it and Window_Closing stops it.
        /// </summary>
        protected DispatcherTimer Timer;
        /// <summary>
        /// SetSortMessageOrder sets this flag. A header click and the next list refresh clear it.
        /// While it is true, InvokeInitInboxMessageGrid reapplies the sort of lastGridViewColumn,
        /// and SetGridViewMessageColumnHeaderWidth reserves the wider scroll-bar allowance.
        /// </summary>
        private Boolean IsGridViewAtStart = false;
        /// <summary>
        /// True while the ListView shows search results. List updates then replace listSMSMessage
        /// but do not rebind the view, so the results stay until the back button rebinds the full
        /// list.
        /// </summary>
        private Boolean IsInboxSearchClicked = false;
        /// <summary>
        /// Sort state shared by the header click, SetSortMessageOrder, the list refresh and
        /// SetAppConfig. lastHeaderClicked comes from a user click. lastGridViewColumn comes from a
        /// restored or default sort, and the first header click clears it.
        /// </summary>
        private GridViewColumnHeader lastHeaderClicked = null;
        private ListSortDirection lastDirection;
        private GridViewColumn lastGridViewColumn = null;
        /// <summary>
        /// The width of the "To" button is captured on the first resize of the create panel. Later
        /// resizes cap the button's MaxWidth against that captured width.
        /// </summary>
        private Boolean IsDefaultCreateNewMessageToButtonWidth = true;
        private double DefaultCreateNewMessageToButtonWidth = 0.0f;
        /// <summary>
        /// The panel that is currently shown. Window_SizeChanged passes it back to ShowGrid so the
        /// widths reflow without changing panels.
        /// </summary>
        private FormType mFormType = FormType.Inbox;
        private Boolean IsInboxMessageGridVisible = false;
        /// <summary>
        /// Only read by SetFocusInboxMessageStackPanelChildren.
        /// </summary>
        private int iSMSMessage = 0;
        /// <summary>
        /// Set by the preview mouse-down on a list item, before the context menu opens. The View,
        /// Read and Delete menu handlers and ContextMenu_Opened act on this message, not on the
        /// ListView selection.
        /// </summary>
        private SMSMessage SelectedItemForContextMenu = null;
        /// <summary>
        /// Message id returned by RegisterWindowMessage in Window_Loaded. WndProc compares incoming
        /// messages with it. It stays 0 when registration fails.
        /// </summary>
        public int broadcast_connect_msg = 0;

        /// <summary>
        /// Only recorded and logged by WndProc.
        /// </summary>
        private DateTime SuspendTime;
        /// <summary>
        /// Step counter for timer_Tick. It cycles 0 to 5 and is passed to the battery handler as
        /// the level.
        /// </summary>
        private int iBatteryIconStep = 0;
        /// <summary>
        /// Dispatcher.Invoke takes a Delegate, and a lambda has no type of its own, so each lambda
        /// is cast to this parameterless delegate.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// The hover brushes are the foreground and background under the pointer; the normal
        /// brushes restore them when the pointer leaves.
        /// </summary>
        private SolidColorBrush hoverForegroundBrush = new SolidColorBrush(Color.FromRgb(0, 0, 255));
        private SolidColorBrush normalForegroundBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        private SolidColorBrush normalBackgroundBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private SolidColorBrush hoverBackgroundBrush = new SolidColorBrush(Color.FromRgb(233, 236, 250));

        /// <summary>
        /// Panel ids used by ShowGrid and mFormType. The FormType constructor and SetFormToOpen
        /// handle only Inbox, ViewAndReply and Create, and send any other value to the inbox.
        /// </summary>
        public enum FormType
        {
            Inbox = 0,
            ViewAndReply = 1,
            Create = 2,
            Contacts = 3,
            Settings = 4,
        }

        /// <summary>
        /// Captures the system UnhandledException event, and logs the
        /// exception information.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception that was unhandled.
            Exception ex = (Exception)e.ExceptionObject;

            // Log information about the exception.
            App.LogTrace(true, "+BTW_SMS_Inbox.CurrentDomain_UnhandledException*******\n ex.Message \n " + ex.Message + "*******\n ex.StackTrace \n" + ex.StackTrace, true);

            // Only exceptions whose stack trace contains this callback name lead to a shutdown
            // here. The window disconnects through SafeClose, then Environment.Exit ends the
            // process with code 0 without the normal window close. Other exceptions are only
            // logged.
            if (ex.StackTrace.Contains("LapStateChangeCallback"))
            {
                App.LogTrace(true, "LapStateChangeCallback", true);
                SafeClose();

                System.Environment.Exit(0);

            }
        }
        /// <summary>

        /// Initial load group for this form
        /// </summary>
        private void InitLoad()
        {
            // Runs from the constructor on the UI thread, so the Invoke below completes before the
            // constructor continues. InitSettings, which loads the saved config and contacts, runs
            // before App.AppInit.
            App.LogTrace(false, "+BTW_SMS_Inbox.InitLoad", false);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                InitSettings(true);
                App.AppInit();
            }));
            App.LogTrace(false, "-BTW_SMS_Inbox.InitLoad", false);
        }

        /// <summary>
        /// Get all settings values after init
        /// </summary>
        private void InitSettings(Boolean IsAppConfigRequired)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InitSettings", false);
            // Every shown caller passes true. The saved window position, size, column widths, sort
            // and background are then reapplied from AppSettings before contacts and tooltips.
            if (IsAppConfigRequired)
            {
                GetAppConfig();
            }

            // Both branches make the same call, so the contact load does not depend on
            // ContactsScreenView. An empty string is the filter, whereas
            // ContactsSearchButton_Click passes the search text.
            switch (AppSettings.ContactsScreenView)
            {
                case "Window_Inside_Main":
                    Contact.GetAllContactLists(string.Empty, listSMSMessage);
                    break;

                default:
                    Contact.GetAllContactLists(string.Empty, listSMSMessage);
                    break;
            }

            InitTimer(false);

            // The setter is added to the ListView's ItemContainerStyle so that every row gets the
            // tooltip resource. A Style that is already in use is sealed and throws on
            // Setters.Add, as does a missing resource. The empty catch then leaves the rows
            // without tooltips and carries on.
            if (AppSettings.EnableListViewItemToolTip)
            {
                try
                {
                    Setter s = new Setter();
                    s.Property = ListView.ToolTipProperty;
                    s.Value = (ToolTip)InboxMessageScrollViewer.FindResource("BTWInboxMessageViewToolTip");
                    InboxMessageScrollViewer.ItemContainerStyle.Setters.Add(s);
                }
                catch
                { }
            }

            // One ToolTip instance is shared by all the buttons below. EnableNormalToolTip picks
            // the "Normal" variant of each style. A missing style key makes FindResource throw out
            // of InitSettings.
            if (AppSettings.EnableLargeImageToolTip)
            {

                ToolTip buttonToolTip = new ToolTip();
                if (AppSettings.EnableNormalToolTip)
                {
                    buttonToolTip.Style = (Style)FindResource("BTWNormalButtonToolTipStyle");
                }
                else
                {
                    buttonToolTip.Style = (Style)FindResource("BTWButtonToolTipStyle");
                }

                InboxMessageViewButton.ToolTip = buttonToolTip;
                InboxMessageDeleteButton.ToolTip = buttonToolTip;
                InboxMessageCreateButton.ToolTip = buttonToolTip;
                InboxSearchMessageBackButton.ToolTip = buttonToolTip;

                ViewAndReplyMessageReplyButton.ToolTip = buttonToolTip;
                ViewAndReplyMessageBackButton.ToolTip = buttonToolTip;
                ViewAndReplyMessageClearButton.ToolTip = buttonToolTip;

                CreateNewMessageBackInboxButton.ToolTip = buttonToolTip;
                CreateNewMessageClearButton.ToolTip = buttonToolTip;
                CreateNewMessageSendButton.ToolTip = buttonToolTip;

                InboxMessageThemeChangeButton.ToolTip = buttonToolTip;
                InboxMessageMinimizeButton.ToolTip = buttonToolTip;
                InboxMessageMaximizeButton.ToolTip = buttonToolTip;
                InboxMessageExitButton.ToolTip = buttonToolTip;

                // The settings and contacts buttons are assigned inside their own try. An
                // exception skips the remaining assignments in this block only, and the status-bar
                // image tooltips below are still set.
                try
                {
                    SettingApplyButton.ToolTip = buttonToolTip;
                    SettingCloseButton.ToolTip = buttonToolTip;
                    ContactsCloseButton.ToolTip = buttonToolTip;
                    ContactsDoneButton.ToolTip = buttonToolTip;
                }
                catch
                { }

                // The status-bar images get a second ToolTip with image-capable styles. The
                // non-large branch uses the "WithoutImage" styles instead.
                ToolTip imageToolTip = new ToolTip();
                if (AppSettings.EnableNormalToolTip)
                {
                    imageToolTip.Style = (Style)FindResource("BTWNormalToolTipStyle");
                }
                else
                {
                    imageToolTip.Style = (Style)FindResource("BTWToolTipStyle");
                }
                StatusBarItemBlueConnectedImage.ToolTip = imageToolTip;
                StatusBarItemBlueDisconnectedImage.ToolTip = imageToolTip;
                BatteryLevelImage.ToolTip = imageToolTip;
            }
            else
            {
                ToolTip buttonToolTip = new ToolTip();
                if (AppSettings.EnableNormalToolTip)
                {
                    buttonToolTip.Style = (Style)FindResource("BTWNormalToolTipStyle");
                }
                else
                {
                    buttonToolTip.Style = (Style)FindResource("BTWToolTipStyle");
                }

                InboxMessageViewButton.ToolTip = buttonToolTip;
                InboxMessageDeleteButton.ToolTip = buttonToolTip;
                InboxMessageCreateButton.ToolTip = buttonToolTip;
                InboxSearchMessageBackButton.ToolTip = buttonToolTip;

                ViewAndReplyMessageReplyButton.ToolTip = buttonToolTip;
                ViewAndReplyMessageBackButton.ToolTip = buttonToolTip;
                ViewAndReplyMessageClearButton.ToolTip = buttonToolTip;

                CreateNewMessageBackInboxButton.ToolTip = buttonToolTip;
                CreateNewMessageClearButton.ToolTip = buttonToolTip;
                CreateNewMessageSendButton.ToolTip = buttonToolTip;

                InboxMessageThemeChangeButton.ToolTip = buttonToolTip;
                InboxMessageMinimizeButton.ToolTip = buttonToolTip;
                InboxMessageExitButton.ToolTip = buttonToolTip;

                try
                {
                    SettingApplyButton.ToolTip = buttonToolTip;
                    SettingCloseButton.ToolTip = buttonToolTip;
                    ContactsCloseButton.ToolTip = buttonToolTip;
                    ContactsDoneButton.ToolTip = buttonToolTip;
                }
                catch
                { }

                ToolTip imageToolTip = new ToolTip();
                if (AppSettings.EnableNormalToolTip)
                {
                    imageToolTip.Style = (Style)FindResource("BTWNormalWithoutImageToolTipStyle");
                }
                else
                {
                    imageToolTip.Style = (Style)FindResource("BTWWithoutImageToolTipStyle");
                }
                StatusBarItemBlueConnectedImage.ToolTip = imageToolTip;
                StatusBarItemBlueDisconnectedImage.ToolTip = imageToolTip;
                BatteryLevelImage.ToolTip = imageToolTip;
            }

            // The offline state is read from the UI rather than kept in a field: the disconnected
            // Bluetooth image being Visible means offline. The same expression is used after each
            // list refresh and on each change of the image's visibility.
            EnableDisableButtonsBasedOnItemCount(this.listSMSMessage.Count, StatusBarItemBlueDisconnectedImage.Visibility.Equals(System.Windows.Visibility.Visible) ? true : false);

            App.LogTrace(false, "-BTW_SMS_Inbox.InitSettings", false);
        }

        /// <summary>
        /// Button rules. With messages, View and the navigation, clear and send buttons are
        /// enabled, while Delete, Create and Reply are enabled only when online. With no messages,
        /// View, Delete, Reply, search-back and the view-reply buttons are disabled, and the four
        /// create-panel buttons are enabled only when online. Example: count 0 and online gives
        /// Create and Send enabled with View disabled; count 3 and offline gives View and Send
        /// enabled with Create disabled.
        /// </summary>
        private void EnableDisableButtonsBasedOnItemCount(int count, Boolean isOffline)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.EnableDisableButtonsBasedOnItemCount", false);
            Boolean IsEnabled = false;
            if (count > 0)
            {
                IsEnabled = true;
                this.InboxMessageViewButton.IsEnabled = IsEnabled;

                if (isOffline)
                {
                    this.InboxMessageDeleteButton.IsEnabled = !IsEnabled;
                    this.InboxMessageCreateButton.IsEnabled = !IsEnabled;
                    this.ViewAndReplyMessageReplyButton.IsEnabled = !IsEnabled;
                }
                else
                {
                    this.InboxMessageDeleteButton.IsEnabled = IsEnabled;
                    this.InboxMessageCreateButton.IsEnabled = IsEnabled;
                    this.ViewAndReplyMessageReplyButton.IsEnabled = IsEnabled;
                }

                this.InboxSearchMessageBackButton.IsEnabled = IsEnabled;
                this.ViewAndReplyMessageBackButton.IsEnabled = IsEnabled;
                this.ViewAndReplyMessageClearButton.IsEnabled = IsEnabled;
                this.CreateNewMessageBackInboxButton.IsEnabled = IsEnabled;
                this.CreateNewMessageClearButton.IsEnabled = IsEnabled;
                this.CreateNewMessageSendButton.IsEnabled = IsEnabled;
            }
            else
            {
                if (isOffline)
                {
                    InboxMessageCreateButton.IsEnabled = IsEnabled;
                    CreateNewMessageBackInboxButton.IsEnabled = IsEnabled;
                    CreateNewMessageClearButton.IsEnabled = IsEnabled;
                    CreateNewMessageSendButton.IsEnabled = IsEnabled;
                }
                else
                {
                    InboxMessageCreateButton.IsEnabled = !IsEnabled;
                    CreateNewMessageBackInboxButton.IsEnabled = !IsEnabled;
                    CreateNewMessageClearButton.IsEnabled = !IsEnabled;
                    CreateNewMessageSendButton.IsEnabled = !IsEnabled;
                }

                InboxMessageViewButton.IsEnabled = IsEnabled;
                InboxMessageDeleteButton.IsEnabled = IsEnabled;
                ViewAndReplyMessageReplyButton.IsEnabled = IsEnabled;
                InboxSearchMessageBackButton.IsEnabled = IsEnabled;
                ViewAndReplyMessageBackButton.IsEnabled = IsEnabled;
                ViewAndReplyMessageClearButton.IsEnabled = IsEnabled;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.EnableDisableButtonsBasedOnItemCount", false);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BTW_SMS_Inbox()
        {
            // Without a loaded config, the constructor returns before InitializeComponent, so the
            // window gets no content, no event subscriptions and no handlers.
            if (App.m_btwConfig == null)
                return;

            // Flow direction is set before anything is drawn.
            App.SetFlowDirection(this);

            App.LogTrace(false, "+BTW_SMS_Inbox.BTW_SMS_Inbox", false);
            // These are static events, so they keep this window referenced while subscribed.
            // RemoveEvents takes them off, except the status-bar and progress-bar handlers: the
            // event helper raises those two without a null check.
            BTW_SMS_EventHelper.SMSUpdatedMessageListEvent += new BTW_SMS_EventHelper.SMSUpdatedMessageListCallbackHandler(BTW_SMS_EventHelper_SMSUpdatedMessageListEvent);
            App.MAPStateCallBackEvent += new App.MAPStateCallBackHandler(App_MAPStateCallBackEvent);
            BTW_SMS_EventHelper.SMSStatusBarStatusEvent += new BTW_SMS_EventHelper.SMSStatusBarStatusHandler(BTW_SMS_EventHelper_SMSStatusBarStatusEvent);
            BTW_SMS_EventHelper.SMSProgressBarEvent += new BTW_SMS_EventHelper.SMSProgressBarHandler(BTW_SMS_EventHelper_SMSProgressBarEvent);
            App.APPSMSStatusBarStatusEvent += new App.APPSMSStatusBarStatusHandler(App_APPSMSStatusBarStatusEvent);
            BTW_SMS_EventHelper.SMSBatteryEvent += new BTW_SMS_EventHelper.SMSBatteryHandler(BTW_SMS_EventHelper_SMSBatteryEvent);
            BTW_SMS_EventHelper.SMSCarrierNameEvent += new BTW_SMS_EventHelper.SMSCarrierNameHandler(BTW_SMS_EventHelper_SMSCarrierNameEvent);
            BTW_SMS_EventHelper.SMSPhoneSignalStrengthEvent += new BTW_SMS_EventHelper.SMSPhoneSignalStrengthHandler(BTW_SMS_EventHelper_SMSPhoneSignalStrengthEvent);

            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Must come before Init, because Init and everything after it reach named XAML
            // controls.
            InitializeComponent();

            // Init builds the panels and wires the control handlers. InitLoad then applies the
            // saved settings, loads contacts and runs App.AppInit. Settings are therefore applied
            // after the first ShowInboxMessageGrid in Init.
            Init();
            InitLoad();
            App.LogTrace(false, "-BTW_SMS_Inbox.BTW_SMS_Inbox", false);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="formType">FormType enum values</param>
        public BTW_SMS_Inbox(FormType formType)
            : this()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.BTW_SMS_Inbox - FormType" + formType.ToString(), false);
            // Runs after the parameterless constructor has built and initialised the window, and
            // picks the first panel. Contacts and Settings fall through to the inbox, the same
            // mapping as SetFormToOpen.
            switch (formType)
            {
                case FormType.Inbox:
                    ShowInboxMessageGrid();
                    break;
                case FormType.ViewAndReply:
                    ShowViewAndReplyMessageGrid();
                    break;
                case FormType.Create:
                    ShowCreateNewMessageGrid();
                    break;
                default:
                    ShowInboxMessageGrid();
                    break;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.BTW_SMS_Inbox - FormType" + formType.ToString(), false);
        }

        /// <summary>
        /// Only a true argument wires timer_Tick to the shared AppSettings.timer and starts it with
        /// a one-second interval. Each true call adds another Tick subscription.
        /// </summary>
        private void InitTimer(Boolean start)
        {
            if (start)
            {
                AppSettings.timer.Tick += new EventHandler(timer_Tick);
                AppSettings.timer.Interval = new TimeSpan(0, 0, 1);
                AppSettings.timer.Start();
            }
        }

        /// <summary>
        /// Each tick passes the current step as a battery level and advances the step, so the
        /// battery icon walks through its six images once per second. Example: step 3 shows the
        /// Battery_4 image and the next tick uses step 4. After step 5 the cycle returns to 0.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (iBatteryIconStep == 0)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 1;
            }
            else if (iBatteryIconStep == 1)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 2;
            }
            else if (iBatteryIconStep == 2)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 3;
            }
            else if (iBatteryIconStep == 3)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 4;
            }
            else if (iBatteryIconStep == 4)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 5;
            }
            else if (iBatteryIconStep == 5)
            {
                BTW_SMS_EventHelper_SMSBatteryEvent(iBatteryIconStep);
                iBatteryIconStep = 0;
            }
        }

        /// <summary>
        /// Callbacks may arrive on a non-UI thread. Invoke blocks the raising thread until the
        /// control update has run on the dispatcher. The same pattern is used for signal strength
        /// and battery.
        /// </summary>
        private void BTW_SMS_EventHelper_SMSCarrierNameEvent(string carrierName)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                SetCarrierName(carrierName);
            }));
        }

        private void BTW_SMS_EventHelper_SMSPhoneSignalStrengthEvent(int value)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                SetPhoneSignalStrength(value);
            }));
        }

        private void BTW_SMS_EventHelper_SMSBatteryEvent(int value)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {

                SetBatteryLevel(value);
            }));
        }

        /// <summary>
        /// Reads App.m_DeviceName rather than its argument. Init passes string.Empty. When the name
        /// is empty, the title keeps its XAML value. Otherwise the window title and the title text
        /// both become the "SMS_Editor" resource, " - " and the name.
        /// </summary>
        private void SetDeviceName(string DeviceName)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetDeviceName", false);
            if (!string.IsNullOrEmpty(App.m_DeviceName))
            {
                App.LogTrace(false, "DeviceName = " + App.m_DeviceName, true);
                this.Title = SMSTitle.Text = App.GetResourceString("SMS_Editor") + " - " + App.m_DeviceName;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetDeviceName", false);
        }

        /// <summary>
        /// Null and empty both clear the carrier text, so a previous name does not stay on screen.
        /// </summary>
        private void SetCarrierName(string carrierName)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetCarrierName", false);
            if (!string.IsNullOrEmpty(carrierName))
            {
                App.LogTrace(false, "carrierName = " + carrierName, true);
                CarrierNameTextBlock.Text = carrierName;
            }
            else
            {
                App.LogTrace(false, "carrierName = " + string.Empty, true);
                CarrierNameTextBlock.Text = string.Empty;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetCarrierName", false);
        }

        /// <summary>
        /// Levels 0 to 5 map to the Battery_1, _2, _3, _4, _6 and _7 images, which skips _5. Any
        /// other value shows the _2 image, the same as level 1.
        /// </summary>
        private void SetBatteryLevel(int level)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetBatteryLevel", false);
            App.LogTrace(false, "BatteryLevel = " + level, true);
            switch (level)
            {
                case 0:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_1.png", UriKind.RelativeOrAbsolute));
                    break;
                case 1:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_2.png", UriKind.RelativeOrAbsolute));
                    break;
                case 2:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_3.png", UriKind.RelativeOrAbsolute));
                    break;
                case 3:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_4.png", UriKind.RelativeOrAbsolute));
                    break;
                case 4:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_6.png", UriKind.RelativeOrAbsolute));
                    break;
                case 5:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_7.png", UriKind.RelativeOrAbsolute));
                    break;
                default:
                    SetBatteryLevelImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Battery_2.png", UriKind.RelativeOrAbsolute));
                    break;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetBatteryLevel", false);
        }

        private void SetBatteryLevelImage(Uri imagePath)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetBatteryLevelImage", false);
            SetBatteryLevelImage(imagePath, Rotation.Rotate0);
            App.LogTrace(false, "-BTW_SMS_Inbox.SetBatteryLevelImage", false);
        }

        /// <summary>
        /// UriSource and Rotation only take effect when set between BeginInit and EndInit, and a
        /// BitmapImage rejects changes after EndInit. A new image is therefore built for each
        /// update.
        /// </summary>
        private void SetBatteryLevelImage(Uri imagePath, Rotation rt)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetBatteryLevelImage", false);
            System.Windows.Media.Imaging.BitmapImage bitmapImage =
            new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = imagePath;
            bitmapImage.Rotation = rt;
            bitmapImage.EndInit();
            BatteryLevelImage.Source = bitmapImage;
            App.LogTrace(false, "-BTW_SMS_Inbox.SetBatteryLevelImage", false);
        }

        private void SetMaxRestoreImage(Uri imagePath)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetMaxRestoreImage", false);
            SetMaxRestoreImage(imagePath, Rotation.Rotate0);
            App.LogTrace(false, "-BTW_SMS_Inbox.SetMaxRestoreImage", false);
        }

        /// <summary>
        /// The same build pattern as the battery image, applied to the maximize/restore icon.
        /// </summary>
        private void SetMaxRestoreImage(Uri imagePath, Rotation rt)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetMaxRestoreImage", false);
            System.Windows.Media.Imaging.BitmapImage bitmapImage =
            new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = imagePath;
            bitmapImage.Rotation = rt;
            bitmapImage.EndInit();
            MaxRestoreImage.Source = bitmapImage;
            App.LogTrace(false, "-BTW_SMS_Inbox.SetMaxRestoreImage", false);
        }

        private void SetPhoneSignalStrengthImage(Uri imagePath)
        {
            SetPhoneSignalStrengthImage(imagePath, Rotation.Rotate0);
        }

        private void SetPhoneSignalStrengthImage(Uri imagePath, Rotation rt)
        {
            System.Windows.Media.Imaging.BitmapImage bitmapImage =
            new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = imagePath;
            bitmapImage.Rotation = rt;
            bitmapImage.EndInit();
            PhoneSignalStrengthImage.Source = bitmapImage;
        }

        /// <summary>
        /// Levels 0 to 5 map to the Signal_1 to Signal_6 images. Any other value shows Signal_1,
        /// the same as level 0.
        /// </summary>
        private void SetPhoneSignalStrength(int level)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetPhoneSignalStrength", false);
            App.LogTrace(false, "PhoneSignalStrength = " + level, true);
            switch (level)
            {
                case 0:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_1.png", UriKind.RelativeOrAbsolute));
                    break;
                case 1:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_2.png", UriKind.RelativeOrAbsolute));
                    break;
                case 2:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_3.png", UriKind.RelativeOrAbsolute));
                    break;
                case 3:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_4.png", UriKind.RelativeOrAbsolute));
                    break;
                case 4:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_5.png", UriKind.RelativeOrAbsolute));
                    break;
                case 5:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_6.png", UriKind.RelativeOrAbsolute));
                    break;
                default:
                    SetPhoneSignalStrengthImage(new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Signal_1.png", UriKind.RelativeOrAbsolute));
                    break;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetPhoneSignalStrength", false);
        }

        private void SetVisibilityOfPhoneSignalControls(Visibility v0, Visibility v1, Visibility v2, Visibility v3, Visibility v4, Visibility v5)
        {
        }
        /// <summary>
        /// App status events reuse the helper's path, so both sources go through the same
        /// dispatcher call and write the same status text.
        /// </summary>
        private void App_APPSMSStatusBarStatusEvent(string str)
        {
            BTW_SMS_EventHelper_SMSStatusBarStatusEvent(str);
        }

        /// <summary>
        /// visibility true shows the progress bar and clears the message-count text. False hides
        /// the bar and shows str in the count text block. Maximum and Value are set in both cases,
        /// so a hidden bar keeps the last values.
        /// </summary>
        private void BTW_SMS_EventHelper_SMSProgressBarEvent(int value, int maxValue, Boolean visibility, string str)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                StatusBarItemProgressBar.Maximum = maxValue;
                StatusBarItemProgressBar.Value = value;

                if (visibility)
                {
                    StatusBarItemProgressBar.Visibility = Visibility.Visible;
                    StatusBarItemMessageCountTextBlock.Visibility = Visibility.Collapsed;
                    StatusBarItemMessageCountTextBlock.Text = string.Empty;
                }
                else
                {
                    StatusBarItemProgressBar.Visibility = Visibility.Collapsed;
                    StatusBarItemMessageCountTextBlock.Visibility = Visibility.Visible;
                    StatusBarItemMessageCountTextBlock.Text = str;
                }
            }));
        }

        private void BTW_SMS_EventHelper_SMSStatusBarStatusEvent(string str)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                StatusBarItemText.Text = str;
            }));
        }

        /// <summary>
        /// Status 0 is the connected case: an empty caption makes SetSMSConnectButtonContent show
        /// the connected image and hide the button. Any other status shows the "Connect" button and
        /// the disconnected image, and puts the progress area back into text mode with empty text.
        /// The visibility change of the disconnected image then updates the button enablement
        /// through IsVisibleChanged.
        /// </summary>
        private void App_MAPStateCallBackEvent(long bda, uint cod, string strBdName, int Handle, int Status, Object userData)
        {
            if (Status == 0)
            {
                SetSMSContent(string.Empty, Visibility.Hidden);
                BTW_SMS_EventHelper_SMSStatusBarStatusEvent(App.GetResourceString("Connected"));
            }
            else
            {
                SetSMSContent(App.GetResourceString("Connect"), Visibility.Visible);
                BTW_SMS_EventHelper_SMSStatusBarStatusEvent(App.GetResourceString("Disconnected"));
                BTW_SMS_EventHelper_SMSProgressBarEvent(0, 0, false, string.Empty);
            }
        }

        /// <summary>
        /// An empty str means connected. A non-empty str becomes the button caption and marks the
        /// state as disconnected. The caption is trimmed, and SMSConnectButton_Click compares it
        /// with the "Connect" resource, so that resource text must compare equal after trimming.
        /// </summary>
        private void SetSMSConnectButtonContent(string str, Visibility enumVisibility)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetSMSConnectButtonContent", false);
            if (SMSConnectButton != null)
            {
                if (string.IsNullOrEmpty(str))
                {
                    SMSConnectButton.Visibility = enumVisibility;
                    StatusBarItemBlueConnectedImage.Visibility = System.Windows.Visibility.Visible;
                    StatusBarItemBlueDisconnectedImage.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    SMSConnectButton.Content = str.Trim();
                    SMSConnectButton.Visibility = enumVisibility;
                    StatusBarItemBlueDisconnectedImage.Visibility = System.Windows.Visibility.Visible;
                    StatusBarItemBlueConnectedImage.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetSMSConnectButtonContent", false);
        }


        /// <summary>
        /// Marshals the connect-button update onto the UI thread, because App_MAPStateCallBackEvent
        /// can be raised from elsewhere.
        /// </summary>
        private void SetSMSContent(string str, Visibility enumVisibility)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                SetSMSConnectButtonContent(str, enumVisibility);
            }));
        }

        /// <summary>
        /// The list reference from the event replaces the field; the items are not copied. During a
        /// search, the ListView is not rebound, but the field still changes, so the search back
        /// button later shows the new list. The contacts call is outside any Invoke and runs on the
        /// raising thread.
        /// </summary>
        private void BTW_SMS_EventHelper_SMSUpdatedMessageListEvent(List<SMSMessage> smsMessageList)
        {
            this.listSMSMessage = smsMessageList;
            if (!IsInboxSearchClicked)
            {
                InvokeInitInboxMessageGrid();
            }

            switch (AppSettings.ContactsScreenView)
            {
                case "Window_Inside_Main":
                    Contact.GetSMSMessagesContacts(listSMSMessage);
                    break;
                    
                default:
                    Contact.GetSMSMessagesContacts(listSMSMessage);
                    break;
            }
        }

        /// <summary>
        /// Rebinding to a new list object gives a new default collection view, so the sort
        /// descriptions must be applied again after each rebind. The button enablement is
        /// recomputed from the new count and the offline image.
        /// </summary>
        private void InvokeInitInboxMessageGrid()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidDelegate)(() =>
            {
                InboxMessageScrollViewer.ItemsSource = this.listSMSMessage;
                InboxMessageScrollViewer.Items.Refresh();
                EnableDisableButtonsBasedOnItemCount(this.listSMSMessage.Count, StatusBarItemBlueDisconnectedImage.Visibility.Equals(System.Windows.Visibility.Visible) ? true : false);

                // SetSortMessageOrder always sets IsGridViewAtStart to true. Here it is reset
                // after that call, whereas the else path leaves it true, so the next refresh takes
                // this branch. With no header clicked and no column stored, the else path passes
                // an empty header, which SetSortMessageOrder turns into Received descending.
                if (IsGridViewAtStart)
                {
                    if (lastGridViewColumn != null)
                    {
                        SetSortMessageOrder(lastGridViewColumn.Header.ToString(), lastDirection.ToString());
                    }
                    IsGridViewAtStart = false;
                }
                else
                {
                    SetSortMessageOrder(lastHeaderClicked != null ? lastHeaderClicked.Column.Header.ToString() : lastGridViewColumn != null ? lastGridViewColumn.Header.ToString() : string.Empty, lastDirection.ToString());
                }

                // In test-send mode, App.m_testSMSMessage is sent to App.m_callingNumber only when
                // m_testSetNumber is also set. In either case the window disconnects and closes on
                // the first refresh that sees the flag.
                if (App.m_testSendMessage)
                {
                    if (App.m_testSetNumber && App.m_testSendMessage)
                    {
                        BTW_SMS_EventHelper.SendSMSMessage(App.m_callingNumber, App.m_testSMSMessage);
                    }
                    SafeClose();
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// A resize of the list gives a new width to share, so the message column takes whatever
        /// width is left.
        /// </summary>
        private void InboxMessageScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageScrollViewer_SizeChanged", false);
            SetGridViewMessageColumnHeaderWidth();
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageScrollViewer_SizeChanged", false);
        }

        /// <summary>
        /// Setting the text raises the TextChanged handler, which resets the counter to "0/160" and
        /// collapses this clear button.
        /// </summary>
        private void ViewAndReplyMessageClearButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ViewAndReplyMessageClearButton_Click", false);
            this.ViewAndReplyMessageReplyTextBox.Text = string.Empty;
            App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageClearButton_Click", false);
        }

        /// <summary>
        /// The flag is cleared so that later list updates rebind the view again. The full
        /// listSMSMessage is rebound and its sort reapplied, then the back button is hidden.
        /// </summary>
        private void InboxSearchMessageBackButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxSearchMessageBackButton_Click", false);
            IsInboxSearchClicked = false;
            InvokeInitInboxMessageGrid();
            InboxSearchMessageBackButton.Visibility = Visibility.Collapsed;
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxSearchMessageBackButton_Click", false);
        }

        private void InboxMessageSearchButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageSearchButton_Click", false);
            List<SMSMessage> searchResults;
            string sSearchValue = string.Empty;

            // Only a null or empty text is rejected. Any other text, including whitespace, is
            // searched.
            if (string.IsNullOrEmpty(InboxMessageSearchTextBox.Text))
            {
                MessageBox.Show(App.GetResourceString("Message_Box_Please_Enter_Search_String"));
                InboxMessageSearchTextBox.Focus();
            }
            else
            {
                sSearchValue = InboxMessageSearchTextBox.Text;

                // Case-sensitive substring match over eight fields. Received is matched through
                // its ToString, so date searches must use the current culture's format. Example:
                // "Hi" matches a body of "Hi there" but not one of "hi there".
                searchResults = this.listSMSMessage.FindAll(smsMessage =>
                    smsMessage.Body.Contains(sSearchValue)
                    || smsMessage.From.Contains(sSearchValue)
                    || smsMessage.ItemId.Contains(sSearchValue)
                    || smsMessage.LastModified.Contains(sSearchValue)
                    || smsMessage.Name.Contains(sSearchValue)
                    || smsMessage.ParentId.Contains(sSearchValue)
                    || smsMessage.Received.ToString().Contains(sSearchValue)
                    || smsMessage.To.Contains(sSearchValue)
                );

                // When nothing matches, the view, the flag and the back button stay as they were,
                // and no message is shown.
                if (searchResults.Count > 0)
                {
                    IsInboxSearchClicked = true;
                    InboxMessageScrollViewer.ItemsSource = searchResults;
                    InboxMessageScrollViewer.Items.Refresh();
                    InboxSearchMessageBackButton.Visibility = Visibility.Visible;
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageSearchButton_Click", false);
        }

        private void InboxMessageScrollViewer_KeyUp(object sender, KeyEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageScrollViewer_KeyUp", false);
            if (e.Key == Key.Return)
            {
                // The handler is attached to InboxMessageScrollViewer in Init, so the sender is
                // that ListView.
                ListView lv = (ListView)sender;
                if (lv != null)
                {
                    if (lv.SelectedItem != null)
                    {
                        // Mark the message as read when opening it
                        // Setting Read first makes DrawMessages report the read state. Unlike the
                        // button and menu paths, this path does not refresh the view.
                        ((SMSMessage)InboxMessageScrollViewer.SelectedItem).Read = true;

                        DrawMessages(lv.SelectedItem);
                        ShowViewAndReplyMessageGrid();
                        this.InvalidateVisual();
                    }
                }
            }
            else if (e.Key == Key.Delete)
            {
                ListView lv = (ListView)sender;
                if (lv != null)
                {
                    if (lv.SelectedItem != null)
                    {
                        SMSMessage smsMessage = (SMSMessage)lv.SelectedItem;
                        App.LogTrace(false, "Index of message to delete = " + smsMessage.ItemId, true);

                        // The delete dialog receives the message id as the only element of its
                        // argument array. Its result is not read, and this method does not refresh
                        // the list.
                        object[] MessageList = new object[1];
                        MessageList[0] = smsMessage.ItemId;
                        NotificationWindow notificationWindow = new NotificationWindow(this,
                            string.Empty,
                            App.GetResourceString("Delete_Message_ToolTip"),
                            NotificationWindow.MessageNotificationWindowType.WaitingWindow,
                            System.Drawing.SystemIcons.Information,
                            BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETING,
                            NotificationWindow.CommandMethodType.Delete,
                            MessageList);
                        notificationWindow.ShowDialog();
                        notificationWindow = null;
                    }
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageScrollViewer_KeyUp", false);
        }

        private void InboxMessageScrollViewer_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void InboxMessageScrollViewer_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void InboxMessageScrollViewer_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void ViewAndReplyMessageScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ViewAndReplyMessageScrollViewer_SizeChanged", false);
            // The stack panel follows the viewer's actual width. StackPanel.WidthProperty is the
            // FrameworkElement Width property reached through StackPanel, so each message control
            // gets the same Width.
            ViewAndReplyMessageStackPanel.Width = ViewAndReplyMessageScrollViewer.ActualWidth;

            foreach (UIElement element in ViewAndReplyMessageStackPanel.Children)
            {
                ViewAndReplyMessageStackPanel.Children[ViewAndReplyMessageStackPanel.Children.IndexOf(element)].SetValue(StackPanel.WidthProperty, ViewAndReplyMessageStackPanel.Width);
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageScrollViewer_SizeChanged", false);
        }

        private void CreateNewMessageScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageScrollViewer_SizeChanged", false);
            CreateNewMessageStackPanel.Width = CreateNewMessageScrollViewer.ActualWidth;
            foreach (UIElement element in CreateNewMessageStackPanel.Children)
            {
                CreateNewMessageStackPanel.Children[CreateNewMessageStackPanel.Children.IndexOf(element)].SetValue(StackPanel.WidthProperty, CreateNewMessageStackPanel.Width);
                // The panel only gets children from InitCreateNewMessageGrid, which adds this
                // control type. A child of another type would make this cast throw.
                CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)element;
                if (ctrl != null)
                {
                    TextBox body = (TextBox)CreateNewMessageStackPanel.FindName("CreateNewMessageBodyTextBox");

                    // The body box fills the viewer height minus 85. Example: a viewer 400 high
                    // gives a body 315 high.
                    ctrl.CreateNewMessageBodyTextBox.Height = CreateNewMessageScrollViewer.ActualHeight - 85;

                    // The first resize records the button's width at that moment as its default.
                    if (this.IsDefaultCreateNewMessageToButtonWidth)
                    {
                        this.DefaultCreateNewMessageToButtonWidth = ctrl.CreateNewMessageToButton.ActualWidth;
                        this.IsDefaultCreateNewMessageToButtonWidth = false;
                    }

                    // The "To" button may take at most a third of the panel. Example: with a
                    // default width of 200, a 450-wide panel caps it at 150, while a 900-wide
                    // panel gives 300, which is at least 200, so MaxWidth stays 200.
                    if (this.DefaultCreateNewMessageToButtonWidth >= CreateNewMessageStackPanel.Width / 3)
                    {
                        ctrl.CreateNewMessageToButton.MaxWidth = CreateNewMessageStackPanel.Width / 3;
                    }
                    else
                    {
                        ctrl.CreateNewMessageToButton.MaxWidth = this.DefaultCreateNewMessageToButtonWidth;
                    }
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageScrollViewer_SizeChanged", false);
        }

        /// <summary>
        /// Only trims and removes parentheses and spaces; digits are not checked. Example: " (555)
        /// 123 4567 " gives "5551234567", and "+1 (555)-0100" gives "+1555-0100". A null, empty or
        /// failing input returns empty, which every caller treats as a reason to stop.
        /// </summary>
        private string ValidatePhoneNumber(string phoneNumber)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ValidatePhoneNumber", false);

            string sPhoneNumber = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(phoneNumber))
                {
                    App.LogTrace(false, "-BTW_SMS_Inbox.ValidatePhoneNumber", false);
                    return string.Empty;
                }

                sPhoneNumber = phoneNumber.Trim();

                if (sPhoneNumber.Contains("("))
                {
                    sPhoneNumber = sPhoneNumber.Replace("(", "");
                }
                if (sPhoneNumber.Contains(")"))
                {
                    sPhoneNumber = sPhoneNumber.Replace(")", "");
                }

                if (sPhoneNumber.Contains(" "))
                {
                    sPhoneNumber = sPhoneNumber.Replace(" ", "");
                }

                App.LogTrace(false, "-BTW_SMS_Inbox.ValidatePhoneNumber", false);
                return sPhoneNumber;
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
                App.LogTrace(false, "-BTW_SMS_Inbox.ValidatePhoneNumber", false);
                return string.Empty;
            }
        }

        private void ViewAndReplyMessageReplyButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ViewAndReplyMessageReplyButton_Click", false);
            Button btnClick = (Button)sender;
            string sPhoneNumber = string.Empty;

            // The tag holds the sender's From value, which DrawMessages sets when a message is
            // shown. Without a shown message the tag is empty, and nothing is sent.
            if (!string.IsNullOrEmpty((string)btnClick.Tag))
                sPhoneNumber = (string)btnClick.Tag;
            else
                sPhoneNumber = string.Empty;

            Boolean IsMessageSent = false;

            if (!string.IsNullOrEmpty(sPhoneNumber))
            {
                string stringNumber = ValidatePhoneNumber(sPhoneNumber.Trim());
                if (string.IsNullOrEmpty(stringNumber))
                {
                    App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageReplyButton_Click", false);
                    return;
                }

                // The reply must not be the italic placeholder or empty. On failure the box gets
                // focus and the send stops.
                if (!ViewAndReplyMessageReplyTextBoxStringValidationAndFocus())
                {
                    App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageReplyButton_Click", false);
                    return;
                }

                if (!string.IsNullOrEmpty(ViewAndReplyMessageReplyTextBox.Text))
                {
                    // The send dialog expects the normalised number at index 0 and the text at
                    // index 1, the same shape as in CreateNewMessage.
                    object[] PhoneAndMsg = new object[2];
                    PhoneAndMsg[0] = stringNumber.Trim();
                    PhoneAndMsg[1] = ViewAndReplyMessageReplyTextBox.Text;

                    App.LogTrace(false, "MAPReplySendMessage  send ***********************************************", true);
                    App.LogTrace(false, "MAPReplySendMessage  Phone info" + stringNumber.Trim(), true);
                    App.LogTrace(false, "MAPReplySendMessage   Msg info" + ViewAndReplyMessageReplyTextBox.Text, true);

                    NotificationWindow notificationWindow = new NotificationWindow(this,
                            string.Empty,
                            App.GetResourceString("Sent_Message_ToolTip"),
                            NotificationWindow.MessageNotificationWindowType.WaitingWindow,
                            System.Drawing.SystemIcons.Information,
                            BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_SENDING,
                            NotificationWindow.CommandMethodType.Send,
                            PhoneAndMsg);
                    // Only a true dialog result counts as sent. A cancelled or failed send keeps
                    // the typed reply.
                    if (notificationWindow.ShowDialog().Value)
                    {
                        IsMessageSent = true;
                        notificationWindow = null;
                    }
                    else
                    {
                        IsMessageSent = false;
                    }
                }
            }
            if (IsMessageSent)
            {
                // Clearing raises TextChanged, which resets the counter and hides the clear
                // button.
                this.ViewAndReplyMessageReplyTextBox.Text = string.Empty;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageReplyButton_Click", false);
        }

        private void CreateNewMessageSendButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageSendButton_Click", false);
            // Only a successful send clears the body. The "To" number stays for the next message.
            if (this.CreateNewMessage())
            {
                CreateNewMessageClearButton_Click(null, null);
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageSendButton_Click", false);
        }

        /// <summary>
        /// Returns false and focuses the box when it is empty or still shows the control's italic
        /// placeholder. A null control also returns false.
        /// </summary>
        private Boolean CreateNewMessageToTextBoxStringValidationAndFocus(CreateNewMessage_UsrCtrl CrtNewMsgUsrCtrl)
        {
            if (CrtNewMsgUsrCtrl != null)
            {
                if ((CrtNewMsgUsrCtrl.CreateNewMessageToTextBox.Text == CrtNewMsgUsrCtrl.stringCreateNewMessageTo &&
                        CrtNewMsgUsrCtrl.CreateNewMessageToTextBox.FontStyle == FontStyles.Italic) ||
                        string.IsNullOrEmpty(CrtNewMsgUsrCtrl.CreateNewMessageToTextBox.Text))
                {
                    CrtNewMsgUsrCtrl.CreateNewMessageToTextBox.Focus();
                    return false;
                }
                return true;
            }
            return false;
        }

        private Boolean CreateNewMessageBodyTextBoxStringValidationAndFocus(CreateNewMessage_UsrCtrl CrtNewMsgUsrCtrl)
        {
            if (CrtNewMsgUsrCtrl != null)
            {
                if ((CrtNewMsgUsrCtrl.CreateNewMessageBodyTextBox.Text == CrtNewMsgUsrCtrl.stringCreateNewMessageBody &&
                        CrtNewMsgUsrCtrl.CreateNewMessageBodyTextBox.FontStyle == FontStyles.Italic)||
                        string.IsNullOrEmpty(CrtNewMsgUsrCtrl.CreateNewMessageBodyTextBox.Text))
                {
                    CrtNewMsgUsrCtrl.CreateNewMessageBodyTextBox.Focus();
                    return false;

                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in order: the recipient, the body, then the normalised number. The first
        /// failure returns false without a dialog. Any exception, including from a null Tag on the
        /// viewer, is logged and gives false.
        /// </summary>
        private Boolean CreateNewMessage()
        {
            Boolean IsMessageSent = false;
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessage", false);
            try
            {

                // The create control is found through the viewer's Tag, which
                // InitCreateNewMessageGrid sets.
                if (CreateNewMessageScrollViewer.Tag.GetType() == typeof(CreateNewMessage_UsrCtrl))
                {
                    CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)CreateNewMessageScrollViewer.Tag;

                    if (!CreateNewMessageToTextBoxStringValidationAndFocus(ctrl))
                    {
                        App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessage", false);
                        return false;
                    }

                    if (!CreateNewMessageBodyTextBoxStringValidationAndFocus(ctrl))
                    {
                        App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessage", false);
                        return false;
                    }

                    string stringNumber = ValidatePhoneNumber(ctrl.CreateNewMessageToTextBox.Text.Trim());
                    if (string.IsNullOrEmpty(stringNumber))
                    {
                        App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessage", false);
                        return false;
                    }

                    if (!string.IsNullOrEmpty(ctrl.CreateNewMessageBodyTextBox.Text))
                    {
                        object[] PhoneAndMsg = new object[2];
                        PhoneAndMsg[0] = stringNumber.Trim();
                        PhoneAndMsg[1] = ctrl.CreateNewMessageBodyTextBox.Text;

                        App.LogTrace(false, "MAPSendMessage  send ***********************************************", true);
                        App.LogTrace(false, "MAPSendMessage  Phone info" + ctrl.CreateNewMessageToTextBox.Text.Trim(), true);
                        App.LogTrace(false, "MAPSendMessage   Msg info" + ctrl.CreateNewMessageBodyTextBox.Text, true);

                        NotificationWindow notificationWindow = new NotificationWindow(this,
                            string.Empty,
                            App.GetResourceString("Sent_Message_ToolTip"),
                            NotificationWindow.MessageNotificationWindowType.WaitingWindow,
                            System.Drawing.SystemIcons.Information,
                            BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_SENDING,
                            NotificationWindow.CommandMethodType.Send,
                            PhoneAndMsg);
                        if (notificationWindow.ShowDialog().Value)
                        {
                            IsMessageSent = true;
                            notificationWindow = null;
                        }
                        else
                        {
                            IsMessageSent = false;
                        }
                    }
                }
                App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessage", false);
                return IsMessageSent;
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
                App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessage", false);
                return false;
            }
        }

        private void InboxMessageDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageDeleteButton_Click", false);
            // MessageButton_KeyUp passes its key event args into this handler, so input that is
            // already handled does not start a delete.
            if (e.Handled)
            {
                return;
            }

            // Needs both a non-empty view and a selection. The dialog gets the selected message's
            // id.
            if (this.InboxMessageScrollViewer.Items.Count > 0 && this.InboxMessageScrollViewer.SelectedItem != null)
            {
                SMSMessage smsMessage = (SMSMessage)this.InboxMessageScrollViewer.SelectedItem;
                object[] MessageList = new object[1];
                MessageList[0] = smsMessage.ItemId;
                NotificationWindow notificationWindow = new NotificationWindow(this,
                            string.Empty,
                            App.GetResourceString("Delete_Message_ToolTip"),
                            NotificationWindow.MessageNotificationWindowType.WaitingWindow,
                            System.Drawing.SystemIcons.Information,
                            BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETING,
                            NotificationWindow.CommandMethodType.Delete,
                            MessageList);
                notificationWindow.ShowDialog();
                notificationWindow = null;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageDeleteButton_Click", false);
        }

        private void CreateNewMessageClearButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageClearButton_Click", false);
            if (CreateNewMessageScrollViewer.Tag.GetType() == typeof(CreateNewMessage_UsrCtrl))
            {
                CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)CreateNewMessageScrollViewer.Tag;
                // Only the body is cleared, and the recipient stays. The text change raises
                // CreateNewMessageBodyTextBox_TextChanged, which hides the clear button.
                ctrl.CreateNewMessageBodyTextBox.Text = string.Empty;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageClearButton_Click", false);
        }

        /// <summary>
        /// Short names map to application brush keys, and unknown names fall back to the black
        /// brush. The key is kept in sWindowBackground for SetAppConfig. FindResource throws when a
        /// key is missing.
        /// </summary>
        private void ThemeContextMenuItem_SelectionChanged(string str)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ThemeContextMenuItem_SelectionChanged", false);
            switch (str)
            {
                // The short name and the stored key differ for "YB", which maps to the
                // BTWYRGradientBrush key.
                case "YOR":
                    grdMainPanelBorder.Background = (Brush)Application.Current.FindResource("BTWYORGradientBrush");
                    sWindowBackground = "BTWYORGradientBrush";
                    break;
                case "YB":
                    grdMainPanelBorder.Background = (Brush)Application.Current.FindResource("BTWYRGradientBrush");
                    sWindowBackground = "BTWYRGradientBrush";
                    break;
                case "BGG":
                    grdMainPanelBorder.Background = (Brush)Application.Current.FindResource("BTWBGGGradientBrush");
                    sWindowBackground = "BTWBGGGradientBrush";
                    break;
                case "Default":
                    grdMainPanelBorder.Background = (Brush)Application.Current.FindResource("BTWBlackSolidBrush");
                    sWindowBackground = "BTWBlackSolidBrush";
                    break;
                default:
                    grdMainPanelBorder.Background = (Brush)Application.Current.FindResource("BTWBlackSolidBrush");
                    sWindowBackground = "BTWBlackSolidBrush";
                    break;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.ThemeContextMenuItem_SelectionChanged", false);
        }

        /// <summary>
        /// Each theme menu item passes a fixed short name to ThemeContextMenuItem_SelectionChanged.
        /// </summary>
        private void ThemeContextMenuItem_Default_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ThemeContextMenuItem_Default_Click", false);
            ThemeContextMenuItem_SelectionChanged("Default");
            App.LogTrace(false, "-BTW_SMS_Inbox.ThemeContextMenuItem_Default_Click", false);
        }

        private void ThemeContextMenuItem_BGG_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ThemeContextMenuItem_BGG_Click", false);
            ThemeContextMenuItem_SelectionChanged("BGG");
            App.LogTrace(false, "-BTW_SMS_Inbox.ThemeContextMenuItem_BGG_Click", false);
        }

        private void ThemeContextMenuItem_YB_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ThemeContextMenuItem_YB_Click", false);
            ThemeContextMenuItem_SelectionChanged("YB");
            App.LogTrace(false, "-BTW_SMS_Inbox.ThemeContextMenuItem_YB_Click", false);
        }

        private void ThemeContextMenuItem_YOR_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ThemeContextMenuItem_YOR_Click", false);
            ThemeContextMenuItem_SelectionChanged("YOR");
            App.LogTrace(false, "-BTW_SMS_Inbox.ThemeContextMenuItem_YOR_Click", false);
        }

        private void ViewAndReplyMessageReplyTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the italic placeholder back. TextChanged then counts it as zero
            // characters.
            if (this.ViewAndReplyMessageReplyTextBox.Text.Length <= 0 || (this.ViewAndReplyMessageReplyTextBox.Text == stringViewAndReplyMessageReply && this.ViewAndReplyMessageReplyTextBox.FontStyle == FontStyles.Italic))
            {
                this.ViewAndReplyMessageReplyTextBox.FontStyle = FontStyles.Italic;
                this.ViewAndReplyMessageReplyTextBox.Text = stringViewAndReplyMessageReply;
            }
        }

        private void ViewAndReplyMessageReplyTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the italic placeholder is cleared. The style is set to Normal either way, so
            // typed text is never mistaken for the placeholder.
            if (this.ViewAndReplyMessageReplyTextBox.Text == stringViewAndReplyMessageReply && this.ViewAndReplyMessageReplyTextBox.FontStyle == FontStyles.Italic)
            {
                this.ViewAndReplyMessageReplyTextBox.Text = string.Empty;
            }
            this.ViewAndReplyMessageReplyTextBox.FontStyle = FontStyles.Normal;

        }

        private Boolean ViewAndReplyMessageReplyTextBoxStringValidationAndFocus()
        {
            // The same placeholder-or-empty rule as the other text-box checks, applied to the
            // reply box.
            if ((this.ViewAndReplyMessageReplyTextBox.Text == stringViewAndReplyMessageReply && this.ViewAndReplyMessageReplyTextBox.FontStyle == FontStyles.Italic) ||
                    string.IsNullOrEmpty(this.ViewAndReplyMessageReplyTextBox.Text))
            {
                this.ViewAndReplyMessageReplyTextBox.Focus();
                return false;
            }
            return true;
        }

        private void ViewAndReplyMessageReplyTextBox_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // The counter shows the characters left out of iMessageMaxLength (160). Example: 40
            // characters show "120/160" and 160 show "0/160". At 161 or more, the text is cut to
            // 160, which raises TextChanged again and reaches the equal-length branch, again
            // showing "0/160". An empty box and the placeholder also show "0/160".
            int newLength = this.ViewAndReplyMessageReplyTextBox.Text.Length;
            if ((newLength <= 0))
            {
                this.ViewAndReplyMessageReplyTextBlock.Text = String.Format("0/{0}", this.iMessageMaxLength);
            }
            else if ((newLength < iMessageMaxLength))
            {
                if ((this.ViewAndReplyMessageReplyTextBox.Text == stringViewAndReplyMessageReply && this.ViewAndReplyMessageReplyTextBox.FontStyle == FontStyles.Italic))
                {
                    this.ViewAndReplyMessageReplyTextBlock.Text = String.Format("0/{0}", this.iMessageMaxLength);
                }
                else
                {
                    this.ViewAndReplyMessageReplyTextBlock.Text = String.Format("{0}/{1}", this.iMessageMaxLength - newLength, this.iMessageMaxLength);
                }
            }
            else if ((newLength == iMessageMaxLength))
            {
                this.ViewAndReplyMessageReplyTextBlock.Text = String.Format("{0}/{1}", this.iMessageMaxLength - newLength, this.iMessageMaxLength);
            }
            else
            {
                this.ViewAndReplyMessageReplyTextBox.Text = this.ViewAndReplyMessageReplyTextBox.Text.Substring(0, iMessageMaxLength);
            }

            // The clear button is shown only when the box holds real typed text.
            if (this.ViewAndReplyMessageReplyTextBox.Text.Length <= 0 || (this.ViewAndReplyMessageReplyTextBox.Text == stringViewAndReplyMessageReply && this.ViewAndReplyMessageReplyTextBox.FontStyle == FontStyles.Italic))
            {
                ViewAndReplyMessageClearButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ViewAndReplyMessageClearButton.Visibility = Visibility.Visible;
            }
        }

        private void InboxMessageMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageMinimizeButton_Click", false);
            this.WindowState = WindowState.Minimized;
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageMinimizeButton_Click", false);
        }

        private void InboxMessageMaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageMaximizeButton_Click", false);
            // The icon shows the action of the next click. Before maximizing, Top and Left are set
            // to 0 while the window is still Normal, so restoring later returns it to the top-left
            // corner.
            if (WindowState.Equals(WindowState.Maximized))
            {

                SetMaxRestoreImage(
                    new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Window_Maximize.png", UriKind.RelativeOrAbsolute));

                this.WindowState = WindowState.Normal;
            }
            else
            {
                SetMaxRestoreImage(
                    new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Window_Restore.png", UriKind.RelativeOrAbsolute));

                this.Top = 0;
                this.Left = 0;
                this.WindowState = WindowState.Maximized;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageMaximizeButton_Click", false);
        }

        private void InboxMessageHelpButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageHelpButton_Click", false);
            // Maximizes the window and switches the icon to match, without moving the restore
            // position, then shows the not-implemented message.
            SetMaxRestoreImage(
                new Uri("Resources/Buttons30_30/SMS_Editor_Icons3_Window_Restore.png", UriKind.RelativeOrAbsolute));
            this.WindowState = WindowState.Maximized;
            MessageBox.Show(App.GetResourceString("Not_Yet_Implemented"));
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageHelpButton_Click", false);
        }

        private void InboxMessageExitButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageExitButton_Click", false);
            // When this window is the startup window, the link is dropped and the window closes,
            // which runs Window_Closing. Otherwise the window is only hidden and keeps all its
            // subscriptions, so a later Show continues with the same state.
            if (Application.Current.StartupUri.AbsoluteUri.Contains("BTW_SMS_Inbox"))
            {
                SafeClose();
                this.Close();
            }
            else
            {
                this.Hide();
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageExitButton_Click", false);
        }

        /// <summary>
        /// Settings are saved first, while the window still holds its values. Then RemoveEvents
        /// detaches its handlers, so disconnect callbacks no longer reach this window, and then the
        /// config is saved and the link dropped. An exception at any step skips the rest and
        /// returns false.
        /// </summary>
        private Boolean SafeClose()
        {
            try
            {
                BTW_SMS_EventHelper_SMSStatusBarStatusEvent(App.GetResourceString("Disconnecting"));
                this.SetAppConfig();
                RemoveEvents();
                App.m_btwConfig.MAPSaveConfig(0);
                App.SMSMAPDisconnect();
                // Blocks the calling thread for two seconds after the disconnect call, before
                // returning true. The window hook, the clock timer and the power event are not
                // removed here; Window_Closing does that on close.
                Thread.Sleep(2000);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CreateNewMessageBackInboxButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageBackInboxButton_Click", false);
            ShowInboxMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageBackInboxButton_Click", false);
        }

        private void InboxMessageCreateButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageCreateButton_Click", false);
            // The grid switch also refreshes the clear button's visibility from the current body
            // text.
            ShowCreateNewMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageCreateButton_Click", false);
        }

        private void ViewAndReplyMessageBackButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ViewAndReplyMessageBackButton_Click", false);
            ShowInboxMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.ViewAndReplyMessageBackButton_Click", false);
        }

        private void InboxMessageSearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageSearchTextBox_GotFocus", false);
            // Clears the search box when its text equals the placeholder. Unlike the reply box,
            // there is no style check, so a typed search equal to the placeholder is also cleared.
            if (this.InboxMessageSearchTextBox.Text == App.GetResourceString("Search_Message"))
            {
                this.InboxMessageSearchTextBox.Text = string.Empty;
            }

            this.InboxMessageSearchTextBox.FontStyle = FontStyles.Normal;
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageSearchTextBox_GotFocus", false);
        }

        private void InboxMessageSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageSearchTextBox_LostFocus", false);
            // An empty box, or one holding the placeholder, shows the italic placeholder again.
            if (this.InboxMessageSearchTextBox.Text.Length <= 0 || this.InboxMessageSearchTextBox.Text == App.GetResourceString("Search_Message"))
            {
                this.InboxMessageSearchTextBox.Text = App.GetResourceString("Search_Message");
                this.InboxMessageSearchTextBox.FontStyle = FontStyles.Italic;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageSearchTextBox_LostFocus", false);
        }

        private void InitMessageViewAndCreateGrid(object sender)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InitMessageViewAndCreateGrid", false);
            // The button's Tag must be an InboxContent_UsrCtrl. That overload of DrawMessages
            // reports an unread message as read to the helper.
            InboxContent_UsrCtrl inboxContent = (InboxContent_UsrCtrl)((Button)sender).Tag;

            DrawMessages(inboxContent);

            ShowViewAndReplyMessageGrid();
            this.InvalidateVisual();
            App.LogTrace(false, "-BTW_SMS_Inbox.InitMessageViewAndCreateGrid", false);
        }


        private void ShowInboxMessageGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowInboxMessageGrid", false);
            ShowGrid(FormType.Inbox);
            App.LogTrace(false, "-BTW_SMS_Inbox.ShowInboxMessageGrid", false);
        }

        private void ShowViewAndReplyMessageGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowViewAndReplyMessageGrid", false);
            ShowGrid(FormType.ViewAndReply);
            App.LogTrace(false, "-BTW_SMS_Inbox.ShowViewAndReplyMessageGrid", false);
        }

        private void ShowCreateNewMessageGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowCreateNewMessageGrid", false);
            ShowGrid(FormType.Create);
            // The handler is called with null arguments so that the clear button matches whatever
            // body text is left from before.
            CreateNewMessageBodyTextBox_TextChanged(null, null);
            App.LogTrace(false, "-BTW_SMS_Inbox.ShowCreateNewMessageGrid", false);
        }

        private void ShowContactsGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowContactsGrid", false);
            ShowGrid(FormType.Contacts);
            App.LogTrace(false, "-BTW_SMS_Inbox.ShowContactsGrid", false);
        }

        private void ShowSettingsGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowSettingsGrid", false);
            ShowGrid(FormType.Settings);
            App.LogTrace(false, "-BTW_SMS_Inbox.ShowSettingsGrid", false);
        }

        private void ShowGrid(FormType formType)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ShowGrid", false);
            double dWidth;
            // ActualWidth is 0 before the first layout, for example when Init runs, so the
            // declared Width is used then. Example: an 800-wide window gives MessageMainGrid 782
            // and the inner viewers 764.
            if (this.ActualWidth == 0)
            {
                dWidth = this.Width - 18;
            }
            else
            {
                dWidth = this.ActualWidth - 18;
            }
            MessageMainGrid.Width = dWidth;

            switch (formType)
            {
                case FormType.Inbox:
                    // The animated path uses the visibility flags to run only the storyboards that
                    // change something. Begin(this) resolves the storyboard targets in this
                    // window's name scope.
                    if (IsAnimationEnabled)
                    {
                        if (IsSettingsGridVisible)
                        {
                            // Hide SettingsGrid
                            ((Storyboard)Resources["HideSettingsGridStoryBoard"]).Begin(this);
                            this.IsSettingsGridVisible = false;
                        }

                        if (this.IsContactsGridVisible)
                        {
                            // Hide ContactsGrid
                            ((Storyboard)Resources["HideContactsGridStoryBoard"]).Begin(this);
                            this.IsContactsGridVisible = false;
                        }

                        if (this.IsViewAndReplyMessageGridVisible)
                        {
                            // Hide ViewAndReplyMessageGrid
                            ((Storyboard)Resources["HideViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = false;
                        }

                        if (this.IsCreateNewMessageGridVisible)
                        {
                            // Hide CreateNewMessageGrid
                            ((Storyboard)Resources["HideCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = false;
                        }

                        if (!this.IsInboxMessageGridVisible)
                        {
                            // Show InboxMessageGrid
                            ((Storyboard)Resources["ShowInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = true;
                        }
                    }
                    else
                    {
                        // The non-animated path sets Visibility directly and leaves the animation
                        // flags unchanged.
                        this.SettingsGrid.Visibility = Visibility.Collapsed;
                        this.ContactsGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Collapsed;
                        this.CreateNewMessageGrid.Visibility = Visibility.Collapsed;
                        this.InboxMessageGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.Inbox;
                    break;

                case FormType.ViewAndReply:
                    if (IsAnimationEnabled)
                    {
                        if (this.IsSettingsGridVisible)
                        {
                            // Hide SettingsGrid
                            ((Storyboard)Resources["HideSettingsGridStoryBoard"]).Begin(this);
                            this.IsSettingsGridVisible = false;
                        }

                        if (this.IsContactsGridVisible)
                        {
                            // Hide ContactsGrid
                            ((Storyboard)Resources["HideContactsGridStoryBoard"]).Begin(this);
                            this.IsContactsGridVisible = false;
                        }

                        if (this.IsInboxMessageGridVisible)
                        {
                            // Hide InboxMessageGrid
                            ((Storyboard)Resources["HideInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = false;
                        }

                        if (this.IsCreateNewMessageGridVisible)
                        {
                            // Hide CreateNewMessageGrid
                            ((Storyboard)Resources["HideCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = false;
                        }

                        if (!this.IsViewAndReplyMessageGridVisible)
                        {
                            // Show ViewAndReplyMessageGrid
                            ((Storyboard)Resources["ShowViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = true;
                        }
                    }
                    else
                    {
                        // Without animation, only the inbox is collapsed before the view-and-reply
                        // panel is shown. The other panels keep their current Visibility.
                        this.InboxMessageGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.ViewAndReply;
                    break;

                case FormType.Create:
                    if (IsAnimationEnabled)
                    {
                        if (this.IsSettingsGridVisible)
                        {
                            // Hide SettingsGrid
                            ((Storyboard)Resources["HideSettingsGridStoryBoard"]).Begin(this);
                            this.IsSettingsGridVisible = false;
                        }

                        if (this.IsContactsGridVisible)
                        {
                            // Hide ContactsGrid
                            ((Storyboard)Resources["HideContactsGridStoryBoard"]).Begin(this);
                            this.IsContactsGridVisible = false;
                        }

                        if (this.IsInboxMessageGridVisible)
                        {
                            // Hide InboxMessageGrid
                            ((Storyboard)Resources["HideInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = false;
                        }

                        if (this.IsViewAndReplyMessageGridVisible)
                        {
                            // Hide ViewAndReplyMessageGrid
                            ((Storyboard)Resources["HideViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = false;
                        }

                        if (!this.IsCreateNewMessageGridVisible)
                        {
                            // Show CreateNewMessageGrid
                            ((Storyboard)Resources["ShowCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = true;
                        }
                    }
                    else
                    {
                        this.SettingsGrid.Visibility = Visibility.Collapsed;
                        this.ContactsGrid.Visibility = Visibility.Collapsed;
                        this.InboxMessageGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Collapsed;
                        this.CreateNewMessageGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.Create;
                    break;

                // Contacts hides the four other panels, then shows its own if the flag says it is
                // hidden.
                case FormType.Contacts:
                    if (IsAnimationEnabled)
                    {
                        
                        if (this.IsInboxMessageGridVisible)
                        {
                            // Hide InboxMessageGrid
                            ((Storyboard)Resources["HideInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = false;
                        }

                        if (this.IsViewAndReplyMessageGridVisible)
                        {
                            // Hide ViewAndReplyMessageGrid
                            ((Storyboard)Resources["HideViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = false;
                        }

                        if (this.IsCreateNewMessageGridVisible)
                        {
                            // Hide CreateNewMessageGrid
                            ((Storyboard)Resources["HideCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = false;
                        }
                        
                        if (this.IsSettingsGridVisible)
                        {
                            // Hide SettingsGrid
                            ((Storyboard)Resources["HideSettingsGridStoryBoard"]).Begin(this);
                            this.IsSettingsGridVisible = false;
                        }
                        
                        if (!this.IsContactsGridVisible)
                        {
                            // Show ContactsGrid
                            ((Storyboard)Resources["ShowContactsGridStoryBoard"]).Begin(this);
                            this.IsContactsGridVisible = true;
                        }
                    }
                    else
                    {
                        this.CreateNewMessageGrid.Visibility = Visibility.Collapsed;
                        this.InboxMessageGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Collapsed;
                        this.SettingsGrid.Visibility = Visibility.Collapsed;
                        this.ContactsGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.Contacts;
                    break;

                case FormType.Settings:
                    if (IsAnimationEnabled)
                    {
                        if (this.IsInboxMessageGridVisible)
                        {
                            // Hide InboxMessageGrid
                            ((Storyboard)Resources["HideInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = false;
                        }

                        if (this.IsViewAndReplyMessageGridVisible)
                        {
                            // Hide ViewAndReplyMessageGrid
                            ((Storyboard)Resources["HideViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = false;
                        }

                        if (this.IsCreateNewMessageGridVisible)
                        {
                            // Hide CreateNewMessageGrid
                            ((Storyboard)Resources["HideCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = false;
                        }

                        if (this.IsContactsGridVisible)
                        {
                            // Hide ContactsGrid
                            ((Storyboard)Resources["HideContactsGridStoryBoard"]).Begin(this);
                            this.IsContactsGridVisible = false;
                        }

                        if (!this.IsSettingsGridVisible)
                        {
                            // Show SettingsGrid
                            ((Storyboard)Resources["ShowSettingsGridStoryBoard"]).Begin(this);
                            this.IsSettingsGridVisible = true;
                        }
                    }
                    else
                    {
                        this.CreateNewMessageGrid.Visibility = Visibility.Collapsed;
                        this.InboxMessageGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Collapsed;
                        this.ContactsGrid.Visibility = Visibility.Collapsed;
                        this.SettingsGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.Settings;
                    break;

                default:
                    if (IsAnimationEnabled)
                    {
                        if (this.IsViewAndReplyMessageGridVisible)
                        {
                            // Hide ViewAndReplyMessageGrid
                            ((Storyboard)Resources["HideViewAndReplyMessageGridStoryBoard"]).Begin(this);
                            this.IsViewAndReplyMessageGridVisible = false;
                        }

                        if (this.IsCreateNewMessageGridVisible)
                        {
                            // Hide CreateNewMessageGrid
                            ((Storyboard)Resources["HideCreateNewMessageGridStoryBoard"]).Begin(this);
                            this.IsCreateNewMessageGridVisible = false;
                        }

                        if (!this.IsInboxMessageGridVisible)
                        {
                            // Show InboxMessageGrid
                            ((Storyboard)Resources["ShowInboxMessageGridStoryBoard"]).Begin(this);
                            this.IsInboxMessageGridVisible = true;
                        }
                    }
                    else
                    {
                        this.ContactsGrid.Visibility = Visibility.Collapsed;
                        this.ViewAndReplyMessageGrid.Visibility = Visibility.Collapsed;
                        this.CreateNewMessageGrid.Visibility = Visibility.Collapsed;
                        this.InboxMessageGrid.Visibility = Visibility.Visible;
                    }
                    this.mFormType = FormType.Inbox;
                    break;
            }

            // Each content area is 18 narrower than MessageMainGrid. The widths are reapplied on
            // every call, including the calls made on window resize.
            InboxMessageScrollViewer.Width = dWidth - 18;
            ViewAndReplyMessageScrollViewer.Width = dWidth - 18;
            CreateNewMessageScrollViewer.Width = dWidth - 18;
            Setting_UsrCtrl_InsideBorder.Width = dWidth - 18;
            Contacts_UsrCtrl_InsideBorder.Width = dWidth - 18;

            App.LogTrace(false, "-BTW_SMS_Inbox.ShowGrid", false);
        }

        /// <summary>
        /// One Message_UsrCtrl is built for each item's tagged SMSMessage, and unread messages are
        /// drawn in bold. The reply tag is set for each message, so the last item's sender becomes
        /// the reply target. Items with a null message are skipped. Both branches of the name check
        /// set the same values.
        /// </summary>
        private void DrawMessages(ArrayList arrInbUsrCtrl)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.DrawMessages", false);
            ViewAndReplyMessageStackPanel.Children.Clear();
            foreach (InboxContent_UsrCtrl inbContUsrCtrl in arrInbUsrCtrl)
            {
                Message_UsrCtrl msgUsrCtrl = new Message_UsrCtrl();

                SMSMessage msg = (SMSMessage)inbContUsrCtrl.Tag;

                if (msg != null)
                {
                    if (!msg.Read)
                    {
                        msgUsrCtrl.ContactDate.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactName.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactMessage.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactFrom.FontWeight = FontWeights.Bold;
                    }

                    msgUsrCtrl.ContactDate.Text = msg.Received.ToString();
                    msgUsrCtrl.ContactName.Text = msg.Name;
                    msgUsrCtrl.ContactMessage.Text = msg.Body;
                    msgUsrCtrl.ContactFrom.Text = msg.From;

                    ViewAndReplyMessageStackPanel.Children.Add(msgUsrCtrl);

                    if (string.IsNullOrEmpty(msg.Name))
                    {
                        ViewAndReplyMessageReplyButton.Tag = msg.From;
                        ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                    }
                    else
                    {
                        ViewAndReplyMessageReplyButton.Tag = msg.From;
                        ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                    }
                }
            }
            ViewAndReplyMessageScrollViewer.Content = ViewAndReplyMessageStackPanel;
            ViewAndReplyMessageScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            ViewAndReplyMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ViewAndReplyMessageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            App.LogTrace(false, "-BTW_SMS_Inbox.DrawMessages", false);
        }

        private void DrawMessages(Dictionary<object, ArrayList> dicInbUsrCtrl)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.DrawMessages", false);
            ViewAndReplyMessageStackPanel.Children.Clear();

            // Only the entry stored under key 0 is drawn. A boxed int 0 matches an int key through
            // Equals, and a missing key throws KeyNotFoundException. This overload sets no bold
            // text and no reply target.
            ArrayList arrInbUsrCtrl = dicInbUsrCtrl[0];

            foreach (InboxContent_UsrCtrl inbContUsrCtrl in arrInbUsrCtrl)
            {
                Message_UsrCtrl msgUsrCtrl = new Message_UsrCtrl();

                SMSMessage smsMessage = (SMSMessage)inbContUsrCtrl.Tag;

                msgUsrCtrl.ContactDate.Text = smsMessage.Received.ToString();
                msgUsrCtrl.ContactName.Text = smsMessage.Name;
                msgUsrCtrl.ContactMessage.Text = smsMessage.Body;
                msgUsrCtrl.ContactFrom.Text = smsMessage.From;

                ViewAndReplyMessageStackPanel.Children.Add(msgUsrCtrl);
            }
            ViewAndReplyMessageScrollViewer.Content = ViewAndReplyMessageStackPanel;
            ViewAndReplyMessageScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            ViewAndReplyMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ViewAndReplyMessageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            App.LogTrace(false, "-BTW_SMS_Inbox.DrawMessages", false);
        }

        private void DrawMessages(InboxContent_UsrCtrl inbUsrCtrl)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.DrawMessages", false);
            ViewAndReplyMessageStackPanel.Children.Clear();

                Message_UsrCtrl msgUsrCtrl = new Message_UsrCtrl();

                SMSMessage msg = (SMSMessage)inbUsrCtrl.Tag;

                if (msg != null)
                {
                    // Unread messages are drawn in bold and reported to the helper as read by
                    // their numeric id. ItemId must parse as an Int32, or Convert.ToInt32 throws.
                    // The Read flag of the message is not changed here.
                    if (!msg.Read)
                    {
                        msgUsrCtrl.ContactDate.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactName.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactMessage.FontWeight = FontWeights.Bold;
                        msgUsrCtrl.ContactFrom.FontWeight = FontWeights.Bold;

                        BTW_SMS_EventHelper.ReadSMSMessage(Convert.ToInt32(msg.ItemId));
                    }

                    msgUsrCtrl.ContactDate.Text = msg.Received.ToString();
                    msgUsrCtrl.ContactName.Text = msg.Name;
                    msgUsrCtrl.ContactMessage.Text = msg.Body;
                    msgUsrCtrl.ContactFrom.Text = msg.From;

                    if (string.IsNullOrEmpty(msg.Name))
                    {
                        ViewAndReplyMessageReplyButton.Tag = msg.From;
                        ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                    }
                    else
                    {
                        ViewAndReplyMessageReplyButton.Tag = msg.From;
                        ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                    }

                    // A null message leaves the panel empty, and the reply target keeps its
                    // previous value.
                    ViewAndReplyMessageStackPanel.Children.Add(msgUsrCtrl);
                }
            ViewAndReplyMessageScrollViewer.Content = ViewAndReplyMessageStackPanel;
            ViewAndReplyMessageScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            ViewAndReplyMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ViewAndReplyMessageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            App.LogTrace(false, "-BTW_SMS_Inbox.DrawMessages", false);
        }

        private void DrawMessages(object inbUsrCtrl)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.DrawMessages", false);
            ViewAndReplyMessageStackPanel.Children.Clear();

            Message_UsrCtrl msgUsrCtrl = new Message_UsrCtrl();

            // Most callers set Read to true first. The bold branch is then skipped and the read
            // report below runs. The ListView double-click path does not set Read, so an unread
            // message opened that way is drawn bold and is not reported.
            SMSMessage msg = (SMSMessage)inbUsrCtrl;

            if (msg != null)
            {
                if (!msg.Read)
                {
                    msgUsrCtrl.ContactDate.FontWeight = FontWeights.Bold;
                    msgUsrCtrl.ContactName.FontWeight = FontWeights.Bold;
                    msgUsrCtrl.ContactMessage.FontWeight = FontWeights.Bold;
                    msgUsrCtrl.ContactFrom.FontWeight = FontWeights.Bold;
                }


                if (msg.Read)
                {
                    BTW_SMS_EventHelper.ReadSMSMessage(Convert.ToInt32(msg.ItemId));
                }

                msgUsrCtrl.ContactDate.Text = msg.Received.ToString();
                msgUsrCtrl.ContactName.Text = msg.Name;
                msgUsrCtrl.ContactMessage.Text = msg.Body;

                msgUsrCtrl.ContactFrom.Text = msg.From;

                if (string.IsNullOrEmpty(msg.Name))
                {
                    ViewAndReplyMessageReplyButton.Tag = msg.From;
                    ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                }
                else
                {
                    ViewAndReplyMessageReplyButton.Tag = msg.From;
                    ViewAndReplyMessageReplyButtonStackPanel.Tag = msg.From;
                }

                ViewAndReplyMessageStackPanel.Children.Add(msgUsrCtrl);
            }
            ViewAndReplyMessageScrollViewer.Content = ViewAndReplyMessageStackPanel;
            ViewAndReplyMessageScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            ViewAndReplyMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ViewAndReplyMessageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            App.LogTrace(false, "-BTW_SMS_Inbox.DrawMessages", false);
        }

        private void InitCreateNewMessageGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InitCreateNewMessageGrid", false);
            // Init calls this once. A second call would add a second control to the panel, while
            // the viewer's Tag would point at the newer one.
            CreateNewMessage_UsrCtrl ctrl = new CreateNewMessage_UsrCtrl(this);
            CreateNewMessageStackPanel.Children.Add(ctrl);
            CreateNewMessageScrollViewer.Content = CreateNewMessageStackPanel;
            CreateNewMessageScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
            CreateNewMessageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            CreateNewMessageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // The viewer's Tag is how CreateNewMessage, the clear and text handlers and
            // ContactsDoneButton_Click find the create control.
            CreateNewMessageScrollViewer.Tag = ctrl;

            // Removing the handler before adding it leaves exactly one subscription on the body
            // box. The To button's Click below is added without a prior removal.
            ctrl.CreateNewMessageBodyTextBox.TextChanged -= new TextChangedEventHandler(CreateNewMessageBodyTextBox_TextChanged);
            ctrl.CreateNewMessageBodyTextBox.TextChanged += new TextChangedEventHandler(CreateNewMessageBodyTextBox_TextChanged);
            // The To box points back at its control, so its SizeChanged handler can reach the
            // control from the sender.
            ctrl.CreateNewMessageToTextBox.Tag = ctrl;
            ctrl.CreateNewMessageToTextBox.SizeChanged -= new SizeChangedEventHandler(CreateNewMessageToTextBox_SizeChanged);
            ctrl.CreateNewMessageToTextBox.SizeChanged += new SizeChangedEventHandler(CreateNewMessageToTextBox_SizeChanged);

            ctrl.CreateNewMessageToButton.Click += new RoutedEventHandler(CreateNewMessageToButton_Click);

            App.LogTrace(false, "-BTW_SMS_Inbox.InitCreateNewMessageGrid", false);
        }

        private void CreateNewMessageToButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageToButton_Click", false);
            // Compares against the localized "Window_Inside_Main" resource, whereas InitSettings
            // switches on the literal text. Other views do nothing here.
            if (AppSettings.ContactsScreenView.Equals(App.GetResourceString("Window_Inside_Main")))
            {
                this.ShowContactsGrid();
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageToButton_Click", false);
        }

        private void CreateNewMessageToTextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageToTextBox_SizeChanged", false);
            CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)((TextBox)sender).Tag;
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageToTextBox_SizeChanged", false);
        }

        private void CreateNewMessageBodyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.CreateNewMessageBodyTextBox_TextChanged", false);
            // ShowCreateNewMessageGrid calls this with null arguments, which are not read.
            if (CreateNewMessageScrollViewer.Tag.GetType() == typeof(CreateNewMessage_UsrCtrl))
            {
                CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)CreateNewMessageScrollViewer.Tag;
                // The clear button is hidden for an empty body or the control's italic
                // placeholder, and shown otherwise.
                if (ctrl.CreateNewMessageBodyTextBox.Text.Length <= 0 || (ctrl.CreateNewMessageBodyTextBox.Text == ctrl.stringCreateNewMessageBody && ctrl.CreateNewMessageBodyTextBox.FontStyle == FontStyles.Italic))
                {
                    CreateNewMessageClearButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    CreateNewMessageClearButton.Visibility = Visibility.Visible;
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.CreateNewMessageBodyTextBox_TextChanged", false);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left-button drag anywhere on the window move it. DragMove requires the left
            // button to be pressed, which this event guarantees.
            this.DragMove();
        }

        // Initialize it from the XAML file
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set Clock
            SetClock();
            // The first tick comes one minute after load, so the short time shown can lag the wall
            // clock by up to a minute. Example: a window loaded at 10:00:45 shows 10:00 until the
            // tick at 10:01:45.
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 1, 0);
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();

            // Listen for system suspend messages
            Microsoft.Win32.SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            App.LogTrace(false, "+MainWindow.Window_SourceInitialized", false);

            // Register a window message called "Broadcast Message"
            // The window handle exists once Loaded fires, so the hook is attached here rather than
            // in the constructor.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
            // The Closing subscription removes this hook, stops the timer and detaches the power
            // event.
            this.Closing += Window_Closing;
            // RegisterWindowMessage returns the same id for the same string in every process, so
            // another process that broadcasts this name reaches WndProc. A return of 0 means
            // failure.
            broadcast_connect_msg = (int)RegisterWindowMessage("Broadcast Message");
            if (broadcast_connect_msg == 0)
            {
                App.LogTrace(false, "Register broadcast message failed", false);
            }

            App.LogTrace(false, "-MainWindow.Window_SourceInitialized", false);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        // In order to timely update the clock, we need a timer tick.
        private void Timer_Tick(object sender, EventArgs e)
        {
            SetClock();
        }

        private void ResizeSMSTitleWidth()
        {
            // The title fills the width left by the tool panel, minus 70. Example: an 800-wide
            // window with a 200-wide tool panel gives a title 530 wide.
            this.SMSTitle.Width = this.ActualWidth - this.SMSToolPanel.ActualWidth - 70;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.Window_SizeChanged", false);
            // Reapplying the current panel reflows the widths. The flags block repeated
            // storyboards because the panel does not change.
            ShowGrid(this.mFormType);
            ResizeSMSTitleWidth();
            App.LogTrace(false, "-BTW_SMS_Inbox.Window_SizeChanged", false);
        }

        private void SMSConnectButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SMSConnectButton_Click", false);
            // Acts only while the button shows the "Connect" caption. On success, config is saved
            // with argument 1 and the button is hidden. A failed connect leaves the button as it
            // was.
            if (SMSConnectButton.Content.ToString() == App.GetResourceString("Connect"))
            {
                if (App.SMSMAPConnect(this))
                {
                    // Save latest connected BDA to file
                    App.m_btwConfig.MAPSaveConfig(1);
                    SMSConnectButton.Visibility = Visibility.Hidden;
                }
            }

            App.LogTrace(false, "-BTW_SMS_Inbox.SMSConnectButton_Click", false);
        }

        private void myGridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.myGridViewColumnHeader_Click", false);
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // Ascending only on a new header while no restored column is stored; otherwise the
                // last direction is flipped, even on a different header. Example: restored
                // Received descending, then a Message click gives ascending and clears the
                // restored column. A From click then gives ascending, and a second From click
                // gives descending.
                if ((headerClicked != lastHeaderClicked) && (lastGridViewColumn == null))
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // String headers map to the SMSMessage properties used for sorting: Received,
                // Body, or Name for any other text. An image header whose source contains
                // "mailType" sorts by Read. Any other header returns without touching the stored
                // sort state.
                if (headerClicked.Column.Header is string)
                {
                    string header = headerClicked.Column.Header as string;
                    string columnBinding = string.Empty;

                    if (header == Grid_View_Received.Header.ToString())
                    {
                        columnBinding = "Received";
                    }
                    else if (header == Grid_View_Message.Header.ToString())
                    {
                        columnBinding = "Body";
                    }
                    else
                    {
                        columnBinding = "Name";
                    }

                    Sort(columnBinding, direction);
                }
                else
                {
                    if (headerClicked.Column.Header is Image)
                    {
                        Image img = (Image)headerClicked.Column.Header;
                        if (img.Source.ToString().Contains("mailType"))
                        {
                            Sort("Read", direction);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Clears the arrow that SetSortMessageOrder put on a restored column, so only one
                // column shows an arrow.
                if (lastGridViewColumn != null)
                {
                    lastGridViewColumn.HeaderTemplate = null;
                    lastGridViewColumn = null;
                }

                // Only text headers get an arrow template. Image headers keep their own content.
                if (headerClicked.Column.Header is string)
                {
                        if (direction == ListSortDirection.Ascending)
                        {
                            headerClicked.Column.HeaderTemplate = ((ListView)sender).Resources["BTWArrowUpColumnHeaderTemplate"] as DataTemplate;
                        }
                        else
                        {
                            headerClicked.Column.HeaderTemplate = ((ListView)sender).Resources["BTWArrowDownColumnHeaderTemplate"] as DataTemplate;
                        }
                }
    
                if ((lastHeaderClicked != null) && (lastHeaderClicked != headerClicked))
                {
                    lastHeaderClicked.Column.HeaderTemplate = null;
                }

                lastHeaderClicked = headerClicked;
                lastDirection = direction;

                // Clearing this flag makes the next list refresh reapply lastHeaderClicked instead
                // of the restored column.
                IsGridViewAtStart = false;
                this.InvalidateVisual();
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.myGridViewColumnHeader_Click", false);
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.Sort", false);
            
            // The sort lives on the default view of the current ItemsSource. There is no view
            // while ItemsSource is null, and nothing is sorted then. Clearing first keeps exactly
            // one sort key.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(InboxMessageScrollViewer.ItemsSource);

            if (dataView != null)
            {
                dataView.SortDescriptions.Clear();
                dataView.SortDescriptions.Add(new SortDescription(sortBy, direction));
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.Sort", false);
        }

        private void OnListViewItem_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.OnListViewItem_PreviewMouseButtonDown", false);
            if (e.Handled)
            {
                return;
            }

            ListViewItem item = (ListViewItem)sender;
            if (item == null)
            {
                return;
            }

            // The message under the pointer is recorded before the context menu opens. The menu
            // handlers act on it even when it differs from the ListView selection.
            SelectedItemForContextMenu = null;
            SelectedItemForContextMenu = (SMSMessage)item.Content;

            // Focus moves to the row under the pointer if it is not already there.
            if (item.Focusable)
            {
                if (!item.IsFocused)
                {
                    item.Focus();
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.OnListViewItem_PreviewMouseButtonDown", false);
        }

        private void ContextMenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContextMenuItem_Delete_Click", false);
            if (e.Handled)
            {
                return;
            }
            if (SelectedItemForContextMenu != null)
            {
                App.LogTrace(false, "Delete Message index " + SelectedItemForContextMenu.ItemId, true);

                object[] MessageList = new object[1];
                MessageList[0] = SelectedItemForContextMenu.ItemId;
                NotificationWindow notificationWindow = new NotificationWindow(this,
                    string.Empty,
                    App.GetResourceString("Delete_Message_ToolTip"),
                    NotificationWindow.MessageNotificationWindowType.WaitingWindow,
                    System.Drawing.SystemIcons.Information,
                    BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETING,
                    NotificationWindow.CommandMethodType.Delete,
                    MessageList);
                notificationWindow.ShowDialog();
                notificationWindow = null;
            }

            // Reruns the search with the current text, so the result list is rebuilt from
            // listSMSMessage. If nothing matches any more, the previous results stay bound.
            if (IsInboxSearchClicked)
            {
                this.InboxMessageSearchButton_Click(sender, e);
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.ContextMenuItem_Delete_Click", false);
        }

        private void ContextMenuItem_View_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContextMenuItem_View_Click", false);
            if (e.Handled)
            {
                return;
            }

            if (SelectedItemForContextMenu != null)
            {
                SMSMessage smsMessage = SelectedItemForContextMenu;
                // Read is set before drawing, so DrawMessages reports the message as read.
                // Refreshing the default view re-reads the items and reapplies the sort, so the
                // Read state shows and a Read-sorted list reorders.
                smsMessage.Read = true;
                DrawMessages(smsMessage);
                ShowViewAndReplyMessageGrid();
                CollectionViewSource.GetDefaultView(InboxMessageScrollViewer.ItemsSource).Refresh();
                this.InvalidateVisual();
            }

            if (IsInboxSearchClicked)
            {
                this.InboxMessageSearchButton_Click(sender, e);
            }

            App.LogTrace(false, "-BTW_SMS_Inbox.ContextMenuItem_View_Click", false);
        }

        private void ContextMenuItem_Read_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContextMenuItem_Read_Click", false);
            if (e.Handled)
            {
                return;
            }


            if (SelectedItemForContextMenu != null)
            {
                // ReadSMSMessage runs here and again inside DrawMessages, because Read is set to
                // true before the draw.
                BTW_SMS_EventHelper.ReadSMSMessage(Convert.ToInt32(SelectedItemForContextMenu.ItemId));
                SMSMessage smsMessage = SelectedItemForContextMenu;
                smsMessage.Read = true;
                DrawMessages(smsMessage);
                ShowViewAndReplyMessageGrid();
                CollectionViewSource.GetDefaultView(InboxMessageScrollViewer.ItemsSource).Refresh();
                this.InvalidateVisual();
            }

            if (IsInboxSearchClicked)
            {
                this.InboxMessageSearchButton_Click(sender, e);
            }

            App.LogTrace(false, "-BTW_SMS_Inbox.ContextMenuItem_Read_Click", false);
        }

        private void InboxMessageScrollViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageScrollViewer_MouseDoubleClick", false);
            // Check what has been double clicked
            if (sender.GetType() == typeof(ListView))
            {
                ListView lv1 = (ListView)sender;
                if (lv1 != null)
                {
                    if (lv1.SelectedItem != null)
                    {
                        DrawMessages(lv1.SelectedItem);
                        ShowViewAndReplyMessageGrid();
                        this.InvalidateVisual();
                    }
                }
            }
            else if (sender.GetType() == typeof(ListViewItem))
            {
                ListViewItem lvi = (ListViewItem)sender;

                if (lvi.Content != null)
                {
                    SMSMessage msg = (SMSMessage)lvi.Content;
                    msg.Read = true;
                    DrawMessages(msg);
                    ShowViewAndReplyMessageGrid();
                    CollectionViewSource.GetDefaultView(InboxMessageScrollViewer.ItemsSource).Refresh();
                    this.InvalidateVisual();
                }
            }

            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageScrollViewer_MouseDoubleClick", false);
        }

        private void InboxMessageViewButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageViewButton_Click", false);
            if (e.Handled)
            {
                return;
            }

            // Needs a non-empty view and a selection. The message is marked read, drawn, and the
            // view refreshed so the row shows its new state.
            if (this.InboxMessageScrollViewer.Items.Count > 0 && this.InboxMessageScrollViewer.SelectedItem != null)
            {
                SMSMessage msg = (SMSMessage)this.InboxMessageScrollViewer.SelectedItem;
                msg.Read = true;
                DrawMessages(msg);
                ShowViewAndReplyMessageGrid();
                CollectionViewSource.GetDefaultView(InboxMessageScrollViewer.ItemsSource).Refresh();
                this.InvalidateVisual();
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageViewButton_Click", false);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContextMenu_Opened", false);
            if (e.Handled)
            {
                return;
            }
            if (SelectedItemForContextMenu != null)
            {
                // The second item of the context menu is hidden for read messages and shown for
                // unread ones, so this depends on the item order in the XAML menu.
                MenuItem mi = (MenuItem)((ContextMenu)sender).Items[1];

                if (SelectedItemForContextMenu.Read)
                {
                    mi.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mi.Visibility = Visibility.Visible;
                }
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.ContextMenu_Opened", false);
        }

        private void GetAppConfig()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.GetAppConfig", false);
            try
            {
                // Initialize the window size, grid view column header and sorting
                SetWindowLocation(AppSettings.WindowLocationTop, AppSettings.WindowLocationLeft);
                SetWindowSize(AppSettings.WindowSizeWidth, AppSettings.WindowSizeHeight);
                SetGridViewColumnHeaderWidth(AppSettings.GridViewFromColumnWidth,
                    AppSettings.GridViewReceivedColumnWidth,
                    AppSettings.GridViewMessageColumnWidth,
                    0);
                SetSortMessageOrder(AppSettings.SortMessageLastHeaderClicked, AppSettings.SortMessageLastDirection);
                SetWindowBackground(AppSettings.WindowBackground);

                IsOutlookContactsIncluded = AppSettings.InsertOutlookContacts;
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.GetAppConfig", false);
        }

        private void SetAppConfig()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetAppConfig", false);
            try
            {
                // Values are written back only while EnablePreserveSettings is false. The sort is
                // saved as header text, and the direction as the enum name "Ascending" or
                // "Descending", since an enum's ToString is never null.
                if (!AppSettings.EnablePreserveSettings)
                {
                    AppSettings.WindowLocationTop = this.Top;
                    AppSettings.WindowLocationLeft = this.Left;
                    AppSettings.WindowSizeWidth = this.Width;
                    AppSettings.WindowSizeHeight = this.Height;
                    AppSettings.GridViewFromColumnWidth = Grid_View_From.Width;
                    AppSettings.GridViewReceivedColumnWidth = Grid_View_Received.Width;
                    AppSettings.GridViewMessageColumnWidth = Grid_View_Message.Width;
                    AppSettings.SortMessageLastHeaderClicked = lastHeaderClicked != null ? lastHeaderClicked.Column.Header.ToString() : lastGridViewColumn != null ? lastGridViewColumn.Header.ToString() : string.Empty;
                    AppSettings.SortMessageLastDirection = lastDirection.ToString() != null ? lastDirection.ToString() : string.Empty;
                    AppSettings.WindowBackground = string.IsNullOrEmpty(BTW_SMS_Inbox.sWindowBackground) ? string.Empty : BTW_SMS_Inbox.sWindowBackground;
                }
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetAppConfig", false);
        }

        private void SetWindowBackground(string windowBackground)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetWindowBackground", false);
            // The ResourceDictionary indexer returns null for a missing key, so an unknown key
            // leaves the border with no background while the key is still stored. FindResource in
            // the theme menu throws instead.
            this.grdMainPanelBorder.Background = (Brush)Application.Current.Resources[windowBackground];
            BTW_SMS_Inbox.sWindowBackground = windowBackground;
            App.LogTrace(false, "-BTW_SMS_Inbox.SetWindowBackground", false);
        }

        private void SetWindowLocation(double top, double left)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetWindowLocation", false);
            this.Left = left;
            this.Top = top;
            App.LogTrace(false, "-BTW_SMS_Inbox.SetWindowLocation", false);
        }

        private void SetWindowSize(double width, double height)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetWindowSize", false);
            this.Width = width;
            this.Height = height;
            this.InvalidateVisual();
            App.LogTrace(false, "-BTW_SMS_Inbox.SetWindowSize", false);
        }

        private void SetGridViewColumnHeaderWidth(double fromHeaderWidth, double receivedHeaderWidth, double messageHeaderWidth, double phoneHeaderWidth)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetGridViewColumnHeaderWidth", false);
            // Only the From and Received widths are applied. The message column width comes from
            // the space left over in SetGridViewMessageColumnHeaderWidth.
            this.Grid_View_From.Width = fromHeaderWidth;
            this.Grid_View_Received.Width = receivedHeaderWidth;
            App.LogTrace(false, "-BTW_SMS_Inbox.SetGridViewColumnHeaderWidth", false);
        }

        private void SetGridViewMessageColumnHeaderWidth()
        {
            Double scrollViewerWidth = InboxMessageScrollViewer.Width;
            // The allowance for the scroll bar is 37 by default. It is 54 when the vertical bar is
            // visible, while IsGridViewAtStart is true, or when the inner ScrollViewer cannot be
            // found: before the template is applied, the lookup returns null and the access throws
            // into the catch.
            Double scrollBarWidth = 37;

            Visibility vscrollBarVisibility = Visibility.Collapsed;

            try
            {
                ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(InboxMessageScrollViewer);
                vscrollBarVisibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
            catch
            {
                scrollBarWidth = 54;
            }

            if (vscrollBarVisibility == Visibility.Visible || this.IsGridViewAtStart)
            {
                scrollBarWidth = 54;
            }

            // Example: a 764-wide list with From 150 and Received 140, no bar showing and no
            // startup flag gives 764 − 150 − 140 − 37 = 437.
            Double gridViewMessageColumnHeaderWidth = scrollViewerWidth - this.Grid_View_From.Width - this.Grid_View_Received.Width - scrollBarWidth;

            // When the message column is the sort column, its width never drops below 67.
            // Otherwise a width of 19 or less is ignored and the column keeps its previous width.
            if (lastGridViewColumn == Grid_View_Message || (lastHeaderClicked != null ? lastHeaderClicked.Column == Grid_View_Message : false))
            {
                if (gridViewMessageColumnHeaderWidth > 67)
                {
                    Grid_View_Message.Width = gridViewMessageColumnHeaderWidth;
                }
                else
                {
                    Grid_View_Message.Width = 67;
                }
            }
            else
            {
                if (gridViewMessageColumnHeaderWidth > 19)
                {
                    Grid_View_Message.Width = gridViewMessageColumnHeaderWidth;
                }
            }
        }

        private void SetSortMessageOrder(string header, string direction)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetSortMessageOrder", false);
            string columnBinding = string.Empty;
            lastGridViewColumn = null;
            // The header is matched by its current text, so a saved header only matches while the
            // column text is the same. An unknown or empty header, as on a first run, gives
            // Received descending.
            if (header == Grid_View_Received.Header.ToString())
            {
                columnBinding = "Received";
                lastGridViewColumn = Grid_View_Received;
            }
            else if (header == Grid_View_Message.Header.ToString())
            {
                columnBinding = "Body";
                lastGridViewColumn = Grid_View_Message;
            }
            else if (header == Grid_View_From.Header.ToString())
            {
                columnBinding = "Name";
                lastGridViewColumn = Grid_View_From;
            }
            else
            {
                columnBinding = "Received";
                lastGridViewColumn = Grid_View_Received;
                direction = ListSortDirection.Descending.ToString();
            }

            // Only the exact text "Ascending" sorts ascending. Any other direction string sorts
            // descending. The matching arrow template is put on the chosen column, and
            // lastDirection is stored.
            if (direction == ListSortDirection.Ascending.ToString())
            {
                Sort(columnBinding, ListSortDirection.Ascending);
                lastGridViewColumn.HeaderTemplate = InboxMessageScrollViewer.Resources["BTWArrowUpColumnHeaderTemplate"] as DataTemplate;
                lastDirection = ListSortDirection.Ascending;
            }
            else
            {
                Sort(columnBinding, ListSortDirection.Descending);
                lastGridViewColumn.HeaderTemplate = InboxMessageScrollViewer.Resources["BTWArrowDownColumnHeaderTemplate"] as DataTemplate;
                lastDirection = ListSortDirection.Descending;
            }

            IsGridViewAtStart = true;

            App.LogTrace(false, "-BTW_SMS_Inbox.SetSortMessageOrder", false);
        }

        private void InboxMessageThemeChangeButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageThemeChangeButton_Click", false);
            // With the settings screen off, the button does nothing. Any view other than
            // "Window_Inside_Main" opens a modal SettingsForm. "Window_Default" gives a
            // tool-window frame, and every other value gives no frame.
            if (AppSettings.EnableSettingsScreen)
            {
                if (!AppSettings.SettingsScreenView.Equals(App.GetResourceString("Window_Inside_Main")))
                {
                    SettingsForm settingsForm = null;
                    if (AppSettings.SettingsScreenView.Equals(App.GetResourceString("Window_None")))
                    {
                        settingsForm = new SettingsForm(this, WindowStyle.None);
                    }
                    else if (AppSettings.SettingsScreenView.Equals(App.GetResourceString("Window_Default")))
                    {
                        settingsForm = new SettingsForm(this, WindowStyle.ToolWindow);
                    }
                    else
                    {
                        settingsForm = new SettingsForm(this, WindowStyle.None);
                    }

                    // Only a true dialog result reloads the settings through InitSettings(true).
                    if (settingsForm.ShowDialog().Value)
                    {
                        this.InitSettings(true);
                    }
                }
                else
                {
                    // Init has already built the settings grid once. Removing it first drops the
                    // earlier Close and Apply subscriptions and control, so the rebuild does not
                    // double them.
                    this.RemoveInitSettingsGrid();
                    this.InitSettingsGrid();
                    this.ShowSettingsGrid();
                }
            }

            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageThemeChangeButton_Click", false);
        }

        private void InitContactsGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InitContactsGrid", false);
            // Init calls this once. The three Click handlers are added without a prior removal, so
            // a second call would double them.
            ContactList_UsrCtrl ContactsUsrCtrl = new ContactList_UsrCtrl();
            Contacts_UsrCtrl_InsideBorder.Child = ContactsUsrCtrl;
            Contacts_UsrCtrl_InsideBorder.Tag = ContactsUsrCtrl;
            ContactsCloseButton.Click += new RoutedEventHandler(ContactsCloseButton_Click);
            ContactsDoneButton.Click += new RoutedEventHandler(ContactsDoneButton_Click);
            ContactsSearchButton.Click += new RoutedEventHandler(ContactsSearchButton_Click);
            App.LogTrace(false, "-BTW_SMS_Inbox.InitContactsGrid", false);
        }

        private void ContactsDoneButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContactsDoneButton_Click", false);
            if (Contacts_UsrCtrl_InsideBorder.Child != null)
            {
                ContactList_UsrCtrl contact = (ContactList_UsrCtrl)Contacts_UsrCtrl_InsideBorder.Child;
                // Only the first selected contact's From value is copied into the To box. With no
                // selection the To box is unchanged. Either way, the create panel is shown again.
                if (contact.SelectedContacts != null && contact.SelectedContacts.Count > 0)
                {
                    if (CreateNewMessageScrollViewer.Tag.GetType() == typeof(CreateNewMessage_UsrCtrl))
                    {
                        CreateNewMessage_UsrCtrl ctrl = (CreateNewMessage_UsrCtrl)CreateNewMessageScrollViewer.Tag;
                        ctrl.CreateNewMessageToTextBox.Text = contact.SelectedContacts[0].From.Trim();
                    }
                }
            }
            ShowCreateNewMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.ContactsDoneButton_Click", false);
        }

        /// <summary>
        /// The contacts search filters the contact list on its button.
        /// </summary>
        private void ContactsSearchButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContactsSearchButton_Click", false);
            // The same contact load as in InitSettings, with the search box text as the filter.
            Contact.GetAllContactLists(ContactsSearchTextBox.Text, listSMSMessage);
            App.LogTrace(false, "-BTW_SMS_Inbox.ContactsSearchButton_Click", false);
        }

        private void ContactsCloseButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.ContactsCloseButton_Click", false);
            ShowCreateNewMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.ContactsCloseButton_Click", false);
        }

        private void InitSettingsGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InitSettingsGrid", false);
            Settings_UsrCtrl SettingsUsrCtrl = new Settings_UsrCtrl();
            Setting_UsrCtrl_InsideBorder.Child = SettingsUsrCtrl;
            Setting_UsrCtrl_InsideBorder.Tag = SettingsUsrCtrl;
            SettingCloseButton.Click += new RoutedEventHandler(SettingCloseButton_Click);
            SettingApplyButton.Click += new RoutedEventHandler(SettingApplyButton_Click);
            App.LogTrace(false, "-BTW_SMS_Inbox.InitSettingsGrid", false);
        }

        private void RemoveInitSettingsGrid()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.RemoveInitSettingsGrid", false);
            Setting_UsrCtrl_InsideBorder.Child = null;
            Setting_UsrCtrl_InsideBorder.Tag = null;
            SettingCloseButton.Click -= new RoutedEventHandler(SettingCloseButton_Click);
            SettingApplyButton.Click -= new RoutedEventHandler(SettingApplyButton_Click);
            App.LogTrace(false, "-BTW_SMS_Inbox.RemoveInitSettingsGrid", false);
        }

        private void SettingApplyButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SettingApplyButton_Click", false);
            if (Setting_UsrCtrl_InsideBorder.Child != null)
            {
                Settings_UsrCtrl settings = (Settings_UsrCtrl)Setting_UsrCtrl_InsideBorder.Child;
                // The settings reload runs only when the control reports a successful save. The
                // inbox is shown in either case.
                if (settings.SaveSettingsData())
                {
                    this.InitSettings(true);
                }
            }
            ShowInboxMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.SettingApplyButton_Click", false);
        }

        private void SettingCloseButton_Click(object sender, RoutedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SettingCloseButton_Click", false);
            ShowInboxMessageGrid();
            App.LogTrace(false, "-BTW_SMS_Inbox.SettingCloseButton_Click", false);
        }

        public void RemoveEvents()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.RemoveEvents", false);
            // A new delegate built from the same method and target compares equal to the
            // subscribed one, so -= removes the earlier subscription.
            BTW_SMS_EventHelper.SMSUpdatedMessageListEvent -= new BTW_SMS_EventHelper.SMSUpdatedMessageListCallbackHandler(BTW_SMS_EventHelper_SMSUpdatedMessageListEvent);
            App.MAPStateCallBackEvent -= new App.MAPStateCallBackHandler(App_MAPStateCallBackEvent);
            App.APPSMSStatusBarStatusEvent -= new App.APPSMSStatusBarStatusHandler(App_APPSMSStatusBarStatusEvent);
            BTW_SMS_EventHelper.SMSBatteryEvent -= new BTW_SMS_EventHelper.SMSBatteryHandler(BTW_SMS_EventHelper_SMSBatteryEvent);
            BTW_SMS_EventHelper.SMSCarrierNameEvent -= new BTW_SMS_EventHelper.SMSCarrierNameHandler(BTW_SMS_EventHelper_SMSCarrierNameEvent);
            BTW_SMS_EventHelper.SMSPhoneSignalStrengthEvent -= new BTW_SMS_EventHelper.SMSPhoneSignalStrengthHandler(BTW_SMS_EventHelper_SMSPhoneSignalStrengthEvent);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            App.LogTrace(false, "-BTW_SMS_Inbox.RemoveEvents", false);
        }

        public void Init()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.Init", false);
            // The status values start from AppSettings before any phone callback arrives.
            this.SetDeviceName(string.Empty);
            this.SetCarrierName(AppSettings.CarrierName);
            this.SetBatteryLevel(AppSettings.BatteryLevel);
            this.SetPhoneSignalStrength(AppSettings.PhoneSignalStrength);

            wbtapiM.wbtOSUtils osUtils = new wbtapiM.wbtOSUtils();
            // Two strings fetched from wbtOSUtils by numeric id are joined with a slash and stored
            // on the maximize/restore image.
            MaxRestoreImage.Tag = osUtils.GetStringFromBtrez(16316) + "/" + osUtils.GetStringFromBtrez(16317);
            this.InboxMessageSearchTextBox.LostFocus += new RoutedEventHandler(InboxMessageSearchTextBox_LostFocus);
            this.InboxMessageSearchTextBox.GotFocus += new RoutedEventHandler(InboxMessageSearchTextBox_GotFocus);
            this.ViewAndReplyMessageBackButton.Click += new RoutedEventHandler(ViewAndReplyMessageBackButton_Click);
            this.InboxMessageCreateButton.Click += new RoutedEventHandler(InboxMessageCreateButton_Click);
            this.CreateNewMessageBackInboxButton.Click += new RoutedEventHandler(CreateNewMessageBackInboxButton_Click);

            // The create, contacts and settings panels are built before the first
            // ShowInboxMessageGrid. That call runs before InitLoad, so it uses the declared window
            // Width, and with animation on it hides the four other panels.
            this.InitCreateNewMessageGrid();
            this.InitContactsGrid();
            this.InitSettingsGrid();
            ShowInboxMessageGrid();

            this.InboxMessageExitButton.Click += new RoutedEventHandler(InboxMessageExitButton_Click);
            this.InboxMessageHelpButton.Click += new RoutedEventHandler(InboxMessageHelpButton_Click);
            this.InboxMessageMinimizeButton.Click += new RoutedEventHandler(InboxMessageMinimizeButton_Click);
            this.InboxMessageMaximizeButton.Click += new RoutedEventHandler(InboxMessageMaximizeButton_Click);

            this.InboxMessageViewButton.Click += new RoutedEventHandler(InboxMessageViewButton_Click);
            this.ViewAndReplyMessageReplyTextBox.TextChanged += new TextChangedEventHandler(ViewAndReplyMessageReplyTextBox_TextChanged);
            this.ViewAndReplyMessageReplyTextBox.GotFocus += new RoutedEventHandler(ViewAndReplyMessageReplyTextBox_GotFocus);
            this.ViewAndReplyMessageReplyTextBox.LostFocus += new RoutedEventHandler(ViewAndReplyMessageReplyTextBox_LostFocus);

            this.CreateNewMessageClearButton.Click += new RoutedEventHandler(CreateNewMessageClearButton_Click);
            this.InboxMessageDeleteButton.Click += new RoutedEventHandler(InboxMessageDeleteButton_Click);
            this.CreateNewMessageSendButton.Click += new RoutedEventHandler(CreateNewMessageSendButton_Click);

            this.ViewAndReplyMessageReplyButton.Click += new RoutedEventHandler(ViewAndReplyMessageReplyButton_Click);

            this.CreateNewMessageScrollViewer.SizeChanged += new SizeChangedEventHandler(CreateNewMessageScrollViewer_SizeChanged);
            this.ViewAndReplyMessageScrollViewer.SizeChanged += new SizeChangedEventHandler(ViewAndReplyMessageScrollViewer_SizeChanged);

            this.InboxMessageScrollViewer.GotFocus += new RoutedEventHandler(InboxMessageScrollViewer_GotFocus);
            this.InboxMessageScrollViewer.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(InboxMessageScrollViewer_GotKeyboardFocus);
            this.InboxMessageScrollViewer.KeyDown += new KeyEventHandler(InboxMessageScrollViewer_KeyDown);
            this.InboxMessageScrollViewer.KeyUp += new KeyEventHandler(InboxMessageScrollViewer_KeyUp);

            this.InboxMessageSearchButton.Click += new RoutedEventHandler(InboxMessageSearchButton_Click);
            this.InboxSearchMessageBackButton.Click += new RoutedEventHandler(InboxSearchMessageBackButton_Click);

            this.ViewAndReplyMessageClearButton.Click += new RoutedEventHandler(ViewAndReplyMessageClearButton_Click);

            this.InboxMessageScrollViewer.SizeChanged += new SizeChangedEventHandler(InboxMessageScrollViewer_SizeChanged);

            // Keeps the button enablement in step with the connection image. IsVisibleChanged
            // fires when the image's effective visibility changes, which
            // SetSMSConnectButtonContent causes.
            StatusBarItemBlueDisconnectedImage.IsVisibleChanged += new DependencyPropertyChangedEventHandler(StatusBarItemBlueDisconnectedImage_IsVisibleChanged);


            App.LogTrace(false, "-BTW_SMS_Inbox.Init", false);
        }

        private void StatusBarItemBlueDisconnectedImage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.StatusBarItemBlueDisconnectedImage_IsVisibleChanged", false);
            EnableDisableButtonsBasedOnItemCount(this.listSMSMessage.Count, StatusBarItemBlueDisconnectedImage.Visibility.Equals(System.Windows.Visibility.Visible) ? true : false);
            App.LogTrace(false, "-BTW_SMS_Inbox.StatusBarItemBlueDisconnectedImage_IsVisibleChanged", false);
        }

        public void SetFormToOpen(FormType formType)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SetFormToOpen", false);
            // Public entry with the same mapping as the FormType constructor; other values show
            // the inbox.
            switch (formType)
            {
                case FormType.Inbox:
                    ShowInboxMessageGrid();
                    break;
                case FormType.ViewAndReply:
                    ShowViewAndReplyMessageGrid();
                    break;
                case FormType.Create:
                    ShowCreateNewMessageGrid();
                    break;
                default:
                    ShowInboxMessageGrid();
                    break;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SetFormToOpen", false);
        }

        public void SetClock()
        {
            // Short time follows the current culture's format, with minute resolution.
            this.lblTime.Text = DateTime.Now.ToShortTimeString();
        }

        public static childItem FindVisualChild<childItem>(
            DependencyObject obj) where childItem : DependencyObject
        {
            // Depth-first search that checks each child before descending into it. It returns the
            // first match and null when there is none. InboxMessageScrollViewer uses it to reach
            // the ScrollViewer inside the ListView's template.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /*>>> InitInboxMessageGrid*/
        private void MessageButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InitMessageViewAndCreateGrid(sender);
        }

        private void MessageButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // The button's Tag must be an InboxContent_UsrCtrl. Leaving the button restores the
            // normal brushes, and entering it applies the hover brushes.
            InboxContent_UsrCtrl inboxContent = (InboxContent_UsrCtrl)((Button)sender).Tag;
            inboxContent.ContactNameOfMessage.Foreground = normalForegroundBrush;
            inboxContent.MessageBorder.Background = normalBackgroundBrush;
        }

        private void MessageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            InboxContent_UsrCtrl inboxContent = (InboxContent_UsrCtrl)((Button)sender).Tag;
            inboxContent.ContactNameOfMessage.Foreground = hoverForegroundBrush;
            inboxContent.MessageBorder.Background = hoverBackgroundBrush;
        }

        private void MessageButton_KeyUp(object sender, KeyEventArgs e)
        {
            // Key up restores the normal colours. Delete also starts the delete flow with the key's
            // event args.
            MessageButton_MouseLeave(sender, null);
            if (e.Key == Key.Delete)
            {
                InboxMessageDeleteButton_Click(sender, e);
            }
        }

        private void MessageButton_KeyDown(object sender, KeyEventArgs e)
        {
            // Key down applies the hover colours that key up removes.
            MessageButton_MouseEnter(sender, null);
        }

        /// <summary>
        /// Counts the entries for a contact whose ContactMessage Tag is false. The running "(n)"
        /// count is written on the first entry, and each unread entry's name is shortened. Example:
        /// three entries with two unread show "(2)". Both buttons of the first entry then get the
        /// whole list as Tag. A missing key, a non-Boolean Tag or a name shorter than five
        /// characters throws into the empty catch, which skips the rest.
        /// </summary>
        private void CountUnReadMessages(object contactName, Dictionary<object, ArrayList> dicCheckDuplicates)
        {
            try
            {
                int iUnreadMessageCount = 0;
                InboxContent_UsrCtrl ctrl = (InboxContent_UsrCtrl)dicCheckDuplicates[contactName][0];
                foreach (InboxContent_UsrCtrl item in dicCheckDuplicates[contactName])
                {
                    if (!(Boolean)item.ContactMessage.Tag)
                    {
                        iUnreadMessageCount++;
                        ctrl.ContactNameUnreadMessageCount.Content = "(" + iUnreadMessageCount + ")";
                        item.ContactNameOfMessage.Content = SubstringOfLargeContact(item.ContactNameOfMessage.Content.ToString(), true);
                    }
                }
                ctrl.MessageButton.Tag = ctrl.MessageExpandViewButton.Tag = dicCheckDuplicates[contactName];
            }
            catch { }
        }
        private void SetFocusInboxMessageStackPanelChildren()
        {
            int iCount = iSMSMessage--;
            if (iCount > 0)
            {
                if (listSMSMessage.Count > 0)
                {
                    if (listSMSMessage.Count == iCount)
                    {
                        iCount--;
                    }
                }
            }
            else
            {
                iCount = 0;
            }

            if (listSMSMessage.Count > 0)
            {
                SMSMessage item = listSMSMessage[iCount];
            }
        }

        private string SubstringOfLargeContact(string str, Boolean isUnReadMessageCount)
        {
            // Names longer than 12 characters, or any name when the flag is set, become their
            // first five characters plus "...". Example: "ABCDEFGHIJKLM" (13 characters) gives
            // "ABCDE...". Text shorter than five characters makes Substring throw. Names of 12
            // characters or fewer without the flag are returned unchanged.
            if (str.Length > 12 || isUnReadMessageCount)
            {
                return str.Substring(0, 5) + "...";
            }
            return str;
        }

        private void MessageExpandViewButton_Click(object sender, RoutedEventArgs e)
        {
            InitMessageViewAndCreateGrid(sender);
        }

        private void InboxMessageSearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.InboxMessageSearchTextBox_PreviewKeyDown", false);
            // Enter runs the search. Handled stops the key from reaching the text box or a default
            // button.
            if (e.Key == Key.Return)
            {
                App.LogTrace(false, "InboxMessageSearchTextBox_PreviewKeyDown Send Click", false);
                this.InboxMessageSearchButton_Click(sender, e);
                e.Handled = true;
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.InboxMessageSearchTextBox_PreviewKeyDown", false);
        }
        /*<<<END - InitInboxMessageGrid*/

        private string ConvertMsgBdaToString(int wParam, int lParam)
        {
            // Each byte is cast to sbyte, so bytes of 0x80 and above print as negative decimals,
            // and the six numbers are joined with ":", so that no two addresses give the same text.
            // Example: low bits 0x00A1B2C3 give bytes 0xA1, 0xB2, 0xC3, printed "-95:-78:-61".
            // Here the string is only used to compare two addresses.
            int bdaLow = wParam;
            int bdaHigh = lParam;
            sbyte[] bdAddr = new sbyte[6];
            bdAddr[0] = (sbyte)((bdaHigh >> 16) & 0xff);
            bdAddr[1] = (sbyte)((bdaHigh >> 8) & 0xff);
            bdAddr[2] = (sbyte)(bdaHigh & 0xff);
            bdAddr[3] = (sbyte)((bdaLow >> 16) & 0xff);
            bdAddr[4] = (sbyte)((bdaLow >> 8) & 0xff);
            bdAddr[5] = (sbyte)(bdaLow & 0xff);

            return (bdAddr[0].ToString() + ":" + bdAddr[1].ToString() + ":" + bdAddr[2].ToString()
                + ":" + bdAddr[3].ToString() + ":" + bdAddr[4].ToString() + ":" + bdAddr[5].ToString());
        }

        /// <summary>
        /// handled is never set and the result is always zero, so every message still reaches the
        /// window's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handle messages...
            if (msg == WM_POWERBROADCAST)
            {
                App.LogTrace(false, "Received WM_POWERBROADCAST message", false);

                // Only the suspend notice is recorded. The disconnect on suspend is done by
                // SystemEvents_PowerModeChanged.
                if (wParam.ToInt32() == PBT_APMSUSPEND)
                {
                    App.LogTrace(false, "Suspend message", false);
                    SuspendTime = DateTime.Now;
                    App.LogTrace(false, "-MainWindow.MessageProc - System suspend at: " + this.SuspendTime.ToString(), false);
                }
            }
            else if (msg == broadcast_connect_msg)
            {
                App.LogTrace(false, "Got broadcasted SMS Editor connect message.", false);

                // ConvertMsgBdaToString reads address bytes 0–2 from the low 24 bits of lParam and
                // bytes 3–5 from the low 24 bits of wParam. The local address bytes, parsed from
                // the hex text, are packed the same way just below, so the same device gives equal
                // strings from the same conversion.
                string broadcastBda = ConvertMsgBdaToString(wParam.ToInt32(), lParam.ToInt32());
                // The local address text is parsed as hex twice. The low 24 bits and the next 24
                // bits become the two halves. Example: "001122334455" gives a low half of 0x334455
                // and a high half of 0x001122.
                int bdaLow = (int)(UInt64.Parse(App.m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier) & 0xFFFFFF);  // BDA low
                int bdaHigh = (int)((UInt64.Parse(App.m_sdeviceAddr, System.Globalization.NumberStyles.AllowHexSpecifier) >> 24) & 0xFFFFFF);  // BDA high
                string deviceBda = ConvertMsgBdaToString(bdaLow, bdaHigh);

                // A connect is tried only when the broadcast address equals this window's device
                // address. The success path matches SMSConnectButton_Click: save the config with
                // argument 1 and hide the connect button.
                if (string.Compare(broadcastBda, deviceBda) == 0)
                {
                    App.LogTrace(false, "BDAs match.  Now, try to connect.", false);

                    // Connect to the requesting device
                    if (App.SMSMAPConnect(this))
                    {
                        // Save latest connected BDA to file
                        App.m_btwConfig.MAPSaveConfig(1);
                        SMSConnectButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        App.LogTrace(false, "Connect failed", false);
                    }
                }
            }
            
            return IntPtr.Zero;
        }

        private void Window_Closing(object sender, EventArgs e)
        {
            // A new delegate for the same method and target equals the one passed to AddHook, so
            // RemoveHook detaches it. The handler's EventArgs parameter accepts the Closing
            // event's CancelEventArgs, and the close is never cancelled here.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.RemoveHook(new HwndSourceHook(WndProc));
            // Window_Loaded creates the timer, and stopping it ends the clock updates.
            Timer.Stop();
            Dispose();
        }

        private void Dispose()
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.Dispose", false);
            //Stop listening for system events (important to avoid memory leaks)
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            GC.SuppressFinalize(this);
            App.LogTrace(false, "-BTW_SMS_Inbox.Dispose", false);
        }

        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            App.LogTrace(false, "+BTW_SMS_Inbox.SystemEvents_PowerModeChanged", false);
            // Only Suspend is handled; resume and other modes are ignored. Close then raises
            // Closing, so Window_Closing's cleanup also runs.
            if (e.Mode == PowerModes.Suspend)
            {
                // The window drops the link and closes whether or not it is the startup window.
                SafeClose();
                this.Close();
            }
            App.LogTrace(false, "-BTW_SMS_Inbox.SystemEvents_PowerModeChanged", false);
        }       

    }
}
