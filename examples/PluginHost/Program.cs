using System;
using System.Windows.Controls;
using FlightByAvailability;
using TelemetrySdk.Helpers;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.UI;

namespace PluginHost
{
    /// <summary>
    /// The host's part: PluginHost &lt;pcc&gt; &lt;entry&gt;... makes a terminal control current, starts
    /// the plug-in, raises the ready event and sends each entry through the pre-send call. It needs
    /// WPF, so it runs on Windows only.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var control = new TerminalControl
            {
                TerminalRTB = new RichTextBox(),
                Connection = new TerminalConnection
                {
                    ConnectionType = new GdConnection { ConnectionName = new ConnectionName { ClientId = Environment.MachineName } },
                    CommunicationFactory = new CommunicationFactory { Pcc = args.Length > 0 ? args[0] : string.Empty }
                }
            };
            UIHelper.Instance.CurrentTEControl = control;

            new Plugin().Execute();
            CoreHelper.Instance.RaiseSmartpointReady();

            for (var i = 1; i < args.Length; i++)
                CoreHelper.Instance.TerminalCommunication.SendTerminalEntry(args[i], control);

            TelemetryHelper.Instance.SaveAllAndClose();
        }
    }
}
