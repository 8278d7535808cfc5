// Stand-in for the Bluetooth stack's managed API (wbtapiM): BTWConfig's PIM backup, on real
// files. The device's address book and calendar are the vCards (*.vcf) and vCalendars (*.vcs) in
// the folder that stands for its storage (GetRootFolder), which is also where files sent to it,
// and so a restored backup, arrive.
using System;
using System.IO;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        /// <summary>
        /// Copies the device's contacts and calendar items into folder, replacing the files of an
        /// earlier backup. The device must offer PIM sync (IrMC or SyncML) and be in range.
        /// </summary>
        public BTW_CONFIG_RETCODE BackupPIMItems(string folder)
        {
            if (!(isPIMSyncInstalled() || isSyncMLInstalled()))
            {
                ODS(true, "BTWConfig.BackupPIMItems: " + getDeviceName() + " offers no PIM sync");
                return BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED;
            }
            if (!InRange(m_bda))
            {
                ODS(true, "BTWConfig.BackupPIMItems: could not reach " + getDeviceName());
                return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
            }
            try
            {
                string root = GetRootFolder();
                Directory.CreateDirectory(folder);
                foreach (string pattern in new[] { "*.vcf", "*.vcs" })
                {
                    foreach (string file in Directory.Exists(root) ? Directory.GetFiles(root, pattern) : new string[0])
                    {
                        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
                        ODS(false, "BTWConfig.BackupPIMItems: saved " + file);
                    }
                }
            }
            catch (Exception e)
            {
                ODS(true, "BTWConfig.BackupPIMItems: " + e.Message);
                return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
            }
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }
    }
}
