// Part of the fiscal register stand-in (see Program.cs): the register's memory, filled by playing
// the sales script. Each document keeps its printout, its binary records and its signature; the
// fiscal memory keeps the FM* records at their FMRecordType addresses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using BrareVia;
using Shared;
using CR = BrareVia.CashRegister;

namespace FiscalDevice
{
    class Document
    {
        public int Number;
        public DateTime Date;
        public int Type;
        public int ZNumber;
        public List<string> Lines = new List<string>();
        public List<byte[]> Records = new List<byte[]>();
    }

    class Register
    {
        public static readonly Encoding CP1250 = Encoding.GetEncoding(1250);

        public string ID, UniqueNumber, NIP, Currency, RegistrationNumber;
        public List<Document> Documents = new List<Document>();
        public Dictionary<int, byte[]> Logos = new Dictionary<int, byte[]>();
        public byte[] PublicKey, PublicKeyTLS;
        /// <summary>Fiscal memory by address; what is not here reads as 0xFF.</summary>
        public Dictionary<int, byte> FiscalMemory = new Dictionary<int, byte>();
        public Dictionary<string, int> Counters = new Dictionary<string, int>();

        readonly RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
        string[] header = new string[0];
        string[] headerFields;
        ushort[] rates;
        int ratesChanges = 0, lastRatesChangeZ = -1;
        int z = 0;
        DateTime firstDate;
        Dictionary<FMRecordType, int> fmCount = new Dictionary<FMRecordType, int>();

        // The day's totals, which the next daily report adds up.
        long[] gross = new long[7];
        int receipts, voids, nonFiscal;
        long voidValue;
        DateTime? dayStart, dayEnd;

        // The receipt being played.
        Document receipt;
        string buyer;
        long receiptTotal;
        long[] receiptGross;

        public Register(string[] script)
        {
            PublicKey = Certificate(key);
            PublicKeyTLS = Certificate(new RSACryptoServiceProvider(1024));
            foreach (var raw in script)
            {
                if (raw.Trim().Length == 0 || raw.StartsWith("#"))
                    continue;
                var f = raw.Split('|');
                switch (f[0])
                {
                    case "register": Identity(f); break;
                    case "header": Header(f); break;
                    case "rates": Rates(Date(f[1]), f.Skip(2).Select(ushort.Parse).ToArray()); break;
                    case "logo": Logos[int.Parse(f[1])] = Logo(); break;
                    case "receipt": Receipt(Date(f[1]), f.Length > 2 ? f[2] : null); break;
                    case "item": Item(f[1], decimal.Parse(f[2], CultureInfo.InvariantCulture), decimal.Parse(f[3], CultureInfo.InvariantCulture), f[4][0],
                        f.Length > 5 ? decimal.Parse(f[5], CultureInfo.InvariantCulture) : 0); break;
                    case "pay": Close(false, f[1]); break;
                    case "void": Close(true, Currency); break;
                    case "nonfiscal": NonFiscal(Date(f[1]), f[2]); break;
                    case "event": Event(Date(f[1]), (CR.tagSubClassEvent)Enum.Parse(typeof(CR.tagSubClassEvent), f[2])); break;
                    case "z": ZReport(Date(f[1])); break;
                    default: throw new FormatException("Unknown script line: " + raw);
                }
            }
            Counters["EJNumber"] = 1;
            Counters["nZreport"] = z;
            Counters["nReset"] = 0;
            Counters["nEvents"] = Count(FMRecordType.Event);
            Counters["nFiscRec"] = Count(FMRecordType.Receipt);
            Counters["nPublicKeys"] = Count(FMRecordType.PublicKey);
            Counters["nPublicTlsKeys"] = Count(FMRecordType.PublicKeyTLS);
            Counters["nHeaderChanges"] = Count(FMRecordType.HeaderChange);
        }

