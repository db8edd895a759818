using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace RecordCache
{
    internal class RecordRegistry
    {
        public static object StoreLock;
        public static object Records;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RecordRegistry ()
        {
            NativeLoader.EnsureNativeLoaded();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static RecordRegistry ()
        {
            NativeLoader.EnsureNativeLoaded();
            StoreLock = new ReaderWriterLock();
            Records = new List<TradeRecords.StoredRecord>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static TradeRecords.StoredRecord FindByName (string  name )
        {
            RecordRegistry.NameMatcher matcher = new RecordRegistry.NameMatcher();
            matcher.Expected = name;
            AcquireReadLock (StoreLock, 10000);
            try {
                Func<TradeRecords.StoredRecord, bool>  predicate = new Func<TradeRecords.StoredRecord, bool>(matcher.Matches);
                return System.Linq.Enumerable.FirstOrDefault<TradeRecords.StoredRecord>(System.Linq.Enumerable.Where<TradeRecords.StoredRecord>((IEnumerable<TradeRecords.StoredRecord>)Records, predicate));
            } finally {
                ReleaseReadLock (StoreLock);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static TradeRecords.StoredRecord FindByCode (string  code )
        {
            RecordRegistry.CodeMatcher matcher = new RecordRegistry.CodeMatcher();
            matcher.Expected = code;
            if (System.Linq.Enumerable.Contains<char>((IEnumerable<char>)matcher.Expected, ',')) {
                matcher.Expected = RemoveFromIndex(matcher.Expected, IndexOfChar(matcher.Expected, ','));
            }

            AcquireReadLock (StoreLock, 10000);
            try {
                Func<TradeRecords.StoredRecord, bool>  predicate = new Func<TradeRecords.StoredRecord, bool>(matcher.Matches);
                return System.Linq.Enumerable.FirstOrDefault<TradeRecords.StoredRecord>(System.Linq.Enumerable.Where<TradeRecords.StoredRecord>((IEnumerable<TradeRecords.StoredRecord>)Records, predicate));
            } finally {
                ReleaseReadLock (StoreLock);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AcquireReadLock (object  lockObject, int  timeout )
        {
            ((System.Threading.ReaderWriterLock)lockObject).AcquireReaderLock(timeout);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ReleaseReadLock (object  lockObject )
        {
            ((System.Threading.ReaderWriterLock)lockObject).ReleaseReaderLock();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int IndexOfChar (object  text, char  value )
        {
            return ((string)text).IndexOf(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object RemoveFromIndex (object  text, int  startIndex )
        {
            return ((string)text).Remove(startIndex);
        }
        private sealed class NameMatcher
        {
            public object Expected;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public NameMatcher ()
            {
                NativeLoader.EnsureNativeLoaded();
            }

            static NameMatcher ()
            {
                NativeLoader.EnsureNativeLoaded();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool Matches (TradeRecords.StoredRecord  record )
            {
                return EqualsText(GetName(record), Expected);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetName (object  record )
            {
                return ((TradeRecords.StoredRecord)record).GetName();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool EqualsText (object  left, object  right )
            {
                return (string)left == (string)right;
            }
        }
        private sealed class CodeMatcher
        {
            public object Expected;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CodeMatcher ()
            {
                NativeLoader.EnsureNativeLoaded();
            }

            static CodeMatcher ()
            {
                NativeLoader.EnsureNativeLoaded();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool Matches (TradeRecords.StoredRecord  record )
            {
                return EqualsText(GetCode(record), Expected);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCode (object  record )
            {
                return ((TradeRecords.StoredRecord)record).GetCode();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool EqualsText (object  left, object  right )
            {
                return (string)left == (string)right;
            }
        }
    }
}
