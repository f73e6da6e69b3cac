using System;
using System.Linq;
using TelemetrySdk.Helpers;
using TelemetrySdk.Models;

namespace TelemetryExample
{
    /// <summary>
    /// TelemetryExample &lt;pcc&gt; &lt;message&gt;...: logs a launch, each message as an exception and
    /// the messages as one custom object, then sends what the buffer holds.
    /// </summary>
    internal static class Program
    {
        private const string ProductId = "TelemetryExample";

        private static void Main(string[] args)
        {
            var telemetry = TelemetryHelper.Instance;
            telemetry.RegisterProduct(ProductId, new ClientMetadata
            {
                ProductId = 1,
                DratarelVersion = "1.0.0",
                LogAction = ex => Console.WriteLine("Telemetry error: " + ex.Message)
            });
            telemetry.Pcc = args.FirstOrDefault();
            telemetry.ClientId = Environment.MachineName;

            telemetry.LogLaunchEvent(ProductId);
            var messages = args.Skip(1).ToArray();
            foreach (var message in messages)
                telemetry.LogException(ProductId, message);
            telemetry.LogCustomObject(ProductId, messages, "Messages");

            Console.WriteLine("Buffered: " + telemetry.BufferCount);
            telemetry.SaveAllAndClose();
            Console.WriteLine("Buffered after SaveAllAndClose: " + telemetry.BufferCount);
        }
    }
}
