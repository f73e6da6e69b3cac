using System;
using System.Collections.Generic;
using System.Linq;
using TelemetryApi;
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;
using Xunit;

// TelemetryHelper.Instance is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class TelemetryTests
    {
        private const string ProductId = "Tests.Product";

        private readonly TelemetryHelper _helper = TelemetryHelper.Instance;

        public TelemetryTests()
        {
            _helper.RegisterProduct(ProductId, new ClientMetadata { ProductId = 7, DratarelVersion = "1.2.3" });
            _helper.SetCurrentPcc = null;
            _helper.Pcc = "AB1";
            _helper.ClientId = "client-1";
        }

        internal static ActivityLog TakeLog(TelemetryApiServer api, int seconds)
        {
            Assert.True(api.Batches.TryTake(out var batch, TimeSpan.FromSeconds(seconds)), "nothing reached the API");
            return Assert.Single(batch);
        }

        [Fact]
        public void LaunchEvent_IsPostedByTheTimer()
        {
            using (var api = new TelemetryApiServer())
            {
                _helper.ChangeSendInterval(2);
                _helper.LogLaunchEvent(ProductId);

                var log = TakeLog(api, 10);
                Assert.Equal(ActivityType.LaunchTimeStamp, log.ActivityType);
                Assert.Equal("AB1", log.Pcc);
                Assert.Equal("client-1", log.ClientId);
                Assert.Equal(7, log.ProductRefId);
                Assert.Equal("1.2.3", log.Version);
            }
        }
    }
}
