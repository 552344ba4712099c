/*
 * Checks BoundsUtil against a working area that is offset from the origin. Each known layout name
 * must map to its BoundsType, its window count and its rectangles in slot order. An unknown or
 * null name must map to None, with a count of zero and no rectangles.
 */
using System.Collections.Generic;
using System.Windows;
using SecondScreenLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The layouts MoveWindows places numbered windows into: window ID n goes to slot n - 1.
    /// </summary>
    public class BoundsUtilTests
    {
        // A working area that does not start at the origin, as on a second screen under a taskbar.
        private static readonly Rect Area = new Rect(100, 50, 1600, 900);

        public static IEnumerable<object[]> Layouts()
        {
            // The 1600-wide area splits into two halves, each 800 wide; the second half starts at
            // 100 + 800 = 900.
            yield return new object[] { "DualHorizontal", 2, new[] { new Rect(100, 50, 800, 900), new Rect(900, 50, 800, 900) } };
            // The 900-high area splits into two rows, each 450 high; the second row starts at 50 +
            // 450 = 500.
            yield return new object[] { "DualVertical", 2, new[] { new Rect(100, 50, 1600, 450), new Rect(100, 500, 1600, 450) } };
            // A full-height left half, then the right half split into a top row and a bottom row;
            // TripleRight mirrors this.
            yield return new object[] { "TripleLeft", 3, new[] { new Rect(100, 50, 800, 900), new Rect(900, 50, 800, 450), new Rect(900, 500, 800, 450) } };
            yield return new object[] { "TripleRight", 3, new[] { new Rect(100, 50, 800, 450), new Rect(100, 500, 800, 450), new Rect(900, 50, 800, 900) } };
        }

        [Theory]
        [MemberData(nameof(Layouts))]
        public void Layout_GivesOneSlotPerWindowId(string name, int count, Rect[] slots)
        {
            BoundsType type = BoundsUtil.GetType(name);

            // The name round-trips through BoundsType, and the slots come back in window ID order.
            Assert.Equal(name, type.ToString());
            Assert.Equal(count, BoundsUtil.GetCount(type));
            Assert.Equal(slots, BoundsUtil.Calculate(type, Area));
        }

        [Theory]
        [InlineData("Quad")]
        [InlineData(null)]
        public void UnknownName_GivesNoLayout(string name)
        {
            // "Quad" and null both fall through to None, which has no windows and no rectangles.
            BoundsType type = BoundsUtil.GetType(name);

            Assert.Equal(BoundsType.None, type);
            Assert.Equal(0, BoundsUtil.GetCount(type));
            Assert.Null(BoundsUtil.Calculate(type, Area));
        }
    }
}
