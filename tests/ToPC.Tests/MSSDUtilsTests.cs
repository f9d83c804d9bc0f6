/*
 * Tests MSSDUtils helpers that need no database: the TRF line reader, field and substring helpers,
 * date and number conversions, INI files, decryption, and the SMTP error path. Line builds TRF
 * records and ReadTRF repeats the program's fGetLine loop over them. Encrypt produces ciphertext
 * in the layout that Decrypt_MSS expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using MSSDUtils;
using Xunit;

namespace ToPC.Tests
{
    public class MSSDUtilsTests
    {
        /// <summary>
        /// The markers come from cStrings, so the tests follow whatever values the program uses.
        /// </summary>
        const char STX = cStrings.sMSSSTX, ETX = cStrings.sMSSETX, SOH = cStrings.sMSSSOH, SEP = cStrings.sMSSSEP;

        static string Line(char cStart, string sTable, params string[] aFields)
        {
            // The layout puts the table at indexes 3-5 and the first field at 7: for example,
            // Line(STX, "DCC", "2026", "FT") gives start, 'A', SEP, "DCC", SEP, "2026" SEP "FT",
            // then ETX and CRLF.
            return cStart + "A" + SEP + sTable + SEP + string.Join(SEP.ToString(), aFields) + ETX + "\r\n";
        }

        // Lê o TRF como pLoadTRF: fGetLine até "", tabela nas posições 3-5, campos a partir da posição 7.
        static List<string> ReadTRF(string sFile, bool bLoadAfterERP, List<int> aPositions = null)
        {
            List<string> aRecords = new List<string>();
            int filePos = 0, lastPos = 0;
            // When loading after the ERP, every STX becomes SOH, so fGetLine treats pending and
            // already-integrated lines alike.
            if (bLoadAfterERP)
                sFile = sFile.Replace(STX, SOH);
            // fGetLine advances filePos and lastPos, and returns "" when there are no more lines
            // to give.
            string searchStr = cUtils.fGetLine(sFile, ref filePos, ref lastPos, bLoadAfterERP);
            while (searchStr != "")
            {
                string sTable = searchStr.Substring(3, 3);
                // The data runs from index 7 up to, but not including, ETX, so the trailing CRLF
                // is dropped too.
                string sData = searchStr.Substring(7, searchStr.IndexOf(ETX) - 7);
                aRecords.Add(sTable + ":" + cStrings.sysExtractString(sData, 1, SEP) + "/" + cStrings.sysExtractString(sData, 2, SEP));
                // The recorded filePos is the index of the returned line's start marker, which the
                // check at 168 relies on.
                aPositions?.Add(filePos);
                searchStr = cUtils.fGetLine(sFile, ref filePos, ref lastPos, bLoadAfterERP);
            }
            return aRecords;
        }

        [Fact]
        public void TextTRF_SkipsIntegratedLinesUntilLoadedAfterERP()
        {
            string sFile = Line(STX, "DCC", "2026", "FT") + Line(SOH, "CLI", "C1", "Nome") + Line(STX, "DCL", "2026", "") ;
            List<int> aPositions = new List<int>();

            // The SOH-marked CLI line is skipped in a normal read, so the second position belongs
            // to DCL.
            Assert.Equal(new[] { "DCC:2026/FT", "DCL:2026/" }, ReadTRF(sFile, false, aPositions));
            Assert.Equal(STX, sFile[aPositions[1]]);

            // pReplaceStxByEtx marca a linha integrada com SOH na sua posição.
            string sMarked = sFile.Remove(aPositions[1], 1).Insert(aPositions[1], SOH.ToString());
            // Once DCL is marked, a normal read returns only DCC, while a read after the ERP
            // returns all three lines.
            Assert.Equal(new[] { "DCC:2026/FT" }, ReadTRF(sMarked, false));
            Assert.Equal(new[] { "DCC:2026/FT", "CLI:C1/Nome", "DCL:2026/" }, ReadTRF(sMarked, true));
            Assert.Empty(ReadTRF("", false));
        }

        [Fact]
        public void ExtractAndSetString_NumberFieldsFromOne()
        {
            Assert.Equal("b", cStrings.sysExtractString("a|b|c", 2, cStrings.sMSSSEPACL));
            Assert.Equal("", cStrings.sysExtractString("a|b|c", 4, cStrings.sMSSSEPACL));
            // Fields count from 1, so both 0 and a number past the last field give "".
            Assert.Equal("", cStrings.sysExtractString("a|b|c", 0, cStrings.sMSSSEPACL));
            // The separator may be several characters long; here field 2 is everything after
            // "TRF_B_A".
            Assert.Equal("_20260101.sdf", cStrings.sysExtractString(@"C:\TR0001\ToPC\TRF_B_A_20260101.sdf", 2, "TRF_B_A"));
            Assert.Equal("SELECT 1", cStrings.sysExtractString("SELECT 1#2", 1, cStrings.sMSSSEP2));
            Assert.Equal("a|X|c", cStrings.sysSetString("a|b|c", 2, "|", "X"));
            // Missing fields are padded with separators: "a" plus four "|" reaches field 5, where
            // "S" goes.
            Assert.Equal("a||||S", cStrings.sysSetString("a", 5, "|", "S"));
            // Counts non-overlapping occurrences, and here the pattern occurs twice.
            Assert.Equal(2, cStrings.sysStringCount("ETRF_B_A_1_ETRF_B_A", "ETRF_B_A"));
            Assert.Equal(0, cStrings.sysStringCount(@"C:\TRF_B_A_1.sdf", "ETRF_B_A"));
        }

        [Fact]
        public void LeftRightMiddle_ClipAtTheEnds()
        {
            // The start is 0-based ("MSDCC" from 2 gives "DCC"), and the length is clipped at the
            // end (6, 10 on eight characters gives "15").
            Assert.Equal("DCC", cStrings.sysMiddle("MSDCC", 2));
            Assert.Equal("0315", cStrings.sysMiddle("20260315", 4, 4));
            Assert.Equal("15", cStrings.sysMiddle("20260315", 6, 10));
            Assert.Equal("", cStrings.sysMiddle("MS", 5));
            Assert.Equal("ENC", cStrings.sysLeft("ENC", 10));
            Assert.Equal("", cStrings.sysLeft("ENC", 0));
            Assert.Equal("\\", cStrings.sysRight(@"C:\Sync\", 1));
            Assert.Equal("abc", cStrings.sysRight("abc", 7));
            // Quotes already in the text are kept as given; the function only wraps the text in
            // quotes.
            Assert.Equal("'O''Neil'", cStrings.sysQuotedStr("O''Neil"));
        }

        [Fact]
        public void Conversions_DatesTimesStampsAndNumbers()
        {
            DateTime dt = new DateTime(2026, 3, 15, 9, 5, 7, 480);
            string sStamp = cConversions.sysDateToStringStamp(dt, false);
            // The stamp is yyyyMMddHHmmss followed by the first two digits of the milliseconds:
            // 480 gives "48".
            Assert.Equal("2026031509050748", sStamp);
            Assert.Equal("48", sStamp.Substring(14, 2));
            Assert.Equal("20260315", cConversions.sysDateToMSSDate(dt));
            Assert.Equal(dt.Date, cConversions.sysMSSDateToDateTime("20260315"));
            Assert.Equal("090507", cConversions.sysTimeToMSSTime(dt, false, false));
            // The last flag appends the three millisecond digits.
            Assert.Equal("090507480", cConversions.sysTimeToMSSTime(dt, false, true));
            Assert.Equal("15-03-2026", cConversions.sysMSSDateTimeFormated("20260315", 1));
            Assert.Equal("09:05:07", cConversions.sysMSSTimeFormated("090507", true));
            // The decimal parser accepts a comma as the separator, and the double parser accepts a
            // dot.
            Assert.Equal(12.5m, cConversions.sysStringToDecimal("12,5"));
            Assert.Equal(0.25, cConversions.sysStringToDouble("0.25"));
            // Text that is not a number gives 0, and surrounding spaces are ignored.
            Assert.Equal(0, cConversions.sysStringToInt("x"));
            Assert.Equal(7, cConversions.sysStringToInt(" 7 "));
        }

        [Fact]
        public void IniFile_WritesThenReadsAndMissingKeyIsEmpty()
        {
            // A unique temp path keeps parallel runs apart; finally deletes it even when an
            // assertion fails.
            string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                cIniFile.sysIniWriteValue(sFile, "PRINT", "LAYOUT", "A.rpt");
                cIniFile.sysIniWriteValue(sFile, "TESTMAIL", "ERROR", "falhou");
                cIniFile.sysIniWriteValue(sFile, "PRINT", "COPIES", "0");
                cIniFile.sysIniWriteValue(sFile, "PRINT", "LAYOUT", "B.rpt");
                // Writing LAYOUT again replaced the earlier value, and section and key names match
                // regardless of case.
                Assert.Equal("B.rpt", cIniFile.sysIniReadValue(sFile, "print", "layout"));
                Assert.Equal("0", cIniFile.sysIniReadValue(sFile, "PRINT", "COPIES"));
                Assert.Equal("falhou", cIniFile.sysIniReadValue(sFile, "TESTMAIL", "ERROR"));
                // A missing key and a missing file both read as "".
                Assert.Equal("", cIniFile.sysIniReadValue(sFile, "PRINT", "RESULT"));
                Assert.Equal("", cIniFile.sysIniReadValue(sFile + ".none", "PRINT", "LAYOUT"));
            }
            finally
            {
                File.Delete(sFile);
            }
        }

        // Cifra no formato que Decrypt_MSS lê: sal + iv + AES-256-CBC + HMAC-SHA256.
        static string Encrypt(string sText, string sPassword)
        {
            byte[] aSalt = RandomNumberGenerator.GetBytes(16), aIV = RandomNumberGenerator.GetBytes(16);
            // The 64 derived bytes are split: the first 32 are the AES-256 key, and the last 32
            // key the HMAC.
            byte[] aKeys = Rfc2898DeriveBytes.Pbkdf2(sPassword, aSalt, 10000, HashAlgorithmName.SHA1, 64);
            using Aes aes = Aes.Create();
            aes.Key = aKeys[..32];
            byte[] aCipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(sText), aIV);
            byte[] aBody = [.. aSalt, .. aIV, .. aCipher];
            // The MAC covers salt, IV and ciphertext and is appended last, before Base64 encoding.
            return Convert.ToBase64String([.. aBody, .. HMACSHA256.HashData(aKeys[32..], aBody)]);
        }

        [Fact]
        public void DecryptMSS_RightKeyDefaultKeyAndWrongKey()
        {
            string sEncrypted = Encrypt("segredo", "chave");
            // With the right key in the second argument, decryption succeeds and sMsg stays "".
            Assert.True(cEncryption.Decrypt_MSS(sEncrypted, "chave", "outra", out string sText, out string sMsg));
            Assert.Equal(("segredo", ""), (sText, sMsg));

            // An empty second argument makes Decrypt_MSS use the third argument as the key.
            Assert.True(cEncryption.Decrypt_MSS(Encrypt("x", "omissão"), "", "omissão", out sText, out sMsg));
            Assert.Equal("x", sText);

            // A wrong non-empty key fails even though the third argument holds the right one, and
            // sText comes back as "".
            Assert.False(cEncryption.Decrypt_MSS(sEncrypted, "errada", "chave", out sText, out sMsg));
            Assert.Equal("", sText);
            Assert.NotEqual("", sMsg);
        }

        [Fact]
        public void SendEmailSMTP_ReturnsTheErrorWhenNothingListens()
        {
            // Port 0 makes the system pick a free port; stopping the listener leaves nothing
            // listening there, so the SMTP call must fail and return its error text.
            TcpListener tlFree = new TcpListener(IPAddress.Loopback, 0);
            tlFree.Start();
            int iPort = ((IPEndPoint)tlFree.LocalEndpoint).Port;
            tlFree.Stop();

            string sResult = cUtils.sysSendEmailSMTP("", "", "127.0.0.1", "topc@example.com", new[] { "a@example.com", "" }, "Test Email", "", null, iPort, 0, false);
            Assert.NotEqual("", sResult);
        }
    }
}
