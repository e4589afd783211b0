/*
 * Models a receipt as SaleItem lines plus SaleTaxGroup summaries keyed by group letter, filled
 * from one of three sources. ParseFM renders receipt text from FM records, reusing
 * ReportObject.ParseHeader and picking the receipt's Z report. ParseBin copies values from the
 * device's typed lines. TryParse reads printed text: first the item block up to a delimiter, then
 * the footer for totals, tax groups, the buyer NIP and the number-and-date line. At the end it
 * zeroes negative-quantity lines together with the earlier lines they cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Shared;
namespace BrareVia
{
    /// <summary>
    /// One receipt line; amounts are integers, while discounts stay as printed text.
    /// </summary>
    class SaleItem
    {
        public String Name;
        public Int32 Quantity;
        public Int32 Price;                     //Amount per item
        public Int32 TotalPrice;                //Quantity * Amount
        public String DiscountPercent;
        public String Discount;                 // Added or extracted from total amount for free
        public String Group;
        public Boolean Cancelled = false;
    }

    /// <summary>
    /// Values stay as printed strings, and ParseBin leaves both amounts empty.
    /// </summary>
    class SaleTaxGroup
    {
        public String TotalAmount;              // Total amount for this tax group
        public String Percent;                  // Tax percentage 10%, 7%, etc.
        public String TaxAmount;                // Tax amount in current currency
    }

    class SaleObject: DataObject
    {
        public int ZReportNum;
        public int SaleNum;
        public List<SaleItem> Items = new List<SaleItem>();
        public Dictionary<String, SaleTaxGroup> TaxGroups = new Dictionary<string, SaleTaxGroup>();
        public String TotalCash;
        /// <summary>
        /// Stays null until a payment or a printed total supplies the currency.
        /// </summary>
        public String TotalCashCurrency = null;
        public String NIP;
        public Boolean Cancelled = false;

        public SaleObject(): base()
        {
            Title = "Paragon";
        }

        public void ParseFM(FMReceipt sale, FMZReport[] zreports, FMHeaderChange[] headers, FMCurrencyChange[] currencies, int zindex, string nip)
        {
            ID = (int)(sale.ReceiptNumber);
            Cancelled = (sale.Cancelled != 0);
            // Total is kept in hundredths, as the filters compare it: 12345 gives "12345".
            TotalCash = sale.Total.ToString();
            
            StringBuilder resultString = new StringBuilder();

            // Z отчет, относящийся к чеку
            FMZReport report;
            // NumZReport indexes the journal directly, not as a count minus one. Past the end, a
            // blank report with header and currency counts of 1 and report number 0 is used; it
            // copies the first report's first-document date only when more than one report exists.
            if (sale.NumZReport < zreports.Length)
                report = zreports[sale.NumZReport];
            else
            {
                report = new FMZReport();
                report.NumHeaderChanges = 1;
                report.NumCurrencyChange = 1;
                report.ReportNumber = 0;
                if (zreports.Length > 1)
                {
                    try
                    {
                        report.Date.date.YYYY = zreports[0].DateFistFiscalDocument.date.YYYY;
                        report.Date.date.MM = zreports[0].DateFistFiscalDocument.date.MM;
                        report.Date.date.DD = zreports[0].DateFistFiscalDocument.date.DD;
                        report.Date.time.HH = zreports[0].DateFistFiscalDocument.time.HH;
                        report.Date.time.MM = zreports[0].DateFistFiscalDocument.time.MM;
                        report.Date.time.SS = zreports[0].DateFistFiscalDocument.time.SS;
                    }
                    catch { }
                }
            }
            // Left at MinValue, so the closing line prints an empty date.
            Date = DateTime.MinValue;

            // Данные о локальной валюте на дату формирования чека
            FMHeaderChange reportHeader = headers[report.NumHeaderChanges - 1];
            ReportObject.ParseHeader(resultString, reportHeader, nip);
            FMCurrencyChange _currency = currencies[report.NumCurrencyChange - 1];
            string s_currency = CashGetString(_currency.Currency);
            resultString.AppendLine(Formatter.BuildSplitString("", sale.ReceiptNumber.ToString("D7")));
            resultString.AppendLine("     PARAGON FISKALNY");
            resultString.AppendLine(separator);
            resultString.AppendLine(Formatter.BuildValue("SUMA " + s_currency, sale.Total));
            if (Cancelled)
            {
                resultString.AppendLine(separator);
                resultString.AppendLine(" TRANSAKCJA ANULOWANA");
            }
            resultString.AppendLine(separator);
            int reportNumber = report.ReportNumber;
            ZReportNum = reportNumber;
            // zindex 12 and report 7 give "00012/0007", which puts "/" at column 5, where TryParse
            // looks for it.
            resultString.AppendLine(Formatter.BuildSplitString(zindex.ToString("D5") + "/" + reportNumber.ToString("D4"), Date != DateTime.MinValue ? Date.ToString("dd-MM-yyyy HH:mm"): ""));
            resultString.AppendLine(separator);
            resultString.AppendLine("#" + Utils.HexToString(sale.Signature) + "#");
            RawString = resultString.ToString();
            // Unlike ReportObject, "\r" is not stripped; AppendLine writes Environment.NewLine, so
            // on Windows every line but the last ends in "\r".
            RawData.AddRange(RawString.Split('\n'));
 
        }
 
      /// <summary>
      /// Парсинг объекта чека из документа, полученного по протоколу v.2
      /// </summary>
      /// <param name="doc"> документ, хранящий бинарный объект ответа кассы  </param>
        public void ParseBin(CashDocument doc)
        {
            ParseSignature(doc.DocLines);
            RawString = doc.DocText;
            RawData.AddRange(doc.DocText.Split('\n'));
            foreach (CashLine obj in doc.DocLines)
            {
                SaleItem item;
                switch (obj.Type)
                {
                    case CashRegister.tagRClass.CLIENT_REC:
                        NIP = CashGetString(obj.CmdClient.nip);
                        break;
                    case CashRegister.tagRClass.DOC_OPEN:
                        // The DateTime constructor throws on out-of-range fields.
                        ID = (int)(obj.CmdOpen.nBon);
                        SaleNum = (int)(obj.CmdOpen.nBon);
                        ZReportNum = obj.CmdOpen.nZreport;
                        Date = new DateTime(obj.CmdOpen.date_time.date.YYYY, obj.CmdOpen.date_time.date.MM, obj.CmdOpen.date_time.date.DD,
                                            obj.CmdOpen.date_time.time.hh, obj.CmdOpen.date_time.time.mm, obj.CmdOpen.date_time.time.ss);
                        // Builds one group letter per valVat entry, so at most eight fit; the rate
                        // is in hundredths, so 2300 gives "23.0%" and 800 gives "8.0%".
                        TaxGroups.Clear();
                        for (int i = 0; i < obj.CmdOpen.valVat.Length; i++)
                        {
                            SaleTaxGroup stg = new SaleTaxGroup();
                            stg.TotalAmount = "";
                            stg.Percent = (obj.CmdOpen.valVat[i]/100).ToString() + "." + (obj.CmdOpen.valVat[i] % 100).ToString() + "%";
                            stg.TaxAmount = "";
                            TaxGroups["ABCDEFGH".Substring(i, 1)] = stg;
                        }
                        break;
                    case CashRegister.tagRClass.PLUSELL:
                        item = new SaleItem();
                        item.Cancelled = (obj.CmdSell.cancel != 0);
                        // vat is one-based, so 1 gives "A"; 0 or anything above 8 makes Substring
                        // throw.
                        item.Group = "ABCDEFGH".Substring(obj.CmdSell.vat - 1, 1);
                        item.Price = (int)(obj.CmdSell.suma);
                        item.Quantity = obj.CmdSell.qty;
                        item.TotalPrice = (int)(obj.CmdSell.suma);
                        item.Name = CashGetString(obj.CmdSell.name);
                        // A markup or discount on the line is kept with its item.
                        if (obj.CmdSell.sIncDec != 0 || obj.CmdSell.nIncDec != 0)
                            item.Discount = obj.CmdSell.sIncDec.ToString();
                        Items.Add(item);
                        break;
                    case CashRegister.tagRClass.PAYMENT:
                        // The currency follows the last PAYMENT line, but the amount is set only
                        // while still empty, as input minus change: 5000 and 770 give "4230". A
                        // BEGPAY subtotal replaces it whether it comes before or after.
                        TotalCashCurrency = CashGetString(obj.CmdPay.local_currency);
                        if (string.IsNullOrEmpty(TotalCash))
                            TotalCash = (obj.CmdPay.sInput-obj.CmdPay.sResto).ToString();
                        break;
                    case CashRegister.tagRClass.BEGPAY:
                        TotalCash = obj.CmdTotal.sSTL.ToString();
                        break;
                    case CashRegister.tagRClass.ALL_VOID:
                        Cancelled = true;
                        break;
                    case CashRegister.tagRClass.ADV_PAYMENT:
                    case CashRegister.tagRClass.SIGNATURE:
                    case CashRegister.tagRClass.OTS_NDB:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads from index, the first item line; any exception is logged and rethrown.
        /// </summary>
        protected override bool TryParse(int index)
        {
            try
            {
                if (!Type.Contains("PARAGON FISKALNY")) 
                    return false;
                FindPrintedDate();
                string[] items;

                while (!IsDelimiter(Data[index]))
                {
                    if (Data[index].Contains("*  A N U L O W A N Y  *")) { Cancelled = true; break; }

                    if (Data[index].Length > 0 && Data[index][0] != ' ' && !Data[index].StartsWith("#"))
                    {
                        items = Split(Data[index]);
                        // A RABAT or MAR line of at most three tokens belongs to the previous
                        // item: with three tokens, the second is the percent and the third the
                        // amount; with two, only the amount. Before any item it is ignored.
                        if ((Data[index].StartsWith("RABAT") || Data[index].StartsWith("MAR")) && items.Length <= 3)
                        {//Discounts
                            if (Items.Count > 0)
                            {
                                int j = 1;
                                if (items.Length >= 3) Items[Items.Count - 1].DiscountPercent = items[j++];
                                Items[Items.Count - 1].Discount = items[j++];
                            }
                        }
                        else
                        {
                            // GetItemLine takes index by ref, so it can move the scan position.
                            // Tokens are read from the end: group, line total, then
                            // "quantityxprice" split at 'x', with the rest joined as the name; a
                            // token without 'x' there throws.
                            items = Split(GetItemLine(ref index));
                            int lastIndex = items.Length - 1;
                            SaleItem item = new SaleItem();
                            item.Group = items[lastIndex--];
                            item.TotalPrice = GetAmount(items[lastIndex--]);
                            item.Quantity = GetQuantity(items[lastIndex].Split('x')[0]);
                            item.Price = GetAmount(items[lastIndex].Split('x')[1]);
                            lastIndex--;
                            for (int i = 0; i <= lastIndex; i++)
                            {
                                item.Name = item.Name + items[i] + " ";
                            }
                            item.Name = item.Name.Trim();
                            Items.Add(item);
                        }
                    }
                    index++;
                }
                
                
                for (; index < Data.Count; index++)
                {

                    // The closing line is recognised by "/" at column 5 and "#" at column 11; a
                    // line shorter than 12 characters is not it.
                    if (Data[index].Length > 11 && Data[index][5] == '/' && Data[index][11] == '#')
                    {//Date
                        // The first two tokens are the sale and Z-report numbers and the last two
                        // the date and time; ParseExact throws on any other format.
                        items = Data[index].Split(new char[] { '/', ' ' });
                        SaleNum = int.Parse(items[0]);
                        ZReportNum = int.Parse(items[1]);
                        Date = DateTime.ParseExact(items[items.Length - 2] + " " + items[items.Length - 1], "dd-MM-yyyy HH:mm", null);
                        break;
                    }
                    else if (Data[index].Contains("NIP NABYWCY:"))
                    {//NIP
                        NIP = Data[index].Substring(Data[index].IndexOf(':') + 1).Trim();
                        // A total is read here only when the line starts with "SUMA" once spaces
                        // are removed; the next three characters are the currency and the rest is
                        // the amount.
                        if (Data[index].Replace(" ", "").StartsWith("SUMA"))
                        {
                            string total = Data[index].Replace(" ", "").Substring("SUMA".Length);
                            TotalCashCurrency = total.Substring(0, 3);
                            TotalCash = total.Substring(3);
                        }
                    }
                    // "S U M A   P L N   4 2 , 3 0" collapses to "SUMAPLN42,30", giving currency
                    // "PLN" and TotalCash "42,30".
                    if (Data[index].Contains(" S U M A "))
                    {
                        string total = Data[index].Replace(" ", "").Substring("SUMA".Length);
                        TotalCashCurrency = total.Substring(0, 3);
                        TotalCash = total.Substring(3);
                    }
                    if (Data[index].Contains("*  A N U L O W A N Y  *")) { Cancelled = true; break; }

                    // Tokens 1, 3, 4 and 5 are taken as the group total, group letter, percent and
                    // tax amount.
                    if (Data[index].StartsWith("SP.OP."))
                    {
                        items = Split(GetItemLine(ref index));
                        SaleTaxGroup stg = new SaleTaxGroup();
                        stg.TotalAmount = items[1];
                        stg.Percent = items[4];
                        stg.TaxAmount = items[5];
                        TaxGroups[items[3]] = stg;
                    }
                    // The key is the rest of the first token, so "SP.ZW.G" is filed under "G".
                    if (Data[index].StartsWith("SP.ZW."))
                    {
                        items = Split(GetItemLine(ref index));
                        SaleTaxGroup stg = new SaleTaxGroup();
                        stg.TotalAmount = items[1];
                        stg.Percent = "SP.ZW.PTU";
                        stg.TaxAmount = "0";
                        TaxGroups[items[0].Substring("SP.ZW.".Length)] = stg;
                    }
                }
                // A negative quantity cancels one earlier line: it is set to 0, and so is the
                // nearest previous item with the same name and the matching positive quantity.
                // "BULKA" 3 and then "BULKA" -3 both become 0; with no match, only the negative
                // line is zeroed.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Quantity < 0)
                    {
                        int q = -Items[i].Quantity;
                        Items[i].Quantity = 0;
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if (Items[j].Name.Equals(Items[i].Name) && Items[j].Quantity == q)
                            {
                                Items[j].Quantity = 0;
                                break;
                            }
                        }
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                Debug.WriteLine("Sale parsing exception: " + e.Message);
                throw;
            }
        } // TryParse
        /// <summary>
        /// Lists only the items, not tax groups, totals or dates.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Sale");
            foreach(SaleItem i in Items)
            {
                sb.AppendLine("Item: " + i.Name + " Qty: " + i.Quantity.ToString() + " Price: " + i.Price.ToString() + " Total: " + i.TotalPrice.ToString());
            }
            return sb.ToString();
        }
    }
}
