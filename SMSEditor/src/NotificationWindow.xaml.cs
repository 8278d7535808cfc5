using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SMSEditor
{
    /// <summary>
    /// A modal "please wait" dialog that carries out a send or a delete through
    /// BTW_SMS_EventHelper and closes on its outcome: ShowDialog returns true when the phone
    /// reports the command complete, false when it reports a failure, when the request is refused,
    /// or when no answer comes within m_timeout.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        public enum MessageNotificationWindowType
        {
            WaitingWindow
        }

        public enum CommandMethodType
        {
            Send,
            Delete
        }

        private delegate void VoidDelegate();

        private readonly CommandMethodType m_commandMethodType;
        private readonly object[] m_args;
        private readonly TimeSpan m_timeout = TimeSpan.FromSeconds(30);
        private DispatcherTimer m_timer = null;
        private bool m_closed = false;

        /// <summary>
        /// Send takes [number, text]; Delete takes [ItemId]. The window type and the initial status
        /// (sending or deleting) only describe the wait, which the text already says.
        /// </summary>
        public NotificationWindow(Window owner, string title, string text, MessageNotificationWindowType windowType,
            System.Drawing.Icon icon, BTW_SMS_EventHelper.SMSMessageStatus smsMessageStatus,
            CommandMethodType commandMethodType, object[] args)
        {
            App.LogTrace(false, "+NotificationWindow.NotificationWindow " + commandMethodType + " " + smsMessageStatus, false);
            this.InitializeComponent();
            this.Owner = owner;
            this.Title = title;
            NotificationTextBlock.Text = text;
            if (icon != null)
            {
                NotificationImage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            m_commandMethodType = commandMethodType;
            m_args = args;
            App.LogTrace(false, "-NotificationWindow.NotificationWindow", false);
        }

        /// <summary>
        /// The command starts once the dialog shows, after the status handler is in place, so its
        /// answer cannot be missed. It runs on a worker thread because the helper's delete waits
        /// 1.5 s after its request.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            App.LogTrace(false, "+NotificationWindow.Window_ContentRendered", false);
            BTW_SMS_EventHelper.SMSMessageStatusEvent += new BTW_SMS_EventHelper.SMSMessageStatusHandler(BTW_SMS_EventHelper_SMSMessageStatusEvent);
            m_timer = new DispatcherTimer();
            m_timer.Interval = m_timeout;
            m_timer.Tick += delegate
            {
                App.LogTrace(true, "NotificationWindow: no answer from the phone", false);
                SetResult(false);
            };
            m_timer.Start();
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool requested;
                if (m_commandMethodType == CommandMethodType.Send)
                {
                    requested = BTW_SMS_EventHelper.SendSMSMessage((string)m_args[0], (string)m_args[1]);
                }
                else
                {
                    requested = BTW_SMS_EventHelper.DeleteSMSMessage(Convert.ToInt32(m_args[0]));
                }
                if (!requested)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (VoidDelegate)(() => SetResult(false)));
                }
            });
            App.LogTrace(false, "-NotificationWindow.Window_ContentRendered", false);
        }

        /// <summary>
        /// Raised on the callback thread. Only the outcome of this window's command counts: a
        /// mark-as-read also reports MSG_STATUS_DELETE_COMPLETE, but never while a send waits.
        /// </summary>
        private void BTW_SMS_EventHelper_SMSMessageStatusEvent(string str, BTW_SMS_EventHelper.SMSMessageStatus smsMessageStatus)
        {
            App.LogTrace(false, "NotificationWindow status " + smsMessageStatus + " " + str, true);
            bool? result = null;
            switch (smsMessageStatus)
            {
                case BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_SEND_COMPLETE:
                case BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_SEND_FAIL:
                    if (m_commandMethodType == CommandMethodType.Send)
                    {
                        result = smsMessageStatus == BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_SEND_COMPLETE;
                    }
                    break;
                case BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETE_COMPLETE:
                case BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETE_FAIL:
                    if (m_commandMethodType == CommandMethodType.Delete)
                    {
                        result = smsMessageStatus == BTW_SMS_EventHelper.SMSMessageStatus.MSG_STATUS_DELETE_COMPLETE;
                    }
                    break;
            }
            if (result.HasValue)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (VoidDelegate)(() => SetResult(result.Value)));
            }
        }

        /// <summary>
        /// The first outcome closes the dialog; a later one (or the timer) finds it closed.
        /// </summary>
        private void SetResult(bool result)
        {
            if (!m_closed)
            {
                App.LogTrace(false, "NotificationWindow result " + result, true);
                this.DialogResult = result;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_closed = true;
            if (m_timer != null)
            {
                m_timer.Stop();
            }
            BTW_SMS_EventHelper.SMSMessageStatusEvent -= new BTW_SMS_EventHelper.SMSMessageStatusHandler(BTW_SMS_EventHelper_SMSMessageStatusEvent);
        }
    }
}
