using System.Globalization;
using System.Text;
using static Vellanex.Lib.Delivery.HTTP.Client.HTTPClient;
namespace MarketDataExport
{
    internal class MarketDataFormatter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MarketDataFormatter ()
        {
            NativeLoader.EnsureNativeLoaded();
        }

        static MarketDataFormatter ()
        {
            NativeLoader.EnsureNativeLoaded();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatTick (Tick  tick, bool  isHistory )
        {
            CultureInfo culture = new CultureInfo(NativeLoader.DecodeBase64("cAB0AC0AQgBSAA=="));
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (isHistory) {
                MarketDataFormatter.AppendText (builder, NativeLoader.DecodeBase64("SABUAD0A"));
            } else {
                MarketDataFormatter.AppendText (builder, NativeLoader.DecodeBase64("RgBUAD0A"));
            }

            MarketDataFormatter.AppendText (builder, ConcatText(tick.Stock, NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Timestamp.ToString(NativeLoader.DecodeBase64("eQB5AHkAeQAtAE0ATQAtAGQAZAA=")), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Timestamp.ToString(NativeLoader.DecodeBase64("SABIADoAbQBtADoAcwBzAA==")), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.PreviousClose.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Open.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.High.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Low.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Last.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.TradeVolume.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.TotalVolume.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.TradeFinancialVolume.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.TotalFinancialVolume.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.PreviousOrderNumber.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.OrderNumber.ToString(culture), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendTextLine (builder, tick.Status);
            return builder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatMinibook (Minibook  minibook, bool  isHistory )
        {
            CultureInfo culture = new CultureInfo(NativeLoader.DecodeBase64("cAB0AC0AQgBSAA=="));
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int index = 0; index < MarketDataFormatter.GetItemCount(minibook.Items); index++) {
                if (MarketDataFormatter.GetBuilderLength(builder) > 0) {
                    MarketDataFormatter.AppendText (builder, NativeLoader.DecodeBase64("OwA="));
                }

                MarketDataFormatter.AppendText (builder, MarketDataFormatter.ConcatObjects(minibook.Items[index].order, NativeLoader.DecodeBase64("PQAoAA==")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].BestAskPrice.ToString(culture), NativeLoader.DecodeBase64("OgA=")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].NumberOfAsks.ToString(culture), NativeLoader.DecodeBase64("OgA=")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].TotalQuantityAsks.ToString(culture), NativeLoader.DecodeBase64("OgA=")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].BestBidPrice.ToString(culture), NativeLoader.DecodeBase64("OgA=")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].NumberOfBids.ToString(culture), NativeLoader.DecodeBase64("OgA=")));
                MarketDataFormatter.AppendText (builder, ConcatText(minibook.Items[index].TotalQuantityBids.ToString(culture), NativeLoader.DecodeBase64("KQA=")));
            }

            MarketDataFormatter.InsertText (builder, 0, ConcatText(minibook.Status, NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.InsertText (builder, 0, ConcatText(minibook.Stock, NativeLoader.DecodeBase64("OwA=")));
            if (isHistory) {
                MarketDataFormatter.InsertText (builder, 0, NativeLoader.DecodeBase64("SABNAD0A"));
            } else {
                MarketDataFormatter.InsertText (builder, 0, NativeLoader.DecodeBase64("RgBNAD0A"));
            }

            MarketDataFormatter.AppendNewLine (builder);
            return builder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatTickSummary (Tick  tick )
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            MarketDataFormatter.AppendText (builder, NativeLoader.DecodeBase64("VABTAD0A"));
            MarketDataFormatter.AppendText (builder, ConcatText(tick.Timestamp.ToString(NativeLoader.DecodeBase64("eQB5AHkAeQAtAE0ATQAtAGQAZAA=")), NativeLoader.DecodeBase64("OwA=")));
            MarketDataFormatter.AppendTextLine (builder, tick.Timestamp.ToString(NativeLoader.DecodeBase64("SABIADoAbQBtADoAcwBzAA==")));
            return builder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object AppendText (object  builder, object  text )
        {
            return ((System.Text.StringBuilder)builder).Append((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatText (object  first, object  second )
        {
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object AppendTextLine (object  builder, object  text )
        {
            return ((System.Text.StringBuilder)builder).AppendLine((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetBuilderLength (object  builder )
        {
            return ((System.Text.StringBuilder)builder).Length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatObjects (object  first, object  second )
        {
            return string.Concat(first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetItemCount (object  items )
        {
            return ((System.Collections.Generic.List<MinibookItem>)items).Count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object InsertText (object  builder, int  index, object  text )
        {
            return ((System.Text.StringBuilder)builder).Insert(index, (string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object AppendNewLine (object  builder )
        {
            return ((System.Text.StringBuilder)builder).AppendLine();
        }
    }
}
