using System;
using System.Collections.Generic;

using System.IO;
using System.Web;


using System.Windows;
using System.Windows.Forms;

using System.Security;
using System.Security.Cryptography;

using Vellanex.Dallarel;
using Vellanex.Lib.Delivery.HTTP.Client;

namespace HistoryCaching
{
    internal class HistoryLoader
    {
        
        public static List<HTTPClient.Bar> GetBarsWithCache( string symbol, DateTime start, DateTime end, String period, int historyBars, bool completeOnly, bool afterMarket, bool online )
        {
            try
            {
                DateTime startTime = DateTime.Now;

                // initialize cache
                String folder = Path.Combine( Vellanex.Dallarel.Config.Datafolder, NativeLoader.DecodeBase64( "QwBBAEMASABFAA==" ) );
                CacheProvider cache = new CacheProvider( folder );

                // load complete cache
                List<HTTPClient.Bar> all = cache.Load( symbol, period, afterMarket );

                // server bars
                List<HTTPClient.Bar> pre = new List<HTTPClient.Bar>();
                List<HTTPClient.Bar> post = new List<HTTPClient.Bar>();

                // analyze cache status
                CacheResponse response = cache.GetBoundaries( all );
                if ( online )
                {
                    if ( response.Bars > 0 )
                    {
                        if ( response.Start > start )
                        {
                            pre = new List<HTTPClient.Bar>( HTTPClient.GetHistory( symbol, start, response.Start, period, 0, true, completeOnly, afterMarket ) );
                        }

                        // latest chunk overlaps a bit
                        DateTime preEnd = response.End;
                        if ( response.Bars > 1 )
                        {
                            preEnd = all[1].Date;
                        }

                        if ( response.End < end )
                        {
                            post = new List<HTTPClient.Bar>( HTTPClient.GetHistory( symbol, preEnd, end, period, 0, true, completeOnly, afterMarket ) );
                        }
                        else
                        {
                            post = new List<HTTPClient.Bar>( HTTPClient.GetHistory( symbol, preEnd, response.End, period, 2, true, completeOnly, afterMarket ) );
                        }
                    }
                    else
                    {
                        pre = new List<HTTPClient.Bar>( HTTPClient.GetHistory( symbol, start, end, period, historyBars, true, completeOnly, afterMarket ) );
                    }
                }

                // merge all overlapping caches and remote data
                cache.Merge( pre, post, all, symbol, period, afterMarket );
                end = AddPeriod( end, period );
                cache.OuterCrop( all, start, end );

                if ( historyBars != 0 && all.Count > historyBars )
                {
                    all.RemoveRange( historyBars, all.Count - historyBars );
                }

                TimeSpan elapsed = DateTime.Now - startTime;
                System.Console.WriteLine( NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgAFQAbwBkAG8AIABvACAAYwBhAGMAaABlACAAPQAgAA==" ) + symbol + NativeLoader.DecodeBase64( "IAA=" ) + period + NativeLoader.DecodeBase64( "IAA=" ) + elapsed.TotalSeconds );

                return all;
            }
            catch
            {
                return new List<HTTPClient.Bar>();
            }
        }
        internal static DateTime AddPeriod( DateTime start, string period )
        {
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "aABvAHUAcgA=" ), true ) == 0 )
            {
                return start.AddMinutes( 60 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "ZgBvAHUAcgBoAG8AdQByAHMA" ), true ) == 0 )
            {
                return start.AddMinutes( 240 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddDays( 1 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddDays( 7 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddMonths( 1 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddMonths( 2 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddMonths( 3 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddMonths( 4 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddMonths( 6 );
            }
            if ( CompareStrings( period, NativeLoader.DecodeBase64( "IAAgACAAIAAgACAAIAAgACAAIAAgACAAIAAgAA==" ), true ) == 0 )
            {
                return start.AddYears( 1 );
            }

            int parse;
            if ( int.TryParse( period, out parse ) )
            {
                return start.AddMinutes( parse );
            }
            return start;
        }
        internal static int CompareStrings( object first, object second, bool ignoreCase )
        {
            return String.Compare( (string)first, (string)second, ignoreCase );
        }
    }
}
