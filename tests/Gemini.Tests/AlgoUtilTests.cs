/*
 * Checks FindLowerBound on an int list under less-than: a present value gives the index of its
 * first copy, a value above all gives the count, and an empty list gives 0.
 */
using System.Collections.Generic;
using Gemini;
using Xunit;

namespace Gemini.Tests
{
    public class AlgoUtilTests
    {
        [Fact]
        public void LowerBoundIsTheFirstIndexNotBeforeTheValue()
        {
            var list = new List<int> { 1, 3, 3, 5 };
            Assert.Equal(1, list.FindLowerBound(3, (a, b) => a < b));
            Assert.Equal(4, list.FindLowerBound(9, (a, b) => a < b));
            Assert.Equal(0, new List<int>().FindLowerBound(1, (a, b) => a < b));
        }
    }
}
