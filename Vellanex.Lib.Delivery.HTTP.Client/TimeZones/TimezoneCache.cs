/*
 * Loads a table of per-zone UTC offsets from an XML document fetched over HTTP, and keeps a copy
 * on disk for when the fetch or parse fails. Initialize sets the proxy and then loads. LoadZones
 * replaces ZoneOffsets, which maps each zone name to offsets keyed by start-date strings.
 * GetOffset picks the latest entry at or before a moment, and otherwise falls back to the system
 * zone of that id or the machine's local offset. ToUtc and ToLocal shift a time by the offset
 * taken at midnight of its date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Timezones
{
    public class TimezoneCache
    {
        public static void Initialize(string url, System.Net.IWebProxy proxy)
        {
            TimezoneCache.WebProxy = proxy;
            TimezoneCache.LoadZones(url);
        }

        public static string SourceUrl = "http://tz.example/tz/files/timezones.xml";
        /// <summary>
        /// Holds the last downloaded text, and is set even when parsing that text then fails.
        /// </summary>
        public static string XmlContent = null;
        public static IWebProxy WebProxy = null;

        public static bool IsLoaded = false;
        public static SortedList<string, SortedList<string, TimeSpan>> ZoneOffsets = null;

        public static void LoadZones(string url)
        {
            string filePath = GetFilePath();
            XPathDocument doc = null;

            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing ignored and no resolver set, external DTDs and entities are not
            // fetched while parsing.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;

            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    if (WebProxy != null)
                    {
                        client.Proxy = WebProxy;
                    }

                    XmlContent = client.DownloadString(url);
                }

                System.IO.StringReader sr = new StringReader(XmlContent);
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    doc = new XPathDocument(reader);
                }

                // The file is written only after the downloaded text has parsed, so a malformed
                // download never overwrites the saved copy.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, XmlContent);
            }
            catch
            {
                // Any failure lands here, including a failed disk write after a good parse, and
                // the saved file is loaded instead. With no file, doc stays null and the current
                // table and IsLoaded keep their values.
                if (File.Exists(filePath))
                {
                    using (XmlReader reader = XmlReader.Create(filePath, settings))
                    {
                        doc = new XPathDocument(reader);
                    }
                }
            }

            if (doc != null)
            {
                XPathNavigator nav = doc.CreateNavigator();

                // A new table is built and assigned only once it is full, so readers never see it
                // partly filled and a table that fails keeps the previous one.
                SortedList<string, SortedList<string, TimeSpan>> zoneOffsets = new SortedList<string, SortedList<string, TimeSpan>>();

                XPathExpression exp = nav.Compile("Zones/Zone");
                XPathNodeIterator iter = nav.Select(exp);

                while (iter.MoveNext())
                {
                    string name = iter.Current.GetAttribute("name", "");
                    SortedList<string, TimeSpan> zoneDates = new SortedList<string, TimeSpan>();

                    if (iter.Current.HasChildren && iter.Current.MoveToFirstChild())
                    {
                        do
                        {
                            string date = iter.Current.GetAttribute("date", "");
                            // A leading plus sign is removed before parsing, so "+05:30" becomes
                            // "05:30", while a minus sign is kept and gives a negative span.
                            string ts = iter.Current.GetAttribute("offset", "").Replace("+", "");
                            
                            // A repeated date within one zone throws out of LoadZones, because
                            // this Add is not inside a try block; the previous table stays.
                            zoneDates.Add(date, TimeSpan.Parse(ts));
                        }
                        while (iter.Current.MoveToNext());
                    }

                    try
                    {
                        // A repeated zone name throws here and the exception is swallowed, so the
                        // first zone of that name keeps its entries and later ones are dropped.
                        zoneOffsets.Add(name, zoneDates);
                    }
                    catch { }
                }

                ZoneOffsets = zoneOffsets;
                IsLoaded = true;
            }
        }

        public static TimeSpan GetOffset(string tzName, DateTime dt)
        {
            // If no table has loaded, the local default at the end is used, and for a DateTime of
            // kind Utc that default is zero.
            if (ZoneOffsets != null)
            {
                if (ZoneOffsets.ContainsKey(tzName))
                {
                    SortedList<string, TimeSpan> zoneDates = ZoneOffsets[tzName];
                    // This format makes string order follow time order: 2024-05-01 00:00 becomes
                    // "202405010000", which compares with keys written in the same twelve-digit
                    // form.
                    string dtStr = dt.ToString("yyyyMMddHHmm");

                    // Walks the keys from latest to earliest and returns the first one not after
                    // dtStr. With "197001010000" at +01:00 and "202403310100" at +02:00, the
                    // string "202405010000" matches the second key and gives +02:00. A moment
                    // earlier than every key falls out of the loop to the local default.
                    for (int i = zoneDates.Count - 1; i > -1; i--)
                    {
                        string date = zoneDates.Keys[i];

                        if (dtStr.CompareTo(date) > -1)
                        {
							return zoneDates[date];
                        }
                    }
                }
                else
                {
				    // FindSystemTimeZoneById throws TimeZoneNotFoundException for an id the system
				    // does not know, and that exception leaves GetOffset.
				    TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(tzName);
					
					if (tz.IsDaylightSavingTime(dt))
                    {
                        return tz.BaseUtcOffset.Add(new TimeSpan(1, 0, 0));
                    }
                    else
                    {
                        return tz.BaseUtcOffset;
                    }
                }
            }
            
            // Local time default
			return dt - dt.ToUniversalTime();
        }

        public static TimeSpan GetOffsetToUtc(string tzName, DateTime dt)
        {
            return -GetOffset(tzName, dt);
        }

        public static DateTime ToUtc(string tzName, DateTime dt)
        {
            // The offset is looked up at midnight of dt's date, not at dt itself: 2024-05-01 10:00
            // in a +02:00 zone becomes 08:00 UTC.
            return new DateTime(dt.Ticks - TimezoneCache.GetOffset(tzName, dt.Date).Ticks, DateTimeKind.Utc);
        }

        public static DateTime ToLocal(string tzName, DateTime dt)
        {
            // Subtracting the negated offset adds it back, so 08:00 UTC in a +02:00 zone becomes
            // 10:00, again using the offset at midnight of dt's date.
            return new DateTime(dt.Ticks - TimezoneCache.GetOffsetToUtc(tzName, dt.Date).Ticks, DateTimeKind.Local);
        }

        private static string GetFilePath()
        {
            string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string app = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            string company = GetAssemblyCompany();

            // With no company attribute the company part is empty and Path.Combine skips it, so
            // the file sits directly under the app folder.
            return Path.Combine(Path.Combine(Path.Combine(appData, company), app), "Timezones.xml");
        }

        private static string GetAssemblyCompany()
        {
            object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
            
            if (attributes.Length == 0)
            {
                return "";
            }

            return ((System.Reflection.AssemblyCompanyAttribute)attributes[0]).Company;
        }
    }
}
