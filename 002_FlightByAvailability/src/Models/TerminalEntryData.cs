/*
 * Parses a flight-by-availability entry such as A1AUGWAWPHX/UA9424/UA917 and looks up each
 * flight's timetable. The part before the first slash gives the travel date and city pair, and
 * each later part names one flight. The constructor sends a timetable entry per flight to the
 * current terminal connection, retrying once with the next day when the host answers INVALID
 * FLIGHT/DATE. It reads each reply's schedule row into a TimeTable record. Date, origin,
 * destination and flights are recomputed from TerminalEntry on each read; only a date set by the
 * retry is stored.
 */
using Travelport.Smartpoint.Helpers.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FlightByAvailability.Models
{
    class TerminalEntryData
    {
        /// <summary>
        /// Empty until the next-day retry assigns it; from then on TrvelDate returns this stored
        /// value instead of reparsing the entry.
        /// </summary>
        private string _trvelDate;

        public string TerminalEntry { get; set; }
        public string TrvelDate { get =>  string.IsNullOrEmpty(_trvelDate) ? GetTravelDate(TerminalEntry) : _trvelDate; set => _trvelDate = value; }
        public string Origin { get => GetOrigin(TerminalEntry); }
        public string Destination { get => GetDestination(TerminalEntry); }
        /// <summary>
        /// Every slash-separated part after the first counts as a flight, so
        /// A1AUGWAWPHX/UA9424/UA917 yields UA9424 and UA917.
        /// </summary>
        public IEnumerable<string> FlightNumbers { get => TerminalEntry.Split('/').Skip(1); }
        public List<TimeTable> TimeTableInformations { get; set; }

        public TerminalEntryData(string terminalEntry)
        {
            TerminalEntry = terminalEntry;
            TimeTableInformations = new List<Models.TimeTable>();

            // Runs last so TerminalEntry and the empty list exist before host entries are sent;
            // creating an object therefore needs a current terminal connection.
            GetTimeTableInformations();
        }

        private string GetTravelDate(string terminalEntry)
        {
            var result = ""; var availabilityPart = terminalEntry.Split('/')[0];
            var availabilityDate = "";

            if (availabilityPart.StartsWith("A"))
            {
                // Trace for A1AUGWAWPHX: dropping the A leaves 1AUGWAWPHX, its last six letters
                // WAWPHX are the route, and removing them leaves the date 1AUG.
                availabilityPart = availabilityPart.Substring(1, availabilityPart.Length - 1);
                var routeData = availabilityPart.Substring(availabilityPart.Length - 6);
                availabilityDate = availabilityPart.Replace(routeData, "");

                try
                {
                    // Accepts one or two day digits with an English month and rewrites the date as
                    // a two-digit day with an upper-case month, so 1AUG becomes 01AUG.
                    result = DateTime.ParseExact(availabilityDate, new[] { "dMMM", "ddMMM" }, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None).ToString("ddMMM", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                }
                catch (Exception)
                {
                    UIHelper.Instance.ShowMessageBox("wrong availability date...",
                                                     System.Windows.MessageBoxButton.OK,
                                                     System.Windows.MessageBoxImage.Warning);
                    throw;
                }
            }

            // Stays empty when the first part does not begin with an upper-case A.
            return result;
        }

        private string GetOrigin(string terminalEntry)
        {
            var availabilityPart = terminalEntry.Split('/')[0];
            var routeData = "";
            if (availabilityPart.StartsWith("A"))
            {
                availabilityPart = availabilityPart.Substring(1, availabilityPart.Length - 1);
                routeData = availabilityPart.Substring(availabilityPart.Length - 6).Trim();
            }

            // Origin is the first three route letters, WAW in the trace above; with no leading A
            // the route is empty and Substring throws.
            return routeData.Substring(0, 3);
        }

        private string GetDestination(string terminalEntry)
        {
            var availabilityPart = terminalEntry.Split('/')[0];
            var routeData = "";
            if (availabilityPart.StartsWith("A"))
            {
                availabilityPart = availabilityPart.Substring(1, availabilityPart.Length - 1);
                routeData = availabilityPart.Substring(availabilityPart.Length - 6).Trim();
            }

            // Destination is route letters four to six, PHX for A1AUGWAWPHX.
            return routeData.Substring(3, 3);
        }

        private void GetTimeTableInformations()
        {
            
            foreach (var item in FlightNumbers)
            {
                // One timetable entry per flight, for example TTUA9424/01AUG.
                var timeTableReply = UIHelper.Instance.CurrentTEControl.Connection.SendEntry($"TT{item}/{TrvelDate}");
                if (timeTableReply.Any(m => m.Contains("INVALID FLIGHT/DATE")))
                {
                    try
                    {
                        var format = "ddMMM";
                        var culture = new CultureInfo("en-US");
                        // Adds one day to the current day-month text, so 01AUG becomes 02AUG; the
                        // text has no year, so parsing uses the current year.
                        var nextDate = DateTime.ParseExact(TrvelDate, format, CultureInfo.InvariantCulture).AddDays(1).ToString(format, culture).ToUpper();

                        // Storing the new date moves it for every later flight lookup and for the
                        // search command built afterwards.
                        TrvelDate = nextDate;
                        timeTableReply = UIHelper.Instance.CurrentTEControl.Connection.SendEntry($"TT{item}/{TrvelDate}");
                        if (timeTableReply.Any(m => m.Contains("INVALID FLIGHT/DATE")))
                        {
                            UIHelper.Instance.ShowMessageBox("No more results to show",
                                                         System.Windows.MessageBoxButton.OK,
                                                         System.Windows.MessageBoxImage.Information);
                            // Stops the whole lookup; records already added for earlier flights
                            // are kept.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        UIHelper.Instance.ShowMessageBox("Search by availability error: " + ex.Message);
                        return;
                    }
                }

                // The first two characters are the carrier and the rest the flight number.
                var carrier = item.Substring(0, 2);
                var counter = 0;
                var finalTtFormatText = string.Empty;
                var boarding = string.Empty;
                var boardingTime = string.Empty;
                var arrival = string.Empty;
                var arrivalTime = string.Empty;
                var flightNumber = string.Empty;

                foreach (var line in timeTableReply)
                {
                    // From the header line, the inner scan walks forward to the first line
                    // containing dashes and keeps the line just before it as the schedule row.
                    if (line.Contains("BRD TIME"))
                    {
                        var searching = true;
                        var beginIndex = 0;
                        while (searching)
                        {
                            var scannedLine = timeTableReply[counter];
                            if (scannedLine.Contains("----"))
                            {
                                beginIndex = counter - 1;
                                searching = false;
                            }
                            counter++;
                        }
                        finalTtFormatText = timeTableReply[beginIndex];
                    }
                    counter++;
                }
                // The row is cut by fixed columns: boarding city 0-3, boarding time 5-8, arrival
                // city 20-22, arrival time 24-27. With no row found, a record holding only the
                // carrier is still added.
                if (!string.IsNullOrEmpty(finalTtFormatText))
                {
                    boarding = finalTtFormatText.Substring(0, 4).Trim();
                    boardingTime = finalTtFormatText.Substring(5, 4).Trim();
                    arrival = finalTtFormatText.Substring(20, 3).Trim();
                    arrivalTime = finalTtFormatText.Substring(24, 4).Trim();
                    flightNumber = item.Substring(2).Trim();
                }
                // Records follow the entry's flight order, which the search command relies on when
                // it treats the last record as the final leg.
                TimeTableInformations.Add(new Models.TimeTable
                {
                    Carrier = carrier,
                    Boarding = boarding,
                    Boarding_Time = boardingTime,
                    Arrival = arrival,
                    Arrival_Time = arrivalTime,
                    FlightNumber = flightNumber
                });
            }
        }
    }
}
