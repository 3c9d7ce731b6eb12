/*
 * Talks to the cloud over HTTPS with form posts. Cloud_CertReq enrols the machine for the tenant
 * and installs the PFX it gets back. DP_PING posts the machine's identity with a client
 * certificate and returns whatever text comes back. Both go through Post_Form, first set TLS 1.2
 * for the whole process, and catch every error, so callers get false or an error text instead of
 * an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Requests the machine certificate of the tenant from the cloud enrolment page, as
        /// DP_CertReq does for the deploy point, and installs it in LocalMachine\My.
        /// </summary>
        public static bool Cloud_CertReq()
        {
            bool success = false;
            Log("Request cloud client certificate from " + Cloud_Enroll_Url);
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // A fresh random password is made for each request, and the PFX in the answer is
                // opened with it. A GUID string needs no URL encoding.
                string PassWord = Guid.NewGuid().ToString();
                string postData = string.Format("X500Name={0}&DomainName={1}&SystemName={2}&UserName={3}&PassWord={4}&Tenant_ID={5}&Expected_GUID={6}",
                    HttpUtility.UrlEncode(X500Name), HttpUtility.UrlEncode(Get_ADDomainName()), HttpUtility.UrlEncode(Environment.MachineName),
                    HttpUtility.UrlEncode(Environment.UserName), PassWord, Tenant_ID, Expected_GUID);
                HttpWebResponse response = Post_Form(Cloud_Enroll_Url, postData, null);
                // An answer other than "OK" is logged with its body and leaves success false.
                // Error statuses throw instead and end in the catch.
                if (response.StatusDescription == "OK")
                {
                    byte[] data;
                    using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
                        data = reader.ReadBytes(1000000);
                    X509Certificate2 ClientCert = new X509Certificate2(data, PassWord, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    // Kept before the store gets the certificate, so With_Kept_Key can restore the
                    // private key later under Mono.
                    Keep_Private_Key(ClientCert, data, PassWord);
                    X509Store CertStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    CertStore.Open(OpenFlags.ReadWrite);
                    CertStore.Add(ClientCert);
                    CertStore.Close();
                    Log("Import cloud client certificate OK");
                    success = true;
                }
                else
                {
                    Log("Request cloud client certificate Error: " + new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("Request cloud client certificate Error: " + ex.Message);
                ProjectData.ClearProjectError();
            }
            return success;
        }

        /// <summary>
        /// Posts to the cloud with the client certificate and returns the answer's text; a refused
        /// answer gives its own text, and a failed request its message.
        /// </summary>
        public static string DP_PING(string The_Url, X509Certificate2 The_Cert)
        {
            string Answer;
            Log("Cloud ping " + The_Url);
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string postData = string.Format("Tenant_ID={0}&DomainName={1}&SystemName={2}&UserName={3}",
                    Tenant_ID, HttpUtility.UrlEncode(Get_ADDomainName()), HttpUtility.UrlEncode(Environment.MachineName), HttpUtility.UrlEncode(Environment.UserName));
                Answer = new StreamReader(Post_Form(The_Url, postData, The_Cert).GetResponseStream()).ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                ProjectData.SetProjectError(ex);
                // An error status still carries a body, such as the cloud's refusal text, and that
                // text becomes the answer.
                Answer = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                ProjectData.ClearProjectError();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Failures with no response, such as a refused connection, give the exception's
                // message.
                Answer = ex.Message;
                ProjectData.ClearProjectError();
            }
            Log("Cloud ping answer: " + Answer);
            return Answer;
        }

        private static HttpWebResponse Post_Form(string The_Url, string postData, X509Certificate2 The_Cert)
        {
            byte[] data = Encoding.UTF8.GetBytes(postData);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(The_Url);
            // The certificate is optional; enrolment posts without one.
            if (The_Cert != null)
                request.ClientCertificates.Add(The_Cert);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set before the request stream is opened. The body is the UTF-8
            // bytes of the form, which is already encoded.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            // GetResponse throws a WebException for error statuses, and the callers' catch blocks
            // rely on that.
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
