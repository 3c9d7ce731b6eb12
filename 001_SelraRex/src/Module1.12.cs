using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SelraRex
{
    public static partial class Module1
    {
        private const string Deploy_Issuer = "CN=SOLMEREN-Deploy-";

        /// <summary>
        /// The tenant a deployment issuer names ("CN=SOLMEREN-Deploy-&lt;tenant&gt;"): a GUID for the
        /// cloud; "" for the deploy point's own CA; null for any other issuer.
        /// </summary>
        private static string Issuer_Tenant(string Issuer)
        {
            if (!Issuer.StartsWith(Deploy_Issuer, StringComparison.OrdinalIgnoreCase))
                return null;
            string Tenant = Issuer.Substring(Deploy_Issuer.Length).Split(',')[0].Trim();
            return IsGUID(Tenant) ? Tenant.ToUpper() : "";
        }

        private static bool Cert_InValidity(X509Certificate2 Cert)
        {
            return DateTime.Now >= Cert.NotBefore && DateTime.Now <= Cert.NotAfter;
        }

        private static bool Same_Name(string Name1, string Name2)
        {
            return string.Equals(Name1.Replace(", ", ","), Name2.Replace(", ", ","), StringComparison.OrdinalIgnoreCase);
        }

        private static X509Certificate2Collection Machine_Certs(StoreName Name)
        {
            X509Store Store = new X509Store(Name, StoreLocation.LocalMachine);
            Store.Open(OpenFlags.ReadOnly);
            // A copy: closing the store empties its own collection.
            X509Certificate2Collection Certs = new X509Certificate2Collection(Store.Certificates);
            Store.Close();
            return Certs;
        }

        public static bool DP_Client_Cert_IsValid()
        {
            foreach (X509Certificate2 Cert in Machine_Certs(StoreName.My))
            {
                if (Cert.HasPrivateKey && Cert_InValidity(Cert) && Issuer_Tenant(Cert.Issuer) == "" && Same_Name(Cert.Subject, X500Name))
                {
                    The_Client_Certificate_DP = Cert;
                    return true;
                }
            }
            return false;
        }

        public static bool DP_CA_Cert_IsValid()
        {
            foreach (X509Certificate2 Cert in Machine_Certs(StoreName.Root))
            {
                if (Cert_InValidity(Cert) && Issuer_Tenant(Cert.Subject) == "")
                    return true;
            }
            return false;
        }

        public static bool Cloud_Client_Cert_IsValid()
        {
            foreach (X509Certificate2 Cert in Machine_Certs(StoreName.My))
            {
                if (Cert.HasPrivateKey && Cert_InValidity(Cert) && Tenant_ID != "" && Issuer_Tenant(Cert.Issuer) == Tenant_ID.ToUpper())
                {
                    The_Client_Certificate_Cloud = Cert;
                    return true;
                }
            }
            return false;
        }

        public static string Cloud_Get_Tenant_From_Certs()
        {
            foreach (X509Certificate2 Cert in Machine_Certs(StoreName.My))
            {
                string Tenant = Issuer_Tenant(Cert.Issuer);
                if (!string.IsNullOrEmpty(Tenant))
                    return Tenant;
            }
            return "";
        }

        public static void Cloud_Delete_All_Certs()
        {
            X509Store Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            Store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 Cert in new X509Certificate2Collection(Store.Certificates))
            {
                if (!string.IsNullOrEmpty(Issuer_Tenant(Cert.Issuer)))
                {
                    Log("Deleting cloud certificate: " + Cert.Subject + " issued by " + Cert.Issuer);
                    Store.Remove(Cert);
                }
            }
            Store.Close();
        }

        /// <summary>
        /// Under Mono a store keeps no private key with the certificate it is given: the key is
        /// written to the machine key container that the store reads back for that certificate,
        /// named by the hex of the signature hash of the certificate's to-be-signed part. It is
        /// written before the certificate is added, so that no reading of the store misses it.
        /// </summary>
        private static void Keep_Private_Key(X509Certificate2 Cert)
        {
            if (Type.GetType("Mono.Runtime") == null || !(Cert.PrivateKey is RSA Key))
                return;
            byte[] Raw = Cert.RawData;
            int Start = Der_Header_Length(Raw, 0);
            int Length = Der_Header_Length(Raw, Start) + Der_Content_Length(Raw, Start);
            HashAlgorithm Hash = HashAlgorithm.Create(Cert.SignatureAlgorithm.FriendlyName.Replace("RSA", "").ToUpper());
            CspParameters Container = new CspParameters();
            Container.KeyContainerName = BitConverter.ToString(Hash.ComputeHash(Raw, Start, Length)).Replace("-", "");
            Container.Flags = CspProviderFlags.UseMachineKeyStore;
            using (RSACryptoServiceProvider Csp = new RSACryptoServiceProvider(Container))
            {
                Csp.ImportParameters(Key.ExportParameters(true));
                Csp.PersistKeyInCsp = true;
            }
        }

        private static int Der_Header_Length(byte[] Der, int At)
        {
            return (Der[At + 1] & 0x80) == 0 ? 2 : 2 + (Der[At + 1] & 0x7F);
        }

        private static int Der_Content_Length(byte[] Der, int At)
        {
            if ((Der[At + 1] & 0x80) == 0)
                return Der[At + 1];
            int Length = 0;
            for (int i = 0; i < (Der[At + 1] & 0x7F); i++)
                Length = (Length << 8) | Der[At + 2 + i];
            return Length;
        }
    }
}
