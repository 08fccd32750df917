/*
 * Checks Filter.Range, which builds text from the gates' wavelengths and xUnit, and Gates, the
 * count of gates.
 */
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class FilterTests
    {
        [Fact]
        public void RangeSpansTheGatesWavelengths()
        {
            var filter = new Filter { xUnit = "nm" };
            filter.gates.Add(new Gate { Wl = 1700 });
            filter.gates.Add(new Gate { Wl = 900 });
            filter.gates.Add(new Gate { Wl = 1200 });
            // The gates are added out of order, yet Range runs from the lowest to the highest.
            Assert.Equal("900-1700 nm", filter.Range);
            Assert.Equal(3, filter.Gates);
        }

        [Fact]
        public void RangeOfOneGateIsOneValue()
        {
            var filter = new Filter { xUnit = "nm" };
            filter.gates.Add(new Gate { Wl = 1450 });
            Assert.Equal("1450 nm", filter.Range);
        }
    }
}
