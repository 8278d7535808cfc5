// Stand-in for the Bluetooth stack's managed API (wbtapiM): BTWConfig's file transfer and PIM
// calls, on real files. The remote device's storage is a folder: its root folder setting, else
// devices.ini "rootfolder", else %APPDATA%\wbtapiM\<address>\Files. Files sent to the device are
// copied there and browsing opens it. PIM objects dragged onto the window are written as files
// under %TEMP%\wbtapiM\PIM for sending. The computer's PIM items to sync are the files of the
// folders Contacts, Calendar, Messages and Notes under %APPDATA%\wbtapiM\PIM.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        // PIM object formats (the window's drag formats use the same numbers).
        private const uint PIM_FORMAT_OUTLOOK = 1;
        private const uint PIM_FORMAT_CSV = 2;

        /// <summary>The computer's PIM items that a sync can send (their files), one list per kind.</summary>
        public ArrayList m_PhoneStorePIMs = PimStore("Contacts");
        public ArrayList m_CalendarStorePIMs = PimStore("Calendar");
        public ArrayList m_MessageStorePIMs = PimStore("Messages");
        public ArrayList m_NotesStorePIMs = PimStore("Notes");

        private static ArrayList PimStore(string kind)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "wbtapiM", "PIM", kind);
            return new ArrayList(Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0]);
        }

        // ---- File exchange ----

        public string GetRootFolder()
        {
            return Environment.ExpandEnvironmentVariables(Setting("rootfolder", Path.Combine(DeviceDataFolder, "Files")));
        }

        public void SetRootFolder(string folder)
        {
            SetSetting("rootfolder", folder);
        }

        public void ReadFileExchangeSettings()
        {
            ReloadSettings("rootfolder");
        }

        public void WriteFileExchangeSettings()
        {
            SaveSettings();
        }

        /// <summary>Opens the device's storage in Explorer, if the device offers file transfer.</summary>
        public void BrowseDeviceFiles()
        {
            if (!isFTPInstalled())
            {
                ODS(true, "BTWConfig.BrowseDeviceFiles: " + getDeviceName() + " offers no file transfer");
                return;
            }
            string root = GetRootFolder();
            Directory.CreateDirectory(root);
            Process.Start("explorer.exe", "\"" + root + "\"");
        }

        /// <summary>Copies files, given as quoted paths ("a" "b"), to the device's storage.</summary>
        public void SendFileToDevice(string quotedPaths)
        {
            if (!(isFTPInstalled() || isOPPInstalled() || isBIPInstalled()) || !InRange(m_bda))
            {
                ODS(true, "BTWConfig.SendFileToDevice: " + getDeviceName() + " cannot take files");
                return;
            }
            string root = GetRootFolder();
            Directory.CreateDirectory(root);
            foreach (Match m in Regex.Matches(quotedPaths ?? "", "\"([^\"]+)\""))
            {
                string file = m.Groups[1].Value;
                try
                {
                    File.Copy(file, Path.Combine(root, Path.GetFileName(file)), true);
                    ODS(false, "BTWConfig.SendFileToDevice: sent " + file);
                }
                catch (Exception e)
                {
                    ODS(true, "BTWConfig.SendFileToDevice: " + file + ": " + e.Message);
                }
            }
        }

        // ---- PIM ----

        public void ReadPIMSyncSettings()
        {
            ReloadSettings("acceptbizcards", "acceptcalendar", "acceptemail", "acceptnotes");
        }

        public int GetAcceptBizCards() { return SettingInt("acceptbizcards", 1); }
        public int GetAcceptCalendarItems() { return SettingInt("acceptcalendar", 1); }
        public int GetAcceptEmailMessages() { return SettingInt("acceptemail", 1); }
        public int GetAcceptNotes() { return SettingInt("acceptnotes", 1); }
        public void SetAcceptBizCards(int accept) { SetSetting("acceptbizcards", accept); }
        public void SetAcceptCalendarItems(int accept) { SetSetting("acceptcalendar", accept); }
        public void SetAcceptEmailMessages(int accept) { SetSetting("acceptemail", accept); }
        public void SetAcceptNotes(int accept) { SetSetting("acceptnotes", accept); }

        public void WritePIMSyncSettings()
        {
            SaveSettings();
        }

        /// <summary>
        /// Writes dragged PIM objects (count bytes, one boxed byte an element) to files and adds
        /// their paths to files. CSV contacts (a header row, then one contact a row, comma or
        /// tab separated) become one vCard each; other data is written as it is, as a vCard or
        /// vCalendar when it is one.
        /// </summary>
        public void SavePIMObjectsToFiles(uint format, ArrayList objects, uint count, ref ArrayList files)
        {
            byte[] data = new byte[Math.Min(count, (uint)objects.Count)];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)objects[i];
            }
            string folder = Path.Combine(Path.GetTempPath(), "wbtapiM", "PIM");
            Directory.CreateDirectory(folder);
            string text = Encoding.Default.GetString(data).TrimEnd('\0');
            if (format == PIM_FORMAT_CSV)
            {
                string[] rows = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                char sep = rows.Length > 0 && rows[0].Contains("\t") ? '\t' : ',';
                string[] header = rows.Length > 0 ? rows[0].Split(sep) : new string[0];
                for (int r = 1; r < rows.Length; r++)
                {
                    string path = Path.Combine(folder, "Contact" + r + ".vcf");
                    File.WriteAllText(path, CsvRowToVCard(header, rows[r].Split(sep)), Encoding.UTF8);
                    files.Add(path);
                }
            }
            else
            {
                string ext = text.StartsWith("BEGIN:VCARD") ? ".vcf" : text.StartsWith("BEGIN:VCALENDAR") ? ".vcs" : ".dat";
                string path = Path.Combine(folder, (format == PIM_FORMAT_OUTLOOK ? "OutlookItem" : "PIMObject") + ext);
                File.WriteAllBytes(path, data);
                files.Add(path);
            }
        }

        /// <summary>A vCard of one CSV row: the name from the name columns, phones and e-mail addresses from theirs.</summary>
        private static string CsvRowToVCard(string[] header, string[] fields)
        {
            StringBuilder card = new StringBuilder("BEGIN:VCARD\r\nVERSION:2.1\r\n");
            string name = "";
            for (int i = 0; i < header.Length && i < fields.Length; i++)
            {
                string column = header[i].Trim().Trim('"').ToLowerInvariant();
                string value = fields[i].Trim().Trim('"');
                if (value.Length == 0)
                {
                    continue;
                }
                if (column.Contains("name") && !column.Contains("company"))
                {
                    name = name.Length == 0 ? value : name + " " + value;
                }
                else if (column.Contains("phone") || column.Contains("mobile"))
                {
                    card.Append("TEL:").Append(value).Append("\r\n");
                }
                else if (column.Contains("mail"))
                {
                    card.Append("EMAIL:").Append(value).Append("\r\n");
                }
            }
            return card.Append("FN:").Append(name).Append("\r\nEND:VCARD\r\n").ToString();
        }
    }
}
