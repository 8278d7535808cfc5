/*
 * Turns phone messaging callbacks raised through App into static events for a UI and keeps an
 * in-memory list of downloaded messages. The constructor attaches the count, message and wait
 * callbacks, then Init enables notifications and requests a download. A count notification resets
 * the batch counters and requests messages by index through AddMessage and ReadMessageAndWait.
 * Each message callback normalises the timestamp and sender and appends an SMSMessage; when the
 * number added reaches iMessageToRead, the list is sorted newest first and the list and
 * unread-count events fire. The static delete and read requests record their index and action in
 * static fields, which the later deleted notification uses to update the list.
 */
namespace SMSEditor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Management;
    using System.Threading;
    using wbtapiM;
    using System.Text.RegularExpressions;
    using System.Linq;
    using System.Windows.Forms;

    public class BTW_SMS_EventHelper
    {
        #region Callback Methods for External Developers
        /// <summary>
        /// Static events, so handlers attached once receive notifications from every instance; the
        /// carrier, battery, signal, list, unread-count and message-status events are checked for
        /// null before raising.
        /// </summary>
        public static event SMSUnReadMessageCountHandler SMSUnReadMessageCountEvent;
        public static event SMSUpdatedMessageListCallbackHandler SMSUpdatedMessageListEvent;
        public static event SMSStatusBarStatusHandler SMSStatusBarStatusEvent;
        public static event SMSProgressBarHandler SMSProgressBarEvent;
        public static event SMSCarrierNameHandler SMSCarrierNameEvent;
        public static event SMSBatteryHandler SMSBatteryEvent;
        public static event SMSPhoneSignalStrengthHandler SMSPhoneSignalStrengthEvent;
        public static event SMSMessageStatusHandler SMSMessageStatusEvent;


        /// <summary>
        /// Receives the unread total computed by UnReadSMSMessageCount, raised only when it differs
        /// from the last total raised.
        /// </summary>
        public delegate void SMSUnReadMessageCountHandler(int count);
        /// <summary>
        /// SMSUpdatedMessageListCallbackHandler updates SMS message list when SMS download is completed.
        /// </summary>
        /// <param name="smsMessageList">SMS message list</param>
        public delegate void SMSUpdatedMessageListCallbackHandler(List<SMSMessage> smsMessageList);
        /// <summary>
        /// SMSStatusBarStatusHandler updates Status bar information to user when SMS Download is in progress.
        /// </summary>
        /// <param name="str">Message to the user</param>
        public delegate void SMSStatusBarStatusHandler(string str);
        /// <summary>
        /// SMSProgressBarHandler updates the progress bar when SMS message download is in progress.
        /// </summary>
        /// <param name="value">value between 0 and maxValue. This is the percentage of SMS messages downloaded.</param>
        /// <param name="maxValue">Total Number of SMS messages in inbox.</param>
        /// <param name="visibility">When this boolean is false Progress Bar should be hidden.</param>
        /// <param name="str">Replacement message for progress bar in case of failure.</param>
        public delegate void SMSProgressBarHandler(int value, int maxValue, bool visibility, string str);
        /// <summary>
        /// Receives AppSettings.CarrierName, which is String.Empty when the phone reports no name.
        /// </summary>
        public delegate void SMSCarrierNameHandler(string carrierName);
        /// <summary>
        /// Receives lValue1 of the battery notification as reported, after it is stored in
        /// AppSettings.BatteryLevel.
        /// </summary>
        public delegate void SMSBatteryHandler(int value);
        /// <summary>
        /// Receives lValue1 of the signal notification as reported, after it is stored in
        /// AppSettings.PhoneSignalStrength.
        /// </summary>
        public delegate void SMSPhoneSignalStrengthHandler(int value);
        /// <summary>
        /// Receives a localised text and outcome code for a send or delete, raised through
        /// FireSMSMessageStatusEvent.
        /// </summary>
        public delegate void SMSMessageStatusHandler(string str, SMSMessageStatus smsMessageStatus);


        /// <summary>
        /// Batch counters: iNumberOfMessageAdded counts message callbacks since the last count
        /// notification, iMessageToRead is how many the batch expects, and
        /// iNumberOfMessageDownloaded is advanced by the wait callback; the list events fire when
        /// added equals to-read.
        /// </summary>
        public int iNumberOfMessageAdded, iNumberOfMessageDownloaded, iMessageToRead;

        /// <summary>
        /// Milliseconds Init blocks between enabling notifications and requesting the download; the
        /// constructor's Init call always uses this initial 1000, so a change only affects later
        /// Init calls.
        /// </summary>
        public int iSleepDelay = 1000;

        #endregion

        #region Decalration of variables
        /// <summary>
        /// object of wbtapiM.BTWConfig
        /// </summary>
        private static BTWConfig m_btwConfig = null;
        /// <summary>
        /// Index of the message to be deleted or read.
        /// -1 means No message is under determining the status of being deleted or read.
        /// </summary>
        private static int iIndex = -1;
        /// <summary>
        /// SMSMessageReadDeleteType.Read means message determind by iIndex needs to be MARKED as READ
        /// SMSMessageReadDeleteType.Delete means message determind by iIndex needs to be MARKED as DELETED
        /// </summary>
        private static SMSMessageReadDeleteType eSMSMessageReadDeleteType = SMSMessageReadDeleteType.None;
        #endregion

        #region BTWLib 3.4 Callback Hanlders
        private void App_SMSCallbackCountEvent(Int32 lStatus, Int32 lValue1, Int32 lValue2, String lpMsg, Object userData)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.App_SMSCallbackCountEvent", false);

            // Statuses ordered before MSG_STATUS_UPDATE_SEND_COMPLETE in SMSNotificationStatus
            // (new message, connection, read complete, download complete) take the download path
            // (connection and read complete only log);
            // everything from send complete onward is handled in the else branch, so reordering
            // the enum changes which path a status takes.
            if ((int)SMSNotificationStatus.MSG_STATUS_UPDATE_SEND_COMPLETE >  lStatus)
            {
                // A negative lStatus matches no case and keeps these defaults, so iMessageToRead
                // becomes 0 and AddMessage(0, false) goes straight to NoSMSInList.
                bool isDownloadComplete = false;
                int iSmsCountValue = 0;
                bool isNewMessage = false;
                switch (lStatus)
                {
                    //new message
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_NEW_MESSAGE:
                        isDownloadComplete = false;
                        // For a new message lValue1 is the index to read; it is also written to
                        // iInboxMessageCount until FireSMSMessageCountAndListEvents recomputes
                        // that from the list size.
                        iSmsCountValue = lValue1;
                        isNewMessage = true;
                        iInboxMessageCount = iSmsCountValue;
                        App.LogTrace(false, "MSG_STATUS_UPDATE_NEW_MESSAGE to add with index ------" + iSmsCountValue, true);
                        // SMSStatusBarStatusEvent is raised without a null check here and
                        // throughout, so a handler must be attached before any callback arrives or
                        // a NullReferenceException is thrown.
                        SMSStatusBarStatusEvent(App.GetResourceString("New_Message_Receive_Start_Message_Event"));
                        break;
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_CONNECTION:
                        App.LogTrace(false, "MSG_STATUS_UPDATE_CONNECTION", true);
                        // Connection and read-complete notices start no batch, so a download that
                        // is still delivering keeps its counters.
                        return;
                    //after reading full message
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_READ_COMPLETE:
                        App.LogTrace(false, "MSG_STATUS_UPDATE_READ_COMPLETE", true);
                        return;
                    //all SMS messages are downloaded
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_DOWNLOAD_COMPLETE:
                        // For download complete lValue1 is the inbox size, e.g. 5 leads AddMessage
                        // to request indexes 0 through 4.
                        isDownloadComplete = true;
                        iSmsCountValue = lValue1;
                        isNewMessage = false;
                        iInboxMessageCount = iSmsCountValue;
                        App.LogTrace(false, "MSG_STATUS_UPDATE_DOWNLOAD_COMPLETE for " + iSmsCountValue, true);
                        SMSStatusBarStatusEvent(App.GetResourceString("Message_Download_Complete_Message_Event"));
                        break;
                }

                // Only a full download clears the list, so it is rebuilt from scratch, while a
                // single new message is appended to the existing entries.
                if (isDownloadComplete)
                {
                    listSMSMessage.Clear();
                }
                // Reset per batch so completion is judged per batch: the sort and list events run
                // when iNumberOfMessageAdded reaches iMessageToRead.
                iNumberOfMessageAdded = 0;
                iNumberOfMessageDownloaded = 0;
                
                // A new message batch expects one message callback; a download expects one per
                // inbox entry, e.g. 5. A count of 0 makes iMessageToRead 0, and AddMessage then
                // publishes the list at once.
                if (isNewMessage)
                    iMessageToRead = 1;
                else
                    iMessageToRead = iSmsCountValue;
                // The two-argument overload leaves bIsWaitHandlerEnabled as it was, so
                // App_SMSWaitHandlerEvent chains further reads only if the three-argument overload
                // enabled it earlier.
                AddMessage(iSmsCountValue, isNewMessage);
                

                // Clears the flag set by Init, so it only shows whether a count notification on
                // this path has arrived since Init.
                if (IsInitMapDownloadMessage)
                {
                    IsInitMapDownloadMessage = false;
                }
            }
            else
            {
                // Statuses with no case here (phonebook ready, roam, service, setup and any value
                // past the enum) only produce the entry and exit traces.
                switch (lStatus)
                {
                    //message sent complete
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_SEND_COMPLETE:
                        // lValue1 of 1 or more counts as success; 0 or a negative value raises
                        // only the failure status event and leaves the status bar alone.
                        if (lValue1 >= 1)
                        {
                            FireSMSMessageStatusEvent(App.GetResourceString("Message_Send_Successfully"), SMSMessageStatus.MSG_STATUS_SEND_COMPLETE);
                            App.LogTrace(false, "MSG_STATUS_UPDATE_SEND_COMPLETE ", true);
                            SMSStatusBarStatusEvent(App.GetResourceString("Message_Send_Complete_Message_Event"));
                            // Built from the cached counters, e.g. inbox 5 and unread 2 give the
                            // Inbox_Message_Count text, " (5) ", the Unread_Message_Count text and
                            // " (2) ".
                            string statusMessage = App.GetResourceString("Inbox_Message_Count")+" (" + iInboxMessageCount.ToString() + ") " + App.GetResourceString("Unread_Message_Count") + " (" + iUnReadMessage.ToString() + ") "; 
                            SMSStatusBarStatusEvent(statusMessage);
                            // Passing false for visibility hides the progress bar and shows the
                            // up-to-date text in its place.
                            SMSProgressBarEvent(iNumberOfMessageAdded, iMessageToRead, false, App.GetResourceString("All_Messages_Are_Upto_Date"));
                        }
                        else
                        {
                            FireSMSMessageStatusEvent(App.GetResourceString("Message_Not_Send"), SMSMessageStatus.MSG_STATUS_SEND_FAIL);
                        }
                        break;
                    //message deleted
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_MESSAGE_DELETED:
                        if (lValue1 >= 1)
                        {
                            FireSMSMessageStatusEvent(App.GetResourceString("Message_Deleted_Successfully"), SMSMessageStatus.MSG_STATUS_DELETE_COMPLETE);
                            // Applies the static index and action recorded by DeleteSMSMessage or
                            // ReadSMSMessage; both requests go through MAPDeleteMessage, so this
                            // one notification completes either kind.
                            UpdateSMSMessageListEntries(iIndex, eSMSMessageReadDeleteType);
                            ResetIndexAndSMSMessageReadDeleteType();
                            App.LogTrace(false, "MSG_STATUS_UPDATE_MESSAGE_DELETED deleted or read ", true);
                            SMSStatusBarStatusEvent(App.GetResourceString("Message_Deleted_Read_Message_Event"));
                            string statusMessage = App.GetResourceString("Inbox_Message_Count")+" (" + iInboxMessageCount.ToString() + ") " + App.GetResourceString("Unread_Message_Count") + " (" + iUnReadMessage.ToString() + ") ";
                            SMSStatusBarStatusEvent(statusMessage);
                            SMSProgressBarEvent(iNumberOfMessageAdded, iMessageToRead, false, App.GetResourceString("All_Messages_Are_Upto_Date"));
                        }
                        else
                        {
                            // On failure the recorded index and action stay set, so the next
                            // successful deleted notification applies them unless a new request
                            // has replaced them.
                            FireSMSMessageStatusEvent(App.GetResourceString("Message_Not_Deleted"), SMSMessageStatus.MSG_STATUS_DELETE_FAIL);
                        }
                        break;
                    //carrier name
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_PHONE_CARRIER:
                        // Null or empty carrier text is stored as String.Empty, so handlers never
                        // receive null.
                        if ((lpMsg != null) && (lpMsg.Length > 0))
                        {
                            AppSettings.CarrierName = lpMsg;
                        }
                        else
                        {
                            AppSettings.CarrierName = String.Empty;
                        }
                        if(SMSCarrierNameEvent!=null)
                            SMSCarrierNameEvent(AppSettings.CarrierName);
                        break;
                    //phone signal strengh
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_PHONE_SIGNAL:
                        // Stored as reported, with no scaling or range check.
                        AppSettings.PhoneSignalStrength = lValue1;
                        if (SMSPhoneSignalStrengthEvent != null)
                            SMSPhoneSignalStrengthEvent(AppSettings.PhoneSignalStrength);
                        break;
                     //phone battery level
                    case (int)SMSNotificationStatus.MSG_STATUS_UPDATE_PHONE_BATTERY:
                        AppSettings.BatteryLevel = lValue1;
                        if (SMSBatteryEvent != null)
                            SMSBatteryEvent(AppSettings.BatteryLevel);
                        break;
                }
            }
            App.LogTrace(false, "-BTW_SMS_EventHelper.App_SMSCallbackCountEvent", false);
        }

        /// <summary>
        /// Strips a trailing "+HHmm" or "-HHmm" zone so the remainder can match the zone-less
        /// entries of DateFormats, e.g. "20090623T163134+0500" becomes "20090623T163134" and
        /// "2009-06-23T16:31:34" stays as it is. A '+' at position 0 is ignored because only
        /// indexes above 0 count.
        /// </summary>
        string RemoveUTCOffset(string timeStamp)
        {
            try
            {
                string zonelessTimeStamp = string.Empty;
                int plusIndex = -1;
                int minusIndex = -1;
                // Any '+' after position 0 counts as a zone start, searched from the start of the
                // string.
                plusIndex = timeStamp.IndexOf("+");
                // The date takes the first 8 (compact) or 10 (dashed) characters; a zone's '-'
                // comes after it, and the dashes of a dashed date (at 4 and 7) are not a zone.
                minusIndex = timeStamp.IndexOf("-", Math.Min(8, timeStamp.Length));
                
                // A '+' takes precedence over a later '-'; for example "20090623T163134-0700" has
                // no '+', its '-' sits at 15, and it becomes "20090623T163134".
                if (plusIndex > 0)
                    zonelessTimeStamp  = timeStamp.Remove(plusIndex);
                else if(minusIndex > 0)
                    zonelessTimeStamp = timeStamp.Remove(minusIndex);
                else
                    zonelessTimeStamp = timeStamp;

                return zonelessTimeStamp;
            }
            catch
            {
                // Reached only on an exception such as a null argument; the caller passes only
                // non-empty stamps.
                return DateTime.Now.ToString();
            }
            
        }

        /// <summary>
        /// Rebuilds a compact stamp into text DateTime.Parse accepts by inserting separators at
        /// fixed positions: "20090623T163134+0500" becomes "2009-06-23T16:31:34+05:00". Fewer than
        /// 15 characters make Substring throw, and the current time is returned.
        /// </summary>
        string ConvertToReadableDateTime(string timeStamp)
        {
            try
            {
                string DateTimeString = string.Empty;
                //20090623T163134+0500 ==> 2009-06-23 4:31:34 PM

                DateTimeString = timeStamp.Substring(0, 4);
                DateTimeString += "-";
                DateTimeString += timeStamp.Substring(4, 2);
                DateTimeString += "-";
                DateTimeString += timeStamp.Substring(6, 2);
                DateTimeString += timeStamp.Substring(8, 1);
                DateTimeString += timeStamp.Substring(9, 2);
                DateTimeString += ":";
                DateTimeString += timeStamp.Substring(11, 2);
                DateTimeString += ":";
                DateTimeString += timeStamp.Substring(13, 2);
                // A 15-character stamp has no zone; the sign, offset hours and offset minutes are
                // appended only when the stamp is long enough to hold them.
                if (timeStamp.Length > 15)
                    DateTimeString += timeStamp.Substring(15, 1);
                if (timeStamp.Length > 16)
                {
                    DateTimeString += timeStamp.Substring(16, 2);
                    DateTimeString += ":";
                }
                if (timeStamp.Length > 18)
                {
                    DateTimeString += timeStamp.Substring(18, 2);
                }

                return DateTimeString;
            }
            catch
            {
                // Current time text, so an unreadable stamp becomes the present moment once the
                // caller parses it.
                return DateTime.Now.ToString();
            }
            

        }

        #region For Canonical Phone Number
        /// <summary>
        /// Formats tried by TryParseExact after RemoveUTCOffset; "r", "s" and "u" are the standard
        /// RFC1123, sortable and universal sortable patterns.
        /// </summary>
        string[] DateFormats = 
                        { 
                            "r", "s", "u",
                            "yyyyMMddTHHmmss",
                            "yyyyMMddTHHmmssTHHmm",
                            "yyyyMMddTHHmmsszzz"
                        };

        /// <summary>
        /// Collects each match of MatchPattern in Input, converted to T with Convert.ChangeType; no
        /// match gives an empty array, and a new Regex is built on every call.
        /// </summary>
        public T[] GetMatches<T>(string Input, string MatchPattern) where T : IConvertible
        {
            List<T> list = new List<T>();
            foreach (Match m in new Regex(MatchPattern).Matches(Input))
            {
                list.Add((T)Convert.ChangeType(m.Value, typeof(T)));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Keeps only '+' signs and digit runs, then splits the last ten characters into groups of
        /// 3, 3 and 4, with anything earlier as a prefix: "+1 (425) 555-0100" becomes
        /// "+14255550100" and then "+1(425) 555 0100". Exactly ten digits give no prefix; fewer
        /// make Substring throw and return the empty string.
        /// </summary>
        private string CanonicalPhoneNumberFormat(string PhoneNumber)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.CanonicalPhoneNumberFormat", false);
            // CanonicalPhoneNumberFormat uses this overload; its steps match GetMatches.
            string[] PhoneNumberParts = GetArrayOfMatches<string>(PhoneNumber, @"[\+]|\d+");
            string PhoneNumbers = string.Empty;
            foreach (string PhoneNum in PhoneNumberParts)
            {
                PhoneNumbers += PhoneNum;
            }
            // With no digit or '+' the original text is kept and still goes through the split
            // below.
            if (!string.IsNullOrEmpty(PhoneNumbers))
                PhoneNumber = PhoneNumbers;

            string PhNo = string.Empty;
            #region Read Actual Phone Number From Phone No Array
            try
            {
                // Offsets count back from the end: the last 4 characters, the 3 before them, the 3
                // before those, and everything earlier as part0.
                string lastPart = PhoneNumber.Substring(PhoneNumber.Trim().Length - 4, 4);
                string part2 = PhoneNumber.Substring(PhoneNumber.Trim().Length - 7, 3);
                string part1 = PhoneNumber.Substring(PhoneNumber.Trim().Length - 10, 3);
                string part0 = PhoneNumber.Substring(0, PhoneNumber.Trim().Length - 10);
                PhNo = string.Format("{0}({1}) {2} {3}", part0, part1, part2, lastPart);
            }
            catch (Exception ex)
            {
                PhNo = string.Empty;
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            #endregion
            App.LogTrace(false, "-BTW_SMS_EventHelper.CanonicalPhoneNumberFormat", false);
            return PhNo;
        }

        public T[] GetArrayOfMatches<T>(string Input, string MatchPattern) where T : IConvertible
        {
            List<T> list = new List<T>();
            foreach (Match m in new Regex(MatchPattern).Matches(Input))
            {
                list.Add((T)Convert.ChangeType(m.Value, typeof(T)));
            }
            return list.ToArray();
        }
        #endregion

        /// <summary>
        /// Handles one message returned by the phone: iStatus sets the read flag, name replaces the
        /// number as display name when given, and lIndex is stored as text so later read and delete
        /// notifications can find the entry by ItemId.
        /// </summary>
        private void App_SMSCallbackMsgEvent(Int32 lIndex, String lpSender, String lpMsg, String TimeStamp, String name, int iStatus, Object userData)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.App_SMSCallbackMsgEvent", false);
            try
            {
                if (!string.IsNullOrEmpty(TimeStamp))
                {
                    //SMSGate Format Support TimeStamp format support is yyyyMMddTHHmmsszzz +HHmm
                    DateTime datestamp;
                    try
                    {
                        // Exact formats are tried on the zone-less stamp, so the offset is dropped
                        // and the time is taken as local, e.g. "20090623T163134+0500" matches
                        // yyyyMMddTHHmmss as 16:31:34 local. Otherwise the zone-aware rebuild is
                        // parsed, and on any failure the time becomes now.
                        if(DateTime.TryParseExact(RemoveUTCOffset(TimeStamp), DateFormats, null, DateTimeStyles.AssumeLocal, out datestamp))
                        {
                            // Stored as DateTime.ToString text in the current culture, which
                            // Convert.ToDateTime reads back in the sort below.
                            TimeStamp = datestamp.ToString();
                            App.LogTrace(false, "TryParseExact TimeStamp" + TimeStamp.ToString(), true);
                        }
                        else
                        {
                            TimeStamp = DateTime.Parse(ConvertToReadableDateTime(TimeStamp), null, DateTimeStyles.AssumeLocal).ToString();
                        }
                    }
                    catch
                    {
                        TimeStamp = DateTime.Now.ToString();
                    }  
                }
                else
                {
                    TimeStamp = DateTime.Now.ToString();
                }

                App.LogTrace(false, "App_SMSCallbackMsgEvent lIndex =  " + lIndex + " lpSender = " + lpSender + " Message = " + lpMsg + " TimeStamp = " + TimeStamp + " name = " + name + " iStatus = " + iStatus, true);
                bool isRead = true;
                // Only SMS_STATUS_UNREAD marks a message unread; every other status value counts
                // as read.
                if (iStatus == (int)iSmsStatusType.SMS_STATUS_UNREAD)
                    isRead = false;
                else
                    isRead = true;

                // The raw sender is kept when formatting returns an empty string.
                string canonicalSender = CanonicalPhoneNumberFormat(lpSender);
                if (!string.IsNullOrEmpty(canonicalSender))
                    lpSender = canonicalSender;
                // A message with an empty sender is not added but still counts toward
                // iNumberOfMessageAdded below, so the batch can still complete.
                if (!String.IsNullOrEmpty(lpSender))
                {
                    App.LogTrace(false, "App_SMSCallbackMsgEvent:  lpSender is not empty", true);
                    if (String.IsNullOrEmpty(name))
                    {
                        // With no contact name the number is used both as display name and as
                        // sender; the identifier is "1000" followed by a random non-negative int.
                        listSMSMessage.Add(new SMSMessage(lpSender, lpMsg, lpSender, "1000" + random.Next(), lIndex.ToString(), System.DateTime.Now.Date.ToString(), isRead, TimeStamp, String.Empty, "GK"));
                    }
                    else
                    {
                        listSMSMessage.Add(new SMSMessage(name, lpMsg, lpSender, "1000" + random.Next(), lIndex.ToString(), System.DateTime.Now.Date.ToString(), isRead, TimeStamp, String.Empty, "GK"));
                    }
                }

                SMSStatusBarStatusEvent(App.GetResourceString("A_Message_Downloading_Message_Event"));
                // The progress value is the count before this message, e.g. 0 of 5 for the first
                // of a five-message download.
                SMSProgressBarEvent(iNumberOfMessageAdded, iMessageToRead, true, string.Empty);

                iNumberOfMessageAdded++;
                // Equality rather than greater-or-equal, so only the callback that brings the
                // count exactly to iMessageToRead finishes the batch; with 5 expected, the fifth
                // message triggers the sort and events.
                if (iMessageToRead == iNumberOfMessageAdded)
                {
                    // Ascending by Received parsed as a date, where unreadable dates count as now
                    // and ties fall back to ItemId string order, so "10" sorts before "9"; Reverse
                    // then puts the newest first.
                    listSMSMessage.Sort(delegate(SMSMessage SMSMessage1, SMSMessage SMSMessage2)
                    {
                        DateTime SMSDate1;
                        DateTime SMSDate2;
                        try
                        {
                            SMSDate1 = Convert.ToDateTime(SMSMessage1.Received);
                        }
                        catch
                        {
                            SMSDate1 = DateTime.Now;
                        }
                        try
                        {
                            SMSDate2 = Convert.ToDateTime(SMSMessage2.Received);
                        }
                        catch
                        {
                            SMSDate2 = DateTime.Now;
                        }
                        if (SMSDate1.CompareTo(SMSDate2) != 0)
                            return SMSDate1.CompareTo(SMSDate2);
                        return SMSMessage1.ItemId.CompareTo(SMSMessage2.ItemId);
                    });
                    listSMSMessage.Reverse();

                    // Recomputes the inbox and unread counts before the status text below is
                    // built, so the text shows the new totals.
                    FireSMSMessageCountAndListEvents();

                    string statusMessage = App.GetResourceString("Inbox_Message_Count")+" (" + iInboxMessageCount.ToString() + ") " + App.GetResourceString("Unread_Message_Count") + " (" + iUnReadMessage.ToString() + ") ";
                    SMSStatusBarStatusEvent(statusMessage);
                    SMSProgressBarEvent(iNumberOfMessageAdded, iMessageToRead, false, App.GetResourceString("All_Messages_Are_Upto_Date"));
                }
            }
            catch (Exception ex)
            {
                // An exception before the increment leaves iNumberOfMessageAdded unchanged for
                // this message.
                App.LogTrace(false, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            finally
            {
                App.LogTrace(false, "-BTW_SMS_EventHelper.App_SMSCallbackMsgEvent", false);
            }

        }

        /// <summary>
        /// Forwards a status text unchanged to the static status-bar event.
        /// </summary>
        private void App_APPSMSStatusBarStatusEvent(string str)
        {
            SMSStatusBarStatusEvent(str);
        }

        #region SMS Waiting Handler
        /// <summary>
        /// Set only by the three-argument AddMessage; while false, App_SMSWaitHandlerEvent records
        /// the handle and index but requests nothing.
        /// </summary>
        bool bIsWaitHandlerEnabled;

        public delegate int SMSWaitHandler1(int lHandle, int lIndex);
        /// <summary>
        /// Chains reads one at a time: each wait callback advances iNumberOfMessageDownloaded and,
        /// until it equals iMessageToRead, reads that index. With 3 to read, the callbacks request
        /// indexes 1 and 2, and the third stops. The handle and index are stored on every call.
        /// </summary>
        private void App_SMSWaitHandlerEvent(int lHandle, int lIndex)
        {
            this.lHandle = lHandle;
            this.lIndex = lIndex;
            if (bIsWaitHandlerEnabled)
            {
                iNumberOfMessageDownloaded++;
                if (iMessageToRead != iNumberOfMessageDownloaded)
                {
                    ReadMessageAndWait(lHandle, iNumberOfMessageDownloaded);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Copies App's configuration into the static field the static send, read and delete
        /// methods use, so an instance must exist before those are called. Init raises the
        /// status-bar event during construction, so its handler must be attached first. Each
        /// instance adds its own handlers to App's events.
        /// </summary>
        public BTW_SMS_EventHelper()
        {
            m_btwConfig = App.m_btwConfig;

            App.SMSCallbackCountEvent += new App.SMSCallbackCountHandler(App_SMSCallbackCountEvent);
            App.SMSCallbackMsgEvent += new App.SMSCallbackMsgHandler(App_SMSCallbackMsgEvent);
            App.SMSWaitHandlerEvent += new App.SMSWaitHandler(App_SMSWaitHandlerEvent);

           Init();
            
        }

        /// <summary>
        /// Supplies the random part of the identifier built in App_SMSCallbackMsgEvent.
        /// </summary>
        Random random = new Random();
        /// <summary>
        /// The same list object is passed to SMSUpdatedMessageListEvent, so handlers receive the
        /// live list rather than a copy; it is ordered newest first after each completed batch.
        /// </summary>
        public List<SMSMessage> listSMSMessage = new List<SMSMessage>();
        /// <summary>
        /// Handle and index last reported by App_SMSWaitHandlerEvent; -1 until the first such
        /// callback.
        /// </summary>
        int lHandle = -1;
        int lIndex = -1;

        /// <summary>
        /// Enables notifications, waits iSleepDelay milliseconds on the calling thread, then
        /// requests a download; results come back later through App_SMSCallbackCountEvent rather
        /// than a return value.
        /// </summary>
        public void Init()
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.Init", false);
            m_btwConfig.MAPSetNotification(App.m_lHandle, 1);
            App.LogTrace(false, "After calling MAPSetNotification", true);

            SMSStatusBarStatusEvent(App.GetResourceString("Message_Downloading_Started_Message_Event"));
            Thread.Sleep(iSleepDelay);
            SMSStatusBarStatusEvent(App.GetResourceString("Message_Downloading_After_Wait_Message_Event"));

            m_btwConfig.MAPDownloadMessage(App.m_lHandle, 0);
            App.LogTrace(false, "After calling MAPDownloadMessage", false);
            IsInitMapDownloadMessage = true;

            App.LogTrace(false, "-BTW_SMS_EventHelper.Init", false);
        }
        /// <summary>
        /// Last unread total raised; because it starts at 0, a first list with no unread messages
        /// raises no unread event.
        /// </summary>
        private int iUnReadMessage = 0;
        /// <summary>
        /// Shown in status texts; set from lValue1 by count notifications and from the list size by
        /// FireSMSMessageCountAndListEvents.
        /// </summary>
        private int iInboxMessageCount = 0;
        /// <summary>
        /// Set by Init and cleared by the next count notification that takes the download path.
        /// </summary>
        bool IsInitMapDownloadMessage = false;

        #region Normal/Extra Methods
        /// <summary>
        /// Counts are refreshed first and the unread event may fire, then the list event carries
        /// the live list.
        /// </summary>
        public void FireSMSMessageCountAndListEvents()
        {
            iInboxMessageCount = listSMSMessage.Count;
            UnReadSMSMessageCount();
            if (SMSUpdatedMessageListEvent != null)
                SMSUpdatedMessageListEvent(listSMSMessage);
        }

        /// <summary>
        /// Variant that sets bIsWaitHandlerEnabled: only index 0 is requested here, and
        /// App_SMSWaitHandlerEvent requests the rest one by one.
        /// </summary>
        private void AddMessage(int count, bool isItCountIndex, bool isEnabled)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.AddMessage", false);
            bIsWaitHandlerEnabled = isEnabled;
            try
            {
                App.LogTrace(false, "Message to download/read" + count, true);

                // In index mode count is the single message index to read, and progress shows 1 of
                // iMessageToRead.
                if (isItCountIndex) // if iCount isItCountIndex then count is iIndex of the Message.
                {
                    SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_To_Download_Message_Event"), iMessageToRead));
                    ReadMessageAndWait(App.m_lHandle, count);
                    SMSProgressBarEvent(1, iMessageToRead, true, string.Empty);

                    SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_Reading_Message_Event"), 1));
                    // A fixed 300 ms pause after the one request blocks the caller.
                    Thread.Sleep(300);
                }
                else // count refers to Number of Inbox SMS messages.
                {
                    // A count of 0 or less publishes the current list and totals at once, because
                    // no message callback will arrive to complete the batch.
                    if (count > 0)
                    {
                        SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_To_Download_Message_Event"), iMessageToRead));
                    }
                    else
                    {
                        NoSMSInList();
                        return;
                    }
                    for (int i = 0; i < 1; i++)
                    {
                        ReadMessageAndWait(App.m_lHandle, i);

                        SMSProgressBarEvent(i, iMessageToRead, true, string.Empty);

                        SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_Reading_Message_Event"), i));

                        App.LogTrace(false, "MAPReadMessage" + count, true);
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-BTW_SMS_EventHelper.AddMessage", false);
        }

        /// <summary>
        /// Only sends requests: the messages arrive later through App_SMSCallbackMsgEvent. In index
        /// mode count is the index to read; otherwise every index from 0 to count-1 is read in
        /// turn.
        /// </summary>
        private void AddMessage(int count, bool isItCountIndex)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.AddMessage", false);
            try
            {
                App.LogTrace(false, "Message to download/read" + count, true);

                if (isItCountIndex) // if iCount isItCountIndex then count is iIndex of the Message.
                {
                    SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_To_Download_Message_Event"), iMessageToRead));
                    ReadMessageAndWait(App.m_lHandle, count);
                    SMSProgressBarEvent(1, iMessageToRead, true, string.Empty);
                    SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_Downloading_Message_Event"), 1));
                    Thread.Sleep(300);
                }
                else // count refers to Number of Inbox SMS messages.
                {
                    // Zero or a negative count means an empty inbox, so NoSMSInList publishes the
                    // list and totals now instead of waiting for message callbacks.
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_To_Download_Message_Event"), iMessageToRead));
                            ReadMessageAndWait(App.m_lHandle, i);

                            // The progress value is the index just requested, so a 5-message
                            // download reports 0 through 4 here.
                            SMSProgressBarEvent(i, iMessageToRead, true, string.Empty);

                            SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_Downloading_Message_Event"), i));

                            App.LogTrace(false, "MAPReadMessage" + count, true);
                            // Pause per request grows with the inbox: 20 ms per message with a
                            // floor of 200 ms, so 5 messages wait 200 ms each and 50 wait 1000 ms
                            // each, about 50 seconds of blocking in total.
                            Thread.Sleep(((count * 20) > 200) ? (count * 20) : 200);
                        }
                    }
                    else
                    {
                        NoSMSInList();
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogTrace(true, ex.Message + Environment.NewLine + ex.StackTrace, false);
            }
            App.LogTrace(false, "-BTW_SMS_EventHelper.AddMessage", false);
        }

        /// <summary>
        /// Counts messages whose Read flag is false; the event fires and the cache updates only on
        /// a change, so going from 2 to 2 raises nothing.
        /// </summary>
        private void UnReadSMSMessageCount()
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.UnReadSMSMessageCount", false);
            int unReadCount = 0;
            foreach (SMSMessage smsMessage in listSMSMessage)
            {
                if (!smsMessage.Read)
                {
                    unReadCount++;
                }
            }
            if (unReadCount != iUnReadMessage)
            {
                if (SMSUnReadMessageCountEvent != null)
                    SMSUnReadMessageCountEvent(unReadCount);
                iUnReadMessage = unReadCount;
            }
            App.LogTrace(false, "-BTW_SMS_EventHelper.UnReadSMSMessageCount", false);
        }

        /// <summary>
        /// Returns MAPSendMessage's result without waiting; the outcome arrives later as a
        /// send-complete notification and is reported through SMSMessageStatusEvent.
        /// </summary>
        public static bool SendSMSMessage(string recipientPhoneNumber, String message)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.SendSMSMessage", false);
            bool requested = false;
            requested = m_btwConfig.MAPSendMessage(App.m_lHandle, recipientPhoneNumber, message);
            App.LogTrace(false, "-BTW_SMS_EventHelper.SendSMSMessage", false);
            return requested;
        }

        /// <summary>
        /// Pending action for the static iIndex; None means no read or delete is pending.
        /// </summary>
        public enum SMSMessageReadDeleteType
        {
            None,
            Read,
            Delete
        };

        /// <summary>
        /// Records the index and action before the call, because the deleted notification carries
        /// only a success value. Only one request can be pending: a second call before the
        /// notification replaces the first. The 1500 ms sleep blocks the caller afterwards.
        /// </summary>
        public static bool DeleteSMSMessage(int index)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.DeleteSMSMessage", false);
            eSMSMessageReadDeleteType = SMSMessageReadDeleteType.Delete;
            iIndex = index;
            bool requested = false;
            requested = m_btwConfig.MAPDeleteMessage(App.m_lHandle, index, 1, 1);
            Thread.Sleep(1500);
            App.LogTrace(false, "-BTW_SMS_EventHelper.DeleteSMSMessage", false);
            return requested;
        }

        /// <summary>
        /// Uses the same MAPDeleteMessage call as DeleteSMSMessage, differing only in the third
        /// argument (0 here, 1 there); the list entry is marked read when the deleted notification
        /// succeeds.
        /// </summary>
        public static bool ReadSMSMessage(int index)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.ReadSMSMessage", false);
            eSMSMessageReadDeleteType = SMSMessageReadDeleteType.Read;
            iIndex = index;
            bool requested = false;
            requested = m_btwConfig.MAPDeleteMessage(App.m_lHandle, index, 0, 1);
            Thread.Sleep(1500);
            App.LogTrace(false, "-BTW_SMS_EventHelper.ReadSMSMessage", false);
            return requested;
        }

        /// <summary>
        /// After the reset the static index is -1, so a repeated notification changes no entry.
        /// </summary>
        private void ResetIndexAndSMSMessageReadDeleteType()
        {
            iIndex = -1;
            eSMSMessageReadDeleteType = SMSMessageReadDeleteType.None;
        }

        /// <summary>
        /// Finds the first message whose trimmed ItemId equals the index as text, e.g. index 3
        /// matches ItemId " 3"; a negative index or no match changes nothing and raises no events.
        /// The parameter hides the static field of the same name, so the argument is what counts.
        /// </summary>
        public void UpdateSMSMessageListEntries(int index, SMSMessageReadDeleteType eSMSMessageReadDeleteType)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.UpdateSMSMessageListEntries", false);
            if (index >= 0)
            {
                SMSMessage foundMessage = null;
                foundMessage = listSMSMessage.Find(delegate(SMSMessage smsMessage)
                {
                    if (smsMessage.ItemId.Trim() == index.ToString().Trim())
                        return true;
                    else
                        return false;
                });
                if (foundMessage != null)
                    switch (eSMSMessageReadDeleteType)
                    {
                        case SMSMessageReadDeleteType.None:
                            break;
                        case SMSMessageReadDeleteType.Delete:
                            listSMSMessage.Remove(foundMessage);
                            FireSMSMessageCountAndListEvents();
                            break;
                        case SMSMessageReadDeleteType.Read:
                            listSMSMessage[listSMSMessage.IndexOf(foundMessage)].Read = true;
                            FireSMSMessageCountAndListEvents();
                            break;
                    }
            }
            App.LogTrace(false, "-BTW_SMS_EventHelper.UpdateSMSMessageListEntries", false);
        }

        /// <summary>
        /// Sends the read request for lIndex and reports it on the status bar; the message arrives
        /// later through App_SMSCallbackMsgEvent, so nothing here blocks.
        /// </summary>
        public void ReadMessageAndWait(int lHandle, int lIndex)
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.ReadMessageAndWait", false);
            m_btwConfig.MAPReadMessage(App.m_lHandle, lIndex);
            SMSStatusBarStatusEvent(string.Format(App.GetResourceString("Index_Message_Downloading_Message_Event"), lIndex));
            App.LogTrace(false, "MAPReadMessage   " + lIndex, true);
            App.LogTrace(false, "-BTW_SMS_EventHelper.ReadMessageAndWait", false);
        }

        /// <summary>
        /// Publishes the list and totals when no message callback will follow, e.g. showing (0) and
        /// (0) after a download of an empty inbox has cleared the list.
        /// </summary>
        public void NoSMSInList()
        {
            App.LogTrace(false, "+BTW_SMS_EventHelper.NoSMSInList", false);
            FireSMSMessageCountAndListEvents();
            string statusMessage = App.GetResourceString("Inbox_Message_Count") + " (" + iInboxMessageCount.ToString() + ") " + App.GetResourceString("Unread_Message_Count") + " (" + iUnReadMessage.ToString() + ") ";
            SMSStatusBarStatusEvent(statusMessage);
            App.LogTrace(false, "-BTW_SMS_EventHelper.NoSMSInList", false);
        }

        /// <summary>
        /// Outcome codes for SMSMessageStatusEvent; the count callback raises only the send and
        /// delete complete and fail values.
        /// </summary>
        public enum SMSMessageStatus
        {
            MSG_STATUS_NONE,
            MSG_STATUS_SENDING,
            MSG_STATUS_READING,
            MSG_STATUS_DELETING,
            MSG_STATUS_SEND_COMPLETE,
            MSG_STATUS_READ_COMPLETE,
            MSG_STATUS_DELETE_COMPLETE,
            MSG_STATUS_SEND_FAIL,
            MSG_STATUS_READ_FAIL,
            MSG_STATUS_DELETE_FAIL
        };

        /// <summary>
        /// Raises the status event only when a handler is attached.
        /// </summary>
        private void FireSMSMessageStatusEvent(String str, SMSMessageStatus smsMessageStatus)
        {
            if (SMSMessageStatusEvent != null)
                SMSMessageStatusEvent(str, smsMessageStatus);
        }

        /// <summary>
        /// Compared with lStatus by position starting at 0; App_SMSCallbackCountEvent splits on
        /// MSG_STATUS_UPDATE_SEND_COMPLETE (4), so the order must match the numbers the library
        /// sends.
        /// </summary>
        public enum SMSNotificationStatus
        {
            MSG_STATUS_UPDATE_NEW_MESSAGE,
            MSG_STATUS_UPDATE_CONNECTION,
            MSG_STATUS_UPDATE_READ_COMPLETE,
            MSG_STATUS_UPDATE_DOWNLOAD_COMPLETE,
            MSG_STATUS_UPDATE_SEND_COMPLETE,
            MSG_STATUS_UPDATE_MESSAGE_DELETED,
            MSG_STATUS_UPDATE_PHONEBOOK_READY,
            MSG_STATUS_UPDATE_PHONE_CARRIER,
            MSG_STATUS_UPDATE_PHONE_ROAM,
            MSG_STATUS_UPDATE_PHONE_SIGNAL,
            MSG_STATUS_UPDATE_PHONE_BATTERY,
            MSG_STATUS_UPDATE_PHONE_SERVICE,
            MSG_STATUS_UPDATE_PHONE_SETUP
        };
        #endregion
    }
}
