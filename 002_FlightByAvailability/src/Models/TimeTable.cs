/*
 * Holds one flight's timetable row: carrier, number, boarding and arrival cities and their times,
 * all as strings.
 */
namespace FlightByAvailability.Models
{
    public class TimeTable
    {
        public string Carrier { get; set; }
        public string Boarding { get; set; }
        public string Boarding_Time { get; set; }
        public string Arrival { get; set; }
        public string Arrival_Time { get; set; }
        public string FlightNumber { get; set; }
    }
}
