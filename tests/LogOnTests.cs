/*
 * Checks LogOn. On success, GetMD5Hash gives the lowercase hex MD5 of the pad path followed by the
 * user name, without the password, and the pad's Location element then holds its own folder.
 * LogOff and a failed LogOn both drop the hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ACT12Addin;
using Xunit;

namespace ACT12Addin.Tests
{
    public class LogOnTests : SampleDatabase
    {
        /// <summary>
        /// Starts length at -1 and gives the hash only when the call succeeds and sets length to
        /// its character count; otherwise it gives null.
        /// </summary>
        string Hash()
        {
            string hash;
            int length = -1;
            return card.GetMD5Hash(out hash, ref length) && length == hash.Length ? hash : null;
        }

        [Fact]
        public void LogOnGivesTheHashOfPadAndUserAndFillsInTheLocation()
        {
            Assert.True(card.LogOn(Pad, "Tester", "secret"));

            // On .NET Framework, Encoding.Default is the system's ANSI code page, so the bytes
            // hashed for a non-ASCII path depend on it.
            byte[] md5 = MD5.Create().ComputeHash(Encoding.Default.GetBytes(Pad + "Tester"));
            Assert.Equal(string.Concat(md5.Select(b => b.ToString("x2"))), Hash());
            Assert.Equal(Folder, (string)XDocument.Load(Pad).Root.Element("Location"));

            card.LogOff();
            Assert.Null(Hash());
            Assert.Equal(ACT9MSG_ErrorCode.MSG_GET_CONTACTID_ERROR, ErrorCode());
        }

        [Fact]
        public void LogOnFailsWithoutAPadFile()
        {
            Assert.False(card.LogOn(Path.Combine(Folder, "Missing.pad"), "Tester", ""));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_NOT_FOUND_PAD, ErrorCode());
        }

        [Fact]
        public void AFailedLogOnReportsTheReasonAndDropsTheHash()
        {
            Assert.True(card.LogOn(Pad, "Tester", ""));
            string broken = Path.Combine(Folder, "Broken.pad");
            // This pad has only a Location element, so LogOn fails and the error message names the
            // file.
            File.WriteAllText(broken, "<PAD><Location>" + Folder + "</Location></PAD>");

            Assert.False(card.LogOn(broken, "Tester", ""));
            string message;
            card.GetErrorMessage(out message);
            Assert.Contains("Broken.pad", message);
            Assert.Null(Hash());
        }
    }
}
