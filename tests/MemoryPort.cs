using System;
using System.Collections.Generic;
using System.Linq;
using Shared;

namespace Tests
{
    /// <summary>A port in memory: each write is kept and answered at once by the given reply; a
    /// null reply leaves the write unanswered.</summary>
    class MemoryPort : SafeSerialPort
    {
        public readonly List<byte[]> Written = new List<byte[]>();
        readonly Func<byte[], byte[]> reply;

        public MemoryPort(Func<byte[], byte[]> reply) : base("memory") { this.reply = reply; }
        public override void Open() { }
        public override void Close() { }

        protected override void _Write(byte[] buffer, int offset, int count)
        {
            byte[] data = buffer.Skip(offset).Take(count).ToArray();
            Written.Add(data);
            byte[] answer = reply(data);
            if (answer == null)
                return;
            lock (rxBuf)
            {
                Array.Copy(answer, 0, rxBuf, rxLen, answer.Length);
                rxLen += answer.Length;
            }
            NotifyDataReceived();
        }
    }
}
