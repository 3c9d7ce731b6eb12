/*
 * Tests of deploy point enrolment and transfer. Some steps run the program through Machine.Run,
 * and others call Module1 directly in this process. Set and reflection reach Module1's static
 * fields and its non-public Keep_Private_Key. Enrolled gets a real certificate from the local
 * enrolment page, while Made builds the certificates that page does not issue, such as expired
 * ones or ones from a foreign issuer, using Python's cryptography package. Install puts
 * certificates into this process's LocalMachine stores, which the validity checks then search.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SelraRex.Tests
{
    public class DeployPointTests
    {
        /// <summary>
        /// Writes a static field of Module1 by name, public or not. A wrong name makes GetField
        /// return null, and the SetValue call then throws.
        /// </summary>
        static void Set(string field, object value) =>
            typeof(Module1).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);

        static X509Certificate2 Enrolled(string x500) => new X509Certificate2(Enrolled_Pfx(x500), "pw", X509KeyStorageFlags.Exportable);

        /// <summary>
        /// Posts the X500 name with password "pw" as a form and returns the response body: a PFX
        /// protected by that password.
        /// </summary>
        static byte[] Enrolled_Pfx(string x500)
        {
            // The program's own calls leave their responses open; in one process they must not queue.
            ServicePointManager.DefaultConnectionLimit = 100;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return web.UploadData("http://127.0.0.1/enroll/CERTREQ.aspx", System.Text.Encoding.ASCII.GetBytes("X500Name=" + x500 + "&PassWord=pw"));
            }
        }

        /// <summary>A certificate with its key (a PFX, password "pw"), made here for the cases the stand-in does not issue.</summary>
        internal static byte[] Made(string issuer, string subject, int fromDays, int toDays)
        {
            // Python script. Arguments 1 and 2 are the issuer and subject common names, and 3 and
            // 4 are day offsets from now that bound the validity. The new key signs the
            // certificate whatever issuer is named. The PKCS#12 output is encrypted with SHA1 and
            // triple DES under "pw" and written to stdout as Base64.
            const string code = @"import sys,datetime,base64
from cryptography import x509
from cryptography.hazmat.primitives import hashes, serialization
from cryptography.hazmat.primitives.asymmetric import rsa
from cryptography.hazmat.primitives.serialization import pkcs12
from cryptography.x509.oid import NameOID
n=lambda t:x509.Name([x509.NameAttribute(NameOID.COMMON_NAME,t)])
k=rsa.generate_private_key(public_exponent=65537,key_size=2048)
d=lambda x:datetime.datetime.utcnow()+datetime.timedelta(days=int(x))
c=x509.CertificateBuilder().subject_name(n(sys.argv[2])).issuer_name(n(sys.argv[1])).public_key(k.public_key()).serial_number(x509.random_serial_number()).not_valid_before(d(sys.argv[3])).not_valid_after(d(sys.argv[4])).sign(k,hashes.SHA256())
e=serialization.PrivateFormat.PKCS12.encryption_builder().key_cert_algorithm(pkcs12.PBES.PBESv1SHA1And3KeyTripleDESCBC).hmac_hash(hashes.SHA1()).build(b'pw')
sys.stdout.write(base64.b64encode(pkcs12.serialize_key_and_certificates(None,k,c,None,e)).decode())";
            // Double quotes in the script are escaped so it stays a single -c argument. The day
            // offsets go unquoted, so -10 and -1 give a certificate that expired yesterday.
            var start = new ProcessStartInfo("/usr/bin/python3", "-c \"" + code.Replace("\"", "\\\"") + "\" \"" + issuer + "\" \"" + subject + "\" " + fromDays + " " + toDays)
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(start))
                return Convert.FromBase64String(p.StandardOutput.ReadToEnd());
        }

        static void Install(StoreName name, byte[] pfx)
        {
            var cert = new X509Certificate2(pfx, "pw");
            // Module1's Keep_Private_Key receives the certificate, the PFX bytes and the password
            // before the store add. The key matters, since the validity check rejects a
            // certificate without one.
            typeof(Module1).GetMethod("Keep_Private_Key", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { cert, pfx, "pw" });
            var store = new X509Store(name, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }

        [Fact]
        public void First_start_enrols_both_certificates_and_the_second_neither()
        {
            var m = new Machine(Machine.DP_Registry, Machine.DP_Ini);
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.Contains("Import client certificate OK", m.Log);
            Assert.Contains("Import CA Root certificate OK", m.Log);
            // The stores are folders under the machine's machine-certs folder. One file each in My
            // and Trust means one client certificate and one root certificate.
            Assert.Single(Directory.GetFiles(m.File_In("machine-certs/certs/My")));
            Assert.Single(Directory.GetFiles(m.File_In("machine-certs/certs/Trust")));

            // The second run finds both certificates valid, requests neither, and its log ends
            // with Finish.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.DoesNotContain("Request client certificate", m.Log);
            Assert.DoesNotContain("Request CA Root certificate", m.Log);
            Assert.EndsWith("Finish\r\n", m.Log);
        }

        [Fact]
        public void File_put_then_get_brings_the_file_back_and_news_time_is_read()
        {
            var m = new Machine(Machine.DP_Registry, Machine.DP_Ini);
            // One run enrols the certificates. DP_URL and the client certificate field are then
            // set in this process, so Module1's transfer methods can be called directly.
            m.Run("SelraRex", m.Share, "/USERAFFINITY");
            Module1.DP_URL = "http://127.0.0.1";
            Set("The_Client_Certificate_DP", Enrolled("CN=" + m.ComputerName));

            string file = Path.Combine(m.Root, "exchange.txt");
            File.WriteAllText(file, "payload " + m.ComputerName);
            // The file is uploaded into the computer's exchange folder and downloaded again by its
            // full path into the back folder, keeping its name.
            Assert.True(Module1.DP_File_Put(file, @"\exchange\" + m.ComputerName));
            string back = Path.Combine(m.Root, "back");
            Assert.True(Module1.DP_File_Get(@"\exchange\" + m.ComputerName + @"\exchange.txt", back));
            Assert.Equal("payload " + m.ComputerName, File.ReadAllText(Path.Combine(back, "exchange.txt")));

            string news = Path.Combine(Machine.Servers, "dp", "news", "item.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(news));
            File.WriteAllText(news, "news");
            // DP_LatestNewsUTC reads the write time of the news file and formats it in UTC as
            // yyyy-MM-dd HH:mm:ss.
            File.SetLastWriteTimeUtc(news, new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Assert.Equal("2030-01-02 03:04:05", Module1.DP_LatestNewsUTC());
        }

        [Fact]
        public void Client_certificate_needs_its_key_validity_and_the_deploy_point_issuer()
        {
            new Machine(Machine.DP_Registry, Machine.DP_Ini).Run("SelraRex", "/nonexistent", "/USERAFFINITY");
            // X500Name sets the subject that DP_Client_Cert_IsValid looks for.
            Set("X500Name", "CN=TESTPC");
            Assert.False(Module1.DP_Client_Cert_IsValid());
            // Rejected in turn are an expired certificate, valid ones from a foreign issuer or a
            // per-tenant issuer name, and the enrolled certificate without its key. Only the
            // enrolled PFX with its key passes.
            Install(StoreName.My, Made("SOLMEREN-Deploy-DP", "TESTPC", -10, -1));
            Assert.False(Module1.DP_Client_Cert_IsValid());
            Install(StoreName.My, Made("Other-CA", "TESTPC", -1, 10));
            Install(StoreName.My, Made("SOLMEREN-Deploy-" + Guid.NewGuid(), "TESTPC", -1, 10));
            Assert.False(Module1.DP_Client_Cert_IsValid());
            // RawData holds the public certificate only, so the private key is left behind.
            var noKey = new X509Certificate2(Enrolled("CN=TESTPC").RawData);
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(noKey);
            store.Close();
            Assert.False(Module1.DP_Client_Cert_IsValid());
            Install(StoreName.My, Enrolled_Pfx("CN=TESTPC"));
            Assert.True(Module1.DP_Client_Cert_IsValid());

            // The CA check wants a root whose subject and issuer are both the deploy point CA name
            // and whose validity includes now.
            Assert.False(Module1.DP_CA_Cert_IsValid());
            Install(StoreName.Root, Made("SOLMEREN-Deploy-DP", "SOLMEREN-Deploy-DP", -10, -1));
            Assert.False(Module1.DP_CA_Cert_IsValid());
            Install(StoreName.Root, Made("SOLMEREN-Deploy-DP", "SOLMEREN-Deploy-DP", -1, 10));
            Assert.True(Module1.DP_CA_Cert_IsValid());
        }
    }
}
