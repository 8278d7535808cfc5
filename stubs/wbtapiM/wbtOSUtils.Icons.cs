// Stand-in for the Bluetooth stack's managed API (wbtapiM): wbtOSUtils' icon helpers. Icons of
// Windows files (bthprops.cpl, DDORes.dll...) are loaded from those files by resource id, and the
// calls fail (false / IntPtr.Zero) where the file or the icon is missing. The stack's own icons
// (btrez: battery, service, device, proximity and SMS icons) are drawn by the stand-in, whose
// assembly stands for the btrez file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace wbtapiM
{
    public partial class wbtOSUtils
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string file, int index, out IntPtr large, IntPtr small, uint count);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);

        /// <summary>The btrez ids of the device icons: this base plus the BTW_DEVICE_TYPE value.</summary>
        private const int DEVICE_ICON_BASE = 30000;

        // btrez battery icons: id -> bars shown.
        private static readonly Dictionary<int, int> s_batteryIcons = new Dictionary<int, int>
        {
            { 2009, 0 }, { 2011, 1 }, { 2012, 2 }, { 2013, 3 }, { 2010, 4 }
        };

        // btrez icons drawn as a labelled disc: the service icons (by UUID), proximity, SMS and the device icons.
        private static readonly Dictionary<int, string> s_labelIcons = new Dictionary<int, string>
        {
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_SERIAL_PORT, "SPP" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_DIALUP_NETWORKING, "DUN" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_IRMC_SYNC, "Sync" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_OBEX_FILE_TRANSFER, "FTP" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_AUDIO_SOURCE, "Src" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_AUDIO_SINK, "Snk" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_PANU, "PAN" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_HANDSFREE, "HF" },
            { (int)BTW_SRVICE_UUID.UUID_SERVCLASS_VIDEO_SOURCE, "Vid" },
            { 16001, "Prx" },
            { 20758, "SMS" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PHONE, "Ph" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_PDA, "PDA" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_MODEM, "Mdm" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_COMPUTER, "PC" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_LAPTOP, "PC" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_SERVER, "Srv" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_KEYBOARD, "Kb" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADSET, "HS" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HEADPHONE, "HP" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_HANDSFREE, "HF" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_AUDIO, "Aud" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_CAMERA, "Cam" },
            { DEVICE_ICON_BASE + (int)BTW_DEVICE_TYPE.BTW_DEVICE_TYPE_TAG, "Tag" }
        };

        /// <summary>The btrez id of a device type's icon; types without their own show the unknown one.</summary>
        internal static int DeviceIconId(BTW_DEVICE_TYPE type)
        {
            int id = DEVICE_ICON_BASE + (int)type;
            return s_labelIcons.ContainsKey(id) ? id : DEVICE_ICON_BASE;
        }

        /// <summary>The stack's resource file: here the stand-in's assembly, which draws its icons.</summary>
        public string GetBtRezFullPath()
        {
            return typeof(wbtOSUtils).Assembly.Location;
        }

        private bool IsBtRez(string file)
        {
            return string.Equals(Path.GetFullPath(file), GetBtRezFullPath(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Draws a btrez icon (32x32, transparent); null for an id btrez does not hold.</summary>
        private static Bitmap DrawBtRezIcon(int id)
        {
            int bars;
            string label = null;
            bool battery = s_batteryIcons.TryGetValue(id, out bars);
            if (!battery && !s_labelIcons.TryGetValue(id, out label))
            {
                if (id != DEVICE_ICON_BASE)
                {
                    return null;
                }
                label = "?";
            }
            Bitmap bmp = new Bitmap(32, 32, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if (battery)
                {
                    g.DrawRectangle(Pens.DimGray, 2, 9, 25, 14);
                    g.FillRectangle(Brushes.DimGray, 27, 13, 3, 6);
                    for (int i = 0; i < bars; i++)
                    {
                        g.FillRectangle(bars == 1 ? Brushes.OrangeRed : Brushes.ForestGreen, 4 + i * 6, 11, 5, 11);
                    }
                }
                else
                {
                    using (SolidBrush disc = new SolidBrush(Color.FromArgb(0, 112, 192)))
                    {
                        g.FillEllipse(disc, 1, 1, 30, 30);
                    }
                    using (Font font = new Font("Arial", label.Length > 2 ? 8f : 10f, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        g.DrawString(label, font, Brushes.White, new RectangleF(0, 0, 32, 32), center);
                    }
                }
            }
            return bmp;
        }

        /// <summary>An icon handle of a file's icon with this resource id (of btrez: drawn); IntPtr.Zero when there is none.</summary>
        public IntPtr LoadIconFromPath(string file, uint id)
        {
            try
            {
                if (IsBtRez(file))
                {
                    Bitmap bmp = DrawBtRezIcon((int)id);
                    return bmp == null ? IntPtr.Zero : bmp.GetHicon();
                }
                IntPtr icon;
                return (File.Exists(file) && ExtractIconEx(file, -(int)id, out icon, IntPtr.Zero, 1) == 1) ? icon : IntPtr.Zero;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        private static string System32(string file)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), file);
        }

        public IntPtr LoadIconFromDDORes(uint id) { return LoadIconFromPath(System32("DDORes.dll"), id); }
        public IntPtr LoadIconFrombthProps(uint id) { return LoadIconFromPath(System32("bthprops.cpl"), id); }
        public IntPtr LoadIconFromFuncDiscFolder(uint id) { return LoadIconFromPath(System32("FunctionDiscoveryFolder.dll"), id); }
        public IntPtr LoadIconFromMainCPL(uint id) { return LoadIconFromPath(System32("main.cpl"), id); }
        public IntPtr LoadIconFrombtrez(int id) { return LoadIconFromPath(GetBtRezFullPath(), (uint)id); }

        /// <summary>The btrez icon of a service.</summary>
        public IntPtr GetServiceIcon(BTW_SRVICE_UUID service)
        {
            return LoadIconFrombtrez((int)service);
        }

        /// <summary>Saves a file's icon (by resource id) as a bitmap on white; false when it cannot.</summary>
        public bool ExtractIconToBitmap(int id, string file, string bitmapFile)
        {
            IntPtr icon = LoadIconFromPath(file, (uint)id);
            if (icon == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                using (Icon ico = Icon.FromHandle(icon))
                using (Bitmap bmp = new Bitmap(ico.Width, ico.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        g.DrawIcon(ico, 0, 0);
                    }
                    bmp.Save(bitmapFile, ImageFormat.Bmp);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                DestroyIcon(icon);
            }
        }
    }
}
