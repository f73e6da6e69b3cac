/*
 * Per-product registration data: product id, version string and an optional exception callback.
 */
using System;

namespace TelemetrySdk.Models
{
    public class ClientMetadata
    {
        public int? ProductId { get; set; }

        public string DratarelVersion { get; set; }

        public Action<Exception> LogAction { get; set; }
    }
}
