/*
 * Builds a daily report from one of three sources: FM records in ParseFM, a binary device document
 * in ParseBin, or printed text in TryParse. ParseFM renders receipt-style text into a
 * StringBuilder, splits it into RawData and calls PostTextParse. ParseBin first reads the report
 * number, date and failed-send count from the typed lines, then calls PostTextParse, which needs
 * FailedAttempts already set. PostTextParse copies RawData into Data and pulls out Header, Prefix,
 * Rates, Totals, the currency line and the event counters. ParseHeader is static and SaleObject
 * also uses it to print the same header block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Shared;
 
namespace BrareVia
{
    class ReportObject : DataObject
    {
        /// <summary>
        /// Maps each label to its amount text, taken from lines that end in a digit and sit between
        /// the rate lines and the events heading; a repeated label keeps the last value.
        /// </summary>
        public Dictionary<string, string> Totals = new Dictionary<string, string>();
        /// <summary>
        /// Event counters keyed like Totals; the two cancelled-receipt keys have the currency
        /// appended with no space, as in "PARAGONY ANULOWANEPLN".
        /// </summary>
        public Dictionary<string, string> Zdarzenia = new Dictionary<string, string>();
        public string AnulowanichCurrency = "";
        public string AnulowanichValue = "";
        /// <summary>
        /// Lines before the first one containing "NIP:"; with no such line it takes every line.
        /// </summary>
        public List<string> Header = new List<string>();
        /// <summary>
        /// Lines from the first one starting "NUMER", up to but not including the first empty or
        /// space-led line.
        /// </summary>
        public List<string> Prefix = new List<string>();
        public List<string> Rates = new List<string>();
        public DateTime NewRatesDate = DateTime.MinValue;
        public int ZReportNum;
        /// <summary>
        /// The whole first line starting "WALUTA"; CurrencySymbol is its last word.
        /// </summary>
        public string Currency = "";
        public string CurrencySymbol = "";
        /// <summary>
        /// ParseFM writes the "ZMIANA STAWEK PTU" line that sets this only when the VAT change
        /// count differs from the previous report's.
        /// </summary>
        public bool RatesChanged = false;
        /// <summary>
        /// Set by ParseBin from REPORT_DATA and written into the event block by PostTextParse; it
        /// is 0 unless ParseBin set it.
        /// </summary>
        private int FailedAttempts = 0;
 
        public ReportObject()
        {
            Title = "Raport Dobowy";
        }
 
        /// <summary>
        /// Names, extra lines and the NIP are skipped when empty, but the address, town and postal
        /// lines are always written, even blank.
        /// </summary>
        public static void ParseHeader(StringBuilder sb, FMHeaderChange hdr, string nip)
        {
            if(!String.IsNullOrEmpty(CashGetString(hdr.TaxPayerName1)))
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.TaxPayerName1), LINE_LEN));
            if (!String.IsNullOrEmpty(CashGetString(hdr.TaxPayerName2))) 
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.TaxPayerName2), LINE_LEN));
            string street, house, apartment;
            street = CashGetString(hdr.Street);
            house = CashGetString(hdr.House);
            apartment = CashGetString(hdr.Apartment);
            // Each present part gets a trailing "/" and the last character is then dropped:
            // "Polna", "5", "2" gives "Polna 5/2/" and then "Polna 5/2"; with no house or
            // apartment, "Polna " becomes "Polna".
            string address = street + " ";
            if(!String.IsNullOrEmpty(house)) address = address + house + "/";
            if (!String.IsNullOrEmpty(apartment)) address = address + apartment + "/";
            address = address.Substring(0, address.Length - 1);
            sb.AppendLine(Formatter.CenterString(address, LINE_LEN));
            sb.AppendLine(Formatter.CenterString(CashGetString(hdr.Town), LINE_LEN));
            sb.AppendLine(Formatter.CenterString(CashGetString(hdr.PostalCode) + " " + CashGetString(hdr.PostalOffice), LINE_LEN));

            if(!String.IsNullOrEmpty(CashGetString(hdr.ExtraHeader1)))
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.ExtraHeader1), LINE_LEN));
            if (!String.IsNullOrEmpty(CashGetString(hdr.ExtraHeader2))) 
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.ExtraHeader2), LINE_LEN));
            if (!String.IsNullOrEmpty(CashGetString(hdr.ExtraHeader3))) 
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.ExtraHeader3), LINE_LEN));
            if (!String.IsNullOrEmpty(CashGetString(hdr.ExtraHeader4))) 
                sb.AppendLine(Formatter.CenterString(CashGetString(hdr.ExtraHeader4), LINE_LEN));
            if (!String.IsNullOrEmpty(nip)) 
                sb.AppendLine(Formatter.CenterString(nip, LINE_LEN));
        }
         
        /// <summary>
        /// Appends a copy of RawData to Data and works on Data from there, so callers fill RawData
        /// first.
        /// </summary>
        private void PostTextParse()
        {
            int ratesIndex = 0;
            Data.AddRange(RawData.ToArray());
            foreach (string s in Data)
            {
                if (s.Contains("NIP:")) break;
                Header.Add(s);
            }
            bool foundDate = false;
            foreach (string s in Data)
            {
                if (s.StartsWith("NUMER")) foundDate = true;
                if (!foundDate)
                    continue;
                if (s.Length == 0) break;
                if (s[0] == ' ')
                     break;
                Prefix.Add(s);      
            }
 
 
            // Each rate line moves from Data to Rates, and i-- keeps the scan on the line that
            // slides into its place. After the first rate, the first non-delimiter line ends the
            // block, so lines before any rate never stop the scan.
            for (int i = 0; i < Data.Count; i++)
            {
                string s = Data[i];
                if(s.Contains("ZMIANA STAWEK PTU"))
                {
                    RatesChanged = true;
                }
                if (s.TrimStart().StartsWith("PTU") || s.TrimStart().Contains("SP.ZW.PTU"))
                {
                    Rates.Add(s);
                    Data.RemoveAt(i--);
                    // Points at the line just before the last rate line removed; the totals scan
                    // starts there.
                    ratesIndex = i;
                }
                else
                {
                    if (Rates.Count > 0)
                    {
                        if (!IsDelimiter(s))
                            break;
                    }
                }
            }
            int eventsIndex = 0;
            // Runs up to the ZDARZENIA heading; without it eventsIndex stays 0 and the events part
            // is skipped. "ŁĄCZNA KWOTA PTU    23,00" splits at its last space into the key
            // "ŁĄCZNA KWOTA PTU" and the value "23,00".
            for (int i = ratesIndex; i < Data.Count; i++)
            {
                string s = Data[i];
                if(s.Contains("ZDARZENIA"))
                {
                    eventsIndex = i + 1;
                    break;
                }
                if (char.IsDigit(s[s.Length - 1]))
                {
                    int breaker = s.LastIndexOf(' ');
                    string key = s.Substring(0, breaker).Trim();
                    Totals[key] = s.Substring(breaker + 1).Trim();
                }
            }
            foreach (string s in Data)
            {
                if (s.StartsWith("WALUTA"))
                {
                    Currency = s;
                    break;
                }
            }
            // Without a WALUTA line, Currency is empty, Split returns one empty item and
            // CurrencySymbol becomes empty.
            string[] items = Currency.Split(' ');
            CurrencySymbol = items[items.Length - 1];
 
            if (eventsIndex > 0)
            {
                // Inserts the failed-send line where the event block ends, at the first empty or
                // non-letter-led line; if the block runs to the end of Data, nothing is inserted.
                for (int i = eventsIndex; i < Data.Count; i++)
                {
                    string s = Data[i];
                    if (s.Length == 0 || !char.IsLetter(s[0]))
                    {
                        Data.Insert(i, Formatter.BuildSplitString("NIEUDANE PRÓBY PRZEKAZU DANYCH", FailedAttempts.ToString()));
                        break;
                    }
                }

                // The second pass includes the inserted line, so Zdarzenia gets a "NIEUDANE PRÓBY
                // PRZEKAZU DANYCH" entry.
                for (int i = eventsIndex; i < Data.Count; i++)
                {
                    string s = Data[i];
                    if (s.Length == 0 || !char.IsLetter(s[0])) break;
                    // Для раздельного учета отмен
                    if (char.IsDigit(s[s.Length - 1]))
                    {
                        int breaker = s.LastIndexOf(' ');
                        string key = s.Substring(0, breaker).Trim();
                        // A currency other than PLN also writes the report ID to the console.
                        if (s.StartsWith("WARTOŚĆ PARAGONÓW ANULOWANYCH"))
                        {
                            key = key + CurrencySymbol;
                            if (!CurrencySymbol.Equals("PLN")) Console.Out.WriteLine("Report: " + ID.ToString());
                        }
                        if (s.StartsWith("PARAGONY ANULOWANE"))
                        {
                            key = key + CurrencySymbol;
                            if (!CurrencySymbol.Equals("PLN")) Console.Out.WriteLine("Report: " + ID.ToString());
                        }
                        Zdarzenia[key] = s.Substring(breaker + 1).Trim();
                    }
                }
            }
            // Removes the second-to-last line of Data, which needs at least two lines; ParseFM
            // text ends in a newline, so this is its signature line.
            Data.RemoveAt(Data.Count - 2);
            return;
        }
 
        // Формирование объектов из модели FM и CashDoc
 
        /// <summary>
        /// Заполнение отчетного документа на основании объекта FM
        /// </summary>
        /// <param name="reports">Журнал Z-отчетов в FM</param>
        /// <param name="repIndex">Индекс текущего не заполненного отчетного документа</param>
        /// <param name="headers">Журнал заголовков в FM</param>
        /// <param name="currencies">Журнал изменений валют</param>
        public void ParseFM(FMZReport[] reports, int repIndex, 
                            FMHeaderChange[] headers, FMCurrencyChange[] currencies, FMVatChange[] vats,
                            FMZSignature zsignature, string nip)
        {
            // repIndex - 1 is read as the previous report for the rate-change line and the
            // emergency count.
            FMZReport report = reports[repIndex];
            this.Date = FiscalMemory.GetDateElement(report.Date);
            this.ID = ZReportNum = report.ReportNumber;

            // Change counts are one-based positions in their journals: NumCurrencyChange 3 selects
            // currencies[2], and a count of 0 indexes -1 and throws.
            FMCurrencyChange _currency = currencies[report.NumCurrencyChange - 1];
            CurrencySymbol = CashGetString(_currency.Currency);
            FMVatChange _vat = vats[report.VATChanges - 1];
            StringBuilder sb = new StringBuilder();
            FMHeaderChange reportHeader = headers[report.NumHeaderChanges - 1];
            ParseHeader(sb, reportHeader, nip);
            // Seven digits, so 42 gives "0000042"; the report number below uses four, so 7 gives
            // "0007".
            sb.AppendLine(Formatter.BuildSplitString("", report.NumLastGlobalDocument.ToString("D7")));
            sb.AppendLine("      RAPORT FISKALNY");
            sb.AppendLine("               DOBOWY");
            sb.AppendLine(separator);
            sb.AppendLine(Formatter.BuildSplitString("NUMER RAPORTU", report.ReportNumber.ToString("D4")));
            // A year of 0 marks a missing date and prints a dashed placeholder.
            if (report.DateFistFiscalDocument.date.YYYY != 0)
                sb.AppendLine(Formatter.BuildSplitString("ROZPOCZĘCIE SPRZEDAŻY:",
                    FiscalMemory.GetDateElement(report.DateFistFiscalDocument).ToString("dd-MM-yyyy HH:mm")));
            else
                sb.AppendLine(Formatter.BuildSplitString("ROZPOCZĘCIE SPRZEDAŻY:",
                    "---------- --:--"));
            if (report.DateLastFiscalDocument.date.YYYY != 0)
                sb.AppendLine(Formatter.BuildSplitString("ZAKOŃCZENIE SPRZEDAŻY:",
                    FiscalMemory.GetDateElement(report.DateLastFiscalDocument).ToString("dd-MM-yyyy HH:mm")));
            else
                sb.AppendLine(Formatter.BuildSplitString("ZAKOŃCZENIE SPRZEDAŻY:",
                    "---------- --:--"));
            
            sb.AppendLine(separator);
            // The first report has no predecessor, so it never prints the rate-change line.
            if (repIndex != 0 && report.VATChanges != reports[repIndex-1].VATChanges)
                sb.AppendLine(Formatter.CenterString("ZMIANA STAWEK PTU", LINE_LEN));

            for(int i = 0; i <=6; i++)
                if (_vat.Vat[i] != 10000)
                    sb.AppendLine(Formatter.BuildTax("", i, _vat.Vat[i], true));
            sb.AppendLine(separator);
            ulong ValueOplata = 0;
            // Net sales per group are gross minus tax, so gross 12300 with tax 2300 prints 10000.
            // A rate of 20000 prints as exempt; only rates below 10000 add their gross to
            // ValueOplata, so exempt sales are left out of the total due.
            for (int i = 0; i <= 6; i++)
            {
                if (_vat.Vat[i] == 20000)
                    sb.AppendLine(Formatter.BuildTax("SPRZEDAŻ ZWOLNIONA", i, report.ValueGrossSalesByTAXGroup[i] - report.ValueTAXTotalByTAXGroup[i], false));
                else if (_vat.Vat[i] < 10000)
                {
                    sb.AppendLine(Formatter.BuildTax("SPRZEDAŻ OPOD.", i, report.ValueGrossSalesByTAXGroup[i] - report.ValueTAXTotalByTAXGroup[i], false));
                    ValueOplata += report.ValueGrossSalesByTAXGroup[i];
                }
            }

            ulong ValuePTU = 0;
            // Only taxed groups add to ValuePTU: tax amounts 2300 and 800 give 3100.
            for (int i = 0; i <= 6; i++)
            {
                if (_vat.Vat[i] < 10000)
                {
                    sb.AppendLine(Formatter.BuildTax("KWOTA", i, report.ValueTAXTotalByTAXGroup[i], false));
                    ValuePTU += report.ValueTAXTotalByTAXGroup[i];
                }
            }
            sb.AppendLine(separator);
            sb.AppendLine(Formatter.BuildValue("ŁĄCZNA KWOTA PTU", ValuePTU));
            sb.AppendLine(Formatter.BuildValue("ŁĄCZNA NALEŻNOŚĆ", ValueOplata));
            sb.AppendLine(separator);
            sb.AppendLine(Formatter.BuildSplitString("WALUTA EWIDENCYJNA", CurrencySymbol));
            sb.AppendLine(separator);

            sb.AppendLine("                ZDARZENIA");
            // NumRAMClearings is cumulative, so the figure printed is the growth since the
            // previous report: 5 after 3 gives 2. The first report prints the raw count.
            int previousRAMClearings = 0;
            if (repIndex > 0) 
                previousRAMClearings = reports[repIndex-1].NumRAMClearings;
            sb.AppendLine(Formatter.BuildSplitString("SYTUACJE AWARYJNE", (ulong)(report.NumRAMClearings - previousRAMClearings)));
            sb.AppendLine(Formatter.BuildSplitString("PROGRAMOWANIE L", report.NumProgrammingByHand));
            sb.AppendLine(Formatter.BuildSplitString("PROGRAMOWANIE O", report.NumOnlineProgramming));
            sb.AppendLine(Formatter.BuildSplitString("ZMIANY W BAZIE", report.NumPLUChanges));
            sb.AppendLine(Formatter.BuildSplitString("PARAGONY", (report.NumFiscalInvoiceRecipts + report.NumFiscalSaleReceipts).ToString()));
            sb.AppendLine(Formatter.BuildSplitString("PARAGONY ANULOWANE", report.NumVoidReceipts));
            sb.AppendLine(Formatter.BuildValue("WARTOŚĆ PARAGONÓW ANULOWANYCH", report.ValueVoidReceipts));
            sb.AppendLine(Formatter.BuildSplitString("DOKUMENTY NIEFISKALNE", report.NumNonFiscalDocuments));
            sb.AppendLine(separator);
            sb.AppendLine(Formatter.BuildSplitString("#001", FiscalMemory.GetDateElement(report.Date).ToString("dd-MM-yyyy HH:mm")));
            sb.AppendLine("#" + Utils.HexToString(zsignature.Signature.SubArray(0, 20)) + "#");

            // Carriage returns are stripped before splitting, and the trailing newline leaves a
            // final empty line.
            RawString = sb.ToString();
            RawData.AddRange(RawString.Replace("\r", "").Split('\n'));
            PostTextParse();

            // Sets RawString and RawData again from the builder, so after parsing they hold the
            // generated text line for line.
            RawString = sb.ToString();
            RawData.Clear();
            RawData.AddRange(RawString.Replace("\r", "").Split('\n'));
        }
 
      /// <summary>
      /// Парсинг объекта отчета из документа, полученного по протоколу v.2
      /// </summary>
      /// <param name="doc"> документ, хранящий бинарный объект ответа кассы  </param>
        public void ParseBin(CashDocument doc)
        {
            ParseSignature(doc.DocLines);
            RawString = doc.DocText;
            RawData.AddRange(doc.DocText.Split('\n'));
            // Парсинг бинарного отчета
            foreach (CashLine obj in doc.DocLines)
            {
                switch (obj.Type)
                {
                    // The DateTime constructor throws if any field is out of range, such as a zero
                    // month.
                    case CashRegister.tagRClass.DOC_OPEN:
                        ID = (int)obj.CmdOpen.nBon;
                        ZReportNum = obj.CmdOpen.nZreport;
                        Date = new DateTime(obj.CmdOpen.date_time.date.YYYY, obj.CmdOpen.date_time.date.MM, obj.CmdOpen.date_time.date.DD,
                                            obj.CmdOpen.date_time.time.hh, obj.CmdOpen.date_time.time.mm, obj.CmdOpen.date_time.time.ss);
                        break;
                    case CashRegister.tagRClass.REPORT_DATA:
                        // PostTextParse runs after this loop and writes this count into the event
                        // block.
                        FailedAttempts = (int)obj.CmdReportData.nUnsuccessfullSend;
                        
                        break;
                    default:
                        break;
                }
            }
            PostTextParse();
        } //ParseBin

        /// <summary>
        /// Returns false unless Type holds the spaced-out title; parse errors go back to the
        /// caller.
        /// </summary>
        protected override bool TryParse(int index)
        {
            try
            {
                if (!Type.Contains("R A P O R T   F I S K A L N Y")) 
                    return false;

                FindPrintedDate();

                // Unlike PostTextParse, delimiters after the rates are skipped and ratesIndex
                // lands on the first non-delimiter line after the block; it stays 0 with no rates.
                int ratesIndex = 0;
                for (int i = 0; i < Data.Count; i++)
                {
                    string s = Data[i];
                    if (s.TrimStart().StartsWith("PTU") || s.TrimStart().Contains("SP.ZW.PTU"))
                    {
                        Rates.Add(s);
                        Data.RemoveAt(i--);
                        continue;
                    }
                    if (Rates.Count > 0)
                    {
                        if (!IsDelimiter(s))
                        {
                            ratesIndex = i;
                            break;
                        }
                        continue;
                    }
                }

                foreach (string s in Data)
                {
                    if (s.StartsWith("WALUTA"))
                    {
                        Currency = s;
                        break;
                    }
                }


                // Rewrites the line as the date followed by "NR RAPORTU: 0007", padded to the old
                // length: for 40 characters, the 16-character date is padded to 24 and the
                // 16-character label follows. A shorter line gets no padding, and int.Parse throws
                // if the last word is not a number.
                for (int i = 0; i < Data.Count; i++)
                {
                    string s = Data[i];
                    if (s.Contains("NR RAPORTU:"))
                    {
                        string[] items = s.Split(' ');
                        ZReportNum = int.Parse(items[items.Length - 1]);
                        int totalLen = s.Length;
                        Data[i] = Date.ToString("dd-MM-yyyy HH:mm");
                        string left = "NR RAPORTU: " + ZReportNum.ToString("D4");
                        for (int j = Data[i].Length; j < totalLen - left.Length; j++)
                            Data[i] += " ";
                        Data[i] += left;
                        continue;
                    }
                }
                // Runs to the "NARASTAJ" line; "PTU" and "G SP" lines also go to Rates, and other
                // lines that start with a letter, end with a digit and lack "POZYCJI" become
                // Totals.
                for (int i = ratesIndex; i < Data.Count; i++)
                {
                    string s = Data[i];
                    if (s.TrimStart().StartsWith("PTU") || s.TrimStart().StartsWith("G SP"))
                    {
                        Rates.Add(s);
                        Data.RemoveAt(i--);
                        continue;
                    }
                    if (s.StartsWith("NARASTAJ"))
                        break;
                    if (!IsDelimiter(s) && char.IsLetter(s[0]) && char.IsDigit(s[s.Length - 1]) && !s.Contains("POZYCJI"))
                    {
                        string[] items = s.Split(' ');
                        // Every occurrence of the last word is removed from the key: "SUMA PTU A
                        // 2,30" gives the key "SUMA PTU A" and the value "2,30".
                        string key = s.Replace(items[items.Length - 1], "").Trim();
                        Totals[key] = items[items.Length - 1];
                    }
                }

                Data.RemoveAt(Data.Count - 2);
                return true;
            }
            catch { throw; }
        }

        /// <summary>
        /// Gives only the fixed title and SubType, not the report contents.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("FISCAL REPORT");
            sb.AppendLine(SubType);
            return sb.ToString();
        }
    }
}
