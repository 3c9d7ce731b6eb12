/*
 * Finds and manages this machine's deployment certificates in the LocalMachine stores. An issuer
 * or subject that starts with the deployment prefix names a tenant: a GUID means a cloud tenant,
 * and anything else means the deploy point's own CA. The validity checks take the first usable
 * certificate and keep it in The_Client_Certificate_DP or The_Client_Certificate_Cloud. Under
 * Mono, the private key comes from a PFX kept at enrolment whenever the store's copy has lost it.
 */
using System;
using System.IO;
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
            // Keeps the text up to the first comma, so the prefix followed by a GUID and ", O=x"
            // gives the GUID. The result is upper-cased, so later comparisons ignore case.
            string Tenant = Issuer.Substring(Deploy_Issuer.Length).Split(',')[0].Trim();
            return IsGUID(Tenant) ? Tenant.ToUpper() : "";
        }

        private static bool Cert_In_Validity_Period(X509Certificate2 Cert)
        {
            // Both bounds are inclusive and are compared in local time, the form in which
            // NotBefore and NotAfter are given.
            return DateTime.Now >= Cert.NotBefore && DateTime.Now <= Cert.NotAfter;
        }

        private static bool Same_Name(string Name1, string Name2)
        {
            // Ignores case and a space after a comma, so "CN=a, O=b" equals "cn=a,o=b".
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
            foreach (X509Certificate2 Stored in Machine_Certs(StoreName.My))
            {
                X509Certificate2 Cert = With_Kept_Key(Stored);
                // The certificate must carry a private key, be current, come from the deploy point
                // CA and name this machine's X500Name. The first match wins.
                if (Cert.HasPrivateKey && Cert_In_Validity_Period(Cert) && Issuer_Tenant(Cert.Issuer) == "" && Same_Name(Cert.Subject, X500Name))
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
                // Accepts any current root whose own subject is a deploy point CA name.
                if (Cert_In_Validity_Period(Cert) && Issuer_Tenant(Cert.Subject) == "")
                    return true;
            }
            return false;
        }

        public static bool Cloud_Client_Cert_IsValid()
        {
            foreach (X509Certificate2 Stored in Machine_Certs(StoreName.My))
            {
                X509Certificate2 Cert = With_Kept_Key(Stored);
                // Issuer_Tenant returns upper case, so Tenant_ID is upper-cased before comparing.
                // An empty Tenant_ID matches nothing.
                if (Cert.HasPrivateKey && Cert_In_Validity_Period(Cert) && Tenant_ID != "" && Issuer_Tenant(Cert.Issuer) == Tenant_ID.ToUpper())
                {
                    The_Client_Certificate_Cloud = Cert;
                    return true;
                }
            }
            return false;
        }

        public static string Cloud_Get_Tenant_From_Certs()
        {
            // Neither the key nor the validity is checked here. The first certificate from any
            // GUID issuer gives the tenant, in upper case.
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
                // Only certificates from a GUID tenant are removed; those from the deploy point CA
                // stay.
                if (!string.IsNullOrEmpty(Issuer_Tenant(Cert.Issuer)))
                {
                    Log("Deleting cloud certificate: " + Cert.Subject + " issued by " + Cert.Issuer);
                    Store.Remove(Cert);
                }
            }
            Store.Close();
        }

        /// <summary>
        /// Under Mono a store keeps no private key with the certificate it is given, and a key
        /// exported again does not always come back: the PFX as it was received is kept beside
        /// the machine store, by the certificate's thumbprint, and taken from there when the
        /// store's copy has no key.
        /// </summary>
        private static void Keep_Private_Key(X509Certificate2 Cert, byte[] Pfx, string PassWord)
        {
            // Outside Mono nothing is kept, and With_Kept_Key returns the store's certificate
            // unchanged.
            if (Type.GetType("Mono.Runtime") == null)
                return;
            Directory.CreateDirectory(Kept_Keys);
            File.WriteAllBytes(Path.Combine(Kept_Keys, Cert.Thumbprint + ".pfx"), Pfx);
            File.WriteAllText(Path.Combine(Kept_Keys, Cert.Thumbprint + ".pw"), PassWord);
        }

        private static X509Certificate2 With_Kept_Key(X509Certificate2 Cert)
        {
            string Kept = Path.Combine(Kept_Keys, Cert.Thumbprint);
            if (Type.GetType("Mono.Runtime") == null || Cert.HasPrivateKey || !File.Exists(Kept + ".pfx"))
                return Cert;
            // Loads the kept PFX, with its saved password, into the machine key set.
            return new X509Certificate2(File.ReadAllBytes(Kept + ".pfx"), File.ReadAllText(Kept + ".pw"), X509KeyStorageFlags.MachineKeySet);
        }

        private static readonly string Kept_Keys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ".mono", "kept-keys");
    }
}
