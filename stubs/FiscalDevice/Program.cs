// Stand-in for the fiscal cash register, a device this machine lacks. It listens on 127.0.0.1
// (port 3999, or the first argument) and answers the frames that Shared's Fiscal writes in its
// New (Sybedor_WithSize) layout, from a memory that Register.cs fills by playing a sales script
// (sales.txt beside it, or the second argument). Commands: 0x4A status, 0x5A identity, 0xFF
// counters, 0x7C document range, 0x7D documents, 0x7E logos, schedule and keys, 0x74 fiscal memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Shared;

namespace FiscalDevice
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3999;
            string script = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sales.txt");
            var register = new Register(File.ReadAllLines(script, Encoding.UTF8));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Register " + register.ID + " listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(register).Serve(client)) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One connection: frames in, answers out, and the document being read.</summary>
    class Session
    {
        const int ERROR_NONE = -100001, ERROR_END = -100003;
        readonly Register register;
        Document document;
        int line, record;

        public Session(Register register)
        {
            this.register = register;
        }

        public void Serve(TcpClient client)
        {
            using (client)
            using (var io = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        int b;
                        while ((b = io.ReadByte()) != 0x01)
                            if (b < 0)
                                return;
                        var frame = new List<byte>();
                        int length = Number(io, frame) - 42;
                        frame.Add(Read(io));
                        int seq = frame[frame.Count - 1];
                        int cmd = Number(io, frame);
                        var payload = new byte[length];
                        for (int i = 0; i < length; i++)
                            frame.Add(payload[i] = Read(io));
                        frame.Add(Read(io));
                        int sum = Number(io, null);
                        Read(io);
                        if (frame[frame.Count - 1] != 0x05 || sum != frame.Sum(x => x))
                        {
                            io.WriteByte(0x15);
                            continue;
                        }
                        string answer = Answer(cmd, Register.CP1250.GetString(payload).Split('\t'));
                        byte[] reply = Frame(seq, cmd, Register.CP1250.GetBytes(answer));
                        io.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte Read(Stream io)
        {
            int b = io.ReadByte();
            if (b < 0)
                throw new IOException("Connection closed");
            return (byte)b;
        }

        /// <summary>Four bytes of 0x30 plus a nibble each, high nibble first.</summary>
        static int Number(Stream io, List<byte> frame)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                byte b = Read(io);
                frame?.Add(b);
                value = (value << 4) | (b - 0x30);
            }
            return value;
        }

        static void Digits(List<byte> to, int value)
        {
            for (int shift = 12; shift >= 0; shift -= 4)
                to.Add((byte)(((value >> shift) & 0xF) + 0x30));
        }

        static byte[] Frame(int seq, int cmd, byte[] payload)
        {
            var body = new List<byte>();
            Digits(body, payload.Length + 0x33);
            body.Add((byte)seq);
            Digits(body, cmd);
            body.AddRange(payload);
            body.Add(0x04);
            body.AddRange(new byte[8]);
            body.Add(0x05);
            int sum = body.Sum(x => x);
            var frame = new List<byte> { 0x01 };
            frame.AddRange(body);
            Digits(frame, sum);
            frame.Add(0x03);
            return frame.ToArray();
        }

        static string Reply(params object[] fields)
        {
            return string.Join("\t", fields) + "\t";
        }

        string Answer(int cmd, string[] p)
        {
            var docs = register.Documents;
            switch (cmd)
            {
                case 0x4A:
                    return Reply(0);
                case 0x5A:
                    return Reply(0, "FD-1", "1.00", register.NIP, register.UniqueNumber, register.RegistrationNumber, register.Currency, register.ID);
                case 0xFF:
                    int counter;
                    return register.Counters.TryGetValue(p[0], out counter) ? Reply(0, counter) : Reply(ERROR_NONE);
                case 0x7C:
                    return Reply(0, 1, register.ID, docs.First().Number, docs.Last().Number);
                case 0x7D:
                    return Document(int.Parse(p[0]), p);
                case 0x7E:
                    return Info(int.Parse(p[0]), p);
                case 0x74:
                    int address = Convert.ToInt32(p[1], 16), size = int.Parse(p[2]);
                    var bytes = new byte[size];
                    for (int i = 0; i < size; i++)
                    {
                        byte b;
                        bytes[i] = register.FiscalMemory.TryGetValue(address + i, out b) ? b : (byte)0xFF;
                    }
                    return Reply(0, Utils.HexToString(bytes));
                default:
                    return Reply(-1);
            }
        }

        string Document(int sub, string[] p)
        {
            if (sub == 0)
            {
                int number = int.Parse(p[1]);
                document = register.Documents.FirstOrDefault(d => d.Number == number);
                line = record = 0;
                if (document == null)
                    return Reply(ERROR_NONE);
                return Reply(0, document.Number, document.Number, document.Date.ToString("dd-MM-yy HH:mm:ss"), document.Type, document.ZNumber);
            }
            if (document == null)
                return Reply(ERROR_NONE);
            if (sub == 1)
                return line < document.Lines.Count ? Reply(0, document.Lines[line++]) : Reply(ERROR_END);
            if (sub == 2)
                return record < document.Records.Count ? Reply(0, Convert.ToBase64String(document.Records[record++])) : Reply(ERROR_END);
            return Reply(-1);
        }

        /// <summary>The synthetic information documents: schedule, numbers, logos and keys.</summary>
        string Info(int sub, string[] p)
        {
            switch (sub)
            {
                case 1: return Reply(0, "24", "1", "CPD");
                case 2: return Reply(0, register.RegistrationNumber);
                case 3: return Reply(0, register.UniqueNumber + ".001");
                case 4: return Reply(0, register.Logos.Keys.DefaultIfEmpty(1).Min(), 1);
                case 5:
                case 6:
                    byte[] data = null;
                    if (sub == 6)
                        data = p[1] == "0" ? register.PublicKey : register.PublicKeyTLS;
                    else if (p[1] == "0")
                        register.Logos.TryGetValue(int.Parse(p[2]), out data);
                    if (data == null)
                        return Reply(ERROR_NONE);
                    int offset = int.Parse(p[3]), length = Math.Min(int.Parse(p[4]), data.Length - offset);
                    return Reply(0, data.Length, Utils.HexToString(data, offset, length));
                default:
                    return Reply(ERROR_NONE);
            }
        }
    }
}
