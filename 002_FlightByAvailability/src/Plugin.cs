/*
 * Intercepts terminal entries that start with BB and turns them into a filtered flight
 * availability search. Once Smartpoint is ready, it registers telemetry and hooks the pre-send
 * event. A valid entry is parsed by TerminalEntryData, which looks up each flight's timetable, and
 * the results build an availability command that is sent to the host. The resulting view's lines
 * are grouped into itineraries, and only those holding every requested flight are kept, paging up
 * to five times while none match. The More command is then wrapped so later pages are filtered the
 * same way.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using FlightByAvailability.Properties;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.Smartpoint.Plugins.AirAvailability.Views;
using Travelport.Smartpoint.Plugins.AirAvailability.ViewModels;
using TelemetrySdk.Helpers;
using FlightByAvailability.Helpers;
using System.Collections.Generic;
using Travelport.Smartpoint.Plugins.AirAvailability;
using FlightByAvailability.Models;
using Travelport.MvvmHelper;
using Travelport.Smartpoint.Collections;

namespace FlightByAvailability
{
    [SmartPointPlugin(Developer = "Travelport EE", Company = "Travelport", Description = "Flight by availability Plugin",
           Version = "1.0.8.2", Build = "Build version of Smartpoint application")]
    public class Plugin : HostPlugin
    {
        /// <summary>
        /// Only subscribes here; the terminal hook and telemetry are set up once Smartpoint reports
        /// ready.
        /// </summary>
        public override void Execute()
        {
            CoreHelper.Instance.OnSmartpointReady += OnSmartpointReady;
        }

        /// <summary>
        /// Returns an empty string when there is no current terminal control or its connection is
        /// not a GdConnection.
        /// </summary>
        internal static string GetClientId()
        {
            var clientId = string.Empty;
            var teControl = UIHelper.Instance.CurrentTEControl;

            if (teControl is null) return clientId;

            if (teControl.Connection.ConnectionType is GdConnection gdConnection)
                clientId = gdConnection.ConnectionName.ClientId;
            return clientId;
        }

        private void OnSmartpointReady(object sender, CoreHelperEventArgs e)
        {
            // Hooked before telemetry setup, so the subscription stays even if registration below
            // throws.
            CoreHelper.Instance.TerminalCommunication.OnTerminalPreSend += OnTerminalPreSend;

            Action<Exception> telemetryErrorLog = ex =>
            {
                UIHelper.Instance.ShowMessageBox("Telemetry API error: " + ex.Message,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            };
            // Passed as a delegate, so the PCC is read from the current terminal each time
            // telemetry calls it rather than once here.
            Func<string> getPccAction = () => { return UIHelper.Instance.CurrentTEControl.Connection.CommunicationFactory.GetCurrentPcc(); };
            // Version of this plugin's own assembly file, reported to telemetry as DratarelVersion.
            var assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            var pluginVersion = AssemblyName.GetAssemblyName(assemblyPath).Version;

            TelemetryHelper.Instance.RegisterProduct(TeleHelper.telemetryClientId, new TelemetrySdk.Models.ClientMetadata()
            {
                ProductId = 10,
                LogAction = telemetryErrorLog,
                DratarelVersion = pluginVersion.ToString()
            });
            TelemetryHelper.Instance.SetCurrentPcc = getPccAction;
            // The client id, unlike the PCC, is read once, from whichever terminal is current at
            // startup.
            TelemetryHelper.Instance.ClientId = GetClientId();
            TelemetryHelper.Instance.LogLaunchEvent(TeleHelper.telemetryClientId);

        }

        private void OnTerminalPreSend(object sender, TerminalEventArgs e)
        {
            var terminalEntry = e.TerminalEntry;

            if (String.IsNullOrEmpty(terminalEntry)) return;
            if (!terminalEntry.StartsWith("BB", StringComparison.OrdinalIgnoreCase)) return;
            // Set before validation, so it applies to rejected BB entries as well as valid ones.
            e.Handled = true;
            try
            {
                // Strips the prefix, so BBA1AUGWAWPHX/UA9424 becomes A1AUGWAWPHX/UA9424, the form
                // validation and parsing expect.
                terminalEntry = terminalEntry.Substring(2);
                if (ValidateCommand(terminalEntry))
                {
                    RunFlightByAvailability(terminalEntry);
                }
                else
                {
                    UIHelper.Instance.ShowMessageBox("Command is nod valid, please try again...\n Example command: BBA1AUGWAWPHX/UA9424/UA8832/UA917",
                                        System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Warning);
                }
                // Reached after either outcome but skipped when an exception escapes.
                UIHelper.Instance.ClearTextAfterActiveSOM(e.TEControl);
            }
            catch (Exception exception)
            {
                // Logs the full exception text to telemetry, then rethrows it unchanged.
                TelemetryHelper.Instance.LogException(TeleHelper.telemetryClientId, exception.ToString());
                throw;
            }
        }

        private void RunFlightByAvailability(string terminalEntry)
        {
            var terminalEntryData = new TerminalEntryData(terminalEntry);
            TeleHelper.LogCustomObject(terminalEntryData);

            // An empty list means the timetable lookups stopped before any flight was recorded, so
            // no search is sent.
            if (terminalEntryData.TimeTableInformations.Count != 0)
            {
                var searchCommand = CreateSearchCommand(terminalEntryData);
                CoreHelper.Instance.SendHostCommand(searchCommand, UIHelper.Instance.CurrentTEControl, false, false);

                var teControl = UIHelper.Instance.CurrentTEControl;
                // The newest availability block in the terminal document is taken as the answer to
                // the command just sent.
                var availabilityView = ((RichTextBox)teControl.TerminalRTB).Document.Blocks.LastOrDefault(b => b is AvailabilityScreenView);

                if (availabilityView is null)
                    return;

                var vm = availabilityView.DataContext as AvailabilityScreenViewModel;
                if (!vm.AvailLines.Any())
                {
                    return;
                }

                var lastSegmentCount = 0;

                var groups = GetAirAvailabilityGroups(vm.AvailLines);
                var filterResults = TryFindFlights(groups, terminalEntryData.TimeTableInformations);
                lastSegmentCount = vm.AvailLines.Count;
                var lastFilterResults = filterResults;

                var count = 0;
                var moreLinkVisible = true;

                // Pages with More up to five times while the view still shows the More link and
                // nothing matched; each pass regroups and filters all lines loaded so far.
                while (moreLinkVisible && count != 5 && filterResults.Count == 0)
                {
                    vm.MoreCommand.Execute(null);
                    moreLinkVisible = vm.VisibleMoreLink;

                    count++;
                    groups = GetAirAvailabilityGroups(vm.AvailLines);
                    filterResults = TryFindFlights(groups, terminalEntryData.TimeTableInformations);
                    lastSegmentCount = vm.AvailLines.Count;
                    lastFilterResults = filterResults;
                }

                // The view now shows only matching itineraries, or nothing if paging ended without
                // a match.
                vm.AvailLines = new ObservableRangeCollection<SpanAirSegmentViewModel>(filterResults);
                // More appends to the lines shown, so later pages start after the filtered lines.
                lastSegmentCount = vm.AvailLines.Count;

                // The original command is kept so the wrapper can still load the next page.
                var standardMoreCommand = vm.MoreCommand;
                // Replacement More loads a page, filters only the newly appended lines and shows
                // those matches; when none match, it says so and restores the last non-empty
                // result. With 4 filtered lines shown and lastSegmentCount 4, a page bringing the
                // list to 16 gives newSegmentCount 12, and Skip(4) keeps exactly the 12 new lines.
                vm.MoreCommand = new RelayCommand(obj =>
                {
                    standardMoreCommand.Execute(null);
                    var allDataForView = vm.AvailLines;

                    var newSegmentCount = allDataForView.Count - lastSegmentCount;
                    lastSegmentCount = allDataForView.Count;

                    var dataForCheck = allDataForView.Skip(Math.Max(0, allDataForView.Count - newSegmentCount));
                    var availLines = new ObservableRangeCollection<SpanAirSegmentViewModel>(dataForCheck);

                    groups = GetAirAvailabilityGroups(availLines);
                    filterResults = TryFindFlights(groups, terminalEntryData.TimeTableInformations);

                    // Only non-empty results are remembered, so the fallback below shows the
                    // latest page that had matches.
                    if (filterResults.Count > 0)
                    {
                        lastFilterResults = filterResults;
                    }

                    // Each page of matches replaces the lines shown instead of being added to
                    // them.
                    vm.AvailLines = new ObservableRangeCollection<SpanAirSegmentViewModel>(filterResults);

                    if (filterResults.Count == 0)
                    {
                        UIHelper.Instance.ShowMessageBox("No more results to show",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                        vm.AvailLines = new ObservableRangeCollection<SpanAirSegmentViewModel>(lastFilterResults);
                    }
                    // Resets the baseline to what is now shown, so the next page's new lines are
                    // counted from here.
                    lastSegmentCount = vm.AvailLines.Count;
                });

                // Raises the change notification so bindings pick up the replaced command object.
                vm.OnPropertyChanged("MoreCommand");
            }
        }

        /// <summary>
        /// Search of flight(s)
        /// </summary>
        /// <param name="groups"> Avail groups of items</param>
        /// <param name="timeTableInformations">number of flights</param>
        /// <returns></returns>
        private List<SpanAirSegmentViewModel> TryFindFlights(List<List<SpanAirSegmentViewModel>> groups, List<TimeTable> timeTableInformations)
        {
            // A group is kept when its carrier-plus-number keys include every requested flight;
            // extra flights are allowed, and kept groups are concatenated in view order. For
            // requested UA9424 and UA917, the group UA9424, UA917 is kept but UA9424, UA8832 is
            // not.
            var resultList = new List<SpanAirSegmentViewModel>();
            var flightNumbers = GetFlightNumbersList(timeTableInformations);

            foreach (var group in groups)
            {
                var groupFlightNumbersList = GetFlightNumbersList(group);

                // A group with fewer flights than requested is skipped before the set check.
                if (groupFlightNumbersList.Count >= flightNumbers.Count)
                {
                    var isFind = ListHelper<string>.ContainsAllItems(groupFlightNumbersList, flightNumbers);
                    if (isFind)
                    {
                        resultList.AddRange(group);
                    }
                }
            }

            if (resultList.Count > 0)
            {
                return resultList;
            }

            return new List<SpanAirSegmentViewModel>();
        }

        private List<string> GetFlightNumbersList(List<TimeTable> timeTableInformations)
        {
            var list = new List<string>();
            foreach (var item in timeTableInformations)
            {
                // Keys are carrier plus number, so UA and 9424 give UA9424, the same form the
                // overload below builds from availability segments.
                var value = item.Carrier.Trim() + item.FlightNumber.Trim();
                list.Add(value);
            }
            return list;
        }

        private List<string> GetFlightNumbersList(List<SpanAirSegmentViewModel> group)
        {
            var list = new List<string>();
            foreach (var item in group)
            {
                // Builds the same carrier-plus-number keys from segment data, so the two lists
                // compare by plain string equality.
                var value = item.Segment.Carrier.Code.Trim() + item.Segment.FlightNumber.ToString().Trim();
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Splits lines into itineraries: a line with no ConnectingFromLine starts a new group, and
        /// connecting lines join the current one. Lines A (none), B (from A), C (none) give [A, B]
        /// and [C]; empty input gives no groups.
        /// </summary>
        private List<List<SpanAirSegmentViewModel>> GetAirAvailabilityGroups(ObservableRangeCollection<SpanAirSegmentViewModel> availLines)
        {
            var groups = new List<List<SpanAirSegmentViewModel>>();
            var tempAvailLine = new List<SpanAirSegmentViewModel>();
            foreach (var line in availLines)
            {
                if (line.ConnectingFromLine == null)
                {
                    if (tempAvailLine.Count != 0)
                    {
                        groups.Add(tempAvailLine);
                        tempAvailLine = new List<SpanAirSegmentViewModel>();
                    }
                }
                tempAvailLine.Add(line);
                // The open group is added once the last line is reached, since no later start line
                // would flush it.
                if (availLines.IndexOf(line) == availLines.Count - 1)
                {
                    groups.Add(tempAvailLine);
                }
            }
            return groups;
        }

        /// <summary>
        /// Builds A{date}{origin}{destination} plus qualifiers chosen by the flight count and by
        /// whether the last flight arrives at the requested destination; the last arrival city is
        /// added only when it differs.
        /// </summary>
        private string CreateSearchCommand(TerminalEntryData terminalEntryData)
        {
            var travelDate = terminalEntryData.TrvelDate;
            var origin = terminalEntryData.Origin;
            var destination = terminalEntryData.Destination;
            var timeTableInformations = terminalEntryData.TimeTableInformations;

            var endPart = string.Empty;
            var lastFlightReachesDestination = false;

            // One flight gives A01AUGWAWPHX.D/UA when it lands at the destination, otherwise
            // .C1/UA followed by its arrival city.
            if (timeTableInformations.Count == 1)
            {
                if (destination == timeTableInformations[0].Arrival)
                {
                    endPart = endPart + ".D/" + timeTableInformations[0].Carrier;
                }
                else
                {
                    endPart = endPart + ".C1/" + timeTableInformations[0].Carrier + "." + timeTableInformations[0].Arrival;
                }
            }
            else if (timeTableInformations.Count == 2)
            {
                // Two flights start with .C1 when the second reaches the destination, else .C2; UA
                // via FRA to PHX gives .C1/UA.FRA/UA.
                for (int i = 0; i < timeTableInformations.Count; i++)
                {
                    var lastArrival = timeTableInformations[timeTableInformations.Count - 1].Arrival;

                    if (i == 0)
                    {
                        if (destination == lastArrival)
                        {
                            endPart = endPart + ".C1/" + timeTableInformations[0].Carrier + "." + timeTableInformations[0].Arrival;
                            lastFlightReachesDestination = true;
                        }
                        else
                        {
                            endPart = endPart + ".C2/" + timeTableInformations[0].Carrier + "." + timeTableInformations[0].Arrival;
                        }
                    }
                    if (i != 0)
                    {
                        if (i == timeTableInformations.Count - 1)
                        {
                            if (lastFlightReachesDestination)
                            {
                                endPart = endPart + "/" + timeTableInformations[i].Carrier;
                            }
                            else
                            {
                                endPart = endPart + "/" + timeTableInformations[i].Carrier + "." + timeTableInformations[i].Arrival;
                            }
                        }
                    }
                }
            }
            else
            {
                // Three or more flights start with .C2 or .C3 by the same rule, and each middle
                // flight adds /carrier.arrival; A1AUGWAWPHX/UA9424/UA8832/UA917 via FRA and ORD
                // gives A01AUGWAWPHX.C2/UA.FRA/UA.ORD/UA.
                for (int i = 0; i < timeTableInformations.Count; i++)
                {
                    var lastArrival = timeTableInformations[timeTableInformations.Count - 1].Arrival;

                    if (i == 0)
                    {
                        if (destination == lastArrival)
                        {
                            endPart = endPart + ".C2/" + timeTableInformations[0].Carrier + "." + timeTableInformations[0].Arrival;
                            lastFlightReachesDestination = true;
                        }
                        else
                        {
                            endPart = endPart + ".C3/" + timeTableInformations[0].Carrier + "." + timeTableInformations[0].Arrival;
                        }
                    }
                    if (i != 0)
                    {
                        if (i == timeTableInformations.Count - 1)
                        {
                            if (lastFlightReachesDestination)
                            {
                                endPart = endPart + "/" + timeTableInformations[i].Carrier;
                            }
                            else
                            {
                                endPart = endPart + "/" + timeTableInformations[i].Carrier + "." + timeTableInformations[i].Arrival;
                            }
                        }
                        else
                        {
                            endPart = endPart + "/" + timeTableInformations[i].Carrier + "." + timeTableInformations[i].Arrival;
                        }
                    }
                }
            }

            return $"A{travelDate}{origin}{destination}{endPart}";
        }

        /// <summary>
        /// Accepts A, a one- or two-digit day, nine letters for month and city pair, then one or
        /// more slash-separated flights of one or two letters or digits plus one to five digits,
        /// ignoring case. The fixed nine letters keep the route as the last six, where
        /// TerminalEntryData looks for it.
        /// </summary>
        private static bool ValidateCommand(string terminalEntry)
        {
            var pattern = @"^A\d{1,2}[A-Z]{9}\/(?:[A-Z0-9]{1,2}\d{1,5}\/)+[A-Z0-9]{1,2}\d{1,5}$|^A\d{1,2}[A-Z]{9}\/[A-Z0-9]{1,2}\d{1,5}$";
            return Regex.IsMatch(terminalEntry, pattern, RegexOptions.IgnoreCase);
        }
    }
}
