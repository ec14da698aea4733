/*
 * Checks server TLS certificates for HttpWebRequest connections by attaching
 * ValidateServerCertificate to the process-wide ServicePointManager callback. Init must run before
 * connections are opened. Any SSL policy error rejects the connection. For the host of the
 * configured PSS URL, the certificate's public key is stored on first contact and later keys must
 * match it; every other host is accepted.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
    public static class CertificateHandler
    {
        public static void Init()
        {
            var PerviousServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback;
            // The callback returns a bool, so in the combined multicast delegate the result of the
            // last delegate invoked wins, and that is this method. If no earlier callback exists,
            // the combination is just this method. Each call to Init appends it again.
            ServicePointManager.ServerCertificateValidationCallback = PerviousServerCertificateValidationCallback + ValidateServerCertificate;
        }

        // shared project takes responsibility to validate certificate before connection
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A policy error such as a name mismatch or a broken chain rejects the connection
            // before any host check, including for hosts that are not pinned.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                Logger.Error($"Certificate error: {sslPolicyErrors}");
                return false;
            }

            // Senders that are not HttpWebRequest carry no host to compare, so once policy errors
            // are none they pass without pinning.
            var req = sender as HttpWebRequest;
            if (req == null)
            {
                // This callback might have been initiated by Async, some information is missing
                return true;
            }

            var hostName = req.Address.Host;
            var settings = Settings.Instance;
            var pssUri = new Uri(settings.PssUrlOrDefault);

            if (string.Equals(hostName, pssUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                var success = CheckPinnedPublicKey(certificate);
                if (!success)
                {
                    Logger.Error($"{hostName} public key has changed since last time. Aborting connection");
                }
                return success;
            }

            return true;
        }

        private static bool CheckPinnedPublicKey(X509Certificate certificate)
        {
            var serverPublicKey = Settings.Instance.PssPublicKey;
            var certPublicKey = TextUtils.Base64Encode(certificate.GetPublicKey());

            // The first accepted PSS certificate becomes the pin by being written to Settings.
            // After that, only that Base64-encoded key passes.
            if (serverPublicKey == null)
            {
                Logger.Info("Pinning PSS public key");
                Settings.Instance.PssPublicKey = certPublicKey;
                return true;
            }

            return certPublicKey.Equals(serverPublicKey, StringComparison.OrdinalIgnoreCase);
        }
    }
}
