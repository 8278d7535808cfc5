using System;

namespace BTWUIExt
{
    /// <summary>
    /// The kinds of dropped data, other than files, that the window turns into files for the
    /// device. The number is the format id that SavePIMObjectsToFiles takes.
    /// </summary>
    public enum dragDSFormat
    {
        dsUnknown = 0,
        dsOutlook = 1,
        dsCSV = 2
    }

    /// <summary>
    /// The drag-and-drop data formats that objectDrop accepts besides files: Outlook items and
    /// CSV contacts. Both are read as a MemoryStream of the raw data.
    /// </summary>
    public class AllowedDragFormats
    {
        /// <summary>The format that Outlook offers with dragged items.</summary>
        private const string strOutlookFormat = "RenPrivateMessages";
        /// <summary>The name spreadsheets register CSV under; WPF hands it back as a MemoryStream, while
        /// DataFormats.CommaSeparatedValue ("CSV") comes back as a string.</summary>
        private const string strCSVFormat = "Csv";

        /// <summary>
        /// The kind of the first offered format that is allowed, in the order the drag source
        /// offers them (its order of preference), or dsUnknown. Clipboard format names are
        /// compared without case, as Windows registers them.
        /// </summary>
        public dragDSFormat getAllowedFormat(string[] offeredFormats)
        {
            foreach (string format in offeredFormats)
            {
                if (string.Equals(format, strOutlookFormat, StringComparison.OrdinalIgnoreCase))
                {
                    return dragDSFormat.dsOutlook;
                }
                if (string.Equals(format, strCSVFormat, StringComparison.OrdinalIgnoreCase))
                {
                    return dragDSFormat.dsCSV;
                }
            }
            return dragDSFormat.dsUnknown;
        }

        /// <summary>The format name to read the data of this kind with, or null for dsUnknown.</summary>
        public string getDragReadFormat(dragDSFormat format)
        {
            switch (format)
            {
                case dragDSFormat.dsOutlook:
                    return strOutlookFormat;
                case dragDSFormat.dsCSV:
                    return strCSVFormat;
                default:
                    return null;
            }
        }
    }
}
