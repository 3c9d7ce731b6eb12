/*
 * Checks ValteNor's user certificate enrolment against a Mono user store. A refused request (403)
 * leaves an old deployment certificate in place. An answered request sends the e-mail address
 * unchanged, imports the PFX and removes the old certificate.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SelraRex.Tests
{
    public class ValteNorTests
    {
        /// <summary>
        /// ValteNor writes its log beside its build output, one file per user name, so each run
        /// either deletes this path or reads it.
        /// </summary>
        static readonly string LogFile = Path.Combine(Machine.Top, "ValteNor/bin/Debug/net48/SOLMEREN-GetCert-" + Environment.UserName + ".Log");

        static string[] Issuers(string folder) =>
            Directory.GetFiles(folder, "*.cer").Select(f => new X509Certificate2(f).Issuer).ToArray();

        /// <summary>Puts a certificate in a Mono store folder under the file name the store gives it.</summary>
        static void Put(string folder, X509Certificate2 cert)
        {
            byte[] raw = cert.RawData;
            // In DER, raw[1] is the outer SEQUENCE length. With the high bit clear it is the
            // length itself, and the inner to-be-signed SEQUENCE starts at index 2. Otherwise its
            // low seven bits count the length bytes that follow, e.g. 0x82 gives start 4.
            int start = (raw[1] & 0x80) == 0 ? 2 : 2 + (raw[1] & 0x7F);
            // Applies the same rule to the to-be-signed part's own length byte; in the long form
            // the length is read big-endian from the following bytes.
            int lengthBytes = (raw[start + 1] & 0x80) == 0 ? 0 : raw[start + 1] & 0x7F;
            int length = lengthBytes == 0 ? raw[start + 1] : Enumerable.Range(0, lengthBytes).Aggregate(0, (l, i) => (l << 8) | raw[start + 2 + i]);
            // Hashes the whole to-be-signed part: its tag, its length bytes and its content.
            byte[] hash = SHA256.Create().ComputeHash(raw, start, 2 + lengthBytes + length);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "tbp-" + BitConverter.ToString(hash).Replace("-", "") + ".cer"), raw);
        }

        [Fact]
        public void User_enrolment_keeps_old_certificates_when_refused_and_drops_them_when_answered()
        {
            var m = new Machine();
            string userMy = m.File_In("Users/" + m.ComputerName + "/.config/.mono/certs/My");
            Put(userMy, new X509Certificate2(DeployPointTests.Made("SOLMEREN-Deploy-OLD", "old user", -1, 10), "pw"));
            File.Delete(LogFile);

            Assert.Equal(0, m.Run("ValteNor", Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "corp.example", "a@corp.example"));
            Assert.Contains("(403) Forbidden", File.ReadAllText(LogFile));
            Assert.Contains("CN=SOLMEREN-Deploy-OLD", Issuers(userMy));

            string tenant = Machine.New_Tenant();
            Assert.Equal(0, m.Run("ValteNor", tenant, Guid.NewGuid().ToString(), "corp.example", "anna+it@corp.example"));
            Assert.Contains("\"Tenant_User_Email\": \"anna+it@corp.example\"", File.ReadAllText(Path.Combine(Machine.Servers, "cloud", tenant, m.ComputerName, "user_certreq.json")));
            Assert.Contains("Status OK received", File.ReadAllText(LogFile));
            Assert.Contains("Import PFX", File.ReadAllText(LogFile));
            Assert.DoesNotContain("CN=SOLMEREN-Deploy-OLD", Issuers(userMy));
        }
    }
}
