using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Vellanex.Lib.Delivery.HTTP.Client;

namespace HistoryCaching
{
    /// <summary>
    /// What a cached bar list holds: how many bars, the oldest (Start) and the newest (End) date.
    /// </summary>
    internal class CacheResponse
    {
        public int Bars;
        public DateTime Start;
        public DateTime End;
    }

    /// <summary>
    /// The history cache: one file of bars per symbol, period and after-market flag in a folder,
    /// named &lt;symbol&gt;-&lt;period&gt;[-A].tzdb. Bar lists are kept newest first.
    /// </summary>
    internal class CacheProvider
    {
        private readonly string folder;

        public CacheProvider(string folder)
        {
            this.folder = folder;
        }

        private string GetFileName(string symbol, string period, bool after)
        {
            return Path.Combine(folder, symbol.ToLower() + "-" + period + (after ? "-A" : "") + ".tzdb");
        }

        /// <summary>
        /// The cached bars, or an empty list when nothing is cached.
        /// </summary>
        public List<HTTPClient.Bar> Load(string symbol, string period, bool after)
        {
            string file = GetFileName(symbol, period, after);
            if (!File.Exists(file))
            {
                return new List<HTTPClient.Bar>();
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (List<HTTPClient.Bar>)new BinaryFormatter().Deserialize(stream);
            }
        }

        public CacheResponse GetBoundaries(List<HTTPClient.Bar> all)
        {
            CacheResponse response = new CacheResponse();
            response.Bars = all.Count;
            if (all.Count > 0)
            {
                response.Start = all[all.Count - 1].Date;
                response.End = all[0].Date;
            }
            return response;
        }

        /// <summary>
        /// Puts the server's bars into all, in place of cached bars of the same date, and saves the
        /// list, newest first, when the server sent any.
        /// </summary>
        public void Merge(List<HTTPClient.Bar> pre, List<HTTPClient.Bar> post, List<HTTPClient.Bar> all, string symbol, string period, bool after)
        {
            List<HTTPClient.Bar> received = new List<HTTPClient.Bar>(pre);
            received.AddRange(post);
            foreach (HTTPClient.Bar bar in received)
            {
                all.RemoveAll(b => b.Date == bar.Date);
                all.Add(bar);
            }
            all.Sort((a, b) => b.Date.CompareTo(a.Date));
            if (received.Count > 0)
            {
                using (FileStream stream = File.Create(GetFileName(symbol, period, after)))
                {
                    new BinaryFormatter().Serialize(stream, all);
                }
            }
        }

        /// <summary>
        /// Drops the bars outside [start, end).
        /// </summary>
        public void OuterCrop(List<HTTPClient.Bar> all, DateTime start, DateTime end)
        {
            all.RemoveAll(b => b.Date < start || b.Date >= end);
        }
    }
}
