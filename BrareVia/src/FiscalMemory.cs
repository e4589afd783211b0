/*
 * Splits a raw fiscal-memory image into typed record blocks and converts their fixed-size entries
 * into marshalled structs. The constructor walks the image once and fills Records by type. Callers
 * then ask a block for its entries as a struct type. The static helpers turn string and date
 * fields from those structs into .NET values.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Text;

namespace BrareVia
{
    class FMRecord
    {
        public FMRecordType Type;
        public Int32 Size;
        public Int32 Count;
        public byte[][] RawData;

        protected T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            T result;

            // The array is pinned so its address stays fixed while the struct is marshalled from
            // it; the bytes must cover the struct's marshalled size.
            var gch = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                result = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                gch.Free();
            }
            return result;
        }

        public T[] GetRecordsAs<T>() where T : struct
        {
            List<T> recordContent = new List<T>();

            for (var i = 0; i < Count; i++)
            {
                recordContent.Add(ByteArrayToStructure<T>(RawData[i]));
            }

            return recordContent.ToArray();
        }
    }

    class FiscalMemory
    {
        public Dictionary<FMRecordType, FMRecord> Records = new Dictionary<FMRecordType, FMRecord>();

        public FiscalMemory(byte[] fm)
        {
            // Each block holds a big-endian 4-byte type, size and count, followed by count entries
            // of size bytes. A size of -1 (all FF bytes) ends the walk, and a repeated type
            // overwrites the earlier block.
            for (int i = 0; i < fm.Length;)
            {
                FMRecord record = new FMRecord();

                record.Type = (FMRecordType)((fm[i] << 24) | (fm[i + 1] << 16) | (fm[i + 2] << 8) | (fm[i + 3]));
                i += 4;
                record.Size = (fm[i] << 24) | (fm[i + 1] << 16) | (fm[i + 2] << 8) | (fm[i + 3]);
                i += 4;
                record.Count = (fm[i] << 24) | (fm[i + 1] << 16) | (fm[i + 2] << 8) | (fm[i + 3]);
                i += 4;

                if (record.Size == -1)
                    return;

                var listraw = new List<byte[]>();
                for (int j = 0; j < record.Count; j++)
                {
                    listraw.Add(fm.SubArray(i, record.Size));
                    i += record.Size;
                }
                record.RawData = listraw.ToArray();

                Records[record.Type] = record;
            }
        }

        private static System.Text.Encoding PLEncoding = System.Text.Encoding.GetEncoding(1250);

        /// <summary>
        /// Unlike CashGetString, this decodes up to the first zero byte without trimming.
        /// </summary>
        static public string GetStringElement(byte[] data)
        {
            int ix;
            for (ix = 0; ix < data.Length; ix++)
                if (data[ix] == 0)
                    break;

            return PLEncoding.GetString(data, 0, ix);
        }

        static public DateTime GetDateElement(FMDateTime date)
        {
            // A zero year marks an unset date and maps to DateTime.MinValue; out-of-range values
            // in the other fields make the DateTime constructor throw.
            if (date.date.YYYY == 0)
                return DateTime.MinValue;

            return new DateTime(date.date.YYYY,
            date.date.MM,
            date.date.DD,
            date.time.HH,
            date.time.MM,
            date.time.SS
            );
        }
    }
}
