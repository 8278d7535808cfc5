using BTWUIExt;
using Xunit;

namespace BTWUIExt.Tests
{
    /// <summary>
    /// The rules of the dialled-number list that fills the dial combo box (onClickDialNumber,
    /// RefreshPhoneMRUCombo). A list with no device address is kept in memory, so the registry
    /// is not needed.
    /// </summary>
    public class PhoneNumberListTests
    {
        [Fact]
        public void RedialledNumberMovesToTheFrontWithoutRepeating()
        {
            PhoneNumberList list = new PhoneNumberList(null);
            list.AddItemtoList("111");
            list.AddItemtoList("222");
            list.AddItemtoList("333");

            list.AddItemtoList("111");

            Assert.Equal(new object[] { "111", "333", "222" }, list.ToArray());
        }

        [Fact]
        public void OldestNumbersDropOffBeyondTheCap()
        {
            PhoneNumberList list = new PhoneNumberList(null);
            for (int i = 0; i <= PhoneNumberList.MaxNumbers; i++)
            {
                list.AddItemtoList("n" + i);
            }

            Assert.Equal(PhoneNumberList.MaxNumbers, list.Count);
            Assert.Equal("n" + PhoneNumberList.MaxNumbers, (string)list[0]);
            Assert.DoesNotContain("n0", list.ToArray());
        }
    }
}
