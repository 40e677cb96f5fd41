/*
 * Pairs one DataSection header with its LogDataPacket records, keyed by integer.
 */
using System.Collections.Generic;

namespace WR3PR
{
    internal class DL_List
    {
        public DataSection DL_DataSection { get; set; }
        public Dictionary<int, LogDataPacket> DataList { get; set; }
    }
}
