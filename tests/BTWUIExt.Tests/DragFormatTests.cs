/*
 * Checks AllowedDragFormats in two steps: getAllowedFormat turns the format names a drop source
 * offers into a dragDSFormat kind, then getDragReadFormat turns that kind into the name to read
 * the data with.
 */
using BTWUIExt;
using Xunit;

namespace BTWUIExt.Tests
{
    /// <summary>
    /// The choice of what a drop of data other than files becomes (objectDropThread): the kind,
    /// which SavePIMObjectsToFiles takes as its format id, and the format the data is read with.
    /// </summary>
    public class DragFormatTests
    {
        private readonly AllowedDragFormats m_allowed = new AllowedDragFormats();

        [Fact]
        public void OutlookItemsDropIsReadAsOutlookData()
        {
            string[] offered = { "RenPrivateSourceFolder", "RenPrivateMessages", "FileGroupDescriptorW", "FileContents", "UnicodeText", "Csv" };

            dragDSFormat format = m_allowed.getAllowedFormat(offered);

            Assert.Equal(dragDSFormat.dsOutlook, format);
            // The numeric value is pinned because the kind doubles as the format id, so Outlook
            // items must stay 1.
            Assert.Equal(1u, (uint)format);
            // Whatever name is returned must be one the source offered, or the read would fail.
            Assert.Contains(m_allowed.getDragReadFormat(format), offered);
        }

        [Fact]
        public void CsvIsAcceptedWhateverCaseTheSourceRegisteredItIn()
        {
            string[] offered = { "Biff8", "Text", "Csv" };

            dragDSFormat format = m_allowed.getAllowedFormat(offered);

            Assert.Equal(dragDSFormat.dsCSV, format);
            Assert.Equal(2u, (uint)format);
            // Compared lowercased, since the returned name's case need not match the offered
            // "Csv".
            Assert.Equal("csv", m_allowed.getDragReadFormat(format).ToLowerInvariant());
        }

        [Fact]
        public void TheSourcesFirstAllowedFormatWins()
        {
            // Order of offer decides, not a ranking of kinds.
            Assert.Equal(dragDSFormat.dsCSV, m_allowed.getAllowedFormat(new[] { "CSV", "RenPrivateMessages" }));
        }

        [Fact]
        public void OtherDataIsRefusedAndHasNoReadFormat()
        {
            Assert.Equal(dragDSFormat.dsUnknown, m_allowed.getAllowedFormat(new[] { "UnicodeText", "Text", "FileContents" }));
            // An empty offer list is refused too.
            Assert.Equal(dragDSFormat.dsUnknown, m_allowed.getAllowedFormat(new string[0]));
            Assert.Null(m_allowed.getDragReadFormat(dragDSFormat.dsUnknown));
        }
    }
}
