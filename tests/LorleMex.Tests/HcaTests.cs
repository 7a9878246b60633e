/*
 * Tests the HCA readings of AtxClient against a card described in a text file. HcaCard writes that
 * file and points LORLEMEX_HCA_CARD at it. Each test then reads the card through the PCSC call,
 * through setComPort, or both, and checks the decoded header and the person or hospital fields.
 * Rewriting the file between reads checks that a later read replaces the earlier data rather than
 * keeping it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JalmeRo;
using LorleMex;
using Xunit;

namespace LorleMex.Tests
{
    public class HcaTests : IDisposable
    {
        /// <summary>
        /// This ATR is put into the reader list so that the reader holds the HCA card in the
        /// certificate test.
        /// </summary>
        private const string HcaAtr = "3BF61800FF8131FE454A32413038301B";
        /// <summary>
        /// Chinese field text is written as Big5 bytes, because the card file holds the raw field
        /// bytes.
        /// </summary>
        private static readonly Encoding Big5 = Encoding.GetEncoding("BIG5");
        private readonly AtxClient client = new AtxClient();

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test's
        /// client is finalized when that test ends.
        /// </summary>
        public void Dispose()
        {
            client.Finalize();
        }

        /// <summary>Writes the HCA card file; basic data fields are put at their offsets, padded with spaces, and the data ends with the last field.</summary>
        private static void HcaCard(int version, int type, int keyLength, params Tuple<int, int, byte[]>[] fields)
        {
            // The data is as long as the farthest field end, whatever the order of the fields. For
            // the person card the last field starts at 158 with length 1, which gives 159 bytes.
            byte[] basic = new byte[fields.Max(field => field.Item1 + field.Item2)];
            // Gaps and the unused tail of each field stay as spaces. This is why the tests trim
            // the text getters.
            for (int i = 0; i < basic.Length; i++)
                basic[i] = (byte)' ';
            foreach (var field in fields)
                Array.Copy(field.Item3, 0, basic, field.Item1, Math.Min(field.Item2, field.Item3.Length));
            string file = Path.Combine(TestPki.Folder, "hca-card.txt");
            Directory.CreateDirectory(TestPki.Folder);
            // Serial and dates are the same for every card; only version, type and key length
            // vary. The basic data is stored as uppercase hex with the dashes removed.
            File.WriteAllText(file, "version=" + version + "\ntype=" + type + "\nkeylength=" + keyLength +
                "\nserial=000011112222\nissue=1100101\nbegin=1100102\nend=1150101\nbasic=" + BitConverter.ToString(basic).Replace("-", "") + "\n");
            // Every call rewrites the same file, so a later call replaces the card for each read
            // that follows.
            Environment.SetEnvironmentVariable("LORLEMEX_HCA_CARD", file);
        }

        /// <summary>
        /// When no encoding is given, the text is encoded as ASCII.
        /// </summary>
        private static Tuple<int, int, byte[]> Field(int offset, int length, string text, Encoding encoding = null)
        {
            return Tuple.Create(offset, length, (encoding ?? Encoding.ASCII).GetBytes(text));
        }

        /// <summary>
        /// A type 1 card with key length 256, whose six fields lie end to end from offset 0.
        /// </summary>
        private static void PersonCard(int version = 2)
        {
            HcaCard(version, 1, 256, Field(0, 40, "王小明", Big5), Field(40, 100, "WANG XIAO MING"), Field(140, 1, "M"),
                Field(141, 7, "0650312"), Field(148, 10, "A123456789"), Field(158, 1, "1"));
        }

        [Fact]
        public void PersonCardReadByPcscAndByRs232()
        {
            PersonCard();
            // The PCSC read fills the header getters. The person fields need
            // DecodeHCAPersonRecordData first.
            Assert.True(client.ServiceHCAGetCardInfomationByPCSC(), client.errorMessage);
            // The file says version 2, and the test expects the client to report "3".
            Assert.Equal("3", client.GetHCACardVersion());
            Assert.Equal("1", client.GetHCACardType());
            Assert.Equal("256", client.GetHCACardKeySize());
            Assert.Equal("000011112222", client.GetHCACardSN());
            Assert.Equal("1100101", client.GetHCAIssueDate());
            Assert.Equal("1100102", client.GetHCABeginDate());
            Assert.Equal("1150101", client.GetHCAEndDate());
            Assert.True(client.DecodeHCAPersonRecordData());
            Assert.Equal("王小明", client.GetHCAPersonCHTName().Trim());
            Assert.Equal("WANG XIAO MING", client.GetHCAPersonENGName().Trim());
            Assert.Equal("M", client.GetHCAPersonSEX());
            Assert.Equal("0650312", client.GetHCAPersonBirthday());
            Assert.Equal("A123456789", client.GetHCAPersonID());
            Assert.Equal("1", client.GetHCAPersonType());

            // A fresh client reading through setComPort sees the same file and gives the person
            // fields without a separate decode call.
            AtxClient rs232 = new AtxClient();
            Assert.True(rs232.setComPort(1), rs232.errorMessage);
            Assert.Equal("3", rs232.GetHCACardVersion());
            Assert.Equal("256", rs232.GetHCACardKeySize());
            Assert.Equal("王小明", rs232.GetHCAPersonCHTName().Trim());
            Assert.Equal("M", rs232.GetHCAPersonSEX());
            Assert.Equal("A123456789", rs232.GetHCAPersonID());
            Assert.Equal("1150101", rs232.GetHCAEndDate());
            // With this driver name, ServiceGetCardID gives the serial from the card file.
            Assert.Equal("000011112222", rs232.ServiceGetCardID("HCACSPKCS11.dll"));
        }

        [Fact]
        public void HospitalCardOfVersionOneAfterAPersonCard()
        {
            PersonCard();
            Assert.True(client.ServiceHCAGetCardInfomationByPCSC(), client.errorMessage);
            // Version 1, type 0, key length 128: a hospital card whose last field ends at byte
            // 249.
            HcaCard(1, 0, 128, Field(0, 10, "0401180014"), Field(10, 60, "臺大醫院", Big5), Field(70, 2, "01"),
                Field(72, 2, "11"), Field(74, 2, "22"), Field(76, 89, "臺北市中正區", Big5), Field(165, 24, "0223123456"), Field(189, 60, "院長", Big5));
            // The same client reads again, and the asserts show the hospital values replacing the
            // person card's.
            Assert.True(client.ServiceHCAGetCardInfomationByPCSC(), client.errorMessage);
            Assert.Equal("1", client.GetHCACardVersion());
            Assert.Equal("0", client.GetHCACardType());
            Assert.True(client.DecodeHCAHospitalRecordData());
            Assert.Equal("0401180014", client.GetHCAHospitalID());
            Assert.Equal("臺大醫院", client.GetHCAHospitalName().Trim());
            Assert.Equal("01", client.GetHCAHospitalCardSequenceNumber());
            Assert.Equal("11", client.GetHCAHospitalType1());
            Assert.Equal("22", client.GetHCAHospitalType2());
            Assert.Equal("臺北市中正區", client.GetHCAHospitalAddress().Trim());
            Assert.Equal("0223123456", client.GetHCAHospitalTel().Trim());
            Assert.Equal("院長", client.GetHCAHospitalOwner().Trim());

            AtxClient rs232 = new AtxClient();
            Assert.True(rs232.setComPort(1), rs232.errorMessage);
            Assert.Equal("0401180014", rs232.GetHCAHospitalID());
            Assert.Equal("01", rs232.GetHCAHospitalCardSequenceNumber());
            // After switching back to a person card, the setComPort reading gives empty hospital
            // fields rather than the previous hospital's.
            PersonCard();
            Assert.True(rs232.setComPort(1), rs232.errorMessage);
            Assert.Equal("", rs232.GetHCAHospitalID());
            Assert.Equal("", rs232.GetHCAHospitalName());
        }

        [Fact]
        public void UnknownVersionAndMissingCardFail()
        {
            // Both read paths refuse version 3 with the same message.
            PersonCard(3);
            Assert.False(client.ServiceHCAGetCardInfomationByPCSC());
            Assert.Equal("unknown HCA Card", client.errorMessage);
            Assert.False(client.setComPort(1));
            Assert.Equal("unknown HCA Card", client.errorMessage);

            // A path with no file behind it makes setComPort fail with its own message.
            Environment.SetEnvironmentVariable("LORLEMEX_HCA_CARD", Path.Combine(TestPki.Folder, "no-such-card.txt"));
            Assert.False(client.setComPort(1));
            Assert.Equal("setComPort error", client.errorMessage);
        }

        [Fact]
        public void CertificateAndIdOfAnHcaCard()
        {
            PersonCard();
            // LayOut points LORLEMEX_READERS at the card folder's list, so Readers has to come
            // after it to put the HCA ATR in place.
            TestCard.LayOut(TestCard.Token("HCA", TestPki.Alice));
            ReaderTests.Readers("HCA Reader|" + HcaAtr + "|");
            // The card ID is the serial from the HCA card file.
            Assert.Equal("000011112222", client.GetCardID());
            Assert.Equal(0, client.Init());
            object cert = null;
            // With "1", the certificate arrives in BRAMERO_certificates as Base64.
            Assert.Equal(0, client.HCAGetCertificate1(ref cert, TestCard.Pin, 0, "1"));
            Assert.Equal(TestPki.Alice.Base64, client.BRAMERO_certificates);
            // The client is finalized before Init runs again, because the token set is about to be
            // replaced.
            client.Finalize();

            // This LayOut lays out a token labeled HiCOS and also points the reader list back into
            // the card folder.
            TestCard.LayOut(TestCard.Token("HiCOS", TestPki.Alice));
            Assert.Equal(0, client.Init());
            // For this token the call returns 1 and sets the not-supported message.
            Assert.Equal(1, client.HCAGetCertificate1(ref cert, TestCard.Pin));
            Assert.Equal(MessageResource.ERROR_NOT_SUPPORT_CARD, client.errorMessage);
        }
    }
}
