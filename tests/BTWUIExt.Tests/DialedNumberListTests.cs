using BTWUIExt;
using Xunit;

namespace BTWUIExt.Tests
{
    /// <summary>
    /// The rules of the dialled-number list that fills the dial combo box (onClickDialNumber,
    /// RefreshPhoneMRUCombo). A list with no device address is kept in memory, so the registry
    /// is not needed.
    /// </summary>
    public class DialedNumberListTests
    {
        [Fact]
        public void RedialledNumberMovesToTheFrontWithoutRepeating()
        {
            DialedNumberList list = new DialedNumberList(null);
            list.AddItemtoList("111");
            list.AddItemtoList("222");
            list.AddItemtoList("333");

            list.AddItemtoList("111");

            Assert.Equal(new object[] { "111", "333", "222" }, list.ToArray());
        }

        [Fact]
        public void OldestNumbersDropOffBeyondTheCap()
        {
            DialedNumberList list = new DialedNumberList(null);
            for (int i = 0; i <= DialedNumberList.MaxNumbers; i++)
            {
                list.AddItemtoList("n" + i);
            }

            Assert.Equal(DialedNumberList.MaxNumbers, list.Count);
            Assert.Equal("n" + DialedNumberList.MaxNumbers, (string)list[0]);
            Assert.DoesNotContain("n0", list.ToArray());
        }
    }
}
