using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Galviren.Classes.Common
{
    /// <summary>
    /// Výber certifikátu z úložiska certifikátov.
    /// </summary>
    [ComVisible(false)]
    public static class X509CertUISelect
    {
        /// <summary>
        /// Certifikát so súkromným kľúčom podľa odtlačku, alebo null, ak v úložisku nie je.
        /// </summary>
        public static X509Certificate2 LoadByThumbprint(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            if (string.IsNullOrWhiteSpace(thumbprint)) return null;
            // Odtlačok skopírovaný z Windows dialógu býva s medzerami a neviditeľnými znakmi.
            var clean = new string(Array.FindAll(thumbprint.ToCharArray(), Uri.IsHexDigit)).ToUpperInvariant();
            var store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var cert in store.Certificates.Find(X509FindType.FindByThumbprint, clean, false))
                    if (cert.HasPrivateKey)
                        return cert;
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
