/*
 * Keeps the replacement API listening until the process is stopped.
 */
using System;
using System.Threading;

namespace TelemetryApi
{
    internal static class Program
    {
        private static void Main()
        {
            using (new TelemetryApiServer())
            {
                Console.WriteLine("Telemetry API replacement listening; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
