/*
 * Static helpers around X509 certificates and Win32 crypto calls for the installer.
 * ConvertExtensions marshals a managed extension collection into unmanaged CERT_EXTENSIONS memory
 * and returns every block it allocated, which the caller then owns. The store helpers open an
 * X509Store, act on it and close it in a finally block; four of them log and rethrow failures,
 * while DeleteCertificateByIssuer logs and returns false instead. GetCryptographicProviders
 * enumerates installed providers through CryptEnumProviders, and FileTimeFromDateTime turns a
 * DateTime into the split FILETIME form that native APIs take.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Installer.Common.Native;
using Installer.Common.Objects;

namespace Installer.Common.System.Certificates
{
    public class CertificateHandling
    {
        /// <summary>
        /// The first element of the returned list is the pointer to the CERT_EXTENSIONS header, or
        /// IntPtr.Zero when there are no extensions. The later entries are the extension array, the
        /// OID strings and the value buffers. Every non-zero entry comes from AllocHGlobal and is
        /// released with Marshal.FreeHGlobal.
        /// </summary>
        internal static unsafe List<IntPtr> ConvertExtensions(X509ExtensionCollection extensions)
        {
            List<IntPtr> allocations = new List<IntPtr>();

            if (extensions == null || extensions.Count == 0)
            {
                // Null or empty input yields a one-element list holding IntPtr.Zero, so index 0
                // still means "no extensions" and nothing is allocated.
                allocations.Add(IntPtr.Zero);
                return allocations;
            }

            // convert X509 extensions into native CERT_EXTENSIONS
            int extensionSize = Marshal.SizeOf(typeof(CERT_EXTENSION));

            CERT_EXTENSIONS certExtensions = new CERT_EXTENSIONS();

            IntPtr extensionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_EXTENSION)));

            allocations.Add(extensionsPtr);

            certExtensions.cExtension = (uint)extensions.Count;
            // One contiguous block holds all entries. For example, with a 32-byte marshalled
            // CERT_EXTENSION, three extensions take 96 bytes; the loop below fills it slot by
            // slot.
            certExtensions.rgExtension = Marshal.AllocHGlobal(extensionSize * extensions.Count);

            allocations.Add(certExtensions.rgExtension);

            // The header is copied only after cExtension and rgExtension are set, because
            // StructureToPtr copies the field values as they are at this moment. The array it
            // points to is filled afterwards, which is fine because the header holds only the
            // pointer.
            Marshal.StructureToPtr(certExtensions, extensionsPtr, false);

            // A single managed struct is reused for every extension: each pass assigns its fields
            // and then copies it into the next array slot.
            CERT_EXTENSION certExtension = new CERT_EXTENSION();

            byte* pExtensions = (byte*)certExtensions.rgExtension.ToPointer();

            X509ExtensionEnumerator extEnumerator = extensions.GetEnumerator();

            while (extEnumerator.MoveNext())
            {
                X509Extension extension = extEnumerator.Current;

                certExtension.pszObjId = Marshal.StringToHGlobalAnsi(extension.Oid.Value);
                allocations.Add(certExtension.pszObjId);

                certExtension.fCritical = extension.Critical;

                byte[] rawData = extension.RawData;

                certExtension.Value = new CRYPTOAPI_BLOB
                {
                    cbData = (uint)rawData.Length,
                    pbData = Marshal.AllocHGlobal(rawData.Length)
                };

                // The extension's encoded bytes are copied into unmanaged memory, so the native
                // blob points at a buffer the garbage collector does not move. That buffer is then
                // recorded for later release.
                Marshal.Copy(rawData, 0, certExtension.Value.pbData, rawData.Length);
                allocations.Add(certExtension.Value.pbData);


                // fDeleteOld is false because the slot is freshly allocated, uninitialised memory
                // with no earlier structure to free.
                Marshal.StructureToPtr(certExtension, new IntPtr(pExtensions), false);

                // The pointer advances by the marshalled struct size, so the next extension lands
                // in the following array element.
                pExtensions += extensionSize;
            }

            return allocations;
        }

        /// <summary>
        /// Gibt die Liste der auf dem System registrierten Kryptographieanbieter zurück.
        /// </summary>
        /// <returns>Liste der auf dem System registrierten Kryptographieanbieter</returns>
        public static List<CryptographicProvider> GetCryptographicProviders()
        {
            List<CryptographicProvider> list = new List<CryptographicProvider>();

            // CryptEnumProviders returns a List of provider names and types
            int dwIndex = 0;
            // dwType is passed by ref and is written by each call with the type of the provider
            // just enumerated, so the value stored in the list is that output.
            int dwType = 1; // PROV_RSA_FULL
            int pcbName = 0;
            // Each round first calls with a null buffer to learn the needed name length in
            // pcbName. It then repeats the call at the same index with a buffer of that size, and
            // only this second call advances dwIndex. The loop ends when the sizing call fails,
            // which CryptEnumProviders does once the index passes the last provider.
            while (NativeMethods.CryptEnumProviders(dwIndex, IntPtr.Zero, 0, ref dwType, null, ref pcbName))
            {
                var pszProvName = new StringBuilder(pcbName);

                if (NativeMethods.CryptEnumProviders(dwIndex++, IntPtr.Zero, 0, ref dwType, pszProvName, ref pcbName))
                {
                    list.Add(new CryptographicProvider {Name = pszProvName.ToString(), Type = dwType});
                }
            }

            return list;
        }

        internal static FILETIME FileTimeFromDateTime(DateTime date)
        {
            long ft = date.ToFileTime();
            // ToFileTime converts local time to UTC 100-ns ticks since 1601 and throws for earlier
            // dates. The 64-bit value is split into halves. For example, 0x01D0000080000000 gives
            // a high part of 0x01D00000 and a low part of 0x80000000, which as an int is negative
            // but keeps the bit pattern FILETIME expects.
            return new FILETIME {dwHighDateTime = (int) (ft >> 32), dwLowDateTime = (int) ft};
        }

        /// <summary>
        /// Importiert ein Zertifikat in den entsprechenden Windows-Zertifikatsspeicher
        /// </summary>
        /// <param name="certificate">Zertifikat welches importiert werden soll</param>
        /// <param name="storeName">Ziel-Zertifikatsspeicher</param>
        /// <param name="tempStore">TRUE wenn ein temporärer Zertifikatsspeicher verwendet werden soll</param>
        public static void ImportCertificate(X509Certificate2 certificate, string storeName, bool tempStore)
        {
            X509Store store = null;
            try
            {
                // The store is opened in LocalMachine with ReadWrite. Any failure in construction,
                // Open or Add is logged and rethrown, and the finally closes the store on every
                // path.
                store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                throw;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Gibt den Hashwert eines Zertifikats zwecks Binding des Zertifikats zurück.
        /// </summary>
        /// <param name="certificateThumbprint">Zertifikatsthumbprint des Zertifikats (Swap-File/Json-File)</param>
        /// <param name="storeName">Zielzertifikatsspeicher</param>
        /// <returns>Den Hashwert des Zertifikats</returns>
        public static byte[] GetCertificateHash(string certificateThumbprint, string storeName)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);

                // validOnly is false, so expired or untrusted certificates with this thumbprint
                // still match. An empty result makes certificates[0] throw, and that is logged and
                // rethrown.
                X509Certificate2Collection certificates = store.Certificates.Find(
                    X509FindType.FindByThumbprint, certificateThumbprint, false);

                Logging.LogInfo("Found certificate " + certificates[0].FriendlyName);

                // GetCertHash returns the certificate's SHA-1 hash, which is the thumbprint in
                // binary form: 20 bytes for a 40-hex-character thumbprint.
                return certificates[0].GetCertHash();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                throw;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Konvertiert ein Zertifikats in das pfx-Format
        /// </summary>
        /// <param name="certificate">Zertifikat welches konvertiert werden soll</param>
        /// <returns>Byte-Array</returns>
        public static byte[] ConvertCertificateToPFX(X509Certificate2 certificate)
        {
            X509Store caStore = null;
            try
            {
                // The certificate goes into a fresh in-memory store opened through CertOpenStore
                // with the memory provider, so no system store is written. The export is then
                // taken from that store.
                caStore = new X509Store(NativeMethods.CertOpenStore((int)NativeMethods.CertStoreProvider.CERT_STORE_PROV_MEMORY, 0, 0, 0, null));

                caStore.Add(certificate);

                // The store holds only the certificate just added, so index 0 is that certificate.
                // It is exported as PFX bytes with an empty password.
                return caStore.Certificates[0].Export(X509ContentType.Pfx, "");
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                throw;
            }
            finally
            {
                if (caStore != null)
                {
                    caStore.Close();
                }
            }
        }

        /// <summary>
        /// Gibt ein gefundenes Zertifikat zurück.
        /// </summary>
        /// <param name="type">Nach welchem Wert wird in Zertifikatsspeicher gesucht</param>
        /// <param name="typeValue">Der zu suchende Wert</param>
        /// <param name="storeName">Name des Zertifikatspeichers</param>
        /// <param name="storeLocation">Speicherort des Zertifikats</param>
        /// <returns>Zertifikat</returns>
        public static X509Certificate2 GetCertificateByType(X509FindType type, string typeValue, string storeName,
                                                            StoreLocation storeLocation)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);

                // Unlike GetCertificateHash, validOnly is true here, so only certificates that
                // pass chain validation are returned. The first match is used, and an empty result
                // throws, which is logged and rethrown.
                X509Certificate2Collection certificates = store.Certificates.Find(type, typeValue, true);

                Logging.LogInfo("Found certificate " + certificates[0].FriendlyName);

                return certificates[0];
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                throw;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Löscht ausgewählte Zertifikate.
        /// </summary>
        /// <param name="storeName">Name des Zertifikatspeichers</param>
        /// <param name="storeLocation">Speicherort des Zertifikats</param>
        /// <param name="certIssuer">Herausgeber des Zertifikats</param>
        /// <returns>Wahrheitswert, je nach Erfolg des Löschens</returns>
        public static bool DeleteCertificateByIssuer(string storeName, StoreLocation storeLocation, string certIssuer)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);

                // Suchen des zu löschenden Zertifkates.
                // Mit Issuer Name kann auch eine Teilstring gesucht werden.
                X509Certificate2Enumerator foundCertificates = store.Certificates.Find(X509FindType.FindByIssuerName, certIssuer, false).GetEnumerator();

                // Alle gefundenen Zertifikate des gewünschten Herausgebers löschen.
                while (foundCertificates.MoveNext())
                {
                    X509Certificate2 certificate = foundCertificates.Current;
                 
                    Logging.LogInfo("Delete certificate " + certificate.IssuerName.Name);

                    store.Remove(certificate);
                }
                // This returns true even when no certificate matched. False comes only from an
                // exception, such as the store failing to open with ReadWrite or a Remove failing
                // partway.
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }
    }
}
