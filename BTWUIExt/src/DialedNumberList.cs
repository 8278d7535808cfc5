using System.Collections;
using Microsoft.Win32;

namespace BTWUIExt
{
    /// <summary>
    /// The numbers last dialled through the device, newest first, that fill the dial combo box.
    /// Each device keeps its own list in the current user's registry between runs.
    /// </summary>
    public class DialedNumberList : ArrayList
    {
        /// <summary>The most numbers kept; the oldest go first.</summary>
        public const int MaxNumbers = 10;
        private const string strNumbersSubKey = @"Software\BTWUIExt\LastDialedNumbers\";
        private const string strNumbersValueName = "Numbers";
        private readonly string m_strSubKey = null;

        /// <summary>
        /// Loads the list of this device address. A null address gives a list that is kept in
        /// memory only.
        /// </summary>
        public DialedNumberList(string deviceAddr)
        {
            if (deviceAddr == null)
            {
                return;
            }
            m_strSubKey = strNumbersSubKey + deviceAddr;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_strSubKey))
            {
                string[] numbers = (key == null) ? null : key.GetValue(strNumbersValueName) as string[];
                if (numbers != null)
                {
                    AddRange(numbers);
                }
            }
        }

        /// <summary>
        /// Puts the number first. A number already in the list moves to the front rather than
        /// appearing twice.
        /// </summary>
        public void AddItemtoList(string number)
        {
            Remove(number);
            Insert(0, number);
            if (Count > MaxNumbers)
            {
                RemoveRange(MaxNumbers, Count - MaxNumbers);
            }
        }

        /// <summary>Stores the list for the next run.</summary>
        public void SaveList()
        {
            if (m_strSubKey == null)
            {
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_strSubKey))
            {
                key.SetValue(strNumbersValueName, (string[])ToArray(typeof(string)), RegistryValueKind.MultiString);
            }
        }
    }
}
