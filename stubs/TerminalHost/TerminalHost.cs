// Plain stand-in for the terminal host program that loads the FlightByAvailability plug-in. The
// host is not rebuilt here: this holds only what the plug-in calls, in the namespaces that it
// imports, plus the calls by which the host's part (examples/PluginHost) raises its events.
// Nothing of WPF is written anew.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Travelport.Smartpoint.Collections;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.Smartpoint.Plugins.AirAvailability;

namespace Travelport.Smartpoint.Common
{
    /// <summary>
    /// Describes a plug-in to the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SmartPointPluginAttribute : Attribute
    {
        public string Developer { get; set; }
        public string Company { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
    }

    /// <summary>
    /// A plug-in that the host creates and starts with Execute.
    /// </summary>
    public abstract class HostPlugin
    {
        public abstract void Execute();
    }

    public class ConnectionName
    {
        public string ClientId { get; set; }
    }

    /// <summary>
    /// The kind of connection that carries a client id.
    /// </summary>
    public class GdConnection
    {
        public ConnectionName ConnectionName { get; set; }
    }

    public class CommunicationFactory
    {
        /// <summary>
        /// The PCC that the host set.
        /// </summary>
        public string Pcc { get; set; }

        public string GetCurrentPcc()
        {
            return Pcc;
        }
    }

    public class TerminalConnection
    {
        public object ConnectionType { get; set; }

        public CommunicationFactory CommunicationFactory { get; set; }

        /// <summary>
        /// Answers an entry with its reply lines; set by the host.
        /// </summary>
        public Func<string, List<string>> Responder { get; set; }

        /// <summary>
        /// Sends the entry and gives the reply lines, none when no responder is set.
        /// </summary>
        public List<string> SendEntry(string entry)
        {
            return Responder?.Invoke(entry) ?? new List<string>();
        }
    }
}

namespace Travelport.Smartpoint.Helpers.UI
{
    public class TerminalControl
    {
        public TerminalConnection Connection { get; set; }

        /// <summary>
        /// The terminal's WPF RichTextBox.
        /// </summary>
        public object TerminalRTB { get; set; }
    }

    public class UIHelper
    {
        public static UIHelper Instance { get; } = new UIHelper();

        public TerminalControl CurrentTEControl { get; set; }

        public void ShowMessageBox(string message)
        {
            Console.WriteLine(message);
        }

        public void ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage image)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// The stand-in terminal has no typed line to clear.
        /// </summary>
        public void ClearTextAfterActiveSOM(TerminalControl control)
        {
        }
    }
}

namespace Travelport.Smartpoint.Helpers.Core
{
    public class CoreHelperEventArgs : EventArgs
    {
    }

    public class TerminalEventArgs : EventArgs
    {
        public string TerminalEntry { get; set; }

        public bool Handled { get; set; }

        public TerminalControl TEControl { get; set; }
    }

    public class TerminalCommunication
    {
        public event EventHandler<TerminalEventArgs> OnTerminalPreSend;

        /// <summary>
        /// Offers the entry to the handlers and sends it on the control's connection when none
        /// handled it.
        /// </summary>
        public void SendTerminalEntry(string entry, TerminalControl control)
        {
            var args = new TerminalEventArgs { TerminalEntry = entry, TEControl = control };
            OnTerminalPreSend?.Invoke(this, args);
            if (!args.Handled)
                control.Connection.SendEntry(entry);
        }
    }

    public class CoreHelper
    {
        public static CoreHelper Instance { get; } = new CoreHelper();

        public event EventHandler<CoreHelperEventArgs> OnSmartpointReady;

        public TerminalCommunication TerminalCommunication { get; } = new TerminalCommunication();

        public void RaiseSmartpointReady()
        {
            OnSmartpointReady?.Invoke(this, new CoreHelperEventArgs());
        }

        public void SendHostCommand(string entry, TerminalControl control, bool showInTerminal, bool waitForReply)
        {
            control.Connection.SendEntry(entry);
        }
    }
}

namespace Travelport.Smartpoint.Plugins.AirAvailability
{
    public class Carrier
    {
        public string Code { get; set; }
    }

    public class AirSegment
    {
        public Carrier Carrier { get; set; }

        public int FlightNumber { get; set; }
    }
}

namespace Travelport.Smartpoint.Plugins.AirAvailability.ViewModels
{
    public class SpanAirSegmentViewModel
    {
        /// <summary>
        /// The line this one connects from; null on the first line of a connection.
        /// </summary>
        public SpanAirSegmentViewModel ConnectingFromLine { get; set; }

        public AirSegment Segment { get; set; }
    }

    public class AvailabilityScreenViewModel : INotifyPropertyChanged
    {
        public ObservableRangeCollection<SpanAirSegmentViewModel> AvailLines { get; set; }

        public ICommand MoreCommand { get; set; }

        public bool VisibleMoreLink { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Travelport.Smartpoint.Plugins.AirAvailability.Views
{
    /// <summary>
    /// The availability screen, a block of the terminal's document; its DataContext is an
    /// AvailabilityScreenViewModel.
    /// </summary>
    public class AvailabilityScreenView : Section
    {
    }
}

namespace Travelport.Smartpoint.Collections
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}

namespace Travelport.MvvmHelper
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
