/*
 * Looks up X.509 certificates in a certificate store, returning either every match or the first
 * match for a thumbprint. LoadCertificate delegates to FindCertificates, which opens the named
 * store read-only, searches it without validity filtering, and closes it in a finally block,
 * logging rather than rethrowing any close failure. An empty search string is rejected before any
 * store is touched.
 */
using System;
using Cyrarix.Common.Logging;

using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace Cyrarix.Common
{
    public class Certificate
    {
        #region Private members

        private static readonly Logging.ILog logger = Logging.LogProvider.GetCurrentClassLogger();

        #endregion

        #region Public constants

        /// <summary>
        /// Five 365-day years with leap days ignored: 5 × 365 × 24 × 60 = 2,628,000 minutes.
        /// </summary>
        public const int CrlLifeTimeInMinutes = 5 * 365 * 24 * 60;

        /// <summary>
        /// End of the subject name of a user root certificate. The end begins with a 'apostrophe' (').
        /// </summary>
        public const string UserRootCertEndSubName = "'s Root Certificate";

        #endregion

        #region Public static methods

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception is handled.")]
        public static X509Certificate2Collection FindCertificates(X509FindType findType, string searchString, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            logger.Trace("FindCertificates...");
            if (string.IsNullOrEmpty(searchString))
            {
                // Null and empty both raise ArgumentNullException, so an empty thumbprint given to
                // LoadCertificate fails here instead of returning null.
                throw new ArgumentNullException("searchString");
            }

            X509Store store = null;
            try
            {
                logger.Info(String.Format("Initializing X.509 store '{0}' for location '{1}'.", storeName, storeLocation));
                store = new X509Store(storeName, storeLocation);
                logger.Info(String.Format("Opening X.509 store '{0}'.", storeName));
                // OpenExistingOnly makes Open throw when the store does not exist instead of
                // creating it, and ReadOnly keeps the lookup from changing the store.
                store.Open(OpenFlags.OpenExistingOnly | OpenFlags.ReadOnly);
                logger.Info(String.Format("Searching for certificate '{0}' ('{1}') in X.509 store '{2}' for location '{3}'.", searchString, findType, storeName, storeLocation));
                // Passing false for validOnly returns expired or untrusted certificates as well.
                X509Certificate2Collection certificates = store.Certificates.Find(findType, searchString, false);
                logger.Info(String.Format("Found '{0}' certificates in X.509 store '{1}' for location '{2}'.", certificates.Count, storeName, storeLocation));
                return certificates;
            }
            finally
            {
                if (store != null)
                {
                    try
                    {
                        store.Close();
                    }
                    catch (Exception ex)
                    {
                        // A Close failure is logged with an empty message and swallowed, so it
                        // never replaces the returned collection or an exception already leaving
                        // the try block.
                        logger.ErrorException(string.Empty, ex);
                    }
                }
            }
        }

        public static X509Certificate2 LoadCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            logger.Trace("LoadCertificate...");
            // Search for certificates in store.
            X509Certificate2Collection certificates = FindCertificates(X509FindType.FindByThumbprint, thumbprint, storeName, storeLocation);

            // With several matches only the first is returned; with none the caller gets null
            // rather than an exception.
            if (certificates != null && certificates.Count > 0)
            {
                X509Certificate2 certificate = certificates[0];
                logger.Info(String.Format("Return certificate '{0}'.", certificate.SubjectName.Name));
                return certificate;
            }
            else
            {
                logger.Info("Return null as certificate.");
                return null;
            }
        }

        #endregion
    }
}
