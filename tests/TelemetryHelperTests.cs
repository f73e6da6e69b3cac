/*
 * Tests TelemetryHelper against the replacement API: the timer posting a launch log, each log kind
 * arriving with the registered product's id and version, how the PCC is chosen, and switching
 * telemetry off. Every test shares the one helper, so the constructor resets its products, PCC and
 * client id, and Dispose puts back the engine that UseQuietEngine swapped out. Tests that drain
 * with SaveAllAndClose do so on a quiet engine of their own.
 */
using System;
using System.Linq;
using TelemetryApi;
using TelemetrySdk.Core;
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;
using Xunit;

// TelemetryHelper.Instance is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class TelemetryHelperTests : IDisposable
    {
        private const string ProductId = "Tests.Product";
        private const string OtherProductId = "Tests.Other";

        private readonly TelemetryHelper _helper = TelemetryHelper.Instance;

        /// <summary>
        /// The helper's engine as found at construction. Dispose restores it, so the next test is
        /// not left holding a closed quiet engine.
        /// </summary>
        private readonly TelemetryEngine _ownEngine;

        /// <summary>
        /// Payload for custom-object logs, read back from the posted JSON.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
        }

        public TelemetryHelperTests()
        {
            _helper.RegisterProduct(ProductId, new ClientMetadata { ProductId = 7, DratarelVersion = "1.2.3" });
            _helper.RegisterProduct(OtherProductId, new ClientMetadata { ProductId = 8, DratarelVersion = "2.0" });
            // Clears any PCC delegate an earlier test set, so the Pcc property is used.
            _helper.SetCurrentPcc = null;
            _helper.Pcc = "AB1";
            _helper.ClientId = "client-1";
            _ownEngine = _helper.Telemetry;
        }

        /// <summary>
        /// Gives the test an engine of its own whose timer does not tick, so that it can drain
        /// with SaveAllAndClose while the helper's own engine stays open.
        /// </summary>
        private void UseQuietEngine()
        {
            _helper.Telemetry = new TelemetryEngine(3600);
        }

        public void Dispose()
        {
            _helper.Telemetry = _ownEngine;
        }

        [Fact]
        public void LaunchEvent_IsPostedByTheTimer()
        {
            using (var api = new TelemetryApiServer())
            {
                // Two seconds is the shortest interval the engine's constructor accepts. TryTake
                // then waits up to ten seconds for the timer's post.
                _helper.ChangeSendInterval(2);
                _helper.LogLaunchEvent(ProductId);

                Assert.True(api.Batches.TryTake(out var batch, TimeSpan.FromSeconds(10)), "nothing reached the API");
                var log = Assert.Single(batch);
                Assert.Equal(ActivityType.LaunchTimeStamp, log.ActivityType);
                Assert.Equal("AB1", log.Pcc);
                Assert.Equal("client-1", log.ClientId);
                // ProductRefId and Version come from the ClientMetadata registered for ProductId:
                // 7 and 1.2.3.
                Assert.Equal(7, log.ProductRefId);
                Assert.Equal("1.2.3", log.Version);
            }
        }

        [Fact]
        public void ExceptionAndCustomObjectLogs_ReachTheApiOnSaveAllAndClose()
        {
            UseQuietEngine();
            using (var api = new TelemetryApiServer())
            {
                _helper.LogException(OtherProductId, "boom");
                // Overloads without a product id fall under ProductId, as the ProductRefId of 7 on
                // logs 1 and 3 shows.
                _helper.LogException("plain");
                _helper.LogCustomObject(OtherProductId, new Sample { Name = "labelled" }, "Label");
                _helper.LogCustomObject(new Sample { Name = "unlabelled" });
                Assert.Equal(4, _helper.BufferCount);

                _helper.SaveAllAndClose();

                Assert.Equal(0, _helper.BufferCount);
                var logs = api.Batches.SelectMany(b => b).ToList();
                Assert.Equal(4, logs.Count);

                Assert.Equal(ActivityType.Exception, logs[0].ActivityType);
                Assert.Equal("boom", logs[0].ExceptionMessage);
                // An exception log carries no launch date.
                Assert.Null(logs[0].LaunchDate);
                Assert.Equal(8, logs[0].ProductRefId);
                Assert.Equal(ActivityType.Exception, logs[1].ActivityType);
                Assert.Equal("plain", logs[1].ExceptionMessage);
                Assert.Equal(7, logs[1].ProductRefId);

                Assert.Equal(ActivityType.CustomJsonObject, logs[2].ActivityType);
                Assert.Equal("Label", logs[2].JsonCustomObjectType);
                Assert.Equal("labelled", logs[2].DeserialiseJsonObject<Sample>().Name);
                Assert.Equal(8, logs[2].ProductRefId);
                // Without a label, the type's full name becomes the object type.
                Assert.Equal(typeof(Sample).FullName, logs[3].JsonCustomObjectType);
                Assert.Equal("unlabelled", logs[3].DeserialiseJsonObject<Sample>().Name);
                Assert.Equal(7, logs[3].ProductRefId);
            }
        }

        [Fact]
        public void BaseLog_ChecksProductAndTakesThePcc()
        {
            UseQuietEngine();
            Assert.Throws<ArgumentException>(() => _helper.LogLaunchEvent("Tests.Unregistered"));

            // With an empty PCC, the launch is not buffered at all.
            _helper.Pcc = "";
            _helper.LogLaunchEvent(ProductId);
            Assert.Equal(0, _helper.BufferCount);

            _helper.Pcc = "AB1";
            // A PCC delegate wins over the Pcc property. Take removes the log, so the buffer is
            // empty for the next check.
            _helper.SetCurrentPcc = () => "XY2";
            _helper.LogLaunchEvent(ProductId);
            Assert.Equal("XY2", _helper.Telemetry.LogsBuffer.Take().Pcc);

            // When the delegate throws, the log falls back to the Pcc property instead of failing.
            _helper.SetCurrentPcc = () => throw new InvalidOperationException();
            _helper.LogLaunchEvent(ProductId);
            Assert.Equal("AB1", _helper.Telemetry.LogsBuffer.Take().Pcc);
        }

        [Fact]
        public void SwitchedOff_BuffersNothing()
        {
            UseQuietEngine();
            // With EnableTelemetry false, all three log kinds are dropped before reaching the
            // buffer.
            _helper.Telemetry.EnableTelemetry = false;

            _helper.LogLaunchEvent(ProductId);
            _helper.LogException(ProductId, "boom");
            _helper.LogCustomObject(ProductId, new Sample());

            Assert.Equal(0, _helper.BufferCount);
        }
    }
}
