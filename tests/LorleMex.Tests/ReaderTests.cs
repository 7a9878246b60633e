/*
 * Tests AtxClient's smart-card reader handling against a reader list file. Readers writes one line
 * per reader and points LORLEMEX_READERS at it. The tests then check the resulting ATRs, card
 * types, card IDs and health ID card fields. They also check the error messages for unknown or
 * absent cards, and the DriverSelector dialog that appears when two known card types are present.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LorleMex;
using Xunit;

namespace LorleMex.Tests
{
    public class ReaderTests
    {
        public const string UstcAtr = "3BFF1800FF8131FE455448434331305445434F4744484E3224";
        public const string HicosAtr = "3BB813008131FA524348544D4F494341A5";
        /// <summary>
        /// Inside this class, File names this field, so the file methods are written out as
        /// System.IO.File.
        /// </summary>
        private static readonly string File = Path.Combine(TestPki.Folder, "readers.txt");

        /// <summary>Lays out the readers, a line each: "name|ATR|card data", the card's text in Big5.</summary>
        internal static void Readers(params string[] lines)
        {
            Directory.CreateDirectory(TestPki.Folder);
            // The list is written in code page 950 to a side file first and then moved into place
            // whole. Replace needs an existing target and Move needs none, hence the branch; the
            // null backup argument means no copy of the old list is kept.
            System.IO.File.WriteAllText(File + ".new", string.Join("\n", lines) + "\n", Encoding.GetEncoding(950));
            if (System.IO.File.Exists(File))
                System.IO.File.Replace(File + ".new", File, null);
            else
                System.IO.File.Move(File + ".new", File);
            Environment.SetEnvironmentVariable("LORLEMEX_READERS", File);
        }

        [Fact]
        public void KnownCardsGiveTheirAtrsAndTypes()
        {
            // Reader 1 has no ATR and is left out of the ATR list, so index 1 is the card in
            // Reader 2. The card types are joined by commas in reader order.
            Readers("Reader 0|" + UstcAtr + "|HCC0001", "Reader 1||", "Reader 2|" + HicosAtr + "|");
            AtxClient client = new AtxClient();
            object atrs = null;
            Assert.True(client.GetAtrs(ref atrs), client.errorMessage);
            Assert.Equal(new object[] { UstcAtr, HicosAtr }, (object[])atrs);
            Assert.Equal(HicosAtr, client.GetCardAtrAt(1));
            Assert.Equal("HCC,HiCOS", client.GetCardType());
        }

        [Fact]
        public void UnknownOrMissingCardsAreReported()
        {
            AtxClient client = new AtxClient();
            // An ATR that matches no known type gives an empty type and the unknown-card message.
            Readers("Reader 0|3B0102|");
            Assert.Equal("", client.GetCardType());
            Assert.Equal(JalmeRo.MessageResource.ERROR_UNKNOWN_CARD_TYPE, client.errorMessage);

            // When no reader has an ATR, GetAtrs fails with the no-card message.
            Readers("Reader 0||");
            object atrs = null;
            Assert.False(client.GetAtrs(ref atrs));
            Assert.Equal(JalmeRo.MessageResource.ERROR_NO_IC_CARD, client.errorMessage);
        }

        [Fact]
        public void HealthIdCardGivesItsSixFields()
        {
            AtxClient client = new AtxClient();
            Readers("Reader 0|" + HicosAtr + "|");
            // With only a HiCOS card the read fails. The health card data is fixed width: a
            // 12-digit serial, the name with its padding, a 10-character ID, then birth date, sex
            // and issue date in 7, 1 and 7 characters.
            Assert.False(client.ReadHealthIDCardInfo());
            Readers("Reader 0|" + HicosAtr + "|", "Health|3B190000|000012345678" + "王小明" + new string(' ', 14) + "A123456789" + "0650312" + "M" + "1100101");
            Assert.True(client.ReadHealthIDCardInfo(), client.errorMessage);
            Assert.Equal("000012345678", client.GetHealthIDCardInfoSN());
            Assert.Equal("王小明" + new string(' ', 14), client.GetHealthIDCardInfoName());
            Assert.Equal("A123456789", client.GetHealthIDCardInfoPersonID());
            // Dates come back as three parts joined by slashes, and the name keeps its padding.
            Assert.Equal("065/03/12", client.GetHealthIDCardInfoBirthday());
            Assert.Equal("M", client.GetHealthIDCardInfoSEX());
            Assert.Equal("110/01/01", client.GetHealthIDCardInfoIssueDate());
        }

        [Fact]
        public void CardIdOfAnHccCard()
        {
            Readers("Reader 0|" + UstcAtr + "|HCC0001");
            // For this card type, the ID is the card data that follows the ATR.
            Assert.Equal("HCC0001", new AtxClient().GetCardID());
        }

        [Fact]
        public void TwoKnownCardTypesAskTheDriverSelector()
        {
            Readers("Reader 0|" + HicosAtr + "|", "Reader 1|" + UstcAtr + "|HCC0002");
            // Two known card types make the client ask the user. The answer picks the USTC_HCC
            // entry, so the ID is read from Reader 1.
            Dialogs.Answer("DriverSelector", form =>
            {
                ComboBox drivers = Dialogs.Find<ComboBox>(form);
                drivers.SelectedItem = drivers.Items.Cast<object>().First(d => d.ToString() == "USTC_HCC");
                Dialogs.Find<Button>(form, "OK").PerformClick();
            });
            AtxClient client = new AtxClient();
            Assert.Equal("HCC0002", client.GetCardID());
            // Choosing a driver in the dialog leaves no error message.
            Assert.Equal("", client.errorMessage);
            Assert.Equal("HCC0002", client.ServiceGetCardID(""));
        }
    }
}
