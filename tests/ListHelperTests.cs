/*
 * Checks ContainsAllItems on flight codes: it holds when every item of the second list occurs in
 * the first, in any order, and fails when one is missing.
 */
using System.Collections.Generic;
using FlightByAvailability.Helpers;
using Xunit;

namespace Tests
{
    public class ListHelperTests
    {
        [Fact]
        public void ContainsAllItems_IsTrueOnlyWhenEveryItemOfBIsInA()
        {
            var connection = new List<string> { "UA9424", "UA8832", "UA917" };

            Assert.True(ListHelper<string>.ContainsAllItems(connection, new List<string> { "UA917", "UA9424" }));
            Assert.False(ListHelper<string>.ContainsAllItems(connection, new List<string> { "UA917", "UA100" }));
        }
    }
}
