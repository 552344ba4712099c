/*
 * Maps each ResourceType to English text through one dictionary. FindString does the lookup, and
 * the static properties wrap it for the eight display labels, while orientation and ScenaMax texts
 * are reached through FindString alone. Only English is held, so a lookup always returns the same
 * text.
 */
using System.Collections.Generic;

namespace SelsaRio.MultiLanguage
{
    /// <summary>
    /// The texts the panels show. The static properties serve x:Static bindings in XAML.
    /// </summary>
    public static class LanguageProvider
    {
        /// <summary>
        /// Texts are keyed by member value, not position, so reordering the members leaves every
        /// text unchanged.
        /// </summary>
        public enum ResourceType
        {
            Brightness,
            MonitorDevice,
            Orientation,
            Resolution,
            Refreshrate,
            BitCount,
            DPISetting,
            OSSetting,
            Landscape,
            Portrait,
            LandscapeFlipped,
            PortraitFlipped,
            ScenaMaxStandard,
            ScenaMaxCinema,
            ScenaMaxEyeCare,
            ScenaMaxGaming,
            ScenaMaxPersonalAdjustment
        }

        /// <summary>
        /// Needs one entry per member. A repeated key makes the collection initializer throw during
        /// static initialization, so the whole class then fails to load.
        /// </summary>
        private static readonly Dictionary<ResourceType, string> english = new Dictionary<ResourceType, string>()
        {
            { ResourceType.Brightness, "Brightness" },
            { ResourceType.MonitorDevice, "Monitor" },
            { ResourceType.Orientation, "Orientation" },
            { ResourceType.Resolution, "Resolution" },
            { ResourceType.Refreshrate, "Refresh rate" },
            { ResourceType.BitCount, "Color depth" },
            { ResourceType.DPISetting, "Scale and layout" },
            { ResourceType.OSSetting, "Windows display settings" },
            { ResourceType.Landscape, "Landscape" },
            { ResourceType.Portrait, "Portrait" },
            { ResourceType.LandscapeFlipped, "Landscape (flipped)" },
            { ResourceType.PortraitFlipped, "Portrait (flipped)" },
            { ResourceType.ScenaMaxStandard, "Standard" },
            { ResourceType.ScenaMaxCinema, "Cinema" },
            { ResourceType.ScenaMaxEyeCare, "Eye care" },
            { ResourceType.ScenaMaxGaming, "Gaming" },
            { ResourceType.ScenaMaxPersonalAdjustment, "Personal adjustment" }
        };

        /// <summary>
        /// Each getter looks the text up again, but an x:Static binding reads it only once, when
        /// the markup loads.
        /// </summary>
        public static string Brightness { get { return FindString(ResourceType.Brightness); } }
        public static string MonitorDevice { get { return FindString(ResourceType.MonitorDevice); } }
        public static string Orientation { get { return FindString(ResourceType.Orientation); } }
        public static string Resolution { get { return FindString(ResourceType.Resolution); } }
        public static string Refreshrate { get { return FindString(ResourceType.Refreshrate); } }
        public static string BitCount { get { return FindString(ResourceType.BitCount); } }
        public static string DPISetting { get { return FindString(ResourceType.DPISetting); } }
        public static string OSSetting { get { return FindString(ResourceType.OSSetting); } }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a value with no entry, such as a member
        /// added without text or a cast number like (ResourceType)99.
        /// </summary>
        public static string FindString(ResourceType type)
        {
            return english[type];
        }
    }
}
