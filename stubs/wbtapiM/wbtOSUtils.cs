// Stand-in for the Bluetooth stack's managed API (wbtapiM): wbtOSUtils, the operating-system helpers
// of the stack. GetStringFromBtrez stands in for the stack's string DLL (btrez): a small table of the
// string ids that the programs ask for.
using System.Collections.Generic;

namespace wbtapiM
{
    public partial class wbtOSUtils
    {
        private static readonly Dictionary<uint, string> s_btrezStrings = new Dictionary<uint, string>
        {
            { 16316, "Maximize" },
            { 16317, "Restore Down" },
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
    }
}
