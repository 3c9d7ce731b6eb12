/*
 * Requests a client certificate from an enrollment web page and installs it in the current user's
 * personal certificate store. Main reads four command-line values into static fields, and
 * CertInstall posts them with machine, user and domain details over TLS 1.2 using the caller's
 * Windows credentials. On an OK status, CertInstall removes earlier certificates from the same
 * issuer, reads the response body as a password-protected PFX and adds one certificate from it to
 * the store. Every step is written to a per-user log file next to the executable.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using ValteNor.My;

namespace ValteNor
{
    internal static class Program
    {
        public static string The_Url = "https://certs.example/enroll/certreq.aspx";
        /// <summary>
        /// Must stay declared above LogFile, because static field initializers run in text order
        /// and Path.Combine would otherwise get a null directory.
        /// </summary>
        private static string exeDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        private static string LogFile = System.IO.Path.Combine(exeDirectory, "SOLMEREN-GetCert-" + GetUserName().Replace( "\\", "-") + ".Log");

        /// <summary>
        /// Filled by Main from the command line before CertInstall runs; CertInstall's escaping
        /// fails on null values.
        /// </summary>
        public static string Tenant_ID;
        public static string Expected_GUID;
        public static string DomainName;
        public static string Tenant_User_Email;

        /// <summary>
        /// Prefixes the local time and appends one line; write failures are swallowed so logging
        /// can never stop the enrollment.
        /// </summary>
        public static  void Log( string LogString )
        {
            LogString = (System.DateTime.Now.ToString() + " - " + LogString);

            try
            {
                System.IO.File.AppendAllText(LogFile, LogString + "\r\n");
            }
            catch (System.Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        public static string GetUserName()
        {
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Returns false when the request, import or store add throws, and true otherwise,
        /// including when the server answers with a status other than OK.
        /// </summary>
        public static Boolean CertInstall()
        {
            Boolean rc = true;
            // The server gets this one-time password in the form post and must protect the
            // returned PFX with it, since the same value decrypts it on import.
            string psw = Guid.NewGuid().ToString().ToUpper();


            X509Store store = new X509Store( StoreName.My, StoreLocation.CurrentUser );  // CurrentUser

            byte[] Buffer;
            Log("Starting CertInstall");

            Log("User: " + GetUserName());

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 for new connections.

                string strMachineName = Environment.MachineName;
                string strLoginName = Environment.UserName;

                // Builds a distinguished name from the machine name and each domain label, e.g.
                // PC01 in corp.example.com gives CN=PC01,DC=corp,DC=example,DC=com.
                string X500Name = "CN=" + strMachineName;

                foreach (string DomainPart in DomainName.Split('.'))
                    X500Name = X500Name + ",DC=" + DomainPart;

                System.Text.ASCIIEncoding encoding = new ASCIIEncoding();
                // The password is not escaped; an uppercased GUID contains only hex digits and
                // hyphens, which need no escaping.
                string postData = "X500Name=" + Uri.EscapeDataString(X500Name) + "&DomainName=" + Uri.EscapeDataString(DomainName) + "&SystemName=" + Uri.EscapeDataString(strMachineName) + "&UserName=" + Uri.EscapeDataString(strLoginName) + "&PassWord=" + psw + "&Tenant_ID=" + Uri.EscapeDataString(Tenant_ID) + "&Expected_GUID=" + Uri.EscapeDataString(Expected_GUID) + "&Tenant_User_Email=" + Uri.EscapeDataString(Tenant_User_Email);
                Buffer = encoding.GetBytes(postData);

                Log("Creating https request " + The_Url);

                HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(The_Url);
                WebReq.Credentials = CredentialCache.DefaultCredentials;
                // The request fails unless both client and server authenticate each other.
                WebReq.AuthenticationLevel = AuthenticationLevel.MutualAuthRequired;
                WebReq.Method = "POST";
                WebReq.ContentType = "application/x-www-form-urlencoded";
                WebReq.ContentLength = Buffer.Length; // byte total stream on post data.

                System.IO.Stream PostData = WebReq.GetRequestStream();  // We need to count how many bytes we are sending. must be same as ContentLength.
                PostData.Write(Buffer, 0, Buffer.Length);
                PostData.Close();

                Log("Https request written");

                HttpWebResponse WebResp;
                System.IO.Stream RespStream;
                string responseStatus;

                // HttpWebRequest throws for error status codes, so those reach the outer catch and
                // return false.
                WebResp = (HttpWebResponse)WebReq.GetResponse();
                RespStream = WebResp.GetResponseStream();
                responseStatus = WebResp.StatusDescription;

                // The comparison ignores case.
                if (Operators.CompareString(responseStatus, "OK", true) == 0)
                {
                    Log("Status OK received");

                    // Remove certificates issued by SOLMEREN-Deploy
                    try
                    {
                        // Clearing older certificates from this issuer first leaves only the new
                        // one in the store. A failure here is ignored and the import still
                        // proceeds.
                        store.Open ( OpenFlags.ReadWrite );

                        foreach (X509Certificate2 cert in store.Certificates)
                        {
                            if (cert.Issuer.StartsWith("CN=SOLMEREN-Deploy-"))
                            {
                                store.Remove(cert);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                    finally
                    {
                        store.Close();
                    }


                    Log("Convert responsestream to byte array");

                    using (BinaryReader br = new BinaryReader(RespStream))
                    {
                        // Reads at most 1,000,000 bytes of the body; a larger PFX would be cut
                        // short and fail to import.
                        Buffer = br.ReadBytes(1000000);
                        br.Close();
                    }

                    Log("Import PFX");

                    X509Certificate2Collection cc = new X509Certificate2Collection();
                    // PersistKeySet keeps the private key after this process exits, and UserKeySet
                    // puts it in the user's key store.
                    cc.Import( Buffer, psw, X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);

                    // Takes the third certificate in the PFX, so the response must hold at least
                    // three; otherwise the index throws and the outer catch returns false.
                    X509Certificate2 Cert2 = cc[2];

                    Log("Opening cert store");
                    store.Open( OpenFlags.ReadWrite );

                    try
                    {
                        Log("Adding to cert store" + Cert2.Subject);
                        store.Add( Cert2 );
                        Log("Added OK");
                    }
                    catch (Exception ex)
                    {

                        Log("Import client certificate Error: " + ex.Message);
                        rc = false;
                        // The finally block still closes the store before this return, but the END
                        // log line is skipped.
                        return rc;
                    }
                    finally
                    {
                        store.Close();
                    }

                }
                else
                {
                    Log("Https request status " + responseStatus);
                    WebResp.Close();

                }

            }
            catch (Exception ex)
            {
                rc = false;
                Log("Request client certificate Error: " + ex.Message);
            }

            Log("END");

            return rc;
        }


        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // CommandLineArgs excludes the executable name, so index 0 is the first argument.
                // Fewer than four arguments throw here and only the log line in the catch records
                // it.
                Tenant_ID = global::ValteNor.My.MyProject.Application.CommandLineArgs[0];
                Log("T " + Tenant_ID);

                Expected_GUID = global::ValteNor.My.MyProject.Application.CommandLineArgs[1];
                Log(Expected_GUID);

                DomainName = global::ValteNor.My.MyProject.Application.CommandLineArgs[2];
                Log(DomainName);

                Tenant_User_Email = global::ValteNor.My.MyProject.Application.CommandLineArgs[3];
                Log(Tenant_User_Email);

                // Install the client certificate.
                CertInstall();
            }
            catch (System.Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("SOLMEREN-GetCert.Exe  Error obtaining user certificate \r\n" + Tenant_ID + "\r\n" + Expected_GUID + "\r\n" + DomainName + "\r\n" + Tenant_User_Email + " \r\n" + ex.Message);

                ProjectData.ClearProjectError();
            }

        }
    }
}
