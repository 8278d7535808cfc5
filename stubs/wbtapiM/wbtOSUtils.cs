// Stand-in for the Bluetooth stack's managed API (wbtapiM): wbtOSUtils, the operating-system helpers
// of the stack. GetStringFromBtrez stands in for the stack's string DLL (btrez): a small table of the
// string ids that the programs ask for ({0} is the device name or the device type word, as the
// callers format them). GetStringFromNetCenter stands in for the network center's string table.
using System.Collections.Generic;

namespace wbtapiM
{
    public partial class wbtOSUtils
    {
        private static readonly Dictionary<uint, string> s_btrezStrings = new Dictionary<uint, string>
        {
            { 1024, "Audio Services" },
            { 2362, "The call through {0} could not be completed." },
            { 2400, "Files exchanged with this {0} are kept in:" },
            { 10247, "Battery" },
            { 10253, "Battery" },
            { 11025, "The device could not be connected. Make sure it is turned on and within range, then try again." },
            { 11032, "A file transfer is in progress. Please try again later." },
            { 11103, "Connect to the network access point" },
            { 11108, "Disconnect from the network access point" },
            { 11292, "Disconnect the audio device first, then try again." },
            { 11317, "Bluetooth device" },
            { 12297, "The computer cannot be used as a speakerphone while an audio device is connected." },
            { 12504, "Stereo audio" },
            { 12505, "Hands-free and headset audio" },
            { 14934, "There is no call connection with " },
            { 14935, "Allow access to the call lists only" },
            { 15400, "Connecting now turns off the automatic Internet connection through this {0}. Do you want to continue?" },
            { 15974, "Use voice commands from {0}" },
            { 15975, "Voice commands cannot be changed while {0} is connected." },
            { 15977, "The computer could not be used as a speakerphone." },
            { 15978, "The video connection could not be changed." },
            { 16010, "Proximity is set up for another device. Do you want to use this device instead?" },
            { 16011, "Proximity lock uses this connection. Do you want to turn proximity lock off?" },
            { 16314, "Change wake-up settings" },
            { 16316, "Maximize" },
            { 16317, "Restore Down" },
            { 34944, "Tasks" },
        };

        private static readonly Dictionary<int, string> s_netCenterStrings = new Dictionary<int, string>
        {
            { 507, "(This computer)" },
        };

        public wbtOSUtils()
        {
        }

        /// <summary>A string of the stack's string table; an unknown id gives "".</summary>
        public string GetStringFromBtrez(uint id)
        {
            string text;
            return s_btrezStrings.TryGetValue(id, out text) ? text : string.Empty;
        }

        /// <summary>A string of the network center's string table; an unknown id gives "".</summary>
        public string GetStringFromNetCenter(int id)
        {
            string text;
            return s_netCenterStrings.TryGetValue(id, out text) ? text : string.Empty;
        }
    }
}
