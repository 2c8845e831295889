using System;
using TelmeVia.Utilities;
using Xunit;

namespace TelmeVia.Tests
{
    // The statistics request sends these ranges: this week from its Monday, this month from its 1st.
    public class DateRangeTests
    {
        [Theory]
        [InlineData("2026-12-16", "2026-12-14")]
        [InlineData("2026-12-20", "2026-12-14")] // a Sunday closes the week that began on Monday
        public void WeekStartsOnMonday(string day, string monday)
        {
            Assert.Equal(DateTime.Parse(monday), DateTime.Parse(day).StartOfWeek());
        }

        [Fact]
        public void MonthStartsOnTheFirstAndKeepsTheTime()
        {
            Assert.Equal(new DateTime(2024, 2, 1, 9, 30, 0), new DateTime(2024, 2, 29, 9, 30, 0).StartOfMonth());
        }
    }
}
