/*
 * Holds the inputs for generating a certificate: subject, key size, CSP parameters, validity span,
 * signature algorithm name and extensions. Only the subject has logic, which gives it a
 * common-name prefix when it lacks one, so "myhost" reads back as "CN=myhost".
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Installer.Common.System.Certificates
{
    public class CertificateGenerationRequest
    {
        private string m_Subject;

        public string Subject
        {
            get
            {
                // Null or empty subjects come back unchanged, so no bare "CN=" is produced. The
                // prefix check matches "CN=" anywhere in the text, so "O=Org, CN=host" is left as
                // it is.
                if (String.IsNullOrEmpty(m_Subject))
                {
                    return m_Subject;
                }
                if (!m_Subject.Contains("CN="))
                {
                    m_Subject = "CN=" + m_Subject;
                }
                return m_Subject;
            }
            set { m_Subject = value; }
        }

        public int KeySize { get; set; }

        public CspParameters Parameters { get; set; }

        public TimeSpan Expires { get; set; }

        public string SignatureAlgorithm { get; set; }

        public X509ExtensionCollection Extensions { get; set; }
    }
}
