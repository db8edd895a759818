using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Vellanex.Dallarel {
    public class WindowsTimeZoneInfo {
        private static List<WindowsTimeZoneInfo> timeZones = null;
        private static string localTimeZoneKey = "";

        public string DisplayName {get; private set;}
        public string Key {get; private set;}
        public string StandardName {get; private set;}
        public string DaylightName {get; private set;}

        private WindowsTimeZoneInfo() {
        }

        public override string ToString(){
            return DisplayName;
        }
        
        public static WindowsTimeZoneInfo[] GetTimeZonesFromRegistry()
        {
            if (timeZones == null)
            {
                ReadOnlyCollection<TimeZoneInfo> systemTimeZoneInfos;

                timeZones = new List<WindowsTimeZoneInfo>();

                systemTimeZoneInfos = TimeZoneInfo.GetSystemTimeZones();

                foreach (TimeZoneInfo tzi in systemTimeZoneInfos)
                {
                    WindowsTimeZoneInfo wtzi;

                    wtzi = new WindowsTimeZoneInfo();

                    wtzi.DisplayName = tzi.DisplayName;
                    wtzi.DaylightName = tzi.DaylightName;
                    wtzi.StandardName = tzi.StandardName;
                    wtzi.Key = tzi.Id;

                    timeZones.Add(wtzi);
                }
            }

            return timeZones.ToArray();
        }

        public static string GetLocalTimezoneKey() {

            string standardName;
            WindowsTimeZoneInfo[] wtzis;
            WindowsTimeZoneInfo wtzi;

            if (string.IsNullOrEmpty(localTimeZoneKey)) {

                standardName = TimeZone.CurrentTimeZone.StandardName; // Might be wrong in some cases but what we should have at this point.
                wtzis = GetTimeZonesFromRegistry();

                for (int i = 0; i < wtzis.Length; i++)
                {
                    wtzi = wtzis[i];

                    // Compatibility for languages.
                    
                    if (wtzi.StandardName.Contains(standardName))
                    {
                        localTimeZoneKey = wtzi.Key;
                        break;
                    }
                }
            }

            return localTimeZoneKey;
        }
        public static String GetLocaltimezoneDisplay(){
            
            string standardName;
            WindowsTimeZoneInfo[] wtzis;
            WindowsTimeZoneInfo wtzi;
            String timeZoneDisplayName;
            
            standardName = TimeZone.CurrentTimeZone.StandardName; // Might be wrong in some cases but what we should have at this point.
            wtzis = GetTimeZonesFromRegistry();
            
            for (int i = 0; i < wtzis.Length; i++)
            {
                wtzi = wtzis[i];

                if(wtzi.StandardName.Contains(standardName)) // Compatibility for languages.
                {
                    timeZoneDisplayName = wtzi.DisplayName;
                    return timeZoneDisplayName;
                }
            }

            return "";
        }
    }
}
