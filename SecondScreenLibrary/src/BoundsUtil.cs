using System;
using System.Collections.Generic;
using System.Windows;

namespace SecondScreenLibrary
{
    /// <summary>
    /// Slot rectangles of each layout. Slot n - 1 is where the window numbered n goes.
    /// </summary>
    public class BoundsUtil
    {
        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private BoundsUtil()
        {
        }

        /// <summary>
        /// Parses a layout name as BoundsType.ToString() gives it. Unknown names give None.
        /// </summary>
        public static BoundsType GetType(string name)
        {
            if (!string.IsNullOrEmpty(name) && Enum.IsDefined(typeof(BoundsType), name))
            {
                return (BoundsType)Enum.Parse(typeof(BoundsType), name);
            }
            return BoundsType.None;
        }

        public static int GetCount(BoundsType type)
        {
            switch (type)
            {
                case BoundsType.DualHorizontal:
                case BoundsType.DualVertical:
                    return 2;
                case BoundsType.TripleLeft:
                case BoundsType.TripleRight:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Splits the area into the layout's slots, in slot order. Returns null for None.
        /// </summary>
        public static List<Rect> Calculate(BoundsType type, Rect area)
        {
            double halfWidth = area.Width / 2;
            double halfHeight = area.Height / 2;
            Rect left = new Rect(area.X, area.Y, halfWidth, area.Height);
            Rect right = new Rect(area.X + halfWidth, area.Y, halfWidth, area.Height);
            Rect top = new Rect(area.X, area.Y, area.Width, halfHeight);
            Rect bottom = new Rect(area.X, area.Y + halfHeight, area.Width, halfHeight);

            switch (type)
            {
                case BoundsType.DualHorizontal:
                    return new List<Rect>() { left, right };
                case BoundsType.DualVertical:
                    return new List<Rect>() { top, bottom };
                case BoundsType.TripleLeft:
                    // One large window on the left, two stacked on the right.
                    return new List<Rect>()
                    {
                        left,
                        new Rect(right.X, area.Y, halfWidth, halfHeight),
                        new Rect(right.X, area.Y + halfHeight, halfWidth, halfHeight)
                    };
                case BoundsType.TripleRight:
                    // Two stacked on the left, one large window on the right.
                    return new List<Rect>()
                    {
                        new Rect(area.X, area.Y, halfWidth, halfHeight),
                        new Rect(area.X, area.Y + halfHeight, halfWidth, halfHeight),
                        right
                    };
                default:
                    return null;
            }
        }
    }
}
