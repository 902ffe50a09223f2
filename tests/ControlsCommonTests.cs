using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>The parts of Controls.Common (003) that run without a WPF dispatcher.</summary>
    [Collection("Singletons")]
    public class ControlsCommonTests
    {
        [Fact]
        public void DistinctValuesFilterMatchesChosenValuesOnly()
        {
            Assert.True(new DistinctValuesFilter().IsMatch("anything"));
            var filter = new DistinctValuesFilter(new[] { "Draft", "5" });
            Assert.True(filter.IsMatch("Draft"));
            Assert.True(filter.IsMatch(5));
            Assert.False(filter.IsMatch("Cancelled"));
            Assert.False(filter.IsMatch(null));
        }
    }
}
