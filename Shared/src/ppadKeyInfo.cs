/*
 * Plain record of a key's check bytes, numeric type, usage, mode and version.
 */
using System;

namespace Shared
{
    public class ppadKeyInfo
    {
        public byte[] check;	
        public int type;
        public string usage;
        public Char mode;
        public int version;
    }
}
