/*
 * Wraps the operating system's time zone list in simple entries holding display, standard and
 * daylight names plus an id. GetAll builds the list once from TimeZoneInfo and caches it in a
 * static field. The current-zone lookups then search that list for the first entry whose standard
 * name contains the local zone's standard name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TimeZones
{
    class TimeZoneEntry
    {
        private string displayName; // Display name
        private string standardName;
        private string daylightName;
        private string id;

        /// <summary>
        /// Private, so entries are only created by GetAll, which fills the fields directly.
        /// </summary>
        private TimeZoneEntry() { }

        public override string ToString()
        {
            return GetDisplayName();
        }

        public string GetDisplayName()
        {
            return this.displayName;
        }

        public string GetId()
        {
            return this.id;
        }

        public string GetStandardName()
        {
            return this.standardName;
        }

        public string GetDaylightName()
        {
            return this.daylightName;
        }

        /// <summary>
        /// Stays null until the first GetAll call, and the list is never rebuilt after that, so
        /// zones added to the system later are not seen.
        /// </summary>
        private static List<TimeZoneEntry> timeZones = null;

        public static TimeZoneEntry[] GetAll()
        {
            if (timeZones == null)
            {
                timeZones = new List<TimeZoneEntry>();

                ReadOnlyCollection<TimeZoneInfo> list = TimeZoneInfo.GetSystemTimeZones();

                foreach (TimeZoneInfo item in list)
                {
                    TimeZoneEntry tz = new TimeZoneEntry();

                    tz.displayName = item.DisplayName;
                    tz.daylightName = item.DaylightName;
                    tz.standardName = item.StandardName;
                    tz.id = item.Id;

                    timeZones.Add(tz);
                }
            }

            // ToArray gives each caller a new array, so callers cannot change the cached list's
            // order or length.
            return timeZones.ToArray();
        }

        private static string currentZoneId = "";

        public static string GetCurrentZoneId()
        {
            // An empty id means no match has been found yet, so a failed search is repeated on
            // every call rather than cached.
            if (string.IsNullOrEmpty(currentZoneId))
            {
                string standardName = TimeZone.CurrentTimeZone.StandardName;
                
                TimeZoneEntry[] tzs = GetAll();

                foreach (TimeZoneEntry tz in tzs)
                {
                    // Matching is by substring and stops at the first hit in system order, so when
                    // several standard names contain the local name, the earliest entry wins.
                    if (tz.GetStandardName().Contains(standardName))
                    {
                        currentZoneId = tz.id;
                        break;
                    }
                }
            }

            return currentZoneId;
        }

        public static string GetCurrentZoneDisplayName()
        {
            string standardName = TimeZone.CurrentTimeZone.StandardName;

            TimeZoneEntry[] tzs = GetAll();

            foreach (TimeZoneEntry tz in tzs)
            {
                if (tz.GetStandardName().Contains(standardName))
                {
                    return tz.ToString();
                }
            }

            // Unlike GetCurrentZoneId, nothing is cached here, and an unmatched name yields an
            // empty string.
            return "";
        }
    }
}
