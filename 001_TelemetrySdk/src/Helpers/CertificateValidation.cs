/*
 * Decides whether a TLS server certificate is accepted, in the shape of a
 * RemoteCertificateValidationCallback, and records the reason in the static Msglog string. No
 * policy errors means acceptance. Chain errors alone are inspected one status at a time. Any other
 * combination of errors is refused.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TelemetrySdk.Helpers
{
    public static class CertificateValidation
    {
        /// <summary>
        /// Cleared at the start of each callback, so it holds only the message from the most recent
        /// call.
        /// </summary>
        public static string Msglog;

        public static bool CertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            Msglog = string.Empty;

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                Msglog += Environment.NewLine + "The certificate is a valid, signed certificate";
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                // Without a certificate or any chain status entries there is nothing to inspect,
                // so the chain errors are refused outright.
                if (certificate == null || chain == null || chain.ChainStatus == null || chain.ChainStatus.Length == 0)
                {
                    Msglog += Environment.NewLine + "Errors in the certificate chain";
                    return false;
                }

                foreach (var status in chain.ChainStatus)
                {
                    // A Subject equal to the Issuer marks a self-signed certificate, and paired
                    // with UntrustedRoot it gets its own message.
                    if (certificate.Subject == certificate.Issuer &&
                        status.Status == X509ChainStatusFlags.UntrustedRoot)
                    {
                        // Self-signed certificates with an untrusted root are refused.
                        Msglog += Environment.NewLine +
                                  "Self-signed certificates with an untrusted root are not trusted";
                        return false;
                    }

                    // Any other status that is not NoError refuses the certificate, and the loop
                    // returns on the first such entry.
                    if (status.Status != X509ChainStatusFlags.NoError)
                    {
                        Msglog += Environment.NewLine + "Errors in the certificate chain";
                        return false;
                    }
                }

                Msglog += Environment.NewLine +
                          "No errors in the certificate chain";
                return true;
            }

            // In all other cases, return false.
            Msglog += Environment.NewLine + "Certificate error";
            // Reached for any flag set other than exactly RemoteCertificateChainErrors, because
            // the checks above compare with ==. For example, a name mismatch combined with chain
            // errors ends here.
            return false;
        }
    }
}
