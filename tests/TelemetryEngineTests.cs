/*
 * Tests TelemetryEngine on its own: its constructor limits, batch draining by SaveAllAndClose,
 * failed posts and the certificate callback. Logs go straight into LogsBuffer, and the 3600-second
 * interval keeps the timer quiet, so posts come only from SaveAllAndClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using TelemetryApi;
using TelemetrySdk.Core;
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;
using Xunit;

namespace Tests
{
    public class TelemetryEngineTests
    {
        /// <summary>
        /// Numbers each log in ExceptionMessage, from 0 upward, so the order can be checked at the
        /// API.
        /// </summary>
        private static void AddLogs(TelemetryEngine engine, int count)
        {
            for (var i = 0; i < count; i++)
                engine.LogsBuffer.Add(new ActivityLog("AB1") { ActivityType = ActivityType.Exception, ExceptionMessage = i.ToString() });
        }

        [Theory]
        [InlineData(1, 30)]
        [InlineData(2, 4)]
        [InlineData(2, 101)]
        public void Constructor_RefusesIntervalBelowTwoAndBatchSizeOutsideFiveToHundred(int saveInterval, int maxBatchSize)
        {
            // An interval of 1, a batch size of 4 and a batch size of 101 each throw.
            Assert.Throws<ArgumentException>(() => new TelemetryEngine(saveInterval, maxBatchSize));
        }

        [Fact]
        public void Draining_PostsBatchesOfAtMostMaxBatchSizeInOrder()
        {
            using (var api = new TelemetryApiServer())
            {
                var engine = new TelemetryEngine(3600, 30);
                AddLogs(engine, 65);

                engine.SaveAllAndClose();

                // 65 logs with a limit of 30 go out as 30, 30 and 5; Batches is read straight
                // after SaveAllAndClose, so the posts are finished before it returns.
                Assert.Equal(new[] { 30, 30, 5 }, api.Batches.Select(b => b.Count));
                // Reading 0 to 64 in sequence shows that no log is lost, repeated or reordered.
                Assert.Equal(Enumerable.Range(0, 65).Select(i => i.ToString()), api.Batches.SelectMany(b => b).Select(l => l.ExceptionMessage));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedPost_ReachesLogActionAndTheBufferStillDrains(bool apiRefusesToken)
        {
            // When true, the server expects another token and answers 401; when false, no server
            // listens, so the post cannot connect. A null using resource is simply not disposed.
            using (var api = apiRefusesToken ? new TelemetryApiServer("another-token") : null)
            {
                var errors = new List<Exception>();
                var engine = new TelemetryEngine(3600, 5, errors.Add);
                AddLogs(engine, 6);

                engine.SaveAllAndClose();

                // Six logs with a limit of 5 make two posts, and each failed post reaches
                // LogAction once.
                Assert.Equal(2, errors.Count);
                // The buffer ends empty after failed posts too.
                Assert.Empty(engine.LogsBuffer);
                if (apiRefusesToken)
                    Assert.Empty(api.Batches);
            }
        }

        [Theory]
        [InlineData(SslPolicyErrors.None, true)]
        [InlineData(SslPolicyErrors.RemoteCertificateNameMismatch, false)]
        [InlineData(SslPolicyErrors.RemoteCertificateChainErrors, false)]
        public void CertificateValidation_AcceptsOnlyCertificatesWithoutErrors(SslPolicyErrors errors, bool expected)
        {
            // With a null sender, certificate and chain, only SslPolicyErrors.None is accepted.
            Assert.Equal(expected, CertificateValidation.CertificateValidationCallback(null, null, null, errors));
        }

        /// <summary>
        /// A self-signed certificate (CN=interceptor) that no store trusts.
        /// </summary>
        private const string SelfSignedCertificate =
            "MIIBhTCCAS+gAwIBAgIUTF1kc5SzT2757FSiUJWgGWkQ1McwDQYJKoZIhvcNAQELBQAwFjEUMBIGA1UEAwwLaW50ZXJjZXB0" +
            "b3IwIBcNMjYxMjEzMjMyNDQ0WhgPMjEyNjExMTkyMzI0NDRaMBYxFDASBgNVBAMMC2ludGVyY2VwdG9yMFwwDQYJKoZIhvcN" +
            "AQEBBQADSwAwSAJBAMpGlOsqAOghogqpakOFRpuQNgtloeCwyMgJMnPpQBkaX26GT132CFw5P7RHwFKmcs+IdoyR8DrdIo7m" +
            "K9an0dMCAwEAAaNTMFEwHQYDVR0OBBYEFH0jvYYKWvr4lLt0bjxF7rjUwAK2MB8GA1UdIwQYMBaAFH0jvYYKWvr4lLt0bjxF" +
            "7rjUwAK2MA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADQQDKKD3OfJlePh+4VKjTj8lEXtPylyZxVp13P9Ach0bT" +
            "9R7Eq1k24dQlrwExtpufz3uzsjaBMALlIZlCB1Yy3CQs";

        [Fact]
        public void CertificateValidation_RefusesSelfSignedCertificateWithUntrustedRoot()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(SelfSignedCertificate));
            var chain = new X509Chain();
            // Revocation is not looked up, so the chain status reflects trust alone.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(certificate);
            // Checks the premise, an untrusted root, before the callback is tried.
            Assert.Contains(chain.ChainStatus, s => s.Status == X509ChainStatusFlags.UntrustedRoot);

            Assert.False(CertificateValidation.CertificateValidationCallback(null, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        }
    }
}