        static DateTime Date(string text)
        {
            return text == null ? DateTime.MinValue : DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        int Count(FMRecordType area)
        {
            int n;
            return fmCount.TryGetValue(area, out n) ? n : 0;
        }

        void Identity(string[] f)
        {
            ID = f[1]; UniqueNumber = f[2]; NIP = f[3]; Currency = f[4]; RegistrationNumber = f[5];
        }

        /// <summary>The first script line with a date starts the register's fiscal life.</summary>
        void Start(DateTime date)
        {
            if (firstDate != DateTime.MinValue)
                return;
            firstDate = date;
            var d = FMDate(date);
            var unique = Blank<FMUniqueNumber>(); unique.Number = Bytes(UniqueNumber, 13); unique.Date = d;
            Write(FMRecordType.UniqueNumber, 24, unique);
            var fiscalize = Blank<FMFiscalize>();
            fiscalize.Date = d; fiscalize.SendFrequency = 24; fiscalize.CommandCheckFrequency = 1;
            fiscalize.ShipmentType = Bytes("CPD", 33); fiscalize.OwnershipType = 1; fiscalize.WayOfUsage = 1;
            fiscalize.TaxOfficeID = Bytes("1435", 11); fiscalize.ServiceManName = Bytes("JAN SERWISANT", 41);
            fiscalize.ServiceManID = Bytes("S-0001", 31); fiscalize.ServiceManServiceNIP = Bytes("5260250274", 11);
            Write(FMRecordType.Fiscalize, 152, fiscalize);
            var confirm = Blank<FMFiscalizeConfirm>(); confirm.Date = d;
            Write(FMRecordType.FiscalizeConfirmation, 16, confirm);
            var register = Blank<FMRegister>(); register.Date = d; register.Type = Bytes(RegistrationNumber, 14);
            Write(FMRecordType.Register, 24, register);
            var number = Blank<FMFiscalNumber>(); number.Date = d; number.Number = Bytes(ID, 13);
            Write(FMRecordType.FiscalNumber, 24, number);
            var tax = Blank<FMTaxNumber>(); tax.Date = d; tax.TaxNumber = Bytes(NIP, 10); tax.Label = Bytes("NIP", 16);
            Write(FMRecordType.TAXNumber, 40, tax);
            var currency = Blank<FMCurrencyChange>(); currency.Date = d; currency.Currency = Bytes(Currency, 3); currency.ZReportNumber = 1;
            Write(FMRecordType.Currency, 16, currency);
            var firmware = Blank<FMFirmwareChange>(); firmware.Date = d; firmware.Verrsion = Bytes("FD-1 1.00", 20);
            firmware.SHA1 = new SHA1Managed().ComputeHash(Encoding.ASCII.GetBytes("FD-1 1.00"));
            Write(FMRecordType.FirmwareChange, 56, firmware);
            Write(FMRecordType.PLUDBSize, 16, new byte[16]);
            var open = Blank<FMEJOpen>(); open.Date = d; open.LogoCountNmber = 1;
            Write(FMRecordType.EJOpen, 24, open);
            var service = Blank<FMServiceNIP>(); service.Date = d; service.Number = Bytes("5260250274", 10); service.NumZReportsAfterItIsValid = 1;
            Write(FMRecordType.ServiceNIP, 48, service);
            foreach (var pair in new[] { Tuple.Create(FMRecordType.PublicKey, PublicKey, (byte)1), Tuple.Create(FMRecordType.PublicKeyTLS, PublicKeyTLS, (byte)0) })
            {
                var pk = Blank<FMPublicKey>(); pk.Date = d; pk.KeyLength = (ushort)pair.Item2.Length; pk.KeyType = pair.Item3;
                Array.Copy(pair.Item2, pk.Key, pair.Item2.Length);
                Write(pair.Item1, 2064, pk);
            }
        }

        void Header(string[] f)
        {
            headerFields = f;
            string address = f[2] + " " + f[3] + (f[4].Length > 0 ? "/" + f[4] : "");
            header = new[] { f[1], address, f[5], f[6] + " " + f[7] }.Select(s => Formatter.CenterString(s)).ToArray();
        }

        void WriteHeader(DateTime date)
        {
            var f = headerFields;
            var h = Blank<FMHeaderChange>();
            h.Date = FMDate(date); h.NumZReport = (ushort)(z + 1);
            h.TaxPayerName1 = Bytes(f[1], 42); h.Street = Bytes(f[2], 70); h.House = Bytes(f[3], 15); h.Apartment = Bytes(f[4], 15);
            h.Town = Bytes(f[5], 42); h.PostalCode = Bytes(f[6], 6); h.PostalOffice = Bytes(f[7], 42);
            Write(FMRecordType.HeaderChange, 456, h);
        }

        void Rates(DateTime date, ushort[] values)
        {
            bool first = rates == null;
            Start(date);
            if (first)
                WriteHeader(date);
            rates = values;
            ratesChanges++;
            var vat = Blank<FMVatChange>();
            vat.Vat = values; vat.DateFistFiscalDocument = FMDate(date); vat.NumZReport = (ushort)(z + 1); vat.DecimalPoint = 2;
            Write(FMRecordType.VATRate, 32, vat);
            if (first)
                return;
            lastRatesChangeZ = z;
            var doc = NewDocument(date, 8);
            doc.Lines.Add(Formatter.CenterString("ZMIANA STAWEK PTU"));
            doc.Lines.Add(Formatter.separator);
            for (int i = 0; i < 7; i++)
                doc.Lines.Add(Formatter.BuildTax("", i, values[i], true));
            var record = Blank<CR.tagRCMDEventChangeVAT>();
            record.valVat = values;
            // Fiscal memory keeps the rates in their own area, which the event is read from there.
            Event(doc, CR.tagSubClassEvent.CHANGE_VAT_RATES, record, false);
        }

        Document NewDocument(DateTime date, int type)
        {
            Start(date);
            var doc = new Document { Number = Documents.Count + 1, Date = date, Type = type, ZNumber = z + 1 };
            foreach (var logo in Logos.Keys.Take(1))
                doc.Lines.Add(" GRAFIKA: " + logo);
            doc.Lines.AddRange(header);
            doc.Lines.Add(Formatter.CenterString("NIP: " + NIP));
            doc.Lines.Add(Formatter.BuildSplitString("", doc.Number.ToString("D7")));
            Documents.Add(doc);
            if (dayStart == null)
                dayStart = date;
            dayEnd = date;
            return doc;
        }

        CR.tagRCMDopen Open(Document doc)
        {
            var open = Blank<CR.tagRCMDopen>();
            open.type = CR.tagRClass.DOC_OPEN;
            open.date_time = DTime(doc.Date);
            open.EJNumber = 1;
            open.nZreport = (ushort)doc.ZNumber;
            open.valVat = rates;
            open.nBon = (uint)doc.Number;
            return open;
        }

        void Receipt(DateTime date, string nip)
        {
            receipt = NewDocument(date, 1);
            receipt.Lines.Add(Formatter.CenterString("P A R A G O N   F I S K A L N Y"));
            receipt.Lines.Add(Formatter.separator);
            receipt.Records.Add(Record(Open(receipt)));
            buyer = nip;
            receiptTotal = 0;
            receiptGross = new long[7];
        }

        /// <summary>A discount is taken off the line's value, which the sale record then carries.</summary>
        void Item(string name, decimal quantity, decimal price, char group, decimal discount)
        {
            long total = (long)Math.Round(quantity * price * 100);
            string right = quantity.ToString("0.000", CultureInfo.InvariantCulture) + " x " + price.ToString("0.00", CultureInfo.InvariantCulture)
                + " " + Money(total) + " " + group;
            receipt.Lines.Add(Formatter.BuildSplitString(name, right));
            var sell = Blank<CR.tagRCMDsell>();
            sell.type = CR.tagRClass.PLUSELL;
            if (discount != 0)
            {
                sell.sIncDec = -(long)Math.Round(discount * 100);
                sell.nIncDec = 1;
                total += sell.sIncDec;
                receipt.Lines.Add(Formatter.BuildSplitString("RABAT", "-" + Money(-sell.sIncDec)));
            }
            sell.vat = (byte)(group - 'A' + 1);
            sell.suma = total;
            sell.qty = (int)(quantity * 1000);
            sell.vatPerc = rates[group - 'A'];
            var record = Record(sell);
            Text<CR.tagRCMDsell>(record, "name", name);
            receipt.Records.Add(record);
            receiptTotal += total;
            receiptGross[group - 'A'] += total;
        }

        void Close(bool cancelled, string currency)
        {
            var doc = receipt;
            doc.Lines.Add(Formatter.separator);
            if (cancelled)
            {
                doc.Lines.Add(" TRANSAKCJA ANULOWANA");
                doc.Lines.Add(Formatter.CenterString("*  A N U L O W A N Y  *"));
                doc.Type = 6;
                var allVoid = Blank<CR.tagRCMDallvoid>();
                allVoid.type = CR.tagRClass.ALL_VOID;
                allVoid.sTL = receiptTotal;
                doc.Records.Add(Record(allVoid));
                voids++;
                voidValue += receiptTotal;
            }
            else
            {
                long taxTotal = 0;
                for (int i = 0; i < 7; i++)
                {
                    if (receiptGross[i] == 0)
                        continue;
                    long tax = Tax(receiptGross[i], rates[i]);
                    taxTotal += tax;
                    doc.Lines.Add(Formatter.BuildSplitString("SP.OP." + "ABCDEFG"[i], Money(receiptGross[i])));
                    doc.Lines.Add(Formatter.BuildSplitString("PTU " + "ABCDEFG"[i] + " " + Formatter.GetValue(rates[i]) + "%", Money(tax)));
                }
                doc.Lines.Add(Formatter.BuildSplitString("SUMA PTU", Money(taxTotal)));
                doc.Lines.Add(Formatter.separator);
                doc.Lines.Add(Formatter.BuildSplitString(" S U M A   " + currency, Money(receiptTotal)));
                if (buyer != null)
                {
                    doc.Lines.Add(Formatter.BuildSplitString("NIP NABYWCY:", buyer));
                    var client = Blank<CR.tagRCMDclient>();
                    client.type = CR.tagRClass.CLIENT_REC;
                    var record = Record(client);
                    Text<CR.tagRCMDclient>(record, "nip", buyer);
                    doc.Records.Add(record);
                }
                var begpay = Blank<CR.tagRCMDtotal>();
                begpay.type = CR.tagRClass.BEGPAY;
                begpay.sSTL = receiptTotal;
                doc.Records.Add(Record(begpay));
                var pay = Blank<CR.tagRCMDpay>();
                pay.type = CR.tagRClass.PAYMENT;
                pay.sInput = receiptTotal;
                var payRecord = Record(pay);
                Text<CR.tagRCMDpay>(payRecord, "local_currency", currency);
                doc.Records.Add(payRecord);
                receipts++;
                for (int i = 0; i < 7; i++)
                    gross[i] += receiptGross[i];
            }
            doc.Lines.Add(Formatter.separator);
            int saleNumber = Documents.Count(d => (d.Type == 1 || d.Type == 6) && d.ZNumber == doc.ZNumber);
            doc.Lines.Add(saleNumber.ToString("D5") + "/" + doc.ZNumber.ToString("D4") + " #001 KASJER " + doc.Date.ToString("dd-MM-yyyy HH:mm"));
            byte[] signature = Sign(doc);

            var fm = Blank<FMReceipt>();
            fm.Total = (ulong)receiptTotal; fm.ReceiptNumber = (uint)doc.Number; fm.NumZReport = (ushort)z;
            fm.Cancelled = (byte)(cancelled ? 1 : 0);
            Array.Copy(signature, fm.Signature, 20);
            Write(FMRecordType.Receipt, 40, fm);
            receipt = null;
        }

        void NonFiscal(DateTime date, string text)
        {
            var doc = NewDocument(date, 4);
            doc.Lines.Add("# N I E F I S K A L N Y #");
            doc.Lines.Add(text);
            doc.Lines.Add("# N I E F I S K A L N Y #");
            doc.Lines.Add(Formatter.BuildSplitString("#001 KASJER", date.ToString("dd-MM-yyyy HH:mm")));
            doc.Records.Add(Record(Open(doc)));
            Sign(doc);
            nonFiscal++;
        }

        void Event(DateTime date, CR.tagSubClassEvent type)
        {
            var doc = NewDocument(date, 8);
            doc.Lines.Add(Formatter.CenterString("ZDARZENIE"));
            doc.Lines.Add(Formatter.BuildSplitString("TYP", type.ToString()));
            Event(doc, type, Blank<CR.tagRCMDEvent>(), true);
        }

        /// <summary>
        /// Ends an event document with its EVENT_REC record, and keeps the event in fiscal memory's
        /// event area where fiscalMemory is set.
        /// </summary>
        void Event<T>(Document doc, CR.tagSubClassEvent type, T record, bool fiscalMemory) where T : struct
        {
            object boxed = record;
            typeof(T).GetField("type").SetValue(boxed, CR.tagRClass.EVENT_REC);
            typeof(T).GetField("eventType").SetValue(boxed, type);
            typeof(T).GetField("nZrep").SetValue(boxed, (ushort)doc.ZNumber);
            typeof(T).GetField("datetime").SetValue(boxed, DTime(doc.Date));
            byte[] bytes = Record((T)boxed);
            doc.Records.Add(bytes);
            doc.Lines.Add(Formatter.BuildSplitString("#001 KASJER", doc.Date.ToString("dd-MM-yyyy HH:mm")));
            Sign(doc);
            if (!fiscalMemory)
                return;

            var fm = Blank<FMEvent>();
            fm.Date = FMDate(doc.Date); fm.NumZReports = (ushort)doc.ZNumber; fm.Type = (byte)type;
            Array.Copy(bytes, 16, fm.Data, 0, Math.Min(128, bytes.Length - 16));
            Write(FMRecordType.Event, 144, fm);
        }

        void ZReport(DateTime date)
        {
            var doc = NewDocument(date, 5);
            z++;
            doc.ZNumber = z;
            var l = doc.Lines;
            l.Add("      RAPORT FISKALNY");
            l.Add("               DOBOWY");
            l.Add(Formatter.separator);
            l.Add(Formatter.BuildSplitString("NUMER RAPORTU", z.ToString("D4")));
            l.Add(Formatter.BuildSplitString("ROZPOCZĘCIE SPRZEDAŻY:", dayStart.Value.ToString("dd-MM-yyyy HH:mm")));
            l.Add(Formatter.BuildSplitString("ZAKOŃCZENIE SPRZEDAŻY:", dayEnd.Value.ToString("dd-MM-yyyy HH:mm")));
            l.Add(Formatter.separator);
            if (lastRatesChangeZ == z - 1)
                l.Add(Formatter.CenterString("ZMIANA STAWEK PTU"));
            for (int i = 0; i < 7; i++)
                if (rates[i] != 10000)
                    l.Add(Formatter.BuildTax("", i, rates[i], true));
            l.Add(Formatter.separator);
            var taxes = new long[7];
            long taxTotal = 0, due = 0;
            for (int i = 0; i < 7; i++)
            {
                if (rates[i] >= 10000 && rates[i] != 20000)
                    continue;
                taxes[i] = rates[i] == 20000 ? 0 : Tax(gross[i], rates[i]);
                l.Add(Formatter.BuildTax(rates[i] == 20000 ? "SPRZEDAŻ ZWOLNIONA" : "SPRZEDAŻ OPOD.", i, (ulong)(gross[i] - taxes[i])));
                if (rates[i] < 10000)
                    due += gross[i];
            }
            for (int i = 0; i < 7; i++)
            {
                if (rates[i] < 10000)
                {
                    l.Add(Formatter.BuildTax("KWOTA", i, (ulong)taxes[i]));
                    taxTotal += taxes[i];
                }
            }
            l.Add(Formatter.separator);
            l.Add(Formatter.BuildValue("ŁĄCZNA KWOTA PTU", (ulong)taxTotal));
            l.Add(Formatter.BuildValue("ŁĄCZNA NALEŻNOŚĆ", (ulong)due));
            l.Add(Formatter.separator);
            l.Add(Formatter.BuildSplitString("WALUTA EWIDENCYJNA", Currency));
            l.Add(Formatter.separator);
            l.Add("                ZDARZENIA");
            l.Add(Formatter.BuildSplitString("SYTUACJE AWARYJNE", "0"));
            l.Add(Formatter.BuildSplitString("PARAGONY", receipts.ToString()));
            l.Add(Formatter.BuildSplitString("PARAGONY ANULOWANE", voids.ToString()));
            l.Add(Formatter.BuildValue("WARTOŚĆ PARAGONÓW ANULOWANYCH", (ulong)voidValue));
            l.Add(Formatter.BuildSplitString("DOKUMENTY NIEFISKALNE", nonFiscal.ToString()));
            l.Add(Formatter.separator);
            l.Add(Formatter.BuildSplitString("#001", date.ToString("dd-MM-yyyy HH:mm")));
            doc.Records.Add(Record(Open(doc)));
            var report = Blank<CR.tagRCMDreport>();
            report.type = CR.tagRClass.REPORT_DATA;
            doc.Records.Add(Record(report));
            byte[] signature = Sign(doc);

            var fm = Blank<FMZReport>();
            fm.ReportNumber = (ushort)z; fm.VATChanges = (byte)ratesChanges; fm.NumHeaderChanges = 1; fm.NumCurrencyChange = 1;
            fm.Date = FMDate(date); fm.NumLastGlobalDocument = (uint)doc.Number; fm.NumVoidReceipts = (uint)voids;
            fm.ValueVoidReceipts = (ulong)voidValue; fm.NumFiscalSaleReceipts = (ushort)receipts; fm.NumNonFiscalDocuments = (ushort)nonFiscal;
            fm.DateFistFiscalDocument = FMDate(dayStart.Value); fm.DateLastFiscalDocument = FMDate(dayEnd.Value);
            for (int i = 0; i < 7; i++)
            {
                fm.ValueGrossSalesByTAXGroup[i] = (ulong)gross[i];
                fm.ValueTAXTotalByTAXGroup[i] = (ulong)taxes[i];
            }
            Write(FMRecordType.ZReport, 760, fm);
            Write(FMRecordType.ZHash, 24, new SHA1Managed().ComputeHash(CP1250.GetBytes(string.Join("\n", doc.Lines))));
            var zsignature = Blank<FMZSignature>();
            Array.Copy(signature, zsignature.Signature, signature.Length);
            Write(FMRecordType.ZSignature, 264, zsignature);

            gross = new long[7];
            receipts = voids = nonFiscal = 0;
            voidValue = 0;
            dayStart = dayEnd = null;
        }

        static long Tax(long gross, int rate)
        {
            return rate >= 10000 ? 0 : (long)Math.Round(gross * (decimal)rate / (10000 + rate), MidpointRounding.AwayFromZero);
        }

        static string Money(long value)
        {
            return Formatter.GetValue((ulong)value);
        }

        /// <summary>
        /// Signs the SHA-256 of the printout's lines, each followed by "\n", in code page 1250, adds the
        /// SIGNATURE record and ends the printout with the line of the signature's first bytes.
        /// </summary>
        byte[] Sign(Document doc)
        {
            var text = new StringBuilder();
            foreach (var line in doc.Lines)
            {
                if (line.Length > 0 && line[0] == '#' && line[line.Length - 1] == '#')
                    break;
                text.Append(line + "\n");
            }
            byte[] data = CP1250.GetBytes(text.ToString());
            byte[] signature = key.SignData(data, "SHA256");
            var record = Blank<CR.tagRCMDSignature>();
            record.type = CR.tagRClass.SIGNATURE;
            record.keyIndex = 1;
            Array.Copy(signature, record.signature, 128);
            Array.Copy(new SHA256Managed().ComputeHash(data), record.sha256, 16);
            doc.Records.Add(Record(record));
            doc.Lines.Add("#" + Utils.HexToString(signature, 0, 20) + "#");
            return signature;
        }

        /// <summary>A self-signed DER certificate of the key, as the register keeps it.</summary>
        static byte[] Certificate(RSA rsa)
        {
            var builder = new Mono.Security.X509.X509CertificateBuilder(3);
            builder.SerialNumber = new byte[] { 1 };
            builder.IssuerName = builder.SubjectName = "CN=Kasa";
            builder.NotBefore = DateTime.Now.AddDays(-1);
            builder.NotAfter = DateTime.Now.AddYears(10);
            builder.SubjectPublicKey = rsa;
            builder.Hash = "SHA256";
            return builder.Sign(rsa);
        }

        /// <summary>A small picture as a BMP file: a frame with a cross.</summary>
        static byte[] Logo()
        {
            using (var bitmap = new Bitmap(64, 32))
            using (var g = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 0, 0, 63, 31);
                g.DrawLine(Pens.Black, 0, 0, 63, 31);
                g.DrawLine(Pens.Black, 0, 31, 63, 0);
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        void Write<T>(FMRecordType area, int size, T record) where T : struct
        {
            Write(area, size, Record(record, size));
        }

        void Write(FMRecordType area, int size, byte[] bytes)
        {
            int n = Count(area);
            int address = (int)area + n * size;
            for (int i = 0; i < size; i++)
                FiscalMemory[address + i] = i < bytes.Length ? bytes[i] : (byte)0;
            fmCount[area] = n + 1;
        }

        static FMDateTime FMDate(DateTime d)
        {
            var t = new FMDateTime();
            t.date.YYYY = (ushort)d.Year; t.date.MM = (byte)d.Month; t.date.DD = (byte)d.Day;
            t.time.HH = (byte)d.Hour; t.time.MM = (byte)d.Minute; t.time.SS = (byte)d.Second;
            return t;
        }

        static CR.DTime DTime(DateTime d)
        {
            var t = new CR.DTime();
            t.date.YYYY = (ushort)d.Year; t.date.MM = (byte)d.Month; t.date.DD = (byte)d.Day;
            t.time.hh = (byte)d.Hour; t.time.mm = (byte)d.Minute; t.time.ss = (byte)d.Second;
            return t;
        }

        static byte[] Bytes(string text, int size)
        {
            var bytes = new byte[size];
            var b = CP1250.GetBytes(text);
            Array.Copy(b, bytes, Math.Min(size, b.Length));
            return bytes;
        }

        /// <summary>A record of T with every fixed-size array in place, all zero.</summary>
        static T Blank<T>() where T : struct
        {
            return (T)Blank(typeof(T));
        }

        static object Blank(Type type)
        {
            object value = Activator.CreateInstance(type);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var marshal = field.GetCustomAttribute<MarshalAsAttribute>();
                if (field.FieldType.IsArray && marshal != null)
                    field.SetValue(value, Array.CreateInstance(field.FieldType.GetElementType(), marshal.SizeConst));
                else if (field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum)
                    field.SetValue(value, Blank(field.FieldType));
            }
            return value;
        }

        /// <summary>The record's bytes at its full marshalled size, or at size where that is larger.</summary>
        static byte[] Record<T>(T record, int size = 0) where T : struct
        {
            int length = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[Math.Max(length, size)];
            IntPtr p = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.Copy(bytes, 0, p, length);
                Marshal.StructureToPtr(record, p, false);
                Marshal.Copy(p, bytes, 0, length);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return bytes;
        }

        /// <summary>Writes text in code page 1250 into a record's character field.</summary>
        static void Text<T>(byte[] record, string field, string text)
        {
            byte[] b = CP1250.GetBytes(text);
            Array.Copy(b, 0, record, (int)Marshal.OffsetOf(typeof(T), field), b.Length);
        }
    }
}
