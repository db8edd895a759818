using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Windows.Threading;

internal class NativeLoader
{
     /// <summary>
     /// The DLL is resolved by name through the normal Windows search path when one of these entry
     /// points is first called. If it cannot be found, the call throws DllNotFoundException, which
     /// EnsureNativeLoaded catches.
     /// </summary>
     [System.Runtime.InteropServices.DllImport("Vellanex.Dallarel.Provider_nat.dll")]
     internal static extern bool f([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string p0, int p1);
     [System.Runtime.InteropServices.DllImport("Vellanex.Dallarel.Provider_nat.dll")]
     internal static extern bool g([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string p0, int p1);
     [System.Runtime.InteropServices.DllImport("Vellanex.Dallarel.Provider_nat.dll")]
     internal static extern void h([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string p0);

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     static NativeLoader()
     {
          // Static bool fields already start as false. These assignments only make the starting
          // state explicit.
          reservedFlag = false;
          secondaryFlag = false;
          isInitialized = false;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static void SetOption(bool value)
     {
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static string InvertString(string value)
     {
          // Each char is cast to byte first, so only its low 8 bits take part. For example 'A'
          // (65) becomes (char)190, and 190 maps back to 65, so applying this twice gives back the
          // original for chars under 256.
          string result = "";

          // Concatenating one char at a time builds a new string on every step, so the cost grows
          // with the square of the length. An empty input returns an empty string, and a null
          // input throws from GetLength.
          for (int index = 0; index < GetLength(value); index++)
               result = (string) Concat(result, (char) ( 255 - (byte) CharAt(value, index) ));

          return result;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static string DecodeBase64(string value)
     {
          // The decoded bytes are read as UTF-16 little-endian, two bytes per char. Malformed
          // Base64 throws FormatException, and null input throws from Convert.
          byte[] bytes = FromBase64(value);
          return (string) GetString(GetUnicodeEncoding(), bytes, 0, bytes.Length);
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static int ReturnZero()
     {
          return 0;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object ReturnNull()
     {
          return null;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static void DoNothing()
     {
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
     internal static void EnsureNativeLoaded()
     {
          // The guard makes every later call return at once, so the module scan below runs at most
          // once per process, whichever type triggers it first. Calls are serialized, so a second
          // thread waits until the first one's scan has finished.
          if (isInitialized)
               return;

          // The flag is set before any work, so a failed or exiting scan is never retried, and a
          // re-entrant call made while the scan is still running returns without scanning again.
          isInitialized = true;

          // This is the on-disk path of the assembly that holds this type. It is matched below
          // against each loaded module's file name to find this assembly's own module in the
          // process.
          string location = (string) ToStringValue(GetAssemblyLocation(GetTypeFromHandle(typeof(NativeLoader).TypeHandle).Assembly));
          System.Diagnostics.Process process = (System.Diagnostics.Process) GetCurrentProcess();

          // The module list is fetched again from the process on each pass and for each use inside
          // the loop, rather than held in a local.
          for (int index = 0; index < GetCount(GetModules(process)); index++)
          {
               // A DllNotFoundException raised while reading one module is swallowed and the scan
               // moves on to the next module. Any other exception leaves the method.
               try
               {
                    // The comparison is ordinal and case-sensitive. A path that differs only in
                    // letter case from the module's recorded file name does not match, and then no
                    // native call is made at all.
                    if (StringEquals(ToStringValue(GetModuleFileName(GetModuleAt(GetModules(process), index))), ToStringValue(location)))
                    {
                         // Only the first module whose file name matches is used. The return after
                         // the native calls ends the scan, whatever their outcome.
                         System.IntPtr baseAddress = GetModuleBaseAddress(GetModuleAt(GetModules(process), index));
                         // The base address is handed to the native entry points as a 32-bit int:
                         // in a 64-bit process only its low 32 bits.
                         int address = (int)baseAddress.ToInt64();

                         // g is tried first. f is called only when g throws DllNotFoundException,
                         // so a failure of another kind from g is not caught here and skips f.
                         try
                         {
                              g(location, address);
                         }
                         catch (System.DllNotFoundException)
                         {
                              // This is the second attempt with the same location and address
                              // arguments. Its bool result, like g's, is ignored.
                              try
                              {
                                   f(location, address);
                              }
                              catch (System.DllNotFoundException)
                              {
                                   // This is reached only when both entry points fail to load the
                                   // native library. The user is told, and the application is
                                   // asked to exit.
                                   try
                                   {
                                        // The message box is modal, so the exit request below only
                                        // runs after the user closes it.
                                        ShowMessage("Can\'t find native library!  Please install the  native library to your local directory or to your system(32) directory.", "\'Vellanex.Dallarel.Provider_nat.dll\' not found!");
                                        // Application.Exit only posts the shutdown request to the
                                        // message loops; it does not stop the caller. DoEvents is
                                        // called next so that pending messages are handled.
                                        ExitApplication();
                                        DoEvents();
                                   }
                                   catch
                                   {
                                   }
                              }
                         }

                         // This return runs after the matching module, whether the native load
                         // worked or not. Modules after the first match are never inspected.
                         process.Dispose();
                         return;
                    }
               }
               catch (System.DllNotFoundException)
               {
               }
          }
          process.Dispose();
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static char CharAt(object r, int s)
     {
          return ( (string) r )[s];
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object Concat(object r, object s)
     {
          return string.Concat(r, s);
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static int GetLength(object r)
     {
          return ( (string) r ).Length;
     }

     internal static bool AlwaysTrue()
     {
          return true;
     }

     internal static bool AlwaysFalse()
     {
          return false;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static byte[] FromBase64(object r)
     {
          return System.Convert.FromBase64String( (string) r );
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetUnicodeEncoding()
     {
          return System.Text.Encoding.Unicode;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetString(object r, byte[] s, int t, int u)
     {
          return ( (System.Text.Encoding) r ).GetString(s, t, u);
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle r)
     {
          return System.Type.GetTypeFromHandle(r);
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetAssemblyLocation(object r)
     {
          return ( (System.Reflection.Assembly) r ).Location;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object ToStringValue(object r)
     {
          // The value must already be a string. The cast throws InvalidCastException for any other
          // type, and calling ToString on a null value throws NullReferenceException.
          return ( (string) r ).ToString();
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetCurrentProcess()
     {
          return System.Diagnostics.Process.GetCurrentProcess();
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetModules(object r)
     {
          return ( (System.Diagnostics.Process) r ).Modules;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetModuleAt(object r, int s)
     {
          return ( (System.Diagnostics.ProcessModuleCollection) r )[s];
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static object GetModuleFileName(object r)
     {
          return ( (System.Diagnostics.ProcessModule) r ).FileName;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static bool StringEquals(object r, object s)
     {
          // This uses string equality, which is ordinal and case-sensitive. Two nulls compare as
          // equal.
          return (string) r == (string) s;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static System.IntPtr GetModuleBaseAddress(object r)
     {
          return ( (System.Diagnostics.ProcessModule) r ).BaseAddress;
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static System.Windows.Forms.DialogResult ShowMessage(object r, object s)
     {
          // The caller's two strings are passed to the message box in the order text, then
          // caption.
          return System.Windows.Forms.MessageBox.Show( (string) r, (string) s );
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static void ExitApplication()
     {
          System.Windows.Forms.Application.Exit();
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static void DoEvents()
     {
          System.Windows.Forms.Application.DoEvents();
     }

     [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
     internal static int GetCount(object r)
     {
          // ProcessModuleCollection derives from ReadOnlyCollectionBase, so the module list
          // returned by GetModules fits this cast.
          return ( (System.Collections.ReadOnlyCollectionBase) r ).Count;
     }

     private static bool reservedFlag;
     private static bool secondaryFlag;
     private static bool isInitialized;
     private static bool tertiaryFlag;
     internal static HttpStatusCode lastStatusCode;
     internal static Vellanex.Dallarel.RegisterStatus lastRegisterStatus;
     internal static Vellanex.Dallarel.RealtimeConnectionStatus lastConnectionStatus;
     internal static System.IntPtr moduleBaseAddress;
     internal static System.Windows.Forms.DialogResult lastDialogResult;
}

namespace Vellanex.Dallarel
{
     //
     // Contains the real time information about bars.
     //
     [System.Serializable]
     [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
     public class Bar
     {
          /// <summary>
          /// Default constructor.
          /// </summary>
          [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
          public Bar()
          {
               // Every instance construction calls the loader. After the first call this only
               // costs one flag check.
               NativeLoader.EnsureNativeLoaded();
          }

          static Bar()
          {
               // The static constructor runs before any static or instance use of Bar, so the
               // native check happens even if no instance is ever created.
               NativeLoader.EnsureNativeLoaded();
          }

          /// <summary>
          /// The name of the stock.
          /// </summary>
          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
          public string Stock;
          /// <summary>
          /// This is the time of this tick.
          /// </summary>
          public System.DateTime Date;
          /// <summary>
          /// The opening price of the stock.
          /// </summary>
          public decimal Open;
          /// <summary>
          /// The highest price of this stock.
          /// </summary>
          public decimal High;
          /// <summary>
          /// The lowest price of this stock.
          /// </summary>
          public decimal Low;
          /// <summary>
          /// The closing price of the stock.
          /// </summary>
          public decimal Close;
          /// <summary>
          /// The Amount of stocks traded.
          /// </summary>
          public long Volume;
          /// <summary>
          /// The Financial Amount of stocks traded.
          /// </summary>
          public decimal FinVolume;
          /// <summary>
          /// The Amount of trades.
          /// </summary>
          public long Trades;
          /// <summary>
          /// Not used. Currently always empty.
          /// </summary>
          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 2)]
          public string Status;
     }

     //
     // This class contains the information of the minibook.
     //
     [System.Serializable]
     public class Minibook
     {
          /// <summary>
          /// The default constructor.
          /// </summary>
          [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
          public Minibook()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          static Minibook()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          /// <summary>
          /// The name of the stock.
          /// </summary>
          public string Stock;
          /// <summary>
          /// The Minibook Items for this stock.
          /// </summary>
          public System.Collections.Generic.List<MinibookItem> Items;
          /// <summary>
          /// Not used. Currently empty.
          /// </summary>
          public string Status;

          /// <summary>
          /// This tells whether Items holds the whole book or only incremental changes, as
          /// described on MinibookType.
          /// </summary>
          public MinibookType Type;
     }

     //
     // Specified the type of minibook being sent.
     //
     public enum MinibookType
     {
          // Minibook records are sent in full. New data always contains the full minibook.
          // Note: For bandwidth reasons we advice you to use the 'HistoryMinibook' type in your project.
          FullMinibook = 0,
          // Minibook records are sent as incremental updates.
          // The first minibook sent is full the other minibooks follow the history minibook model.
          // This is bandwidth efficient.
          HistoryMinibook = 1,
          // This type is deprecated and will act as a regular FullMinibook.
          CompactMinibook = 2,
     }

     //
     // This class contains the information of one minibook price.
     //
     [System.Serializable]
     public class MinibookItem
     {
          /// <summary>
          /// Default constructor.
          /// </summary>
          [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
          public MinibookItem()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          static MinibookItem()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          /// <summary>
          /// The order number in the minibook.
          /// </summary>
          public byte order;
          /// <summary>
          /// Total Quantity that is waiting to be bought.
          /// </summary>
          public ulong TotalQuantityBids;
          /// <summary>
          /// Number of bid orders for this item.
          /// </summary>
          public uint NumberOfBids;
          /// <summary>
          /// The buying price.
          /// </summary>
          public float BestBidPrice;
          /// <summary>
          /// The selling price.
          /// </summary>
          public float BestAskPrice;
          /// <summary>
          /// Number of ask orders for this item.
          /// </summary>
          public uint NumberOfAsks;
          /// <summary>
          /// Total Quantity that is waiting to be sold.
          /// </summary>
          public ulong TotalQuantityAsks;
     }

     //
     // This class contains the information of the requested stock
     //
     [System.Serializable]
     public class StockInfo
     {
          /// <summary>
          /// StockInfo has no explicit instance constructor, so the native check runs only once,
          /// here, on first use of the type.
          /// </summary>
          static StockInfo()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          internal static bool AlwaysTrue()
          {
               return true;
          }

          internal static bool AlwaysFalse()
          {
               return false;
          }

          /// <summary>
          /// The name of the stock.
          /// </summary>
          public string Stock;
          /// <summary>
          /// The full name of the stock.
          /// </summary>
          public string Name;
          /// <summary>
          /// The type of the stock.
          /// </summary>
          public string Type;
          /// <summary>
          /// The source market code of the stock.
          /// </summary>
          public string Market;
          /// <summary>
          /// Not used.
          /// </summary>
          public string Group;

          public string Provider;

          /// <summary>
          /// Indicates if the stock's indications need to be devided per 1000.
          /// </summary>
          public bool DividePerThousand;
     }

     //
     // Contains the real time information about series tick information.
     //
     [System.Serializable]
     public class Tick
     {
          /// <summary>
          /// Tick likewise runs the native check only from its static constructor.
          /// </summary>
          static Tick()
          {
               NativeLoader.EnsureNativeLoaded();
          }

          internal static bool AlwaysTrue()
          {
               return true;
          }

          internal static bool AlwaysFalse()
          {
               return false;
          }

          /// <summary>
          /// The name of the stock.
          /// </summary>
          public string Stock;
          /// <summary>
          /// This is the time of this tick, up to microsecond accuracy.
          /// </summary>
          public System.DateTime Timestamp;

          /// <summary>
          /// Previous order id of the order book. This is so you can see what happened in the book.
          /// </summary>
          /// <remarks>Not available in historic ticks.</remarks>
          public uint PreviousOrderNumber;

          /// <summary>
          /// Current order id of the order book, so you can see what happened in the book.
          /// </summary>
          /// <remarks>Not available in historic ticks.</remarks>
          public uint OrderNumber;
          /// <summary>
          /// The alteration in total volume. If volume decreases there was an order (or order-alteration) done.
          /// </summary>
          public uint TradeVolume;
          /// <summary>
          /// The amount of stocks traded since start of the trading day.
          /// </summary>
          public ulong TotalVolume;
          /// <summary>
          /// The alteration in total financial volume. If volume decreases there was an order (or order-alteration) done.
          /// </summary>
          public float TradeFinancialVolume;

          /// <summary>
          /// The financial amount of stocks traded since start of the trading day.
          /// </summary>
          public float TotalFinancialVolume;
          /// <summary>
          /// The opening price of the stock.
          /// </summary>
          public float Open;
          /// <summary>
          /// The highest price of this stock.
          /// </summary>
          public float High;
          /// <summary>
          /// The lowest price of this stock.
          /// </summary>
          public float Low;
          /// <summary>
          /// The PreviousClose price of the stock.
          /// </summary>
          public float PreviousClose;
          /// <summary>
          /// The laste trading price of the stock.
          /// </summary>
          public float Last;

          public string Status;

          /// <summary>
          /// This tells whether the tick carries the full state or a single change, as described on
          /// TickType.
          /// </summary>
          public TickType Type;
     }

     //
     // Specified the type of tick being sent.
     //
     public enum TickType
     {
          // Each tick contains all the information. High, Low Open Etc.
          FullTick,
          // Each tick contains only one change in the trading day. 
          // So between each tick there is a change in either Totalvolume, Last price, OpenPrice, PreviousClose or TotalFinancialVolume.
          // This is bandwidth efficient.
          HistoryTick,
          // This is deprecated. This will contain only trade ticks with timestamp. This type can be used to create seconds candles but be aware that You'll miss some ticks.
          TimeStamp,
     }

     //
     // This interface should be implemented by real-time providers.
     //
     public interface IProvider
     {
          /// <summary>
          /// Set the dispatcher, to speed up communication between the form and provider.
          /// </summary>
          /// <param name="dispatcher">The dispatcher you got from the form.</param>
          void SetDispatcher(Dispatcher dispatcher);
          /// <summary>
          /// Set the description of the symbol, to speed up communication between the form and provider.
          /// </summary>
          /// <param name="description">The description string.</param>
          void SetDescription(string description);
          /// <summary>
          /// Get the history of the given symbol. (not always implemented)
          /// </summary>
          /// <param name="Stock">Name of the stock.</param>
          /// <param name="From">Start of period.</param>
          /// <param name="To">End of period.</param>
          /// <param name="Size">Bar width or period.</param>
          /// <param name="MaxBars">Limit the output to this amount of bars.</param>
          /// <param name="Adjusted">If True the data will be aligned to current stock value.</param>
          /// <param name="CompleteOnly">If True the last bar will be omitted in the operation.</param>
          /// <param name="After">If True the data will be aligned to current after market stock value.</param>
          /// <returns>The list of bars, if not available, returns Nothing.</returns>
          Bar[] GetHistory(string Stock, System.DateTime From, System.DateTime To, string Size, int MaxBars, bool Adjusted, bool CompleteOnly, bool After);

          /// <summary>
          /// Check if the real time is running.
          /// </summary>
          bool IsRunning
          {
               get;
          }

          /// <summary>
          /// Try to fetch more info about the last error.
          /// </summary>
          string LastErrorMessage
          {
               get;
               set;
          }

          /// <summary>
          /// Try to fetch more info about the default HTTP connection.
          /// </summary>
          System.Net.HttpStatusCode LastStatusCode
          {
               get;
               set;
          }

          /// <summary>
          /// The bool result reports whether the login succeeded. Registration and realtime calls
          /// are expected to follow a successful login.
          /// </summary>
          bool Login(string username, string password, string product, string version);
          bool Logout();
          StockInfo[] Lookup(string Pattern);
          event MinibookDelegate OnMinibook;
          event RealtimeStatusChangeDelegate OnStatusChange;
          event TickDelegate OnTick;
          /// <summary>
          /// The result uses RegisterStatus, so a caller can tell a failure, realtime access and
          /// delayed access apart.
          /// </summary>
          RegisterStatus RegisterMinibook(string Stock);
          RegisterStatus RegisterOrder(string Stock);
          /// <summary>
          /// OnTick, OnMinibook and OnStatusChange deliver data only for symbols registered through
          /// RegisterOrder or RegisterMinibook.
          /// </summary>
          bool StartRealtime();
          RealtimeConnectionStatus Status
          {
               get;
               set;
          }

          void StopRealtime();
          bool UnregisterMinibook(string Symbol);
          bool UnregisterOrder(string Stock);
          /// <summary>
          /// Indicates if the realtime provider provides real time data for the specified stock.
          /// </summary>
          /// <param name="Stock">The stock for which real time data is requested.</param>
          /// <returns>True if the provider provides real time data for the specified stock; false if it doesn't.</returns>
          bool SymbolProvided(string Stock);
          /// <summary>
          /// Indicates if the realtime provider provides data in it's own timezone for the specified stock.
          /// </summary>
          /// <param name="Stock">The stock for which real time data is requested.</param>
          /// <returns>True if the provider provides real time data in it's own timezone for the specified stock; false if it doesn't.</returns>
          bool useTimeZone(string Stock);
          /// <summary>
          /// Indicates if the realtime provider previously saved a caching dataset.
          /// If this is the case, the realtime provider needs to use this instead of the server side for the historic periods in time.
          /// </summary>
          /// <param name="Stock">The stock for which real time data is requested.</param>
          /// <returns>True if the provider saved a cacheset; false if it didn't.</returns>
          bool useCache(string Stock);
          /// <summary>
          /// The name of the provider.
          /// </summary>
          /// <returns>The name of the provider.</returns>
          string Name();
     }

     //
     // This enum signals the status of the realtime connection.
     //
     [System.Flags]
     public enum RealtimeConnectionStatus
     {
          // Realtime data is being updated, everything is fine.
          Online = 0,
          // Realtime data is stuck, connection is lost.
          Offline = 1,
          // You don't have access to the realtime data.
          NotAuthorized = 2,
     }

     //
     // This enum signals the status of the registration.
     //
     [System.Flags]
     public enum RegisterStatus
     {
          // Registration failed.
          Fail = -1,
          // You registered a stock for realtime retrieval.
          Realtime = 1,
          // You registered a stock with a delay of 15 minutes.
          Delay = 2,
     }

     //
     // The events of IProvider.
     //
     public delegate void TickDelegate(Tick tick);
     public delegate void MinibookDelegate(Minibook minibook);
     public delegate void RealtimeStatusChangeDelegate(RealtimeConnectionStatus Status, System.Net.HttpStatusCode HttpStatus, string Message);
}
