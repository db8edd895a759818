using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace TradeRecords
{
    /// <summary>
    /// One local client session of the data center: its name, login id, whether it was opened
    /// while the data center worked offline, its trade and minibook subscriptions and its realtime
    /// stream. Lock the record to change or read its subscriptions and stream.
    /// </summary>
    internal class StoredRecord
    {
        private readonly string name;
        private readonly string code;

        public readonly bool Offline;
        public readonly HashSet<string> Trades = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> Minibooks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public Socket Stream;
        public DateTime LastWrite;

        public StoredRecord(string name, string code, bool offline)
        {
            this.name = name;
            this.code = code;
            this.Offline = offline;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetName()
        {
            return name;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetCode()
        {
            return code;
        }
    }
}
