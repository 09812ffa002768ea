using Cyrarix.Common.Logging;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace Cyrarix.Common.Native
{

    /// <summary>
    /// This general class provide all access to certificates on local or remote machine. 
    /// <br>Please, note, that serverName has to be host name only or 'localhost'. 
    /// </br>
    /// </summary>
    public static class Crypt32
    {

        /// <summary>
        /// Provider and location values passed to CertOpenStore. The store location check compares
        /// against certSystemStoreLocalMachine, so changing it changes which callers are rejected.
        /// </summary>
        public static int certStoreProvSystem = 10;
        public static int certSystemStoreLocalMachine = 131072;


        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        #region Dll Imports

        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CertOpenStore(
                int storeProvider,
                int dwMsgAndCertEncodingType,
                IntPtr hCryptProv,
                int flags,
                string pvPara
            );

        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CertEnumCertificatesInStore(
                IntPtr hCertStore,
                IntPtr pPrevCertContext
            );

        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CertDeleteCertificateFromStore(
                IntPtr pCertContext
            );

        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CertCloseStore(
                IntPtr hCertStore,
                int dwFlags
            );

        #endregion

        /// <summary>
        /// Get certificate with certificate name on local or remote machine.
        /// </summary>
        /// <param name="serverName">
        /// only hostname or 'localhost'.
        /// </param>
        /// <param name="certName">
        /// Certificate display name. 
        /// </param>
        /// <returns>
        /// <ul>
        /// <li>The requested certificate on success</li>
        /// <li>NULL if any error occured.</li>
        /// </ul>
        /// </returns>
        public static X509Certificate2 GetCertificateByName(string serverName, int storeLocation, string storeName, string certName)
        {
            // Kept at zero until CertOpenStore succeeds, so the finally block can tell whether
            // there is a store to close.
            var store = IntPtr.Zero;

            // Argument checks run before any native call, so invalid input throws
            // ArgumentException instead of returning null.
            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentException("Server name cannot be empty.");
            }

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentException("Certificate store name cannot be empty.");
            }

            if (string.IsNullOrEmpty(certName))
            {
                throw new ArgumentException("Certificate name cannot be empty.");
            }

            // Only the local machine location is accepted, matching certSystemStoreLocalMachine
            // (131072). Any other value throws before a store is opened.
            if (storeLocation != certSystemStoreLocalMachine)
            {
                throw new ArgumentException("Certificate store location has to be CERT_SYSTEM_STORE_LOCAL_MACHINE.");
            }

            try
            {
                // The system store path is built as \\server\store, so serverName "host1" and
                // storeName "MY" open "\\host1\MY". This is why serverName must be a bare host
                // name or 'localhost', with no leading backslashes.
                store = CertOpenStore(certStoreProvSystem, 0, IntPtr.Zero, storeLocation, string.Format(@"\\{0}\{1}", serverName, storeName));
                // A failed open is logged and reported as null rather than thrown. Callers see the
                // same result as "not found".
                if (store == IntPtr.Zero)
                {
                    // GetLastWin32Error is read right after the failed call. Doing so is valid
                    // only because the import sets SetLastError, and any other interop call in
                    // between could overwrite the code.
                    logger.Error(string.Format("CertOpenStore for server '{0}' and store '{1}' failed with error {2}.", serverName, storeName, (uint)Marshal.GetLastWin32Error()));
                    return null;
                }

                // Builds the lower-case prefix the subject must start with. For example, certName
                // "Server01" gives "cn=server01", which matches the subject "CN=Server01, O=Org".
                // The CN value must match in full, so "CN=Server01b" does not match, and the first
                // matching certificate found in enumeration order is the one returned.
                var rdn = string.Format("cn={0}", certName.ToLower());

                var hCert = CertEnumCertificatesInStore(store, IntPtr.Zero);

                while (hCert != IntPtr.Zero)
                {

                    var x509Cert = new X509Certificate2(hCert);

                    // Both sides are lower-cased and compared ordinally. This only matches when
                    // the CN is the first RDN in the Subject string.
                    var subject = x509Cert.Subject.ToLower();
                    if (subject == rdn || subject.StartsWith(rdn + ",", StringComparison.Ordinal))
                    {
                        return x509Cert;
                    }

                    // Passing the current context as the previous one makes the enumeration free
                    // that context and return the next one. So hCert must not be used after this
                    // call, and the loop ends when it returns zero at the end of the store.
                    hCert = CertEnumCertificatesInStore(store, hCert);
                }

            }
            finally
            {

                // Runs on every exit path, including the early returns from inside the loop, so an
                // opened store is always closed exactly once.
                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                    store = IntPtr.Zero;
                }
            }

            return null;

        }

        /// <summary>
        /// Returns certificate in a given store with a given certificate thumb print on local or remote machine.
        /// </summary>
        /// <param name="serverName">
        /// only hostname or 'localhost'.
        /// </param>
        /// <param name="certThumbPrint">
        /// Thumb print of certificate.
        /// </param>
        /// <returns>
        /// <ul>
        /// <li>The requested certificate on success</li>
        /// <li>NULL if any error occured</li>
        /// </ul>
        /// </returns>
        public static X509Certificate2 GetCertificateByThumbPrint(string serverName, int storeLocation, string storeName, string certThumbPrint)
        {
            var store = IntPtr.Zero;

            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentException("Server name cannot be empty.");
            }

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentException("Certificate store name cannot be empty.");
            }

            if (string.IsNullOrEmpty(certThumbPrint))
            {
                throw new ArgumentException("Certificate thumb print cannot be empty.");
            }

            if (storeLocation != certSystemStoreLocalMachine)
            {
                throw new ArgumentException("Certificate store location has to be CERT_SYSTEM_STORE_LOCAL_MACHINE.");
            }


            try
            {
                store = CertOpenStore(certStoreProvSystem, 0, IntPtr.Zero, storeLocation, string.Format(@"\\{0}\{1}", serverName, storeName));
                // A failed open returns null, the same as when no certificate matches.
                if (store == IntPtr.Zero)
                {
                    logger.Error(string.Format("CertOpenStore for server '{0}' and store '{1}' failed with error {2}.", serverName, storeName, (uint)Marshal.GetLastWin32Error()));
                    return null;
                }

                var hCert = CertEnumCertificatesInStore(store, IntPtr.Zero);

                while (hCert != IntPtr.Zero)
                {
                    var x509Cert = new X509Certificate2(hCert);

                    // The comparison ignores case, so a thumbprint typed in lower-case hex still
                    // matches. Spaces or separators in certThumbPrint are not removed and will
                    // prevent a match.
                    if (string.Compare(x509Cert.Thumbprint, certThumbPrint, StringComparison.OrdinalIgnoreCase) ==
                        0)
                    {
                        return x509Cert;
                    }

                    hCert = CertEnumCertificatesInStore(store, hCert);
                }

            }
            finally
            {

                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                    store = IntPtr.Zero;
                }
            }

            return null;

        }


        /// <summary>
        /// Delete certificate from a given store by thumb print. 
        /// </summary>
        /// <param name="serverName">
        /// Only hostname or 'localhost'.
        /// </param>
        /// <param name="storeName"> e.g. 'ROOT', 'MY'. </param>
        /// <param name="certThumbPrint">
        /// Certificate thumb print.
        /// </param>
        /// <returns>
        /// <ul>
        /// <li>TRUE when certificate was deleted from store.</li>
        /// <li>FALSE if not or if any error occured.</li>
        /// </ul>
        /// </returns>
        public static bool DeleteCertificateByThumbPrint(string serverName, int storeLocation, string storeName, string certThumbPrint)
        {
            var store = IntPtr.Zero;

            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentException("Server name cannot be empty.");
            }

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentException("Certificate store name cannot be empty.");
            }

            if (string.IsNullOrEmpty(certThumbPrint))
            {
                throw new ArgumentException("Certificate thumb print cannot be empty.");
            }

            if (storeLocation != certSystemStoreLocalMachine)
            {
                throw new ArgumentException("Certificate store location has to be CERT_SYSTEM_STORE_LOCAL_MACHINE.");
            }


            try
            {
                store = CertOpenStore(certStoreProvSystem, 0, IntPtr.Zero, storeLocation, string.Format(@"\\{0}\{1}", serverName, storeName));
                // A failed open returns false, the same as when no certificate matches or the
                // delete fails.
                if (store == IntPtr.Zero)
                {
                    logger.Error(string.Format("CertOpenStore for server '{0}' and store '{1}' failed with error {2}.", serverName, storeName, (uint)Marshal.GetLastWin32Error()));
                    return false;
                }

                var hCert = CertEnumCertificatesInStore(store, IntPtr.Zero);

                while (hCert != IntPtr.Zero)
                {
                    var x509Cert = new X509Certificate2(hCert);

                    if (string.Compare(x509Cert.Thumbprint, certThumbPrint, StringComparison.OrdinalIgnoreCase) ==
                        0)
                    {
                        // The matched context goes straight to the delete call. CryptoAPI releases
                        // that context whether or not the delete succeeds, and the finally block
                        // still closes the store after this return.
                        return CertDeleteCertificateFromStore(hCert);
                    }

                    hCert = CertEnumCertificatesInStore(store, hCert);
                }
            }
            finally
            {

                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                    store = IntPtr.Zero;
                }
            }

            return false;

        }


        /// <summary>
        /// Getting all certificates of given store name on the local or remote machine. 
        /// Each X509Certificate2 container in the returned list contains the CommonName (CN) and the thumb print.
        /// </summary>
        /// <param name="serverName">
        /// only hostname or 'localhost'.
        /// </param>
        /// <param name="storeName">
        /// Certificate store name like 'MY' or 'CA'. Store name cannot be null or empty.
        /// </param>
        /// <returns>
        /// The certificates of the store, or NULL if the store could not be opened.
        /// </returns>
        public static List<X509Certificate2> GetAllCertificatesOnLocalMachineByStoreName(string serverName, string storeName)
        {
            logger.Trace("GetAllCertificatesOnLocalMachineByStoreName...");

            var store = IntPtr.Zero;

            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentException("Server name cannot be empty.");
            }

            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentException("Certificate store name cannot be empty.");
            }

            var certCollection = new List<X509Certificate2>();

            try
            {

                // Unlike the other methods, the location is fixed to the local machine, so no
                // storeLocation argument is taken.
                store = CertOpenStore(certStoreProvSystem, 0, IntPtr.Zero, certSystemStoreLocalMachine, string.Format(@"\\{0}\{1}", serverName, storeName));
                if (store == IntPtr.Zero)
                {
                    logger.Error(string.Format("CertOpenStore for server '{0}' and store '{1}' failed with error {2}.", serverName, storeName, (uint)Marshal.GetLastWin32Error()));
                    // Null here means the store could not be opened. An opened but empty store
                    // returns an empty list instead.
                    return null;
                }

                var hCert = CertEnumCertificatesInStore(store, IntPtr.Zero);

                while (hCert != IntPtr.Zero)
                {

                    // Every certificate in the store is wrapped and added in enumeration order,
                    // without any filtering.
                    var x509Cert = new X509Certificate2(hCert);

                    certCollection.Add(x509Cert);

                    hCert = CertEnumCertificatesInStore(store, hCert);
                }

            }
            finally
            {

                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                    store = IntPtr.Zero;
                }
            }

            return certCollection;

        }

    }
}
