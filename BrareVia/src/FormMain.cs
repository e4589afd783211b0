/*
 * Main window of a tool that downloads protected-memory data (EJ mode, saved as *.enc) or
 * fiscal-memory data (*.fm) from a fiscal device over a serial or TCP link, stores it in the
 * Devices folder, and lets the user browse, filter, print, save and signature-check it. Choosing a
 * file in cbECRID runs LoadData, which fills the static Parser.Objects and the report-range, month
 * and date controls. Every filter control then calls FilterResults, which debounces through
 * timUpdateUI, narrows Parser.Objects with FilterObjects and passes the rest to a per-view builder
 * that fills lbResult or writes a fixed-width text report into tbInfo. The field found holds the
 * objects behind lbResult's rows in the same order, so selection, save-all and print-all index
 * into it. Downloads open the port on the UI thread, then run on a background thread that reaches
 * controls through Invoke, BeginInvoke and the UI-prefixed helpers, and reload the file list when
 * they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BrareVia.Properties;
using Shared;
using System.Security.Cryptography;
using System.Threading;

namespace BrareVia
{
    public class FormMain : Form
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory. Downloads write
        /// their files here and LoadFolder lists it, so both sides must keep using this one name.
        /// </summary>
        static string DEVICES_FOLDER = "Devices";

        /// <summary>
        /// Code page 1250. Header lines and info text are turned into bytes through it before
        /// Base64 encoding, and VerifyData hashes document text through it, so changing it changes
        /// every stored payload and every computed hash.
        /// </summary>
        System.Text.Encoding encoding = Encoding.GetEncoding(1250);

        static Dictionary<string, string> UIMessagesEN = new Dictionary<string, string>();
        static Dictionary<string, string> UIMessages = new Dictionary<string, string>();

        /// <summary>
        /// Objects behind the rows of lbResult, one per row and in the same order.
        /// lbResult_SelectedIndexChanged reads found[SelectedIndex], so FilterResults must rebuild
        /// both together.
        /// </summary>
        List<DataObject> found = new List<DataObject>();
        /// <summary>
        /// Re-entry guard for FilterResults. A forced run changes controls whose events call
        /// FilterResults again, and while this is set those calls return at once.
        /// </summary>
        bool filtering = false;

        /// <summary>
        /// Layout values captured in FormMain_Load from the designer positions. UpdateInterface
        /// uses them to stretch tbInfo over lbResult's column when the list is hidden, for example
        /// 529 + (527 - 241) = 815 pixels wide.
        /// </summary>
        int lbLeft = 0;
        int tbLeft = 0;
        int tbWidth = 0;
        /// <summary>
        /// Set at the end of FormMain_Load. cbSearchType_SelectedIndexChanged checks it so
        /// ShowFilterUI does not run while Load is still filling the controls.
        /// </summary>
        bool formLoaded = false;

        /// <summary>
        /// Earliest and latest object dates from the loaded file. The date-picker handlers clamp
        /// the chosen range to these bounds.
        /// </summary>
        DateTime dataMinDate = DateTime.MinValue;
        DateTime dataMaxDate = DateTime.MaxValue;

        /// <summary>
        /// Set only when a fiscal-memory file was loaded. It stays null in EJ mode and when the .fm
        /// file is missing, and ShowFM is only called when it is non-null.
        /// </summary>
        FiscalMemory fiscalMemory = null;
        /// <summary>
        /// Parallel lists: position i in AllEvents and in CheckedEvents describe the same event
        /// type. FilterSalesByItem finds an event's position in AllEvents and reads the flag at
        /// that position in CheckedEvents.
        /// </summary>
        List<CashRegister.tagSubClassEvent> AllEvents = new List<CashRegister.tagSubClassEvent>();
        List<bool> CheckedEvents = new List<bool>();

        /// <summary>
        /// Debounce deadline in Environment.TickCount milliseconds. Zero means no filter run is
        /// pending, and timUpdateUI_Tick does nothing then.
        /// </summary>
        int displayTimeTicks = 0;
        /// <summary>
        /// Text before the first '.' of the selected file name. It builds the .fm path and is
        /// printed centered at the foot of summary reports.
        /// </summary>
        String ECRID = "";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The Devices folder is created before anything lists it. The Polish culture is set on
        /// this thread before InitializeComponent, so the controls and all later formatting and
        /// parsing on the UI thread follow Polish rules.
        /// </summary>
        public FormMain()
        {
            Directory.CreateDirectory(DEVICES_FOLDER);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL");
            InitializeComponent();
        }

        /// <summary>
        /// Checks a name against a pattern character by character: 'S' accepts any letter, 'N'
        /// accepts any digit, and any other pattern character must appear exactly. The lengths must
        /// also be equal, for example pattern "SSN-N" accepts "AB1-2" but rejects "AB1_2" and
        /// "AB1-23".
        /// </summary>
        private bool IsValidFolder(string pattern, string folder)
        {
            if (pattern.Length != folder.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == 'S')
                {
                    if (!char.IsLetter(folder[i]))
                        return false;
                }
                else if (pattern[i] == 'N')
                {
                    if (!char.IsDigit(folder[i]))
                        return false;

                }
                else if (pattern[i] != folder[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the device list from files of the current mode, showing names without the
        /// extension, for example "X.003.enc" becomes "X.003". The previous selection is restored
        /// by name; because Clear resets the index, restoring it raises
        /// cbECRID_SelectedIndexChanged and reloads that file from disk. If the file is gone,
        /// IndexOf gives -1 and nothing is selected.
        /// </summary>
        void LoadFolder()
        {
            var curItem = (String) cbECRID.SelectedItem;
            cbECRID.Items.Clear();
            var pattern = IsEJ() ? "*.enc" : "*.fm";
            foreach (var path in Directory.GetFiles(DEVICES_FOLDER, pattern))
            {
                cbECRID.Items.Add(Path.GetFileNameWithoutExtension(path));
            }
            if (curItem != null)
                cbECRID.SelectedIndex = cbECRID.Items.IndexOf(curItem);
        }

        /// <summary>
        /// Replaces the shared Parser.Objects with the chosen file's contents, then recomputes the
        /// report-number combos, the month list, the date bounds and the info boxes before
        /// refreshing the view. In FM mode a missing file returns right after the clear, leaving
        /// the combos and info boxes as they were.
        /// </summary>
        void LoadData(string dir, String fmFile)
        {
            Parser.Objects.Clear();
            fiscalMemory = null;
            if (IsEJ())
                Parser.Parse(dir);
            else
            {
                if (!File.Exists(fmFile))
                    return;
                fiscalMemory = new FiscalMemory(File.ReadAllBytes(fmFile));
                Parser.Parse(fiscalMemory);
            }
            foreach (DataObject o in Parser.Objects)
            {
                Debug.WriteLine(o.ToString());
            }

            // Zero stands for "not seen yet" in the two report-number trackers, so the first
            // report sets both.
            int initReport = 0;
            int lastReport = 0;
            DateTime minDate = DateTime.MinValue;
            DateTime maxDate = DateTime.MinValue;
            cbReportFrom.Items.Clear();
            cbReportTo.Items.Clear();
            cbMonth.Items.Clear();
            lbResult.Items.Clear();
            foreach (DataObject o in Parser.Objects)
            {
                if (o is ReportObject)
                {
                    ReportObject r = (ReportObject)o;
                    if (initReport == 0 || r.ZReportNum < initReport)
                        initReport = r.ZReportNum;
                    if (lastReport == 0 || r.ZReportNum > lastReport)
                        lastReport = r.ZReportNum;
                    // Entries are deduplicated by their four-digit text, for example 7 becomes
                    // "0007". The combos are sorted as strings, and the zero padding makes that
                    // order match numeric order up to 9999, which the index comparisons in the
                    // range handlers rely on.
                    if (!cbReportFrom.Items.Contains(r.ZReportNum.ToString("D4")))
                    {
                        cbReportFrom.Items.Add(r.ZReportNum.ToString("D4"));
                        cbReportTo.Items.Add(r.ZReportNum.ToString("D4"));
                    }
                }
                if (minDate == DateTime.MinValue || o.Date.Date < minDate.Date)
                    minDate = o.Date.Date;
                if (maxDate == DateTime.MinValue || o.Date.Date > maxDate.Date)
                    maxDate = o.Date.Date;
                // The month key uses the culture's date separator in place of '/'. FilterObjects
                // builds its key with the same format, so the two always compare equal for the
                // same month. Objects without a date add no month.
                var m = o.Date.ToString("yyyy/MM");
                if (o.Date != DateTime.MinValue && !cbMonth.Items.Contains(m))
                    cbMonth.Items.Add(m);
            }
            // One extra entry, one past the last report, is added to both combos so a range can
            // reach sales numbered after the last report. With reports up to 42 the lists end in
            // "0043"; with no reports at all they hold only "0001".
            cbReportFrom.Items.Add((lastReport + 1).ToString("D4"));
            cbReportTo.Items.Add((lastReport + 1).ToString("D4"));
            if (minDate == DateTime.MinValue)
                minDate = DateTime.Now;
            if (maxDate == DateTime.MinValue)
                maxDate = DateTime.Now;
            // Preselects the widest range, from the first entry to the last.
            if (cbReportFrom.Items.Count > 0)
                cbReportFrom.SelectedIndex = 0;
            if (cbReportTo.Items.Count > 0)
                cbReportTo.SelectedIndex = cbReportTo.Items.Count - 1;
            if (cbMonth.Items.Count > 0)
                cbMonth.SelectedIndex = 0;

            // Second pass, in Parser.Objects order: a cancelled sale with no report number takes
            // the running number. After report N that number is N + 1, and after a sale it is that
            // sale's own number. For example, report 12 followed by a cancelled sale with 0 gives
            // that sale 13.
            int lastPending = 0;
            foreach (DataObject o in Parser.Objects)
            {
                if (o is ReportObject)
                    lastPending = (o as ReportObject).ZReportNum + 1;
                if (o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    if (sale.Cancelled && sale.ZReportNum == 0)
                    {
                        if (lastPending != 0)
                            sale.ZReportNum = lastPending;
                    }
                    else
                        lastPending = sale.ZReportNum;
                }
            }
            // Final date bounds come from every dated object of any type. With no dated objects
            // both become the current time.
            GetDateInfo(Parser.Objects, out minDate, out maxDate, null);

            // The count leaves out the extra "next report" entry, so a file with reports 1 to 5
            // shows 5.
            tbInfoTotalReports.Text = (cbReportFrom.Items.Count - 1).ToString();
            tbInfoFromNumber.Text = initReport.ToString("D4");
            tbInfolToNumber.Text = lastReport.ToString("D4");
            tbInfoDateFrom.Text = minDate.Date.ToString("dd-MM-yyyy");
            tbInfoDateTo.Text = maxDate.Date.ToString("dd-MM-yyyy");
            // The bounds are stored before the pickers change, because setting a picker raises its
            // ValueChanged handler, which clamps against these fields.
            dataMinDate = minDate;
            dataMaxDate = maxDate;
            dtDateFrom.Value = minDate;
            dtDateTo.Value = maxDate;
            // UpdateInterface ends in FilterResults, so the new data is shown right away.
            UpdateInterface();
        }

        /// <summary>
        /// Appends the assembly version and the SHA-1 of the executable's own bytes, in hex, to the
        /// window title. It then fills the static lists and restores the saved connection settings.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Text += " " + Utils.GetAssemblyVersion();
            byte[] execBytes = File.ReadAllBytes(Application.ExecutablePath);
            System.Security.Cryptography.SHA1Managed sha1 = new SHA1Managed();
            Text += " Hash: " + Utils.HexToString(sha1.ComputeHash(execBytes));
            Icon = Resources.icon;

            // Raises cbMemoryType_SelectedIndexChanged, which clears data and lists the EJ files;
            // EJ is the starting mode.
            cbMemoryType.SelectedIndex = 0;

            // FilterSalesByItem and the other handlers cast SelectedIndex to SearchType, so the
            // order of these items must follow that enum's numbering.
            cbSearchType.Items.Add("Paragony");
            cbSearchType.Items.Add("Paragony anulowane");
            cbSearchType.Items.Add("Wydruki niefiskalne");
            cbSearchType.Items.Add("Raporty Dobowe");
            cbSearchType.Items.Add("Zdarzenia");
            cbSearchType.Items.Add("Wszystkie");
            cbSearchType.Items.Add("Wydruk o numerze");
            cbSearchType.Items.Add("Paragony z NIP NABYWCY");
            cbEventType.Items.Clear();
            cbEventType.Clear();
            // One slot per enum value, in enum order, is added to AllEvents, the combo and
            // CheckedEvents, which keeps the three aligned. Every type starts unchecked.
            foreach (CashRegister.tagSubClassEvent i in Enum.GetValues(typeof(CashRegister.tagSubClassEvent)))
            {
                AllEvents.Add(i);
                cbEventType.Items.Add(EventObject.GetEventName(i));
                CheckedEvents.Add(false);
            }

            cbVATGroup.SelectedIndex = 0;
            // Raises cbSearchType_SelectedIndexChanged while formLoaded is still false, so it
            // adjusts the enabled state without calling ShowFilterUI.
            cbSearchType.SelectedIndex = 0;

            // Captured after InitializeComponent so they hold the designer layout before
            // UpdateInterface moves tbInfo.
            lbLeft = lbResult.Left;
            tbLeft = tbInfo.Left;
            tbWidth = tbInfo.Width;

            LoadFolder();

            ActiveControl = tbSearch;

            tbInfo.BackColor = Color.White;

            // If the saved port is no longer present, IndexOf returns -1 and no port is selected.
            cbPort.Items.AddRange(SafeSerialPort.GetPortNames());
            try
            {
                String device = BrareVia.Properties.Settings.Default.Port;
                cbPort.SelectedIndex = cbPort.Items.IndexOf(device);
            }
            catch
            {
            }
            // Raises cbPortType_SelectedIndexChanged, which shows either the serial port list or
            // the TCP address box.
            cbPortType.SelectedIndex = BrareVia.Properties.Settings.Default.PortType;
            cbPort.SelectedIndex = cbPort.Items.IndexOf(BrareVia.Properties.Settings.Default.Port);
            tbTCPAddress.Text = BrareVia.Properties.Settings.Default.TCPAddress;
            formLoaded = true;
        }

        /// <summary>
        /// Applies the filters shared by every view: report-number range, date period and month. A
        /// bound of -1 means no limit. The report range is checked only for sales, reports and
        /// events, so other objects pass it. For example, with range 0003 to 0005 a sale in report
        /// 2 or 6 is dropped. The period test compares calendar days and includes both ends.
        /// </summary>
        private List<DataObject> FilterObjects()
        {
            var objects = new List<DataObject>();

            int fromReport = -1;
            // Until a device is loaded the combos hold letters, which set no bound.
            if (cbFilterReportNumber.Checked && cbReportFrom.SelectedIndex != -1 && !int.TryParse((string)cbReportFrom.SelectedItem, out fromReport))
                fromReport = -1;

            int toReport = -1;
            if (cbFilterReportNumber.Checked && cbReportTo.SelectedIndex != -1 && !int.TryParse((string)cbReportTo.SelectedItem, out toReport))
                toReport = -1;

            // The month filter is active only while its checkbox is on; an empty key means no
            // month filter.
            var month = "";
            if (cbFilterMonth.Checked)
                month = (string)cbMonth.SelectedItem;

            foreach (DataObject o in Parser.Objects)
            {
                if (o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    if (fromReport != -1 && sale.ZReportNum < fromReport)
                        continue;
                    if (toReport != -1 && sale.ZReportNum > toReport)
                        continue;
                }
                if (o is ReportObject)
                {
                    ReportObject report = (ReportObject)o;
                    if (fromReport != -1 && report.ZReportNum < fromReport)
                        continue;
                    if (toReport != -1 && report.ZReportNum > toReport)
                        continue;
                }
                if (o is EventObject)
                {
                    EventObject ev = (EventObject)o;
                    if (fromReport != -1 && ev.ZReportNum < fromReport)
                        continue;
                    if (toReport != -1 && ev.ZReportNum > toReport)
                        continue;
                }
                if (cbFilterPeriod.Checked)
                {
                    if (o.Date.Date < dtDateFrom.Value.Date)
                        continue;
                    if (o.Date.Date > dtDateTo.Value.Date)
                        continue;
                }
                if (!string.IsNullOrEmpty(month))
                {
                    var d = o.Date.ToString("yyyy/MM");
                    if (!month.Equals(d))
                        continue;
                }
                objects.Add(o);
            }

            return objects;
        }

        /// <summary>
        /// Keeps only sales, in input order.
        /// </summary>
        List<DataObject> FilterFMSales(List<DataObject> objects)
        {
            var ret = new List<DataObject>();

            foreach (DataObject o in objects)
            {
                if (o is SaleObject)
                    ret.Add(o);
            }

            return ret;
        }

        /// <summary>
        /// Keeps only Z reports, in input order.
        /// </summary>
        List<DataObject> FilterFMreports(List<DataObject> objects)
        {
            var ret = new List<DataObject>();

            foreach (DataObject o in objects)
            {
                if (o is ReportObject)
                    ret.Add(o);
            }

            return ret;
        }

        /// <summary>
        /// Picks the objects for the document list according to the search type, applying the name,
        /// VAT-group and amount filters where that type uses them. A sale is added once, at its
        /// first matching item.
        /// </summary>
        List<DataObject> FilterSalesByItem(List<DataObject> objects)
        {
            var ret = new List<DataObject>();

            string st = tbSearch.Text.ToUpper().Trim();
            SearchType searchType = (SearchType)cbSearchType.SelectedIndex;
            int upper = -1;
            // Amount limit in whole units times 100 plus the part after ',' or '.', for example
            // "12,50" gives 1250, "450" gives 45000 and "12," gives 1200. If either part does not
            // parse, upper stays -1 and no limit applies.
            if (cbUpToAmount.Checked)
            {
                int u = 0;
                string[] parts = tbUpToAmount.Text.Split(new char[] { ',', '.' });
                if (int.TryParse(parts[0], out u))
                {
                    u *= 100;
                    if (parts.Length == 2 && !string.IsNullOrEmpty(parts[1]))
                    {
                        int cents = 0;
                        if (int.TryParse(parts[1], out cents))
                        {
                            u += cents;
                            upper = u;
                        }
                    }
                    else
                        upper = u;
                }
            }

            foreach (DataObject o in objects)
            {
                // Document-number and All modes accept everything when the search box is empty.
                // Otherwise the text must parse as a whole number that equals the object's ID.
                // Text that does not parse matches nothing, because the parse exception is
                // swallowed.
                if (searchType == SearchType.DocumentNumber || searchType == SearchType.All)
                {
                    if (String.IsNullOrEmpty(st))
                    {
                        ret.Add(o);
                        continue;
                    }
                    try
                    {
                        int i = int.Parse(st);
                        if (!String.IsNullOrEmpty(st) && o.ID == i)
                            ret.Add(o);
                    }
                    catch { }
                }
                // With type selection off every event is listed; with it on, only events whose
                // type is checked in cbEventType.
                if (searchType == SearchType.Events && o is EventObject)
                {
                    if (!cbEventSelect.Checked)
                        ret.Add(o);
                    else
                    {
                        CashRegister.tagSubClassEvent ev = (o as EventObject).EventType;
                        int idx = AllEvents.IndexOf(ev);
                        if (CheckedEvents[idx])
                            ret.Add(o);
                    }
                }

                if ((searchType == SearchType.FiscalReceipts || searchType == SearchType.CancelledReceipts) && o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    // The cancelled flag must match the mode: plain receipts exclude cancelled
                    // ones, and cancelled-receipt mode excludes the rest.
                    if (sale.Cancelled != (searchType == SearchType.CancelledReceipts))
                        continue;
                    // TotalCash is parsed as a whole number and compared with the limit built
                    // above. While a limit is set, a sale whose total does not parse is dropped.
                    if (upper != -1)
                    {
                        int cash = 0;
                        if (!int.TryParse(sale.TotalCash, out cash))
                            continue;
                        if (cash > upper)
                            continue;
                    }
                    // In FM mode sales are taken without item matching.
                    if (IsFM())
                    {
                        ret.Add(o);
                        continue;
                    }

                    // The search text was upper-cased, and both comparisons are case-sensitive.
                    // Full-match mode needs the whole name to be equal; otherwise a substring is
                    // enough. The VAT filter compares the item's group letter with the chosen
                    // combo entry.
                    foreach (SaleItem si in sale.Items)
                    {
                        if (!String.IsNullOrEmpty(st))
                        {
                            if (!String.IsNullOrEmpty(st) && cbFilterFullMatch.Checked && !si.Name.Equals(st))
                                continue;
                            if (!String.IsNullOrEmpty(st) && !cbFilterFullMatch.Checked && !si.Name.Contains(st))
                                continue;
                        }
                        if (cbFilterVAT.Checked && !si.Group.Equals(cbVATGroup.SelectedItem.ToString()))
                            continue;
                        ret.Add(o);
                        break;
                    }
                }
                // Only non-cancelled sales carrying a non-empty NIP are listed, subject to the
                // same amount limit.
                if (searchType == SearchType.NIPNumber && o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    if (sale.Cancelled)
                        continue;
                    if (String.IsNullOrEmpty(sale.NIP))
                        continue;
                    if (upper != -1)
                    {
                        int cash = 0;
                        if (!int.TryParse(sale.TotalCash, out cash))
                            continue;
                        if (cash > upper)
                            continue;
                    }
                    ret.Add(o);
                }
                if (searchType == SearchType.NonFiscal && o is NonFiscalObject)
                {
                    ret.Add(o);
                }
                if (searchType == SearchType.Reports && o is ReportObject)
                {
                    ret.Add(o);
                }
            }

            return ret;
        }

        string MakeSeparator(int len)
        {
            return MakeSeparator(len, '=');
        }

        /// <summary>
        /// Repeats one character len times; a len of zero gives an empty string.
        /// </summary>
        string MakeSeparator(int len, char c)
        {
            StringBuilder sb = new StringBuilder(len);
            for (int i = 0; i < len; i++) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Builds a per-item text listing in tbInfo: one line per matching item, then a header,
        /// then totals grouped by currency. The returned list holds the sale once per matching
        /// item, so a sale with two matching items appears twice.
        /// </summary>
        List<DataObject> FilterSalesByItemSmmary(List<DataObject> objects)
        {
            var ret = new List<DataObject>();
            StringBuilder sb = new StringBuilder();
            int len = 0;

            List<ReportInfo> reports = null;
            ReportInfo curReport = new ReportInfo();

            string st = tbSearch.Text.ToUpper().Trim();
            SearchType searchType = (SearchType)cbSearchType.SelectedIndex;
            foreach (DataObject o in objects)
            {
                if ((searchType == SearchType.FiscalReceipts || searchType == SearchType.CancelledReceipts) && o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    if (sale.Cancelled != (searchType == SearchType.CancelledReceipts))
                        continue;

                    foreach (SaleItem si in sale.Items)
                    {
                        // Items with zero quantity add no line and no totals.
                        if (si.Quantity == 0)
                            continue;
                        if (!String.IsNullOrEmpty(st))
                        {
                            if (!String.IsNullOrEmpty(st) && cbFilterFullMatch.Checked && !si.Name.Equals(st))
                                continue;
                            if (!String.IsNullOrEmpty(st) && !cbFilterFullMatch.Checked && !si.Name.Contains(st))
                                continue;
                        }
                        if (cbFilterVAT.Checked && !si.Group.Equals(cbVATGroup.SelectedItem.ToString()))
                            continue;
                        // If building the line throws, for example when the sale has no tax entry
                        // for the item's group, that item is skipped completely: no line, no
                        // totals, no list entry.
                        try
                        {
                            String s = sale.ZReportNum.ToString("D4") + " " + sale.SaleNum.ToString("D7") + " " + sale.Date.ToString("dd-MM-yyyy") + " " + si.Name.PadRight(42) + (" x " + DataObject.GetQuantity(si.Quantity)).PadLeft(15) + " " + DataObject.GetString(si.TotalPrice).PadLeft(15) + " " + sale.TotalCashCurrency + " " + sale.TaxGroups[si.Group].Percent.PadLeft(10);
                            sb.AppendLine(s);
                            // The width of the last line sets the separator width; with no
                            // matching item it stays 0 and the separators are empty.
                            len = s.Length;
                            if (sale.ZReportNum == 5)
                                Debug.WriteLine("wweee");
                            if (reports == null)
                            {
                                reports = new List<ReportInfo>();
                                curReport = new ReportInfo();
                                curReport.Currency = sale.TotalCashCurrency;
                            }
                            // A new currency group starts whenever the currency differs from the
                            // running group, so groups follow runs of sales: the currencies A, B,
                            // A produce three total lines.
                            if (!sale.TotalCashCurrency.Equals(curReport.Currency))
                            {
                                reports.Add(curReport);
                                curReport = new ReportInfo();
                                curReport.Currency = sale.TotalCashCurrency;
                            }
                            curReport.Price += si.TotalPrice;
                            curReport.Quantity += si.Quantity;
                            curReport.Count++;
                            curReport.nSales++;
                            ret.Add(o);
                        }
                        catch
                        {
                            Debug.WriteLine("blah");
                        }
                    }
                }
            }
            // reports is still null only when no item matched, and then nSales is 0, so the Add is
            // never reached on null.
            if (curReport.nSales > 0)
                reports.Add(curReport);
            String separator = MakeSeparator(len);
            var sbs = new StringBuilder();
            sbs.AppendLine("WYSZUKIWANIE TOWARU");
            sbs.AppendLine("Nazwa: " + st);
            // The header shows the date period when that filter is on, otherwise the report range
            // from the combos, re-padded to four digits.
            if (cbFilterPeriod.Checked)
            {
                sbs.AppendLine("Zakres: " + dtDateFrom.Value.ToString("dd-MM-yyyy") + " -> " + dtDateTo.Value.ToString("dd-MM-yyyy"));
            }
            else
                sbs.AppendLine("Zakres: " + int.Parse((string)cbReportFrom.SelectedItem).ToString("D4") + " -> " + int.Parse((string)cbReportTo.SelectedItem).ToString("D4"));
            sbs.AppendLine(separator);
            // The header is put in front only now, because the separator width is known only after
            // the last line has been built.
            sb.Insert(0, sbs.ToString());
            sb.AppendLine(separator);
            if (reports == null)
                reports = new List<ReportInfo>();
            foreach (ReportInfo r in reports)
            {
                sb.AppendLine("POZ.: " + r.Count.ToString().PadRight(15) + " ILOŚĆ: " + DataObject.GetQuantity(r.Quantity).PadRight(15) + " KWOTA: " + DataObject.GetString(r.Price).PadRight(15) + " " + r.Currency);
                sb.AppendLine(separator.Replace('=', '-'));
            }
            tbInfo.Text = sb.ToString();

            return ret;
        }

        /// <summary>
        /// Pads left by half of the spare width, rounded down, and fills the rest on the right, for
        /// example "ABC" at width 10 gives 3 spaces, "ABC", then 4 spaces. A string longer than len
        /// comes back unchanged.
        /// </summary>
        string CenterString(string str, int len)
        {
            StringBuilder sb = new StringBuilder(len);
            for (int i = 0; i < (len - str.Length) / 2; i++)
                sb.Append(' ');
            sb.Append(str);
            for (int i = sb.Length; i < len; i++)
                sb.Append(' ');
            return sb.ToString();
        }

        /// <summary>
        /// A value is treated as a whole number or as a decimal amount only by whether it contains
        /// '.'.
        /// </summary>
        bool IsInt(string data)
        {
            return !data.Contains(".");
        }

        bool IsFloat(string data)
        {
            return data.Contains(".");
        }

        /// <summary>
        /// Puts str1 on the left and str2 flush right within len characters, then a line break. For
        /// example ("A", "12", 6) gives "A   12". When the two together are longer than len, no
        /// spaces are added and they run together.
        /// </summary>
        string BuildLine(string str1, string str2, int len)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(str1);
            for (int i = str1.Length; i < len - str2.Length; i++)
                sb.Append(' ');
            sb.AppendLine(str2);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the detailed report view into tbInfo: a header for the month or period, then each
        /// Z report's prefix lines, its VAT rates when they change, its totals grouped by key
        /// prefix and its currency, and finally the combined summary from
        /// GenerateSummaryFromReports. It returns the reports it printed.
        /// </summary>
        List<DataObject> FilterReports(List<DataObject> objects)
        {
            StringBuilder sb = new StringBuilder(10485760);
            List<DataObject> ret = new List<DataObject>();
            List<string> rates = new List<string>();
            int separatorLen = 42;
            string separator = MakeSeparator(separatorLen);
            int from = 0, to = 0;

            GetZReportInfo(objects, out from, out to);
            DateTime initTime = DateTime.Now, lastTime = DateTime.Now;
            GetDateInfo(objects, out initTime, out lastTime, typeof(ReportObject));

            if (!string.IsNullOrEmpty(tbInfo.Text))
                tbInfo.Text += "\r\n";

            // The NIP printed at the top comes from the first report; it stays empty when the list
            // holds no report.
            string nip = "";
            DataObject firstReport = objects.Find(o => o is ReportObject);
            if (firstReport != null)
            {
                nip = firstReport.NIP;
            }

            StringBuilder monthlyHeader = new StringBuilder();
            monthlyHeader.AppendLine(nip);
            monthlyHeader.AppendLine(DateTime.Now.ToString("dd-MM-yyyy"));
            var monthlyTitle = "RAPORT MIESIĘCZNY Z PAMIĘCI " + (IsEJ() ? "CHRONIONEJ" : "FISKALNEJ");
            var periodTitle = "RAPORT OKRESOWY Z PAMIĘCI " + (IsEJ() ? "CHRONIONEJ" : "FISKALNEJ");
            // Header numbers cover reports and sales, while header dates come from reports only.
            monthlyHeader.Append(GenerateReportsHeader(monthlyTitle, periodTitle, from, to, initTime, lastTime, separatorLen));
            monthlyHeader.AppendLine(separator);
            sb.Append(monthlyHeader);
            string lastCurrency = "";

            int i = 0;
            for (i = 0; i < objects.Count; i++)
            {
                if (objects[i] is ReportObject)
                {
                    ReportObject report = (ReportObject)objects[i];
                    if(string.IsNullOrEmpty(lastCurrency))
                        lastCurrency = report.Currency;
                    foreach (String t in report.Prefix)
                        sb.AppendLine(t);
                    // rates persists across the loop. The first report prints its rates without a
                    // heading, and later reports print rates only when they contain one not seen
                    // before.
                    sb.Append(GenerateReportRates(rates, report, separatorLen));
                    // Totals print in three groups by key prefix, SPRZEDAŻ, then KWOTA, then
                    // ŁĄCZNA; keys starting with none of these are not printed.
                    ReportPrintTotals("SPRZEDAŻ", report.Totals, sb, separatorLen);
                    ReportPrintTotals("KWOTA", report.Totals, sb, separatorLen);
                    ReportPrintTotals("ŁĄCZNA", report.Totals, sb, separatorLen);
                    sb.AppendLine(report.Currency);
                    sb.AppendLine(separator);
                    ret.Add(objects[i]);
                }
            }
            GenerateSummaryFromReports("ŁĄCZNY RAPORT OKRESOWY", "ŁĄCZNY RAPORT OKRESOWY", objects, sb);
            tbInfo.Text = sb.ToString();

            return ret;
        }

        /// <summary>
        /// Chooses the monthly or the period layout from the month checkbox.
        /// </summary>
        public string GenerateReportsHeader(string monthlyTitle, string title, int fromReport, int toReport, DateTime fromDate, DateTime toDate, int separatorLen)
        {
            return GenerateReportsHeader(cbFilterMonth.Checked, monthlyTitle, title, fromReport, toReport, fromDate, toDate, separatorLen);
        }

        /// <summary>
        /// Builds a centered header. Each '\n'-separated title line is centered separately. The
        /// monthly layout shows the month of fromDate and the report range; the period layout shows
        /// the report range and both dates.
        /// </summary>
        public string GenerateReportsHeader(bool monthly, string monthlyTitle, string title, int fromReport, int toReport, DateTime fromDate, DateTime toDate, int separatorLen)
        {
            StringBuilder sb = new StringBuilder();
            if (monthly)
            {
                foreach (var l in monthlyTitle.Split('\n'))
                    sb.AppendLine(CenterString(l, separatorLen));
                sb.AppendLine(CenterString(fromDate.ToString("MM-yyyy"), separatorLen));
                sb.AppendLine(CenterString("NR RAPORTU OD: " + fromReport.ToString("D4") + " DO: " + toReport.ToString("D4"), separatorLen));
            }
            else
            {
                foreach (var l in title.Split('\n'))
                    sb.AppendLine(CenterString(l, separatorLen));
                sb.AppendLine(CenterString("NR RAPORTU OD: " + fromReport.ToString("D4") + " DO: " + toReport.ToString("D4"), separatorLen));
                sb.AppendLine(CenterString("OD DATY: " + fromDate.ToString("dd-MM-yyyy"), separatorLen));
                sb.AppendLine(CenterString("DO DATY: " + toDate.ToString("dd-MM-yyyy"), separatorLen));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tracks the VAT rate lines across calls through the caller's OldRates. On the first call
        /// it records and prints the rates without a heading. Later, if the report has any rate
        /// line not in OldRates, it prints the "new rates" heading with the report number and date,
        /// then replaces OldRates and prints them. For example, old {A 23%, B 8%} and new {A 23%, B
        /// 5%} prints the heading; a report listing only {A 23%} prints nothing and leaves OldRates
        /// unchanged.
        /// </summary>
        string GenerateReportRates(List<string> OldRates, ReportObject report, int separatorLen)
        {
            StringBuilder sb = new StringBuilder();
            bool print = false, updateRates = false;

            if (OldRates.Count == 0)
            {
                print = false;
                updateRates = true;
            }
            else
            {
                foreach (var r in report.Rates)
                {
                    if (!OldRates.Contains(r))
                    {
                        print = true;
                        updateRates = true;
                    }
                }
            }

            if (print)
            {
                sb.AppendLine(CenterString("NOWE STAWKI PTU", separatorLen));
                // When the report carries no separate rate-change date, its own date is shown.
                DateTime nrd = report.NewRatesDate;
                if (nrd == DateTime.MinValue)
                    nrd = report.Date;
                sb.AppendLine(BuildLine("OD RAPORTU " + report.ZReportNum.ToString("D4"), nrd.ToString("dd-MM-yyyy"), separatorLen));
            }

            if (updateRates)
            {
                OldRates.Clear();
                OldRates.AddRange(report.Rates);
                foreach (String r in report.Rates)
                {
                    sb.AppendLine(r);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the 1-based position of the first key that data starts with, or 0 when none
        /// does.
        /// </summary>
        int IsKey(string data, string[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (data.StartsWith(keys[i]))
                    return i + 1;
            }
            return 0;
        }

        /// <summary>
        /// Wraps a single totals map under the key "XXX", which ReportPrintTotals then prints after
        /// every value.
        /// </summary>
        string BuildSummaryByTotals(Dictionary<string, string> Totals, Dictionary<string, string> Zdarzenia, int separatorLen, bool addCurrency)
        {
            var TotalsCurrency = new Dictionary<string, Dictionary<string, string>>();
            TotalsCurrency["XXX"] = Totals;
            return BuildSummaryByTotals(TotalsCurrency, Zdarzenia, separatorLen, addCurrency);
        }

        /// <summary>
        /// Prints the totals block twice. Each pass shows SPRZEDAŻ and KWOTA per currency followed
        /// by the events section; the first pass also shows ŁĄCZNA. Event lines for non-fiscal
        /// documents are moved after all other event lines.
        /// </summary>
        string BuildSummaryByTotals(Dictionary<string, Dictionary<string, string>> TotalsCurrency, Dictionary<string, string> Zdarzenia, int separatorLen, bool addCurrency)
        {
            string separator = MakeSeparator(separatorLen);
            StringBuilder sb = new StringBuilder();
            List<string> lines = new List<string>();

            string[] eventSkip = new string[] {"SYTUACJE AWARYJNE", "PROGRAMOWANIE L", "PROGRAMOWANIE O", "ZMIANY W BAZIE", "PARAGONY", "PARAGONY ANULOWANE", "WARTOŚĆ PARAGONÓW ANULOWANYCH", "DOKUMENTY NIEFISKALNE" };

            for (int i = 0; i < 2; i++)
            {
                sb.AppendLine(separator);
                foreach (String curr in TotalsCurrency.Keys)
                {
                    Dictionary<string, string> Totals = TotalsCurrency[curr];
                    ReportPrintTotals("SPRZEDAŻ", Totals, sb, separatorLen, curr);
                    sb.AppendLine(separator);
                    ReportPrintTotals("KWOTA", Totals, sb, separatorLen, curr);
                    sb.AppendLine(separator);
                }

                if (i == 0)
                {
                    foreach (String curr in TotalsCurrency.Keys)
                    {
                        Dictionary<string, string> Totals = TotalsCurrency[curr];
                        ReportPrintTotals("ŁĄCZNA", Totals, sb, separatorLen, curr);
                    }
                    sb.AppendLine(separator);
                }

                lines.Clear();
                foreach (String key in Zdarzenia.Keys)
                {
                    // These keys carry a three-character currency code at the end. The code is cut
                    // from the label and, when addCurrency is set, put after the value; for a key
                    // ending in EUR the value becomes "12.50 EUR".
                    if (key.StartsWith("WARTOŚĆ PARAGONÓW ANULOWANYCH"))
                    {
                        string c = key.Substring(key.Length - 3);
                        lines.Add(BuildLine(key.Substring(0, key.Length - 3), Zdarzenia[key] + (addCurrency ? " " + c : ""), separatorLen));
                    }
                    else
                    {
                        // For cancelled-receipt counts the code stays in the label, separated by a
                        // space, and the value is unchanged.
                        if (key.StartsWith("PARAGONY ANULOWANE"))
                        {
                            string c = key.Substring(key.Length - 3);
                            lines.Add(BuildLine(key.Substring(0, key.Length - 3) + " " + c, Zdarzenia[key], separatorLen));
                        }
                        else
                            lines.Add(BuildLine(key, Zdarzenia[key], separatorLen));
                    }
                }
                sb.AppendLine(CenterString("ZDARZENIA", separatorLen));
                foreach (string l in lines)
                {
                    if (!l.StartsWith("DOKUMENTY NIEFISKALNE"))
                        sb.Append(l);
                }
                foreach (string l in lines)
                {
                    if (l.StartsWith("DOKUMENTY NIEFISKALNE"))
                        sb.Append(l);
                }
            }
            sb.AppendLine(separator);
            return sb.ToString();

        }

        /// <summary>
        /// Appends one right-aligned line per entry whose key starts with the given prefix, in the
        /// dictionary's enumeration order, adding the currency after the value when one is given.
        /// </summary>
        void ReportPrintTotals(string key, Dictionary<string, string> totals, StringBuilder sb, int lineLen, string currency = null)
        {
            foreach (var kv in totals)
            {
                if (kv.Key.StartsWith(key))
                {
                    sb.Append(BuildLine(kv.Key, currency != null ? kv.Value + " " + currency : kv.Value, lineLen));
                }
            }
        }

        /// <summary>
        /// Builds the combined summary: reports are grouped by currency symbol, their totals are
        /// summed per currency, and their event counts are summed across all currencies. The result
        /// is written under a header with the rate information, the current time and ECRID.
        /// </summary>
        void GenerateSummaryFromReports(string monthlyTitle, string tittle, List<DataObject> allobjects, StringBuilder sb)
        {
            var DictCurrency = GetObjectsByCurrency(allobjects, typeof(ReportObject));
            var TotalsCurrency = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> EventTotals = new Dictionary<string, string>();
            StringBuilder sr = new StringBuilder();
            string separator = MakeSeparator(42);

            StringBuilder reportRatesChanges = new StringBuilder();
            ReportObject lastReport = null;
            // Scans from the end, so only the latest report with a rate change is shown.
            for (int i = allobjects.Count - 1; i >= 0; i--)
            {
                if (!(allobjects[i] is ReportObject))
                    continue;
                ReportObject rep = (ReportObject)allobjects[i];
                if (rep.RatesChanged)
                {
                    reportRatesChanges.Append(BuildLine("ZMIANA STAWEK PTU", rep.Date.ToString("dd-MM-yyyy HH:mm"), 42));
                    foreach (String r in rep.Rates)
                        reportRatesChanges.AppendLine(r);
                    break;
                }
            }

            List<string> Rates = new List<string>();

            foreach (String currency in DictCurrency.Keys)
            {
                if (!TotalsCurrency.ContainsKey(currency))
                    TotalsCurrency[currency] = new Dictionary<string, string>();
                foreach (DataObject o in DictCurrency[currency])
                {
                    ReportObject report = (ReportObject)o;
                    // lastReport is set on the first report of the first currency group, so the
                    // rate block and the rate-change block are added once in total.
                    if (lastReport == null)
                    {
                        string rateLines = GenerateReportRates(Rates, report, 42);
                        sr.Append(rateLines);
                        if (!string.IsNullOrEmpty(rateLines))
                            sr.AppendLine(separator.Replace("=", "-"));
                        lastReport = report;
                        sr.Append(reportRatesChanges.ToString());
                    }
                    foreach (String key in report.Totals.Keys)
                    {
                        string value = "0";
                        if (TotalsCurrency[currency].ContainsKey(key))
                            value = TotalsCurrency[currency][key].Split(' ')[0];

                        if (IsInt(report.Totals[key]))
                        {
                            int v1, v2;
                            v1 = int.Parse(value);
                            v2 = int.Parse(report.Totals[key]);
                            v1 = v1 + v2;
                            value = v1.ToString();
                        }
                        // Decimal values are added as integers with the '.' removed and read back
                        // as hundredths. For example, starting from "0": "12.50" gives 1250, shown
                        // as "12.50"; adding "3.75" gives 1250 + 375 = 1625, shown as "16.25".
                        if (IsFloat(report.Totals[key]))
                        {
                            int v1, v2;
                            v1 = int.Parse(value.Replace(".", ""));
                            v2 = int.Parse(report.Totals[key].Replace(".", ""));
                            v1 = v1 + v2;
                            value = (v1 / 100) + "." + (v1 % 100).ToString("D2");
                        }
                        TotalsCurrency[currency][key] = value;
                    }

                    //add events
                    foreach (String key in report.Zdarzenia.Keys)
                    {
                        string value = "0";
                        if (EventTotals.ContainsKey(key))
                            value = EventTotals[key];
                        if (IsInt(report.Zdarzenia[key]))
                        {
                            int v1, v2;
                            v1 = int.Parse(value);
                            v2 = int.Parse(report.Zdarzenia[key]);
                            v1 = v1 + v2;
                            value = v1.ToString();
                        }
                        if (IsFloat(report.Zdarzenia[key]))
                        {
                            int v1, v2;
                            v1 = int.Parse(value.Replace(".", ""));
                            v2 = int.Parse(report.Zdarzenia[key].Replace(".", ""));
                            v1 = v1 + v2;
                            value = (v1 / 100) + "." + (v1 % 100).ToString("D2");
                        }
                        EventTotals[key] = value;
                    }
                }
            }
            // Header numbers come from sales and reports; header dates come from reports only.
            int from = 0, to = 0;
            GetZReportInfo(allobjects, out from, out to);
            DateTime initTime = DateTime.Now, lastTime = DateTime.Now;
            GetDateInfo(allobjects, out initTime, out lastTime, typeof(ReportObject));
            sb.Append(GenerateReportsHeader(cbFilterMonth.Checked, monthlyTitle, tittle, from, to, initTime, lastTime, 42));
            sb.AppendLine(separator);
            sb.Append(sr.ToString());
            sb.Append(BuildSummaryByTotals(TotalsCurrency, EventTotals, 42, true));
            // Right-aligns the current time, HH:mm, on a 42-character line.
            string s = DateTime.Now.ToString("HH:mm");
            for (int k = 0; k < 42 - s.Length; k++)
                sb.Append(' ');
            sb.AppendLine(s);
            sb.AppendLine(CenterString(ECRID, 42));
        }

        /// <summary>
        /// Width of the longest line in the first object's data, but at least 20; an empty list
        /// gives 20.
        /// </summary>
        int GetLineLen(List<DataObject> objects)
        {
            int l = 20;
            if (objects.Count > 0)
            {
                foreach (string s in objects[0].Data)
                {
                    if (s.Length > l)
                        l = s.Length;
                }
            }
            return l;
        }

        /// <summary>
        /// Groups objects of exactly type t, excluding derived types, by currency symbol, keeping
        /// input order within each group. Matches are cast to ReportObject, so t must be
        /// ReportObject or a type derived from it.
        /// </summary>
        Dictionary<string, List<DataObject>> GetObjectsByCurrency(List<DataObject> objects, Type t)
        {
            var ret = new Dictionary<string, List<DataObject>>();
            foreach (var o in objects)
            {
                if (o.GetType() == t)
                {
                    string sym = ((ReportObject)o).CurrencySymbol;

                    if (!ret.ContainsKey(sym))
                        ret[sym] = new List<DataObject>();
                    ret[sym].Add(o);
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends to tbInfo, which FilterResults has already cleared.
        /// </summary>
        void FilterReportsSummary(List<DataObject> allobjects)
        {
            var sb = new StringBuilder();
            var title = "SKRÓCONY RAPORT MIESIĘCZNY\nZ PAMIĘCI " + (IsEJ() ? "CHRONIONEJ" : "FISKALNEJ");
            var periodTitle = "SKRÓCONY RAPORT OKRESOWY\nZ PAMIĘCI " + (IsEJ() ? "CHRONIONEJ" : "FISKALNEJ");
            GenerateSummaryFromReports(title, periodTitle, allobjects, sb);
            tbInfo.Text += sb.ToString();
        }

        /// <summary>
        /// Lowest and highest report numbers over sales and reports, with 0 as "not set", and the
        /// count of distinct numbers. For example, sales in reports 5 and 5 plus reports 4 and 6
        /// give 4, 6 and a count of 3.
        /// </summary>
        int GetZReportInfo(List<DataObject> objects, out int fromReport, out int toReport)
        {
            fromReport = 0;
            toReport = 0;

            List<int> counter = new List<int>();

            foreach (DataObject o in objects)
            {
                if (o is SaleObject)
                {
                    SaleObject sale = (SaleObject)o;
                    if (fromReport == 0 || sale.ZReportNum < fromReport)
                        fromReport = sale.ZReportNum;
                    if (toReport == 0 || sale.ZReportNum > toReport)
                        toReport = sale.ZReportNum;
                    if (!counter.Contains(sale.ZReportNum))
                        counter.Add(sale.ZReportNum);
                }
                if (o is ReportObject)
                {
                    ReportObject report = (ReportObject)o;
                    if (fromReport == 0 || report.ZReportNum < fromReport)
                        fromReport = report.ZReportNum;
                    if (toReport == 0 || report.ZReportNum > toReport)
                        toReport = report.ZReportNum;
                    if (!counter.Contains(report.ZReportNum))
                        counter.Add(report.ZReportNum);
                }
            }

            return counter.Count;
        }

        List<DataObject> GetObjectsList(Dictionary<string, List<DataObject>> objects)
        {
            List<DataObject> list = new List<DataObject>();
            foreach (List<DataObject> l in objects.Values)
                list.AddRange(l);
            return list;
        }

        /// <summary>
        /// Uses the current time as a "not set yet" marker, so the first dated object sets both
        /// bounds. Objects without a date, or of another exact type when objType is given, are
        /// skipped. With no match both bounds stay at the current time, including its time of day.
        /// </summary>
        void GetDateInfo(List<DataObject> objects, out DateTime fromDate, out DateTime toDate, Type objType = null)
        {
            DateTime now = DateTime.Now;
            fromDate = now;
            toDate = now;

            foreach (DataObject o in objects)
            {
                if (o.Date == DateTime.MinValue)
                {
                    continue;
                }
                if (objType != null && objType != o.GetType())
                    continue;
                if (o.Date.Date < fromDate || fromDate == now)
                    fromDate = o.Date.Date;
                if (o.Date.Date > toDate || toDate == now)
                    toDate = o.Date.Date;
            }
        }

        /// <summary>
        /// Runs every 50 ms and performs the pending filter once the deadline set by FilterResults
        /// has passed.
        /// </summary>
        private void timUpdateUI_Tick(object sender, EventArgs e)
        {
            if (displayTimeTicks != 0 && Environment.TickCount >= displayTimeTicks)
                FilterResults(true);
        }

        void FilterResults()
        {
            FilterResults(false);
        }

        /// <summary>
        /// A non-forced call only schedules a run 60 ms ahead. Every new call pushes the deadline
        /// back, so a burst of keystrokes gives one run, roughly 60 to 110 ms after the last one. A
        /// forced call rebuilds the list or report at once.
        /// </summary>
        void FilterResults(bool forced)
        {
            if (filtering)
                return;

            if (!forced)
            {
                // The timer is turned off again inside each forced run, so it ticks only while a
                // run is pending.
                timUpdateUI.Enabled = true;
                displayTimeTicks = Environment.TickCount + 60;
            }
            else
            {
                tbInfo.Text = "";
                filtering = true;
                timUpdateUI.Enabled = false;
                var objects = FilterObjects();
                lbResult.Items.Clear();
                tbInfo.Clear();
                found.Clear();
                List<string> coll = new List<string>();
                // An exception from a view builder is swallowed; found keeps the empty list
                // cleared above, because the assignment never happens.
                try
                {
                    if (rbListItems.Checked)
                    {
                        if (rbItemsShowFull.Checked)
                            found = FilterSalesByItem(objects);
                        if (rbItemsShowSummary.Checked)
                            found = FilterSalesByItemSmmary(objects);
                    }
                    if (rbListReports.Checked)
                    {
                        if (rbReportsShowFull.Checked)
                            FilterReports(objects);
                        if (rbReportsShowShort.Checked)
                            FilterReportsSummary(objects);
                    }
                }
                catch (Exception)
                { 

                }

                // Row text by type: in All mode the date plus the title. A sale shows its number
                // and report, for example "0000015/0012", or its ID when it has no sale number. A
                // report shows its number, and anything else its ID.
                SearchType searchType = (SearchType)cbSearchType.SelectedIndex;
                foreach (DataObject s in found)
                {
                    if (searchType == SearchType.All)
                    {
                        String d = ((s.Date != DateTime.MinValue) ? s.Date.ToString("dd-MM-yyyy HH:mm") + " " : "");
                        d += s.Title;
                        coll.Add(d);
                    }
                    else
                    {
                        if (s is SaleObject)
                        {
                            string saleDate = (s.Date != DateTime.MinValue) ? s.Date.ToString("dd-MM-yyyy HH:mm") + " " : "";
                            if ((s as SaleObject).SaleNum != 0)
                            {
                                saleDate += (s as SaleObject).SaleNum.ToString("D7") + "/" + (s as SaleObject).ZReportNum.ToString("D4");
                            }
                            else
                            {
                                saleDate += s.ID.ToString("D7");
                            }
                            coll.Add(saleDate);
                        }
                        else
                            if (s is ReportObject)
                            {
                                coll.Add(s.Date.ToString("dd-MM-yyyy HH:mm") + " " + (s as ReportObject).ZReportNum.ToString("D4"));
                            }
                            else
                            {
                                coll.Add(s.Date.ToString("dd-MM-yyyy HH:mm") + " " + s.ID.ToString("D7"));
                            }
                    }
                }
                lbResult.Items.AddRange(coll.ToArray());

                // In FM mode, when the document list has no selection, tbInfo shows the
                // fiscal-memory details instead.
                if (IsFM() && fiscalMemory != null && rbListItems.Checked && lbResult.SelectedIndex == -1)
                    ShowFM(fiscalMemory);

                filtering = false;
                lock (this)
                {
                    // Resetting the deadline stops the timer's tick from starting another run.
                    displayTimeTicks = 0;
                }
            }
        }

        private void tbSearch_TextChanged(object sender, EventArgs e)
        {
            FilterResults();
        }

        /// <summary>
        /// Shows the selected object's logo and raw lines; it looks up found at the list index,
        /// relying on the two being aligned.
        /// </summary>
        private void lbResult_SelectedIndexChanged(object sender, EventArgs e)
        {
            tbInfo.Text = "";
            pbLogo.Image = null;
            if (lbResult.SelectedIndex == -1)
                return;

            DataObject obj = found[lbResult.SelectedIndex];
            pbLogo.Image = obj.Image;
            if (obj.RawData != null)
            {
                foreach (String s in found[lbResult.SelectedIndex].RawData)
                {
                    tbInfo.Text += s + "\r\n";
                }
            }
        }

        private void cbFullMatch_CheckedChanged(object sender, EventArgs e)
        {
            FilterResults();
        }

        private void cbSearchVAT_SelectedIndexChanged(object sender, EventArgs e)
        {
            FilterResults();
        }

        private void cbFilterVAT_CheckedChanged(object sender, EventArgs e)
        {
            cbVATGroup.Enabled = cbFilterVAT.Checked;
            FilterResults();
        }

        /// <summary>
        /// The three range filters exclude each other: checking one unchecks the other two, and
        /// each of those changes raises its own handler, whose FilterResults calls merge through
        /// the debounce.
        /// </summary>
        private void cbFilterReportNumber_CheckedChanged(object sender, EventArgs e)
        {
            cbReportFrom.Enabled = cbReportTo.Enabled = cbFilterReportNumber.Checked;
            if ((sender as CheckBox).Checked)
            {
                cbFilterMonth.Checked = false;
                cbFilterPeriod.Checked = false;
            }
            FilterResults();
        }

        private void cbFilterPeriod_CheckedChanged(object sender, EventArgs e)
        {
            dtDateFrom.Enabled = dtDateTo.Enabled = cbFilterPeriod.Checked;
            if ((sender as CheckBox).Checked)
            {
                cbFilterMonth.Checked = false;
                cbFilterReportNumber.Checked = false;
            }
            FilterResults();
        }

        /// <summary>
        /// Keeps From at or below To by combo index, which matches numeric order because of the D4
        /// padding. Setting the index raises this handler again, which then finds no conflict.
        /// </summary>
        private void cbReportFrom_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbReportFrom.SelectedIndex != -1 && cbReportTo.SelectedIndex != -1 && cbReportFrom.SelectedIndex > cbReportTo.SelectedIndex)
                cbReportFrom.SelectedIndex = cbReportTo.SelectedIndex;
            FilterResults();
        }

        private void cbReportTo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbReportFrom.SelectedIndex != -1 && cbReportTo.SelectedIndex != -1 && cbReportFrom.SelectedIndex > cbReportTo.SelectedIndex)
                cbReportTo.SelectedIndex = cbReportFrom.SelectedIndex;
            FilterResults();
        }

        /// <summary>
        /// Clamps the start date to no later than the end date and no earlier than the data's first
        /// date; it writes back only on change, which stops the handler from repeating itself.
        /// </summary>
        private void dtFromDate_ValueChanged(object sender, EventArgs e)
        {
            DateTime d = dtDateFrom.Value;
            if (d > dtDateTo.Value)
                d = dtDateTo.Value;
            if (d < dataMinDate)
                d = dataMinDate;
            if (d != dtDateFrom.Value)
                dtDateFrom.Value = d;
            FilterResults();
        }

        /// <summary>
        /// Clamps the end date to no earlier than the start date and no later than the data's last
        /// date.
        /// </summary>
        private void dtToDate_ValueChanged(object sender, EventArgs e)
        {
            DateTime d = dtDateTo.Value;
            if (dtDateFrom.Value > dtDateTo.Value)
                d = dtDateFrom.Value;
            if (d > dataMaxDate)
                d = dataMaxDate;
            if (d != dtDateTo.Value)
                dtDateTo.Value = d;
            FilterResults();
        }

        /// <summary>
        /// Lists the fiscal-memory identity records in tbInfo. With no EJOpen record it returns
        /// without changing tbInfo. The last EJOpen record and the first record of each other type
        /// are shown, and sections whose type has no record are left out.
        /// </summary>
        void ShowFM(FiscalMemory fmrecs)
        {
            var s = new StringBuilder();
            var ejOpen = fmrecs.Records[FMRecordType.EJOpen].GetRecordsAs<FMEJOpen>();
            if (ejOpen.Length == 0)
                return;
            s.AppendLine("Numer nośnika: " + ejOpen[ejOpen.Length - 1].LastReceiptNumber.ToString("D3"));
            FMUniqueNumber[] uniqueNumber = fmrecs.Records[FMRecordType.UniqueNumber].GetRecordsAs<FMUniqueNumber>();
            s.AppendLine("Dane z kasy o numerze unikatowym: " + FiscalMemory.GetStringElement(uniqueNumber[0].Number));
            FMTaxNumber[] taxNumber = fmrecs.Records[FMRecordType.TAXNumber].GetRecordsAs<FMTaxNumber>();
            s.AppendLine("NIP użytkownika kasy: " + FiscalMemory.GetStringElement(taxNumber[0].TaxNumber));
            FMZReport[] Z = fmrecs.Records[FMRecordType.ZReport].GetRecordsAs<FMZReport>();
            if (Z.Length != 0)
                s.AppendLine("Raport początkowy: " + Z[0].ReportNumber.ToString("D4") + " z dnia " + FiscalMemory.GetDateElement(Z[0].Date));

            FMFiscalize[] fiscArray = fmrecs.Records[FMRecordType.Fiscalize].GetRecordsAs<FMFiscalize>();
            if (fiscArray.Length != 0)
            {
                FMFiscalize fisc = fiscArray[0];
                s.AppendLine("\r\nFiskalizacja:");
                s.AppendLine("Data: " + FiscalMemory.GetDateElement(fisc.Date).ToString("MM-dd-yyyy HH:mm"));
                s.AppendLine("Typ wysyłki: " + FiscalMemory.GetStringElement(fisc.ShipmentType));
                s.AppendLine("Typ własności: " + fisc.OwnershipType.ToString());
                s.AppendLine("Sposób użytkowania: " + fisc.WayOfUsage.ToString());
                s.AppendLine("Urząd Skarbowy: " + FiscalMemory.GetStringElement(fisc.TaxOfficeID));
                s.AppendLine("Dane serwisanta: " + FiscalMemory.GetStringElement(fisc.ServiceManName));
                s.AppendLine("Numer identyfikatowa: " + FiscalMemory.GetStringElement(fisc.ServiceManID));
                s.AppendLine("NIP serwisu: " + FiscalMemory.GetStringElement(fisc.ServiceManServiceNIP));
            }
            FMFiscalizeConfirm[] fiscConfirmArray = fmrecs.Records[FMRecordType.FiscalizeConfirmation].GetRecordsAs<FMFiscalizeConfirm>();
            if (fiscConfirmArray.Length != 0)
            {
                FMFiscalizeConfirm fiscConf = fiscConfirmArray[0];
                s.AppendLine("\r\nPotwierdzenie fiskalizacji:");
                s.AppendLine("Data: " + FiscalMemory.GetDateElement(fiscConf.Date).ToString("MM-dd-yyyy HH:mm"));
            }
            FMDefiscalize[] defArray = fmrecs.Records[FMRecordType.Defiscalize].GetRecordsAs<FMDefiscalize>();
            if (defArray.Length != 0)
            {
                FMDefiscalize def = defArray[0];
                s.AppendLine("\r\nDefiscalize:");
                s.AppendLine("Data: " + FiscalMemory.GetDateElement(def.Date).ToString("MM-dd-yyyy HH:mm"));
                s.AppendLine("Type: " + def.Type.ToString());
            }
            FMRegister[] regArray = fmrecs.Records[FMRecordType.Register].GetRecordsAs<FMRegister>();
            if (regArray.Length != 0)
            {
                FMRegister reg = regArray[0];
                s.AppendLine("\r\nNumer ewidencyjny:");
                s.AppendLine("Data: " + FiscalMemory.GetDateElement(reg.Date).ToString("MM-dd-yyyy HH:mm"));
                s.AppendLine("Numer: " + FiscalMemory.GetStringElement(reg.Type));
            }
            FMUnregister[] unregArray = fmrecs.Records[FMRecordType.Unregister].GetRecordsAs<FMUnregister>();
            if (unregArray.Length != 0)
            {
                FMUnregister unreg = unregArray[0];
                s.AppendLine("\r\nUnregister:");
                s.AppendLine("Data: " + FiscalMemory.GetDateElement(unreg.Date).ToString("MM-dd-yyyy HH:mm"));
            }

            tbInfo.Text = s.ToString();
        }

        /// <summary>
        /// The part before the first '.' is the device ID. For the item "ABC12345.003", LoadData
        /// gets Devices/ABC12345.003.enc and Devices/ABC12345.fm and uses the one that matches the
        /// mode.
        /// </summary>
        private void cbECRID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbECRID.SelectedIndex == -1)
                return;
            ECRID = ((string)cbECRID.SelectedItem).Split('.')[0];
            LoadData(Path.Combine(DEVICES_FOLDER, cbECRID.SelectedItem + ".enc"), Path.Combine(DEVICES_FOLDER, ECRID + ".fm"));
            tbSearch.Focus();
            btVerify.Visible = IsEJ();
            btSave.Visible = true;
            btSaveAll.Visible = true;
            ShowFilterUI();
        }

        /// <summary>
        /// Settles the view: summary mode is not allowed with the Reports search type, and full
        /// mode is forced instead. tbInfo is stretched over the list column whenever the list is
        /// hidden. The mode buttons are shown only where they apply. The view is then refreshed.
        /// </summary>
        void UpdateInterface()
        {
            SearchType searchType = (SearchType)cbSearchType.SelectedIndex;
            if (rbListItems.Checked)
            {
                if (searchType == SearchType.Reports && rbItemsShowSummary.Checked)
                    rbItemsShowFull.Checked = true;
            }
            if (rbListItems.Checked && rbItemsShowFull.Checked)
            {
                lbResult.Visible = true;
                tbInfo.Left = tbLeft;
                tbInfo.Width = tbWidth;
            }
            if (rbListReports.Checked || (rbListItems.Checked && rbItemsShowSummary.Checked))
            {
                lbResult.Visible = false;
                tbInfo.Left = lbLeft;
                tbInfo.Width = tbWidth + (tbLeft - lbLeft);
            }

            panel2.Visible = rbReportsShowShort.Visible = rbReportsShowFull.Visible = rbListReports.Checked;
            rbItemsShowSummary.Visible = rbItemsShowFull.Visible = rbListItems.Checked;
            if (IsFM())
                rbItemsShowSummary.Visible = rbItemsShowFull.Visible = false;
            if (rbListItems.Checked && searchType == SearchType.Reports)
                rbItemsShowSummary.Visible = rbItemsShowFull.Visible = false;

            FilterResults();
        }

        private void rbResults_CheckedChanged(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        private void rbList_CheckedChanged(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        /// <summary>
        /// The search box is enabled for receipts, cancelled receipts, document number and All; the
        /// name and VAT options for receipts, cancelled receipts and All; the event selector only
        /// for Events. When the box is disabled, its text and the match options are cleared so
        /// hidden settings cannot filter.
        /// </summary>
        private void cbSearchType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SearchType st = (SearchType)cbSearchType.SelectedIndex;
            bool b = st == SearchType.FiscalReceipts || st == SearchType.CancelledReceipts || st == SearchType.DocumentNumber || st == SearchType.All;
            lblSearch.Enabled = tbSearch.Enabled = b;
            panelMatch.Enabled = st == SearchType.FiscalReceipts || st == SearchType.CancelledReceipts || st == SearchType.All;
            cbEventSelect.Enabled = cbEventType.Enabled = (st == SearchType.Events);
            cbEventType.Enabled = cbEventSelect.Enabled && cbEventSelect.Checked;
            if (st == SearchType.DocumentNumber || st == SearchType.All)
                lblSearch.Text = "Podaj numer paragonu";
            else
                lblSearch.Text = "Szukaj po nazwie";
            if (!tbSearch.Enabled)
            {
                tbSearch.Text = "";
                cbFilterFullMatch.Checked = false;
                cbFilterVAT.Checked = false;
            }

            if (formLoaded)
                ShowFilterUI();
        }

        /// <summary>
        /// Saves the text shown in tbInfo; nothing happens when it is empty.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            if (tbInfo.Text.Length <= 0)
            {
                return;
            }
            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = "Text Files|*.txt";
            if (sd.ShowDialog() == DialogResult.OK)
            {
                File.WriteAllText(sd.FileName, tbInfo.Text);
            }
        }

        /// <summary>
        /// The longest line is chosen by character count, which matches its drawn width in a
        /// monospaced font such as tbInfo's.
        /// </summary>
        int FindColumnWidth(Graphics gr, Font body_font, string[] data)
        {
            // Get the longest line.
            string line = "";
            foreach (string line_txt in data)
            {
                if (line_txt.Length > line.Length) line = line_txt;
            }
            // Measure the longest line.
            return (int)(gr.MeasureString(line, body_font).Width);
        }

        /// <summary>
        /// Prints lines in as many columns per page as fit. index and pagenum live in the closure,
        /// so each PrintPage call continues where the last page stopped. Each column is as wide as
        /// the longest line, with 70 units before it.
        /// </summary>
        void PrintData(string[] lines)
        {
            if (lines.Length == 0)
                return;

            Font printFont = tbInfo.Font;
            int index = 0;
            int pagenum = 1;

            try
            {
                System.Drawing.Printing.PrintDocument docToPrint =
                    new System.Drawing.Printing.PrintDocument();
                docToPrint.DocumentName = "Report";
                docToPrint.PrintPage +=
                    new System.Drawing.Printing.PrintPageEventHandler(
                        (s, ev) =>
                        {
                            // Print as many lines as possible.
                            float ypos = 0;
                            int count = 0;
                            float xpos = 70;
                            int col_width = FindColumnWidth(ev.Graphics, printFont, lines);


                            float line_height = printFont.GetHeight(ev.Graphics);

                            RectangleF marginBounds = ev.MarginBounds;
                            RectangleF printableArea = ev.PageSettings.PrintableArea;
                            // Mono leaves the printable area empty, and draws a printed page in points
                            // while it gives the page's bounds in hundredths of an inch: the whole page,
                            // in points, stands in for the area there.
                            if (printableArea.IsEmpty)
                                printableArea = new RectangleF(0, 0, ev.PageBounds.Width * 0.72f, ev.PageBounds.Height * 0.72f);
                            // Usable size: the margin bounds when the origin is at the margins,
                            // otherwise the printable area, with width and height swapped in
                            // landscape.
                            int pageWid =(int)Math.Floor(
                                    docToPrint.OriginAtMargins
                                        ? marginBounds.Width
                                        : ev.PageSettings.Landscape
                                            ? printableArea.Height
                                            : printableArea.Width);
                            int pageHgt =(int)Math.Floor(
                                    docToPrint.OriginAtMargins
                                        ? marginBounds.Height
                                        : ev.PageSettings.Landscape
                                            ? printableArea.Width
                                            : printableArea.Height);

                            // Reserves 70 units on the right, and 140 at the top and bottom for
                            // the top offset and the footer.
                            pageWid -= 70;
                            pageHgt -= 140;
                            while (index < lines.Length)
                            {
                                ypos = 70 + (count * line_height);

                                // A new column starts when the next line would pass the bottom.
                                // With a line height of 13 and pageHgt 960, rows start at y = 70 +
                                // 13k and k runs 0 to 67, so 68 lines fit per column. The page
                                // ends when another column would pass pageWid.
                                if (ypos + line_height > pageHgt)
                                {
                                    xpos += 70 + col_width;
                                    ypos = 70;
                                    count = 0;
                                    if (xpos + col_width > pageWid)
                                        break;
                                }

                                ev.Graphics.DrawString(lines[index++], printFont,
                                    Brushes.Black, xpos, ypos,
                                    new StringFormat());

                                count++;
                            }

                            string footer = "Strona " + pagenum++;
                            int wid = FindColumnWidth(ev.Graphics, printFont, new string[] { footer });
                            // Centered page number, drawn just below the usable height.
                            ev.Graphics.DrawString(footer, printFont, Brushes.Black, (pageWid - wid) / 2, 70 + pageHgt, new StringFormat());

                            if (index < lines.Length)
                                ev.HasMorePages = true;
                            else
                                ev.HasMorePages = false;
                        });
                PrintDialog printDialog = new PrintDialog();
                printDialog.UseEXDialog = true;
                printDialog.Document = docToPrint;
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    docToPrint.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Operacja przerwana: " + ex.Message);
            }
        }

        private void btPrint_Click(object sender, EventArgs e)
        {
            // Lines keep any '\r' left over from the "\r\n" breaks in tbInfo.
            string[] lines = tbInfo.Text.Split('\n');

            PrintData(lines);

        }

        /// <summary>
        /// Shows the type selectors in document mode only, and the search box only in document mode
        /// for EJ files. The match and VAT options are hidden in All mode. UpdateInterface then
        /// refreshes the layout.
        /// </summary>
        private void ShowFilterUI()
        {
            bool v = rbListItems.Checked;

            lblSearchType.Visible = v;
            cbSearchType.Visible = v;
            cbEventSelect.Visible = v;
            cbEventType.Visible = v;

            v = rbListItems.Checked && IsEJ();

            lblSearch.Visible = v;
            tbSearch.Visible = v;
            // SearchType.All is "Wszystkie", where name-match and VAT options do not apply.
            if (v && (SearchType)cbSearchType.SelectedIndex == SearchType.All)
                v = false;
            cbFilterFullMatch.Visible = v;
            cbFilterVAT.Visible = v;
            cbVATGroup.Visible = v;

            UpdateInterface();
        }

        private void rbListItems_CheckedChanged(object sender, EventArgs e)
        {
            ShowFilterUI();
        }

        private void rbListReports_CheckedChanged(object sender, EventArgs e)
        {
            ShowFilterUI();
        }

        /// <summary>
        /// Stores the chosen port, port type and TCP address so FormMain_Load can restore them on
        /// the next start.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            BrareVia.Properties.Settings.Default.Port = (string)cbPort.SelectedItem;
            BrareVia.Properties.Settings.Default.PortType = cbPortType.SelectedIndex;
            BrareVia.Properties.Settings.Default.TCPAddress = tbTCPAddress.Text;
            BrareVia.Properties.Settings.Default.Save();
        }

        private void cbFilterMonth_CheckedChanged(object sender, EventArgs e)
        {
            cbMonth.Enabled = cbFilterMonth.Checked;
            if ((sender as CheckBox).Checked)
            {
                cbFilterReportNumber.Checked = false;
                cbFilterPeriod.Checked = false;
            }

            FilterResults();
        }

        private void cbMonth_SelectedIndexChanged(object sender, EventArgs e)
        {
            FilterResults();
        }

        private void rbReportsShowFull_CheckedChanged(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        private void rbReportsShowShort_CheckedChanged(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        /// <summary>
        /// Refreshes the port list each time it opens. If the list shrank and the old index is out
        /// of range, the assignment throws and the selection stays empty.
        /// </summary>
        private void cbPort_DropDown(object sender, EventArgs e)
        {
            int i = cbPort.SelectedIndex;
            cbPort.Items.Clear();
            cbPort.Items.AddRange(SafeSerialPort.GetPortNames());
            try
            {
                cbPort.SelectedIndex = i;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tries the read up to three times: two failures followed by a success return the third
        /// result, and a third failure is rethrown to DownloadEJ.
        /// </summary>
        private string FiscalReadDocument(Shared.Fiscal fiscal, int number)
        {
            int retry = 0;
            while (true) {
                try
                {
                    return _FiscalReadDocument(fiscal, number);
                } 
                catch (ThreadInterruptedException)
                {
                    // don't retry, interrupted from main UI thread
                    throw;
                } 
                catch {
                    if (retry >= 2)
                        throw;
                    retry++;
                }
            }
        }

        /// <summary>
        /// Reads one document with command 0x7d: the opening call returns five header fields, then
        /// header rows are fetched until the device answers error -100003, then body rows until the
        /// same error. The result is one pipe-separated line with the five fields, the comma-joined
        /// body rows and the header text in Base64, which DownloadEJ writes to the .enc file.
        /// </summary>
        private string _FiscalReadDocument(Shared.Fiscal fiscal, int number)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string[] data = fiscal.CustomCommandSplitError(0x7d, "0\t" + number + "\t9\t");
            int pos = 1;
            string hdr1_0 = data[pos++];
            string hdr1_1 = data[pos++];
            string hdr2_0 = data[pos++];
            string hdr2_1 = data[pos++];
            string hdr2_2 = data[pos++];
            List<byte> hdrLines = new List<byte>();
            for (; ; )
            {
                try
                {
                    // Each header row's second field is stored as code-page-1250 bytes with a '\n'
                    // after it.
                    string[] hdrRow = fiscal.CustomCommandSplitError(0x7d, 1 + "\t", new char[] { ',', '|', '"', '\t' });
                    hdrLines.AddRange(encoding.GetBytes(hdrRow[1] + "\n"));
                }
                catch (Shared.FiscalException ex)
                {
                    if (ex.errorCode != -100003)
                        throw;
                    break;
                }
            }

            StringBuilder sbBody = new StringBuilder();
            for (; ; )
            {
                try
                {
                    string[] bodyRow = fiscal.CustomCommandSplitError(0x7d, 2 + "\t");
                    // Each body row is padded with '=' to a multiple of four characters, the block
                    // length Base64 uses; a 3-character row becomes 4 characters and a 4-character
                    // row stays as it is.
                    int l = bodyRow[1].Length / 4;
                    if (bodyRow[1].Length % 4 > 0)
                        l++;
                    if (sbBody.Length > 0)
                        sbBody.Append(',');
                    sbBody.Append(bodyRow[1].PadRight(l * 4, '='));
                }
                catch (Shared.FiscalException ex)
                {
                    if (ex.errorCode != -100003)
                    {
                        // On error -100001 the header bytes read so far are saved to an error file
                        // in the current directory before the exception is rethrown.
                        if (ex.errorCode == -100001)
                            File.WriteAllBytes("error_" + hdr1_0 + "_" + hdr1_1 + "_" + hdr2_1 + ".txt", hdrLines.ToArray());
                        throw;
                    }
                    break;
                }
            }
            return hdr1_0 + "|" + hdr1_1 + "|" + hdr2_0 + "|" + hdr2_1 + "|" + hdr2_2 + "|" + sbBody.ToString() + "|" + System.Convert.ToBase64String(hdrLines.ToArray());
        }

        /// <summary>
        /// Blocking update used while the record arrays download; the bar stops at its maximum.
        /// </summary>
        void IncProgress()
        {
            Invoke(new MethodInvoker(delegate() {
                if (pbProgress.Value < pbProgress.Maximum)
                    pbProgress.Value++;
                tbInfo.Text = "Pobieranie  dokumentu: " + pbProgress.Value + " z " + pbProgress.Maximum;
            }));
        }

        /// <summary>
        /// Non-blocking variant that also replaces tbInfo's text with the given message.
        /// </summary>
        void IncProgress(string text)
        {
            BeginInvoke(new MethodInvoker(delegate () {
                if (pbProgress.Value < pbProgress.Maximum)
                    pbProgress.Value++;
                tbInfo.Text = text;
            }));
        }

        /// <summary>
        /// Downloads the whole protected memory to Devices/&lt;id&gt;.&lt;NNN&gt;.enc, for example
        /// EJ number 3 gives "ABC.003.enc". The first line holds the ID, the document range, two
        /// header fields and the download time. One line per document follows, then lines for
        /// schedule, registration number, memory number, logos and keys. The file is written only
        /// at the end, so an interrupted download leaves no file.
        /// </summary>
        void DownloadEJ(Shared.Fiscal fiscal)
        {
            string[] data = fiscal.CustomCommandSplit(0x5a, "\t");
            string ecrid = data[7];
            data = fiscal.CustomCommandSplit(0xff, "EJNumber\t\t\t");
            int EJNumber = int.Parse(data[1]);
            string folder = DEVICES_FOLDER;
            Directory.CreateDirectory(folder);
            data = fiscal.CustomCommandSplit(0x7c, "\t\t9\t");
            int from_doc = int.Parse(data[3]);
            int to_doc = int.Parse(data[4]);
            string hdr2_0 = data[1];
            string hdr2_1 = data[2];

            string filename = ecrid + "." + EJNumber.ToString("D3") + ".enc";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ecrid + "|" + from_doc + "|" + to_doc + "|" + hdr2_0 + "|" + hdr2_1 + "|" + DateTime.Now.ToString("yyyyMMddHHmmss"));

            // The maximum leaves room past the documents for the steps that follow; IncProgress
            // stops at Maximum.
            pbProgress.UIInit(from_doc, to_doc + 4);
            // A failed read is logged and skipped. The loop ends only through a failed read at a
            // number at or above to_doc, so documents past to_doc are still fetched while reads
            // keep succeeding. Exceptions other than FiscalException leave the method.
            for (; ; )
            {
                try
                {
                    tbInfo.UISetText("Pobieranie  dokumentu: " + from_doc + " z " + to_doc);
                    if (from_doc < pbProgress.Maximum)
                        pbProgress.UISetValue(from_doc);
                    sb.AppendLine(FiscalReadDocument(fiscal, from_doc));
                }
                catch (Shared.FiscalException ex)
                {
                    Console.Out.WriteLine(from_doc + ": Document download failed: " + ex.Message);
                    if (from_doc >= to_doc)
                        break;
                }
                from_doc++;
            }

            StringBuilder sbInfo = new StringBuilder();
            int cmd_index = 0;
            string[] scheduleTab = fiscal.CustomCommandSplitError(0x7e, "1\t", new char[] { '\t' });
            cmd_index = 1;
            string webApiSchedule = scheduleTab[cmd_index++];
            string eventHubSchedule = scheduleTab[cmd_index++];
            string ShipmentType = scheduleTab[cmd_index++];

            sbInfo = new StringBuilder();
            sbInfo.AppendLine("Zapis harmonogramu transmisji");
            sbInfo.AppendLine("danych w pamięci chronionej");
            sbInfo.AppendLine(" -  -  -  -  -  -  -  -  -  -  -  -  -  -");
            sbInfo.AppendLine(Formatter.BuildSplitString("Harmonogram Azure Web API:", webApiSchedule));
            sbInfo.AppendLine(Formatter.BuildSplitString("Harmonogram Azure Event Hub:", eventHubSchedule));
            sbInfo.AppendLine(Formatter.BuildSplitString("Typ wysyłki:", ShipmentType));
            // Extra entries use the same pipe layout as documents, with a DocumentType code and
            // Base64 of the code-page-1250 text.
            sb.AppendLine(1 + "|" + 1 + "||" + (int)DocumentType.FirstShipmentSchedule + "|" + 1 + "||" + System.Convert.ToBase64String(encoding.GetBytes(sbInfo.ToString())));

            string[] ecrNumberTab = fiscal.CustomCommandSplitError(0x7e, "2\t");
            cmd_index = 1;
            string ECRNumber = ecrNumberTab[cmd_index++];
            sbInfo = new StringBuilder();
            sbInfo.Append(Formatter.BuildSplitString("Numer Ewidencyjny", ECRNumber));
            sb.AppendLine(1 + "|" + 1 + "||" + (int)DocumentType.RegistrationNumber + "|" + 1 + "||" + System.Convert.ToBase64String(encoding.GetBytes(sbInfo.ToString())));
            string[] ecrProtectedMemoryNumberTab = fiscal.CustomCommandSplitError(0x7e, "3\t");
            cmd_index = 1;
            string ECRProtectedMemoryNumber = ecrProtectedMemoryNumberTab[cmd_index++];
            sbInfo = new StringBuilder();
            sbInfo.Append(Formatter.BuildSplitString("Numer Pamięci Chronionej", ECRProtectedMemoryNumber));
            sb.AppendLine(1 + "|" + 1 + "||" + (int)DocumentType.ProtectedMemoryNumber + "|" + 1 + "||" + System.Convert.ToBase64String(encoding.GetBytes(sbInfo.ToString())));

            string[] info = fiscal.CustomCommandSplitError(0x7e, "4\t");
            int from_logo = int.Parse(info[1]);
            int from_logo_eft = int.Parse(info[2]);
            IncProgress("Pobieranie logo...");
            // Logos are read from the starting index the device reported until one comes back
            // absent.
            for (int i = 0; ; i++)
            {
                string doc = DownloadLogo(fiscal, from_logo + i);
                if (doc == null)
                    break;
                sb.AppendLine(doc);
            }
            IncProgress("Pobieranie logo EFT...");
            for (int i = 0; ; i++)
            {
                string doc = DownloadLogoEFT(fiscal, from_logo_eft + i);
                if (doc == null)
                    break;
                sb.AppendLine(doc);
            }
            IncProgress("Pobieranie klucza publicznego...");
            string pk = DownloadPK(fiscal);
            if (!string.IsNullOrEmpty(pk))
                sb.AppendLine(pk);
            IncProgress("Pobieranie klucza publicznego TLS...");
            string pktls = DownloadPKTLS(fiscal);
            if (!string.IsNullOrEmpty(pktls))
                sb.AppendLine(pktls);
            IncProgress("Zakończono pobieranie. Dane zapisano w pliku: " + filename);
            File.WriteAllText(Path.Combine(folder, filename), sb.ToString());
        }

        String DownloadLogo(Shared.Fiscal fiscal, int index)
        {
            return DownloadDocument126(fiscal, 5, index, 0, DocumentType.Logo);
        }

        String DownloadLogoEFT(Shared.Fiscal fiscal, int index)
        {
            return DownloadDocument126(fiscal, 5, index, 1, DocumentType.LogoEFT);
        }

        String DownloadPK(Shared.Fiscal fiscal)
        {
            return DownloadDocument126(fiscal, 6, -1, 0, DocumentType.FirstPK);
        }

        String DownloadPKTLS(Shared.Fiscal fiscal)
        {
            return DownloadDocument126(fiscal, 6, -1, 1, DocumentType.FirstPKTLS);
        }

        /// <summary>
        /// Reads one binary object with command 0x7e in pieces of at most 128 bytes, asking from
        /// the current length each time. Each reply gives the total length and a hex chunk. The
        /// starting total of 99999 only makes the first request a full 128 bytes. For a total of
        /// 300 the requests are 128, 128 and 44. Error -100001 returns null, which ends the
        /// callers' loops; other errors are rethrown.
        /// </summary>
        String DownloadDocument126(Shared.Fiscal fiscal, int cmd, int index, int type, DocumentType docType)
        {
            List<byte> doc = new List<byte>();
            int totalLen = 99999;
            while (true)
            {
                try
                {
                    int l = Math.Min(128, totalLen - doc.Count);
                    // An index of -1 leaves its field empty.
                    string[] part = fiscal.CustomCommandSplitError(0x7e, cmd + "\t" + type + "\t" + (index != -1 ? index.ToString() : "") + "\t" + doc.Count + "\t" + l + "\t");
                    doc.AddRange(Shared.Utils.StringToHex(part[2]));
                    totalLen = int.Parse(part[1]);
                    if (doc.Count >= totalLen)
                        break;
                }
                catch (Shared.FiscalException ex)
                {
                    if (ex.errorCode != -100001)
                        throw;
                    return null;
                }
            }

            string payload = Convert.ToBase64String(doc.ToArray());
            return 1 + "|" + index + "||" + (int)docType + "|" + 1 + "|" + payload + "|";
        }

        /// <summary>
        /// Downloads every fiscal-memory record array into one file, Devices/&lt;id&gt;.fm. The
        /// progress maximum is one step per record type plus the record counts the device reports.
        /// Z reports count three times because the report, hash and signature arrays each advance
        /// once per record.
        /// </summary>
        void DownloadFM(Shared.Fiscal fiscal)
        {
            tbInfo.UISetText("");
            string[] data = fiscal.CustomCommandSplit(0x5a, "\t");
            string ecrid = data[7];
            List<byte> fm = new List<byte>();
            int pbMax = Enum.GetNames(typeof(FMRecordType)).Length;
            string[] reply = fiscal.CustomCommandSplitError(0xff, "nZreport\t\t\t");
            pbMax += int.Parse(reply[1]) * 3;
            reply = fiscal.CustomCommandSplitError(0xff, "nReset\t\t\t");
            pbMax += int.Parse(reply[1]);
            reply = fiscal.CustomCommandSplitError(0xff, "nEvents\t\t\t");
            pbMax += int.Parse(reply[1]);
            reply = fiscal.CustomCommandSplitError(0xff, "nFiscRec\t\t\t");
            pbMax += int.Parse(reply[1]);
            reply = fiscal.CustomCommandSplitError(0xff, "nPublicKeys\t\t\t");
            pbMax += int.Parse(reply[1]);
            reply = fiscal.CustomCommandSplitError(0xff, "nPublicTlsKeys\t\t\t");
            pbMax += int.Parse(reply[1]);
            reply = fiscal.CustomCommandSplitError(0xff, "nHeaderChanges\t\t\t");
            pbMax += int.Parse(reply[1]);
            pbProgress.UIInit(0, pbMax);
            // Each call passes the record type as start address, the record size and the most
            // records to read; the arrays are written in this order, each behind its own 12-byte
            // header.
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.FlashSample, 32, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.TestRecord, 16, 16));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.UniqueNumber, 24, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Fiscalize, 152, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.FiscalizeConfirmation, 16, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Defiscalize, 16, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Register, 24, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Unregister, 16, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.FiscalNumber, 24, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.TAXNumber, 40, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.VATRate, 32, 31));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.HeaderChange, 456, 200, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.RAMClearing, 16, 200, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.ZReport, 760, 1830, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.EJOpen, 24, 20));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.EJClose, 56, 20));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.ZHash, 24, 1830, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.ZSignature, 264, 1830, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Currency, 16, 21));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.FirmwareChange, 56, 31));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.PLUDBSize, 16, 1));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.PublicKey, 2064, 31, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.PublicKeyTLS, 2064, 31, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.ServiceNIP, 48, 30));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Event, 144, 25000, true));
            fm.AddRange(DownloadFMArray(fiscal, FMRecordType.Receipt, 40, 1830000, true));
            string filename = ecrid + ".fm";
            IncProgress("Zakończono pobieranie. Dane zapisano w pliku: " + filename);
            File.WriteAllBytes(Path.Combine(DEVICES_FOLDER, filename), fm.ToArray());
        }

        /// <summary>
        /// Index 0 is "Chroniona", the EJ mode.
        /// </summary>
        bool IsEJ()
        {
            return cbMemoryType.UIGetSelectedIndex() == 0;
        }

        /// <summary>
        /// Index 1 is "Fiskalna", the FM mode.
        /// </summary>
        bool IsFM()
        {
            return cbMemoryType.SelectedIndex == 1;
        }

        /// <summary>
        /// Toggles only the form's direct child controls. Invoke runs the change on the UI thread
        /// and waits for it.
        /// </summary>
        void EnableControls(bool enabled)
        {
            this.Invoke(new MethodInvoker(delegate() {
                foreach (Control c in this.Controls)
                {
                    c.Enabled = enabled;
                }
            }));
        }

        /// <summary>
        /// Serial port type 0 opens the selected COM port; otherwise TCP. An address without ':'
        /// gets port 3999, for example "host" becomes "host:3999", and an empty address is passed
        /// on unchanged.
        /// </summary>
        SafeSerialPort GetPort()
        {
            if (cbPortType.SelectedIndex == 0)
                return new NativeSerialPortNoOverlap((string)cbPort.SelectedItem);

            string addr = tbTCPAddress.Text;
            if (addr.Length > 0 && !addr.Contains(":"))
                addr += ":3999";
            return new TCPSerialPortClient(addr);
        }

        /// <summary>
        /// Non-null while a download runs; the download button uses it to tell a start from a stop.
        /// </summary>
        Thread downloadThread = null;
        /// <summary>
        /// A click during a download interrupts the thread. Otherwise the port is opened and the
        /// device connected on the UI thread, so a connection error is shown at once and everything
        /// is re-enabled. Only after that does the background download start.
        /// </summary>
        private void btDownload_Click(object sender, EventArgs e)
        {
            if (downloadThread != null)
            {
                downloadThread.Interrupt();
                return;
            }
            SafeSerialPort serialPortTest = null;
            Fiscal fiscal = null;
            this.EnableControls(false);
            try
            {
                serialPortTest = GetPort();
                serialPortTest.Open();
                fiscal = new Fiscal(serialPortTest, Fiscal.PrinterPacketFormat.Sybedor_WithSize, 1250);
                fiscal.connect(115200);
                fiscal.LogFile = IsEJ() ? "LogCommandsEJ.txt" : "LogCommandsFM.txt";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fiscal device connection failed: " + ex.Message);
                if (serialPortTest != null)
                    serialPortTest.Close();
                this.EnableControls(true);
                return;
            }

            ClearData();

            // The download button is re-enabled after all controls were disabled, so it can stop
            // the running download.
            btDownload.Text = "Przerwij pobieranie";
            btDownload.Enabled = true;
            downloadThread = new Thread(delegate () {
                downloadThread.Name = "DownloadThread";
                downloadThread.IsBackground = true;
                downloadThread.Priority = ThreadPriority.BelowNormal;
                try
                {
                    int time = Environment.TickCount;
                    if (IsEJ())
                        DownloadEJ(fiscal);
                    else
                        DownloadFM(fiscal);
                    time = Environment.TickCount - time;
                    Console.Out.WriteLine("Time taken: " + time);
                    // The folder list is reloaded on the UI thread so the new file appears.
                    this.BeginInvoke(new MethodInvoker(delegate () {
                        LoadFolder();
                    }));
                }
                catch (ThreadInterruptedException)
                {
                    // aborted
                    tbInfo.UISetText("");
                }
                catch (Exception ex)
                {
                    tbInfo.UISetText("");
                    this.UIMessageBox("Operacja przerwana: " + ex.Message);
                }
                finally
                {
                    // The port is closed on every exit path. The UI reset runs on the UI thread,
                    // and clearing downloadThread there lets the next click start a new download.
                    if (serialPortTest != null)
                    {
                        serialPortTest.Close();
                    }
                    this.BeginInvoke(new MethodInvoker(delegate () {
                        EnableControls(true);
                        downloadThread = null;
                        btDownload.Text = "Pobierz dane z pamięci";
                        pbProgress.Visible = false;
                    }));
                }
            });
            downloadThread.Start();
        }


        /// <summary>
        /// Reads memory in requests of at most 0xC0 (192) bytes, with the address as eight hex
        /// digits. For 456 bytes the requests are 192, 192 and 72.
        /// </summary>
        byte[] DownloadFMBlock(Fiscal fiscal, int address, int size)
        {
            List<byte> ret = new List<byte>();
            while (size > 0)
            {
                int l = Math.Min(0xc0, size);

                string[] reply = fiscal.CustomCommandSplitError(0x74, "0\t" + address.ToString("X8") + "\t" + l + "\t");
                ret.AddRange(Utils.StringToHex(reply[1]));
                address += l;
                size -= l;
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Reads records of arrSize bytes from the type's address until maxCount records are read
        /// or a record is all 0xFF; that record is not kept. The data is prefixed with a 12-byte
        /// big-endian header holding the address, the record size and the record count. For
        /// example, three records followed by a blank one give a count of 3.
        /// </summary>
        byte[] DownloadFMArray(Fiscal fiscal, FMRecordType address, int arrSize, int maxCount, bool updateProgress = false)
        {
            List<byte> fm = new List<byte>();
            int addr = (int)address;
            int i = 0;
            for (i = 0; i < maxCount; i++)
            {
                byte[] doc = DownloadFMBlock(fiscal, addr, arrSize);
                bool allEmpty = true;
                foreach (byte d in doc)
                    if (d != 0xff)
                    {
                        allEmpty = false;
                        break;
                    }
                if (allEmpty)
                {
                    break;
                }
                fm.AddRange(doc);
                addr += doc.Length;
                if (updateProgress)
                    IncProgress();
            }
            byte[] header = new byte[] { (byte)((int)address >> 24), (byte)((int)address >> 16), (byte)((int)address >> 8), (byte)(int)address,
                (byte)(arrSize >> 24), (byte)(arrSize >> 16), (byte)(arrSize >> 8), (byte)arrSize,
                (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i };
            fm.InsertRange(0, header);
            IncProgress();
            return fm.ToArray();
        }

        /// <summary>
        /// Checks each signed document against the device's public keys. The key list comes from
        /// the first KeyLength bytes of each PublicKey record, read as a certificate. The text
        /// hashed with SHA-256 is the raw lines up to the first line that starts and ends with '#',
        /// each followed by '\n', encoded with code page 1250.
        /// </summary>
        void VerifyData(FiscalMemory fmrecs)
        {
            bool allValid = true;
            List<System.Security.Cryptography.RSACryptoServiceProvider> PubKeys = new List<RSACryptoServiceProvider>();
            tbInfo.Text = "Weryfikacja danych...\r\n\r\n";
            FMPublicKey[] pks = fmrecs.Records[FMRecordType.PublicKey].GetRecordsAs<FMPublicKey>();
            foreach (var p in pks)
            {
                byte[] der = new byte[p.KeyLength];
                Array.Copy(p.Key, der, der.Length);
                var pubkey = new System.Security.Cryptography.X509Certificates.X509Certificate2(der);
                PubKeys.Add((System.Security.Cryptography.RSACryptoServiceProvider)pubkey.PublicKey.Key);
            }
            pbProgress.UIInit(0, Parser.Objects.Count);
            for (int i = 0; i < Parser.Objects.Count; i++)
            {
                pbProgress.UIIncValue();
                // DoEvents keeps the window responsive, because the check runs on the UI thread.
                Application.DoEvents();
                DataObject dobj = Parser.Objects[i];
                if (!(dobj is EventObject) && !string.IsNullOrEmpty(dobj.RawString) && dobj.Signature.Count > 0)
                {
                    var sb = new StringBuilder();
                    foreach (string l in dobj.RawData)
                    {
                        if (l.Length > 0 && l[0] == '#' && l[l.Length - 1] == '#')
                            break;
                        sb.Append(l + "\n");
                    }
                    SHA256Managed sha = new SHA256Managed();
                    byte[] hash = sha.ComputeHash(encoding.GetBytes(sb.ToString()));

                    // SignatureKeyID is 1-based. An ID with no matching key throws, which
                    // btVerify_Click reports.
                    if (!PubKeys[dobj.SignatureKeyID - 1].VerifyHash(hash, CryptoConfig.MapNameToOID("SHA256"), dobj.Signature.ToArray()))
                    {
                        // A failed check is not reported for documents containing these two texts,
                        // or for the neighbours of a document containing the first one.
                        if (!dobj.RawString.Contains("AKTUALIZACJA PROGRAMU PRACY POPRAWNA") && !dobj.RawString.Contains("TEST USB") &&
                            !(i > 0 && Parser.Objects[i - 1].RawString.Contains("AKTUALIZACJA PROGRAMU PRACY POPRAWNA")) &&
                            !(i < Parser.Objects.Count - 1 && Parser.Objects[i + 1].RawString.Contains("AKTUALIZACJA PROGRAMU PRACY POPRAWNA")))
                        {
                            allValid = false;
                            tbInfo.Text += "Zweryfikowany podpis jest nieprawidłowy dla dokumentu " + dobj.ID.ToString("D7") + "\r\n";
                        }
                    }
                }
            }
            if (allValid)
                tbInfo.Text += "\r\nWeryfikacja poprawna";
            else
                tbInfo.Text += "\r\nBłędna weryfikacja";
        }

        /// <summary>
        /// Downloads only the public-key records, at most 30, and verifies the currently loaded
        /// Parser.Objects with them. The whole form is disabled meanwhile. Connection errors are
        /// re-thrown with their own prefix, every error is shown in a message box, and the port is
        /// closed and the form re-enabled in all cases.
        /// </summary>
        private void btVerify_Click(object sender, EventArgs e)
        {
            Enabled = false;
            Application.DoEvents();

            SafeSerialPort serialPortTest = null;
            Fiscal fiscal = null;

            try
            {
                try
                {
                    try
                    {
                        serialPortTest = GetPort();
                        serialPortTest.Open();
                        fiscal = new Fiscal(serialPortTest, Fiscal.PrinterPacketFormat.Sybedor_WithSize, 1250);
                        fiscal.connect(115200);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd komunikacji: " + ex.Message);
                    }

                    tbInfo.Text = "";
                    List<byte> fm = new List<byte>();
                    pbProgress.UIInit(0, Enum.GetNames(typeof(FMRecordType)).Length);

                    fm.AddRange(DownloadFMArray(fiscal, FMRecordType.PublicKey, 2064, 30));

                    tbInfo.Text = "";
                    var fmrecs = new FiscalMemory(fm.ToArray());

                    VerifyData(fmrecs);

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Operacja przerwana: " + ex.Message);
                }
            }
            finally
            {
                if (serialPortTest != null)
                    serialPortTest.Close();
                Enabled = true;
                pbProgress.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the flags from the combo: flag i comes from CheckBoxItems at i + 1, so the
        /// flags stay aligned with AllEvents.
        /// </summary>
        private void cbEventType_CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            CheckedEvents.Clear();
            for (int i = 0; i < AllEvents.Count; i++)
            {
                CheckedEvents.Add(cbEventType.CheckBoxItems[i + 1].Checked);
            }
            FilterResults();
        }

        private void cbEventManual_CheckedChanged(object sender, EventArgs e)
        {
            cbEventType.Enabled = cbEventSelect.Checked;
            FilterResults();
        }

        /// <summary>
        /// Setting the device index to -1 raises cbECRID_SelectedIndexChanged, which returns early,
        /// so no file is loaded.
        /// </summary>
        private void ClearData()
        {
            Parser.Objects.Clear();
            tbInfo.Text = "";
            lbResult.Items.Clear();
            cbECRID.SelectedIndex = -1;
            btVerify.Visible = false;
            btSave.Visible = false;
            btSaveAll.Visible = false;
        }

        /// <summary>
        /// Switching modes clears the data and lists the other file type; the amount limit is
        /// switched off in FM mode and made available again in EJ mode.
        /// </summary>
        private void cbMemoryType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearData();
            LoadFolder();
            if (IsFM())
            {
                cbUpToAmount.Checked = false;
                tbUpToAmount.Enabled = cbUpToAmount.Enabled = false;
            }
            else
                tbUpToAmount.Enabled = cbUpToAmount.Enabled = true;
        }

        /// <summary>
        /// Verifies the loaded objects against the keys in the saved .fm file of the current
        /// device.
        /// </summary>
        private void btVerifyInternal_Click(object sender, EventArgs e)
        {
            var fmrecs = new FiscalMemory(File.ReadAllBytes(Path.Combine(DEVICES_FOLDER, ECRID + ".fm")));
            VerifyData(fmrecs);
        }


        /// <summary>
        /// Connects, downloads the Z-report records into a FiscalMemory and runs VerifyData with
        /// it, showing any error in a message box and closing the port at the end.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            SafeSerialPort serialPortTest = null;
            Fiscal fiscal = null;

            try
            {
                try
                {
                    try
                    {
                        serialPortTest = GetPort();
                        serialPortTest.Open();
                        fiscal = new Fiscal(serialPortTest, Fiscal.PrinterPacketFormat.Sybedor_WithSize, 1250);
                        fiscal.connect(115200);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Fiscal device connection failed: " + ex.Message);
                    }


                    tbInfo.Text = "";
                    List<byte> fm = new List<byte>();
                    pbProgress.Minimum = 0;
                    pbProgress.Maximum = Enum.GetNames(typeof(FMRecordType)).Length;
                    pbProgress.Value = 0;

                    fm.AddRange(DownloadFMArray(fiscal, FMRecordType.ZReport, 760, 1830));

                    FiscalMemory fmrecs = new FiscalMemory(fm.ToArray());
                    FMZReport[] Z = fmrecs.Records[FMRecordType.ZReport].GetRecordsAs<FMZReport>();
                    FMEvent[] recs;
                    recs = fmrecs.Records[FMRecordType.Event].GetRecordsAs<FMEvent>();
                    var nfmrecs = new FiscalMemory(fm.ToArray());
                    VerifyData(nfmrecs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Operacja przerwana: " + ex.Message);
                }
            }
            finally
            {
                if (serialPortTest != null)
                    serialPortTest.Close();
                Enabled = true;
            }
        }

        /// <summary>
        /// Saves the raw text of each listed object, one block per object; objects without raw text
        /// are skipped.
        /// </summary>
        private void btSaveAll_Click(object sender, EventArgs e)
        {
            if (Parser.Objects != null && Parser.Objects.Count > 0)
            {
                SaveFileDialog sd = new SaveFileDialog();
                sd.Filter = "Text Files|*.txt";
                if (sd.ShowDialog() == DialogResult.OK)
                {
                    StringBuilder sbAll = new StringBuilder();
                    foreach (DataObject o in found)
                    {
                        if (o.RawString != null)
                        {
                            sbAll.AppendLine(o.RawString);
                        }
                    }
                    File.WriteAllText(sd.FileName, sbAll.ToString());
                }
            }
        }

        /// <summary>
        /// Shows the port list for the serial type and the address box for TCP, in the same place.
        /// </summary>
        private void cbPortType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbPortType.SelectedIndex == 0)
            {
                tbTCPAddress.Visible = false;
                cbPort.Visible = true;
            }
            else
            {
                tbTCPAddress.Visible = true;
                cbPort.Visible = false;
            }
        }

        private void cbUpToAmount_CheckedChanged(object sender, EventArgs e)
        {
            tbUpToAmount.Enabled = cbUpToAmount.Checked;
            FilterResults();
        }

        private void tbUpToAmount_TextChanged(object sender, EventArgs e)
        {
            FilterResults();
        }

        /// <summary>
        /// Prints every listed document's raw lines, with a "\r\n" entry after each document as a
        /// separator.
        /// </summary>
        private void btPrintAll_Click(object sender, EventArgs e)
        {
            List<string> v = new List<string>();
            foreach (DataObject o in found)
            {
                if (o.RawData != null)
                {
                    v.AddRange(o.RawData);
                    v.Add("\r\n");
                }
            }
            if (v.Count > 0)
            {
                PrintData(v.ToArray());
            }
        }

        /// <summary>
        /// WriteAllLines ends each entry with a line break, so the "\r\n" entry leaves blank lines
        /// between documents.
        /// </summary>
        private void btSaveAllDocuments_Click(object sender, EventArgs e)
        {
            List<string> v = new List<string>();
            foreach (DataObject o in found)
            {
                if (o.RawData != null)
                {
                    v.AddRange(o.RawData);
                    v.Add("\r\n");
                }
            }
            if (v.Count > 0)
            {
                try
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "Text Files (*.txt)|*.txt";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        File.WriteAllLines(dlg.FileName, v.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error saving: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves tbInfo's text; errors are shown in a message box instead of being thrown.
        /// </summary>
        private void btSaveDocument_Click(object sender, EventArgs e)
        {
            if (tbInfo.TextLength > 0)
            {
                try
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "Text Files (*.txt)|*.txt";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        File.WriteAllText(dlg.FileName, tbInfo.Text);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error saving: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which holds timUpdateUI, before the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            PresentationControls.CheckBoxProperties checkBoxProperties1 = new PresentationControls.CheckBoxProperties();
            this.lbResult = new System.Windows.Forms.ListBox();
            this.tbSearch = new System.Windows.Forms.TextBox();
            this.tbInfo = new System.Windows.Forms.TextBox();
            this.lblSearch = new System.Windows.Forms.Label();
            this.cbFilterFullMatch = new System.Windows.Forms.CheckBox();
            this.gbSearchFilter = new System.Windows.Forms.GroupBox();
            this.tbUpToAmount = new System.Windows.Forms.TextBox();
            this.cbUpToAmount = new System.Windows.Forms.CheckBox();
            this.panelMatch = new System.Windows.Forms.Panel();
            this.cbVATGroup = new System.Windows.Forms.ComboBox();
            this.cbFilterVAT = new System.Windows.Forms.CheckBox();
            this.cbEventSelect = new System.Windows.Forms.CheckBox();
            this.cbFilterReportNumber = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbReportsShowShort = new System.Windows.Forms.RadioButton();
            this.rbReportsShowFull = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbListReports = new System.Windows.Forms.RadioButton();
            this.rbListItems = new System.Windows.Forms.RadioButton();
            this.cbFilterMonth = new System.Windows.Forms.CheckBox();
            this.cbMonth = new System.Windows.Forms.ComboBox();
            this.lblSearchType = new System.Windows.Forms.Label();
            this.cbSearchType = new System.Windows.Forms.ComboBox();
            this.rbItemsShowSummary = new System.Windows.Forms.RadioButton();
            this.rbItemsShowFull = new System.Windows.Forms.RadioButton();
            this.dtDateTo = new System.Windows.Forms.DateTimePicker();
            this.dtDateFrom = new System.Windows.Forms.DateTimePicker();
            this.lblDateTo = new System.Windows.Forms.Label();
            this.lblDateFrom = new System.Windows.Forms.Label();
            this.cbFilterPeriod = new System.Windows.Forms.CheckBox();
            this.lblReportTo = new System.Windows.Forms.Label();
            this.cbReportTo = new System.Windows.Forms.ComboBox();
            this.lblReportFrom = new System.Windows.Forms.Label();
            this.cbReportFrom = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbInfoDateTo = new System.Windows.Forms.TextBox();
            this.tbInfoDateFrom = new System.Windows.Forms.TextBox();
            this.tbInfolToNumber = new System.Windows.Forms.TextBox();
            this.tbInfoFromNumber = new System.Windows.Forms.TextBox();
            this.tbInfoTotalReports = new System.Windows.Forms.TextBox();
            this.lblInfoDateTo = new System.Windows.Forms.Label();
            this.lblInfoDateFrom = new System.Windows.Forms.Label();
            this.lbInfolToNumber = new System.Windows.Forms.Label();
            this.lblInfoFromNumber = new System.Windows.Forms.Label();
            this.lblInfoTotalReports = new System.Windows.Forms.Label();
            this.lblECRID = new System.Windows.Forms.Label();
            this.cbECRID = new System.Windows.Forms.ComboBox();
            this.btSave = new System.Windows.Forms.Button();
            this.btPrint = new System.Windows.Forms.Button();
            this.cbPort = new System.Windows.Forms.ComboBox();
            this.btDownload = new System.Windows.Forms.Button();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.btVerify = new System.Windows.Forms.Button();
            this.lbMemoryType = new System.Windows.Forms.Label();
            this.cbMemoryType = new System.Windows.Forms.ComboBox();
            this.btVerifyInternal = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.timUpdateUI = new System.Windows.Forms.Timer(this.components);
            this.btSaveAll = new System.Windows.Forms.Button();
            this.cbPortType = new System.Windows.Forms.ComboBox();
            this.tbTCPAddress = new System.Windows.Forms.TextBox();
            this.btSaveDocument = new System.Windows.Forms.Button();
            this.btPrintAll = new System.Windows.Forms.Button();
            this.btSaveAllDocuments = new System.Windows.Forms.Button();
            this.cbEventType = new PresentationControls.CheckBoxComboBox();
            this.gbSearchFilter.SuspendLayout();
            this.panelMatch.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // lbResult
            // 
            this.lbResult.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbResult.FormattingEnabled = true;
            this.lbResult.ItemHeight = 15;
            this.lbResult.Location = new System.Drawing.Point(241, 80);
            this.lbResult.Name = "lbResult";
            this.lbResult.ScrollAlwaysVisible = true;
            this.lbResult.Size = new System.Drawing.Size(280, 589);
            this.lbResult.TabIndex = 0;
            this.lbResult.SelectedIndexChanged += new System.EventHandler(this.lbResult_SelectedIndexChanged);
            // 
            // tbSearch
            // 
            this.tbSearch.Location = new System.Drawing.Point(6, 152);
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new System.Drawing.Size(213, 20);
            this.tbSearch.TabIndex = 1;
            this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
            // 
            // tbInfo
            // 
            this.tbInfo.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbInfo.Location = new System.Drawing.Point(527, 80);
            this.tbInfo.Multiline = true;
            this.tbInfo.Name = "tbInfo";
            this.tbInfo.ReadOnly = true;
            this.tbInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbInfo.Size = new System.Drawing.Size(529, 589);
            this.tbInfo.TabIndex = 2;
            // 
            // lblSearch
            // 
            this.lblSearch.AutoSize = true;
            this.lblSearch.Location = new System.Drawing.Point(3, 136);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(72, 13);
            this.lblSearch.TabIndex = 3;
            this.lblSearch.Text = "Search string:";
            // 
            // cbFilterFullMatch
            // 
            this.cbFilterFullMatch.AutoSize = true;
            this.cbFilterFullMatch.Location = new System.Drawing.Point(4, 2);
            this.cbFilterFullMatch.Name = "cbFilterFullMatch";
            this.cbFilterFullMatch.Size = new System.Drawing.Size(108, 17);
            this.cbFilterFullMatch.TabIndex = 4;
            this.cbFilterFullMatch.Text = "Nazwa dokładna";
            this.cbFilterFullMatch.UseVisualStyleBackColor = true;
            this.cbFilterFullMatch.CheckedChanged += new System.EventHandler(this.cbFullMatch_CheckedChanged);
            // 
            // gbSearchFilter
            // 
            this.gbSearchFilter.Controls.Add(this.tbUpToAmount);
            this.gbSearchFilter.Controls.Add(this.cbUpToAmount);
            this.gbSearchFilter.Controls.Add(this.panelMatch);
            this.gbSearchFilter.Controls.Add(this.cbEventSelect);
            this.gbSearchFilter.Controls.Add(this.cbEventType);
            this.gbSearchFilter.Controls.Add(this.cbFilterReportNumber);
            this.gbSearchFilter.Controls.Add(this.panel2);
            this.gbSearchFilter.Controls.Add(this.panel1);
            this.gbSearchFilter.Controls.Add(this.cbFilterMonth);
            this.gbSearchFilter.Controls.Add(this.cbMonth);
            this.gbSearchFilter.Controls.Add(this.lblSearchType);
            this.gbSearchFilter.Controls.Add(this.cbSearchType);
            this.gbSearchFilter.Controls.Add(this.rbItemsShowSummary);
            this.gbSearchFilter.Controls.Add(this.rbItemsShowFull);
            this.gbSearchFilter.Controls.Add(this.dtDateTo);
            this.gbSearchFilter.Controls.Add(this.dtDateFrom);
            this.gbSearchFilter.Controls.Add(this.lblDateTo);
            this.gbSearchFilter.Controls.Add(this.lblDateFrom);
            this.gbSearchFilter.Controls.Add(this.cbFilterPeriod);
            this.gbSearchFilter.Controls.Add(this.lblReportTo);
            this.gbSearchFilter.Controls.Add(this.cbReportTo);
            this.gbSearchFilter.Controls.Add(this.lblReportFrom);
            this.gbSearchFilter.Controls.Add(this.cbReportFrom);
            this.gbSearchFilter.Controls.Add(this.tbSearch);
            this.gbSearchFilter.Controls.Add(this.lblSearch);
            this.gbSearchFilter.Location = new System.Drawing.Point(9, 79);
            this.gbSearchFilter.Name = "gbSearchFilter";
            this.gbSearchFilter.Size = new System.Drawing.Size(225, 455);
            this.gbSearchFilter.TabIndex = 5;
            this.gbSearchFilter.TabStop = false;
            this.gbSearchFilter.Text = "Wybierz dane:";
            // 
            // tbUpToAmount
            // 
            this.tbUpToAmount.Enabled = false;
            this.tbUpToAmount.Location = new System.Drawing.Point(114, 219);
            this.tbUpToAmount.Name = "tbUpToAmount";
            this.tbUpToAmount.Size = new System.Drawing.Size(105, 20);
            this.tbUpToAmount.TabIndex = 31;
            this.tbUpToAmount.Text = "450";
            this.tbUpToAmount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUpToAmount.TextChanged += new System.EventHandler(this.tbUpToAmount_TextChanged);
            // 
            // cbUpToAmount
            // 
            this.cbUpToAmount.AutoSize = true;
            this.cbUpToAmount.Location = new System.Drawing.Point(6, 220);
            this.cbUpToAmount.Name = "cbUpToAmount";
            this.cbUpToAmount.Size = new System.Drawing.Size(71, 17);
            this.cbUpToAmount.TabIndex = 30;
            this.cbUpToAmount.Text = "Do kwoty";
            this.cbUpToAmount.UseVisualStyleBackColor = true;
            this.cbUpToAmount.CheckedChanged += new System.EventHandler(this.cbUpToAmount_CheckedChanged);
            // 
            // panelMatch
            // 
            this.panelMatch.Controls.Add(this.cbVATGroup);
            this.panelMatch.Controls.Add(this.cbFilterFullMatch);
            this.panelMatch.Controls.Add(this.cbFilterVAT);
            this.panelMatch.Location = new System.Drawing.Point(2, 175);
            this.panelMatch.Name = "panelMatch";
            this.panelMatch.Size = new System.Drawing.Size(224, 43);
            this.panelMatch.TabIndex = 25;
            // 
            // cbVATGroup
            // 
            this.cbVATGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVATGroup.Enabled = false;
            this.cbVATGroup.FormattingEnabled = true;
            this.cbVATGroup.Items.AddRange(new object[] {
            "A",
            "B",
            "C",
            "D",
            "E",
            "F",
            "G"});
            this.cbVATGroup.Location = new System.Drawing.Point(112, 19);
            this.cbVATGroup.Name = "cbVATGroup";
            this.cbVATGroup.Size = new System.Drawing.Size(105, 21);
            this.cbVATGroup.TabIndex = 6;
            this.cbVATGroup.SelectedIndexChanged += new System.EventHandler(this.cbSearchVAT_SelectedIndexChanged);
            // 
            // cbFilterVAT
            // 
            this.cbFilterVAT.AutoSize = true;
            this.cbFilterVAT.Location = new System.Drawing.Point(4, 23);
            this.cbFilterVAT.Name = "cbFilterVAT";
            this.cbFilterVAT.Size = new System.Drawing.Size(101, 17);
            this.cbFilterVAT.TabIndex = 5;
            this.cbFilterVAT.Text = "Po stawce PTU";
            this.cbFilterVAT.UseVisualStyleBackColor = true;
            this.cbFilterVAT.CheckedChanged += new System.EventHandler(this.cbFilterVAT_CheckedChanged);
            // 
            // cbEventSelect
            // 
            this.cbEventSelect.AutoSize = true;
            this.cbEventSelect.Enabled = false;
            this.cbEventSelect.Location = new System.Drawing.Point(6, 92);
            this.cbEventSelect.Name = "cbEventSelect";
            this.cbEventSelect.Size = new System.Drawing.Size(132, 17);
            this.cbEventSelect.TabIndex = 29;
            this.cbEventSelect.Text = "Wybierz typ zdarzenia:";
            this.cbEventSelect.UseVisualStyleBackColor = true;
            this.cbEventSelect.CheckedChanged += new System.EventHandler(this.cbEventManual_CheckedChanged);
            // 
            // cbFilterReportNumber
            // 
            this.cbFilterReportNumber.AutoSize = true;
            this.cbFilterReportNumber.Location = new System.Drawing.Point(6, 241);
            this.cbFilterReportNumber.Name = "cbFilterReportNumber";
            this.cbFilterReportNumber.Size = new System.Drawing.Size(103, 17);
            this.cbFilterReportNumber.TabIndex = 9;
            this.cbFilterReportNumber.Text = "Zakres raportów";
            this.cbFilterReportNumber.UseVisualStyleBackColor = true;
            this.cbFilterReportNumber.CheckedChanged += new System.EventHandler(this.cbFilterReportNumber_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbReportsShowShort);
            this.panel2.Controls.Add(this.rbReportsShowFull);
            this.panel2.Location = new System.Drawing.Point(1, 428);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(223, 24);
            this.panel2.TabIndex = 28;
            // 
            // rbReportsShowShort
            // 
            this.rbReportsShowShort.AutoSize = true;
            this.rbReportsShowShort.Location = new System.Drawing.Point(127, 3);
            this.rbReportsShowShort.Name = "rbReportsShowShort";
            this.rbReportsShowShort.Size = new System.Drawing.Size(92, 17);
            this.rbReportsShowShort.TabIndex = 30;
            this.rbReportsShowShort.Text = "Raport łączny";
            this.rbReportsShowShort.UseVisualStyleBackColor = true;
            this.rbReportsShowShort.CheckedChanged += new System.EventHandler(this.rbReportsShowShort_CheckedChanged);
            // 
            // rbReportsShowFull
            // 
            this.rbReportsShowFull.AutoSize = true;
            this.rbReportsShowFull.Checked = true;
            this.rbReportsShowFull.Location = new System.Drawing.Point(7, 3);
            this.rbReportsShowFull.Name = "rbReportsShowFull";
            this.rbReportsShowFull.Size = new System.Drawing.Size(122, 17);
            this.rbReportsShowFull.TabIndex = 29;
            this.rbReportsShowFull.TabStop = true;
            this.rbReportsShowFull.Text = "Raport szczegółowy";
            this.rbReportsShowFull.UseVisualStyleBackColor = true;
            this.rbReportsShowFull.CheckedChanged += new System.EventHandler(this.rbReportsShowFull_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.rbListReports);
            this.panel1.Controls.Add(this.rbListItems);
            this.panel1.Location = new System.Drawing.Point(6, 17);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(213, 29);
            this.panel1.TabIndex = 27;
            // 
            // rbListReports
            // 
            this.rbListReports.AutoSize = true;
            this.rbListReports.Location = new System.Drawing.Point(121, 5);
            this.rbListReports.Name = "rbListReports";
            this.rbListReports.Size = new System.Drawing.Size(62, 17);
            this.rbListReports.TabIndex = 28;
            this.rbListReports.Text = "Raporty";
            this.rbListReports.UseVisualStyleBackColor = true;
            this.rbListReports.CheckedChanged += new System.EventHandler(this.rbListReports_CheckedChanged);
            // 
            // rbListItems
            // 
            this.rbListItems.AutoSize = true;
            this.rbListItems.Checked = true;
            this.rbListItems.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(0)))), ((int)(((byte)(64)))));
            this.rbListItems.FlatAppearance.BorderSize = 2;
            this.rbListItems.Location = new System.Drawing.Point(14, 5);
            this.rbListItems.Name = "rbListItems";
            this.rbListItems.Size = new System.Drawing.Size(79, 17);
            this.rbListItems.TabIndex = 27;
            this.rbListItems.TabStop = true;
            this.rbListItems.Text = "Dokumenty";
            this.rbListItems.UseVisualStyleBackColor = true;
            this.rbListItems.CheckedChanged += new System.EventHandler(this.rbListItems_CheckedChanged);
            // 
            // cbFilterMonth
            // 
            this.cbFilterMonth.AutoSize = true;
            this.cbFilterMonth.Location = new System.Drawing.Point(7, 302);
            this.cbFilterMonth.Name = "cbFilterMonth";
            this.cbFilterMonth.Size = new System.Drawing.Size(102, 17);
            this.cbFilterMonth.TabIndex = 26;
            this.cbFilterMonth.Text = "Wybierz miesiąc";
            this.cbFilterMonth.UseVisualStyleBackColor = true;
            this.cbFilterMonth.CheckedChanged += new System.EventHandler(this.cbFilterMonth_CheckedChanged);
            // 
            // cbMonth
            // 
            this.cbMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMonth.Enabled = false;
            this.cbMonth.FormattingEnabled = true;
            this.cbMonth.Location = new System.Drawing.Point(114, 300);
            this.cbMonth.Name = "cbMonth";
            this.cbMonth.Size = new System.Drawing.Size(105, 21);
            this.cbMonth.Sorted = true;
            this.cbMonth.TabIndex = 25;
            this.cbMonth.SelectedIndexChanged += new System.EventHandler(this.cbMonth_SelectedIndexChanged);
            // 
            // lblSearchType
            // 
            this.lblSearchType.AutoSize = true;
            this.lblSearchType.Location = new System.Drawing.Point(4, 49);
            this.lblSearchType.Name = "lblSearchType";
            this.lblSearchType.Size = new System.Drawing.Size(65, 13);
            this.lblSearchType.TabIndex = 15;
            this.lblSearchType.Text = "Wybierz typ:";
            // 
            // cbSearchType
            // 
            this.cbSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSearchType.FormattingEnabled = true;
            this.cbSearchType.Location = new System.Drawing.Point(6, 65);
            this.cbSearchType.Name = "cbSearchType";
            this.cbSearchType.Size = new System.Drawing.Size(213, 21);
            this.cbSearchType.TabIndex = 24;
            this.cbSearchType.SelectedIndexChanged += new System.EventHandler(this.cbSearchType_SelectedIndexChanged);
            // 
            // rbItemsShowSummary
            // 
            this.rbItemsShowSummary.AutoSize = true;
            this.rbItemsShowSummary.Location = new System.Drawing.Point(128, 426);
            this.rbItemsShowSummary.Name = "rbItemsShowSummary";
            this.rbItemsShowSummary.Size = new System.Drawing.Size(90, 17);
            this.rbItemsShowSummary.TabIndex = 22;
            this.rbItemsShowSummary.Text = "Łączny raport";
            this.rbItemsShowSummary.UseVisualStyleBackColor = true;
            this.rbItemsShowSummary.CheckedChanged += new System.EventHandler(this.rbList_CheckedChanged);
            // 
            // rbItemsShowFull
            // 
            this.rbItemsShowFull.AutoSize = true;
            this.rbItemsShowFull.Checked = true;
            this.rbItemsShowFull.Location = new System.Drawing.Point(8, 426);
            this.rbItemsShowFull.Name = "rbItemsShowFull";
            this.rbItemsShowFull.Size = new System.Drawing.Size(119, 17);
            this.rbItemsShowFull.TabIndex = 21;
            this.rbItemsShowFull.TabStop = true;
            this.rbItemsShowFull.Text = "Szczegółowy raport";
            this.rbItemsShowFull.UseVisualStyleBackColor = true;
            this.rbItemsShowFull.CheckedChanged += new System.EventHandler(this.rbResults_CheckedChanged);
            // 
            // dtDateTo
            // 
            this.dtDateTo.Enabled = false;
            this.dtDateTo.Location = new System.Drawing.Point(8, 402);
            this.dtDateTo.Name = "dtDateTo";
            this.dtDateTo.ShowUpDown = true;
            this.dtDateTo.Size = new System.Drawing.Size(211, 20);
            this.dtDateTo.TabIndex = 20;
            this.dtDateTo.Value = new System.DateTime(2015, 11, 17, 0, 0, 0, 0);
            this.dtDateTo.ValueChanged += new System.EventHandler(this.dtToDate_ValueChanged);
            // 
            // dtDateFrom
            // 
            this.dtDateFrom.Enabled = false;
            this.dtDateFrom.Location = new System.Drawing.Point(8, 359);
            this.dtDateFrom.Name = "dtDateFrom";
            this.dtDateFrom.ShowUpDown = true;
            this.dtDateFrom.Size = new System.Drawing.Size(211, 20);
            this.dtDateFrom.TabIndex = 19;
            this.dtDateFrom.Value = new System.DateTime(2015, 11, 17, 0, 0, 0, 0);
            this.dtDateFrom.ValueChanged += new System.EventHandler(this.dtFromDate_ValueChanged);
            // 
            // lblDateTo
            // 
            this.lblDateTo.AutoSize = true;
            this.lblDateTo.Location = new System.Drawing.Point(5, 386);
            this.lblDateTo.Name = "lblDateTo";
            this.lblDateTo.Size = new System.Drawing.Size(47, 13);
            this.lblDateTo.TabIndex = 18;
            this.lblDateTo.Text = "Do daty:";
            // 
            // lblDateFrom
            // 
            this.lblDateFrom.AutoSize = true;
            this.lblDateFrom.Location = new System.Drawing.Point(5, 343);
            this.lblDateFrom.Name = "lblDateFrom";
            this.lblDateFrom.Size = new System.Drawing.Size(47, 13);
            this.lblDateFrom.TabIndex = 16;
            this.lblDateFrom.Text = "Od daty:";
            // 
            // cbFilterPeriod
            // 
            this.cbFilterPeriod.AutoSize = true;
            this.cbFilterPeriod.Location = new System.Drawing.Point(7, 323);
            this.cbFilterPeriod.Name = "cbFilterPeriod";
            this.cbFilterPeriod.Size = new System.Drawing.Size(77, 17);
            this.cbFilterPeriod.TabIndex = 14;
            this.cbFilterPeriod.Text = "Zakres dat";
            this.cbFilterPeriod.UseVisualStyleBackColor = true;
            this.cbFilterPeriod.CheckedChanged += new System.EventHandler(this.cbFilterPeriod_CheckedChanged);
            // 
            // lblReportTo
            // 
            this.lblReportTo.AutoSize = true;
            this.lblReportTo.Location = new System.Drawing.Point(111, 259);
            this.lblReportTo.Name = "lblReportTo";
            this.lblReportTo.Size = new System.Drawing.Size(60, 13);
            this.lblReportTo.TabIndex = 13;
            this.lblReportTo.Text = "Do raportu:";
            // 
            // cbReportTo
            // 
            this.cbReportTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbReportTo.DropDownWidth = 105;
            this.cbReportTo.Enabled = false;
            this.cbReportTo.FormattingEnabled = true;
            this.cbReportTo.Items.AddRange(new object[] {
            "A",
            "B",
            "C",
            "D",
            "E",
            "F",
            "G"});
            this.cbReportTo.Location = new System.Drawing.Point(114, 275);
            this.cbReportTo.Name = "cbReportTo";
            this.cbReportTo.Size = new System.Drawing.Size(105, 21);
            this.cbReportTo.Sorted = true;
            this.cbReportTo.TabIndex = 12;
            this.cbReportTo.SelectedIndexChanged += new System.EventHandler(this.cbReportTo_SelectedIndexChanged);
            // 
            // lblReportFrom
            // 
            this.lblReportFrom.AutoSize = true;
            this.lblReportFrom.Location = new System.Drawing.Point(3, 259);
            this.lblReportFrom.Name = "lblReportFrom";
            this.lblReportFrom.Size = new System.Drawing.Size(60, 13);
            this.lblReportFrom.TabIndex = 11;
            this.lblReportFrom.Text = "Od raportu:";
            // 
            // cbReportFrom
            // 
            this.cbReportFrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbReportFrom.Enabled = false;
            this.cbReportFrom.FormattingEnabled = true;
            this.cbReportFrom.Items.AddRange(new object[] {
            "A",
            "B",
            "C",
            "D",
            "E",
            "F",
            "G"});
            this.cbReportFrom.Location = new System.Drawing.Point(7, 275);
            this.cbReportFrom.Name = "cbReportFrom";
            this.cbReportFrom.Size = new System.Drawing.Size(105, 21);
            this.cbReportFrom.Sorted = true;
            this.cbReportFrom.TabIndex = 10;
            this.cbReportFrom.SelectedIndexChanged += new System.EventHandler(this.cbReportFrom_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbInfoDateTo);
            this.groupBox2.Controls.Add(this.tbInfoDateFrom);
            this.groupBox2.Controls.Add(this.tbInfolToNumber);
            this.groupBox2.Controls.Add(this.tbInfoFromNumber);
            this.groupBox2.Controls.Add(this.tbInfoTotalReports);
            this.groupBox2.Controls.Add(this.lblInfoDateTo);
            this.groupBox2.Controls.Add(this.lblInfoDateFrom);
            this.groupBox2.Controls.Add(this.lbInfolToNumber);
            this.groupBox2.Controls.Add(this.lblInfoFromNumber);
            this.groupBox2.Controls.Add(this.lblInfoTotalReports);
            this.groupBox2.Location = new System.Drawing.Point(9, 539);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(225, 131);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Zawartość:";
            // 
            // tbInfoDateTo
            // 
            this.tbInfoDateTo.Location = new System.Drawing.Point(109, 105);
            this.tbInfoDateTo.Name = "tbInfoDateTo";
            this.tbInfoDateTo.ReadOnly = true;
            this.tbInfoDateTo.Size = new System.Drawing.Size(110, 20);
            this.tbInfoDateTo.TabIndex = 33;
            // 
            // tbInfoDateFrom
            // 
            this.tbInfoDateFrom.Location = new System.Drawing.Point(109, 82);
            this.tbInfoDateFrom.Name = "tbInfoDateFrom";
            this.tbInfoDateFrom.ReadOnly = true;
            this.tbInfoDateFrom.Size = new System.Drawing.Size(110, 20);
            this.tbInfoDateFrom.TabIndex = 32;
            // 
            // tbInfolToNumber
            // 
            this.tbInfolToNumber.Location = new System.Drawing.Point(109, 59);
            this.tbInfolToNumber.Name = "tbInfolToNumber";
            this.tbInfolToNumber.ReadOnly = true;
            this.tbInfolToNumber.Size = new System.Drawing.Size(110, 20);
            this.tbInfolToNumber.TabIndex = 31;
            // 
            // tbInfoFromNumber
            // 
            this.tbInfoFromNumber.Location = new System.Drawing.Point(109, 37);
            this.tbInfoFromNumber.Name = "tbInfoFromNumber";
            this.tbInfoFromNumber.ReadOnly = true;
            this.tbInfoFromNumber.Size = new System.Drawing.Size(110, 20);
            this.tbInfoFromNumber.TabIndex = 30;
            // 
            // tbInfoTotalReports
            // 
            this.tbInfoTotalReports.Location = new System.Drawing.Point(109, 14);
            this.tbInfoTotalReports.Name = "tbInfoTotalReports";
            this.tbInfoTotalReports.ReadOnly = true;
            this.tbInfoTotalReports.Size = new System.Drawing.Size(110, 20);
            this.tbInfoTotalReports.TabIndex = 25;
            // 
            // lblInfoDateTo
            // 
            this.lblInfoDateTo.AutoSize = true;
            this.lblInfoDateTo.Location = new System.Drawing.Point(4, 108);
            this.lblInfoDateTo.Name = "lblInfoDateTo";
            this.lblInfoDateTo.Size = new System.Drawing.Size(47, 13);
            this.lblInfoDateTo.TabIndex = 29;
            this.lblInfoDateTo.Text = "Do daty:";
            // 
            // lblInfoDateFrom
            // 
            this.lblInfoDateFrom.AutoSize = true;
            this.lblInfoDateFrom.Location = new System.Drawing.Point(4, 85);
            this.lblInfoDateFrom.Name = "lblInfoDateFrom";
            this.lblInfoDateFrom.Size = new System.Drawing.Size(47, 13);
            this.lblInfoDateFrom.TabIndex = 27;
            this.lblInfoDateFrom.Text = "Od daty:";
            // 
            // lbInfolToNumber
            // 
            this.lbInfolToNumber.AutoSize = true;
            this.lbInfolToNumber.Location = new System.Drawing.Point(4, 62);
            this.lbInfolToNumber.Name = "lbInfolToNumber";
            this.lbInfolToNumber.Size = new System.Drawing.Size(62, 13);
            this.lbInfolToNumber.TabIndex = 25;
            this.lbInfolToNumber.Text = "Do numeru:";
            // 
            // lblInfoFromNumber
            // 
            this.lblInfoFromNumber.AutoSize = true;
            this.lblInfoFromNumber.Location = new System.Drawing.Point(4, 40);
            this.lblInfoFromNumber.Name = "lblInfoFromNumber";
            this.lblInfoFromNumber.Size = new System.Drawing.Size(62, 13);
            this.lblInfoFromNumber.TabIndex = 23;
            this.lblInfoFromNumber.Text = "Od numeru:";
            // 
            // lblInfoTotalReports
            // 
            this.lblInfoTotalReports.AutoSize = true;
            this.lblInfoTotalReports.Location = new System.Drawing.Point(4, 18);
            this.lblInfoTotalReports.Name = "lblInfoTotalReports";
            this.lblInfoTotalReports.Size = new System.Drawing.Size(76, 13);
            this.lblInfoTotalReports.TabIndex = 21;
            this.lblInfoTotalReports.Text = "Ilość raportów:";
            // 
            // lblECRID
            // 
            this.lblECRID.AutoSize = true;
            this.lblECRID.Location = new System.Drawing.Point(8, 59);
            this.lblECRID.Name = "lblECRID";
            this.lblECRID.Size = new System.Drawing.Size(34, 13);
            this.lblECRID.TabIndex = 13;
            this.lblECRID.Text = "Kasa:";
            // 
            // cbECRID
            // 
            this.cbECRID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbECRID.FormattingEnabled = true;
            this.cbECRID.Location = new System.Drawing.Point(90, 56);
            this.cbECRID.Name = "cbECRID";
            this.cbECRID.Size = new System.Drawing.Size(138, 21);
            this.cbECRID.TabIndex = 12;
            this.cbECRID.SelectedIndexChanged += new System.EventHandler(this.cbECRID_SelectedIndexChanged);
            // 
            // btSave
            // 
            this.btSave.Location = new System.Drawing.Point(240, 54);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(120, 22);
            this.btSave.TabIndex = 15;
            this.btSave.Text = "Zapisz wybrany";
            this.btSave.UseVisualStyleBackColor = true;
            this.btSave.Visible = false;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btPrint
            // 
            this.btPrint.Location = new System.Drawing.Point(937, 54);
            this.btPrint.Name = "btPrint";
            this.btPrint.Size = new System.Drawing.Size(120, 22);
            this.btPrint.TabIndex = 16;
            this.btPrint.Text = "Drukuj";
            this.btPrint.UseVisualStyleBackColor = true;
            this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
            // 
            // cbPort
            // 
            this.cbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPort.FormattingEnabled = true;
            this.cbPort.Location = new System.Drawing.Point(90, 4);
            this.cbPort.Name = "cbPort";
            this.cbPort.Size = new System.Drawing.Size(138, 21);
            this.cbPort.TabIndex = 19;
            this.cbPort.DropDown += new System.EventHandler(this.cbPort_DropDown);
            // 
            // btDownload
            // 
            this.btDownload.Location = new System.Drawing.Point(241, 2);
            this.btDownload.Name = "btDownload";
            this.btDownload.Size = new System.Drawing.Size(119, 48);
            this.btDownload.TabIndex = 21;
            this.btDownload.Text = "Pobierz dane z pamięci";
            this.btDownload.UseVisualStyleBackColor = true;
            this.btDownload.Click += new System.EventHandler(this.btDownload_Click);
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(527, 55);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(284, 20);
            this.pbProgress.TabIndex = 22;
            this.pbProgress.Visible = false;
            // 
            // btVerify
            // 
            this.btVerify.Location = new System.Drawing.Point(401, 2);
            this.btVerify.Name = "btVerify";
            this.btVerify.Size = new System.Drawing.Size(120, 48);
            this.btVerify.TabIndex = 24;
            this.btVerify.Text = "Weryfikacja pobranych danych";
            this.btVerify.UseVisualStyleBackColor = true;
            this.btVerify.Visible = false;
            this.btVerify.Click += new System.EventHandler(this.btVerify_Click);
            // 
            // lbMemoryType
            // 
            this.lbMemoryType.AutoSize = true;
            this.lbMemoryType.Location = new System.Drawing.Point(7, 32);
            this.lbMemoryType.Name = "lbMemoryType";
            this.lbMemoryType.Size = new System.Drawing.Size(45, 13);
            this.lbMemoryType.TabIndex = 26;
            this.lbMemoryType.Text = "Pamięć:";
            // 
            // cbMemoryType
            // 
            this.cbMemoryType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMemoryType.FormattingEnabled = true;
            this.cbMemoryType.Items.AddRange(new object[] {
            "Chroniona",
            "Fiskalna"});
            this.cbMemoryType.Location = new System.Drawing.Point(90, 30);
            this.cbMemoryType.Name = "cbMemoryType";
            this.cbMemoryType.Size = new System.Drawing.Size(138, 21);
            this.cbMemoryType.TabIndex = 25;
            this.cbMemoryType.SelectedIndexChanged += new System.EventHandler(this.cbMemoryType_SelectedIndexChanged);
            // 
            // btVerifyInternal
            // 
            this.btVerifyInternal.Location = new System.Drawing.Point(791, 1);
            this.btVerifyInternal.Name = "btVerifyInternal";
            this.btVerifyInternal.Size = new System.Drawing.Size(120, 48);
            this.btVerifyInternal.TabIndex = 27;
            this.btVerifyInternal.Text = "Verify Internal Data";
            this.btVerifyInternal.UseVisualStyleBackColor = true;
            this.btVerifyInternal.Visible = false;
            this.btVerifyInternal.Click += new System.EventHandler(this.btVerifyInternal_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(706, 7);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(119, 48);
            this.button1.TabIndex = 28;
            this.button1.Text = "Download";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // pbLogo
            // 
            this.pbLogo.Location = new System.Drawing.Point(527, 3);
            this.pbLogo.Margin = new System.Windows.Forms.Padding(2);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(284, 47);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbLogo.TabIndex = 29;
            this.pbLogo.TabStop = false;
            // 
            // timUpdateUI
            // 
            this.timUpdateUI.Enabled = true;
            this.timUpdateUI.Interval = 50;
            this.timUpdateUI.Tick += new System.EventHandler(this.timUpdateUI_Tick);
            // 
            // btSaveAll
            // 
            this.btSaveAll.Location = new System.Drawing.Point(401, 54);
            this.btSaveAll.Name = "btSaveAll";
            this.btSaveAll.Size = new System.Drawing.Size(120, 22);
            this.btSaveAll.TabIndex = 30;
            this.btSaveAll.Text = "Zapisz wszystkie";
            this.btSaveAll.UseVisualStyleBackColor = true;
            this.btSaveAll.Visible = false;
            this.btSaveAll.Click += new System.EventHandler(this.btSaveAll_Click);
            // 
            // cbPortType
            // 
            this.cbPortType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPortType.FormattingEnabled = true;
            this.cbPortType.Items.AddRange(new object[] {
            "Port RS",
            "Port TCP"});
            this.cbPortType.Location = new System.Drawing.Point(9, 4);
            this.cbPortType.Name = "cbPortType";
            this.cbPortType.Size = new System.Drawing.Size(80, 21);
            this.cbPortType.TabIndex = 31;
            this.cbPortType.SelectedIndexChanged += new System.EventHandler(this.cbPortType_SelectedIndexChanged);
            // 
            // tbTCPAddress
            // 
            this.tbTCPAddress.Location = new System.Drawing.Point(90, 5);
            this.tbTCPAddress.Name = "tbTCPAddress";
            this.tbTCPAddress.Size = new System.Drawing.Size(138, 20);
            this.tbTCPAddress.TabIndex = 32;
            this.tbTCPAddress.Visible = false;
            // 
            // btSaveDocument
            // 
            this.btSaveDocument.Location = new System.Drawing.Point(814, 54);
            this.btSaveDocument.Name = "btSaveDocument";
            this.btSaveDocument.Size = new System.Drawing.Size(120, 22);
            this.btSaveDocument.TabIndex = 33;
            this.btSaveDocument.Text = "Zapisz";
            this.btSaveDocument.UseVisualStyleBackColor = true;
            this.btSaveDocument.Click += new System.EventHandler(this.btSaveDocument_Click);
            // 
            // btPrintAll
            // 
            this.btPrintAll.Location = new System.Drawing.Point(937, 29);
            this.btPrintAll.Name = "btPrintAll";
            this.btPrintAll.Size = new System.Drawing.Size(120, 22);
            this.btPrintAll.TabIndex = 34;
            this.btPrintAll.Text = "Drukuj wszystkie";
            this.btPrintAll.UseVisualStyleBackColor = true;
            this.btPrintAll.Click += new System.EventHandler(this.btPrintAll_Click);
            // 
            // btSaveAllDocuments
            // 
            this.btSaveAllDocuments.Location = new System.Drawing.Point(814, 29);
            this.btSaveAllDocuments.Name = "btSaveAllDocuments";
            this.btSaveAllDocuments.Size = new System.Drawing.Size(120, 22);
            this.btSaveAllDocuments.TabIndex = 35;
            this.btSaveAllDocuments.Text = "Zapisz wszystkie";
            this.btSaveAllDocuments.UseVisualStyleBackColor = true;
            this.btSaveAllDocuments.Click += new System.EventHandler(this.btSaveAllDocuments_Click);
            // 
            // cbEventType
            // 
            checkBoxProperties1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cbEventType.CheckBoxProperties = checkBoxProperties1;
            this.cbEventType.DisplayMemberSingleItem = "";
            this.cbEventType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEventType.Enabled = false;
            this.cbEventType.FormattingEnabled = true;
            this.cbEventType.Location = new System.Drawing.Point(6, 110);
            this.cbEventType.Name = "cbEventType";
            this.cbEventType.Size = new System.Drawing.Size(213, 21);
            this.cbEventType.TabIndex = 25;
            this.cbEventType.CheckBoxCheckedChanged += new System.EventHandler(this.cbEventType_CheckBoxCheckedChanged);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1063, 674);
            this.Controls.Add(this.btSaveAllDocuments);
            this.Controls.Add(this.btPrintAll);
            this.Controls.Add(this.btSaveDocument);
            this.Controls.Add(this.tbTCPAddress);
            this.Controls.Add(this.cbPortType);
            this.Controls.Add(this.btSaveAll);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btVerifyInternal);
            this.Controls.Add(this.lbMemoryType);
            this.Controls.Add(this.cbMemoryType);
            this.Controls.Add(this.btVerify);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.btDownload);
            this.Controls.Add(this.cbPort);
            this.Controls.Add(this.btPrint);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.lblECRID);
            this.Controls.Add(this.cbECRID);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.gbSearchFilter);
            this.Controls.Add(this.tbInfo);
            this.Controls.Add(this.lbResult);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BrareVia";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.gbSearchFilter.ResumeLayout(false);
            this.gbSearchFilter.PerformLayout();
            this.panelMatch.ResumeLayout(false);
            this.panelMatch.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Rows are index-aligned with found.
        /// </summary>
        private System.Windows.Forms.ListBox lbResult;
        private System.Windows.Forms.TextBox tbSearch;
        /// <summary>
        /// Shared output area: the selected document, the text reports, the fiscal-memory details,
        /// progress text and verification results all replace or extend its text.
        /// </summary>
        private System.Windows.Forms.TextBox tbInfo;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.CheckBox cbFilterFullMatch;
        private System.Windows.Forms.GroupBox gbSearchFilter;
        private System.Windows.Forms.ComboBox cbVATGroup;
        private System.Windows.Forms.CheckBox cbFilterVAT;
        private System.Windows.Forms.DateTimePicker dtDateFrom;
        private System.Windows.Forms.Label lblDateTo;
        private System.Windows.Forms.Label lblDateFrom;
        private System.Windows.Forms.CheckBox cbFilterPeriod;
        private System.Windows.Forms.Label lblReportTo;
        private System.Windows.Forms.ComboBox cbReportTo;
        private System.Windows.Forms.Label lblReportFrom;
        /// <summary>
        /// Sorted combos holding four-digit report numbers once a file is loaded.
        /// </summary>
        private System.Windows.Forms.ComboBox cbReportFrom;
        private System.Windows.Forms.CheckBox cbFilterReportNumber;
        private System.Windows.Forms.DateTimePicker dtDateTo;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblInfoDateTo;
        private System.Windows.Forms.Label lblInfoDateFrom;
        private System.Windows.Forms.Label lbInfolToNumber;
        private System.Windows.Forms.Label lblInfoFromNumber;
        private System.Windows.Forms.Label lblInfoTotalReports;
        private System.Windows.Forms.Label lblECRID;
        private System.Windows.Forms.ComboBox cbECRID;
        private System.Windows.Forms.RadioButton rbItemsShowSummary;
        private System.Windows.Forms.RadioButton rbItemsShowFull;
        private System.Windows.Forms.Label lblSearchType;
        private System.Windows.Forms.ComboBox cbSearchType;
        private System.Windows.Forms.Button btSave;
        private System.Windows.Forms.Button btPrint;
        private System.Windows.Forms.TextBox tbInfoDateTo;
        private System.Windows.Forms.TextBox tbInfoDateFrom;
        private System.Windows.Forms.TextBox tbInfolToNumber;
        private System.Windows.Forms.TextBox tbInfoFromNumber;
        private System.Windows.Forms.TextBox tbInfoTotalReports;
        private System.Windows.Forms.RadioButton rbListReports;
        private System.Windows.Forms.RadioButton rbListItems;
        private System.Windows.Forms.CheckBox cbFilterMonth;
        private System.Windows.Forms.ComboBox cbMonth;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rbReportsShowShort;
        private System.Windows.Forms.RadioButton rbReportsShowFull;
        private System.Windows.Forms.ComboBox cbPort;
        private System.Windows.Forms.Button btDownload;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Button btVerify;
        /// <summary>
        /// Check-box combo of event types; its items are read with an offset of one against
        /// AllEvents.
        /// </summary>
        private PresentationControls.CheckBoxComboBox cbEventType;
        private System.Windows.Forms.CheckBox cbEventSelect;
        private System.Windows.Forms.Panel panelMatch;
        private System.Windows.Forms.Label lbMemoryType;
        /// <summary>
        /// Selects the EJ or FM mode that IsEJ and IsFM read.
        /// </summary>
        private System.Windows.Forms.ComboBox cbMemoryType;
        private System.Windows.Forms.Button btVerifyInternal;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.PictureBox pbLogo;
        /// <summary>
        /// Debounce timer for FilterResults, ticking every 50 ms.
        /// </summary>
        private System.Windows.Forms.Timer timUpdateUI;
        private System.Windows.Forms.Button btSaveAll;
        private System.Windows.Forms.ComboBox cbPortType;
        private System.Windows.Forms.TextBox tbTCPAddress;
        private System.Windows.Forms.TextBox tbUpToAmount;
        private System.Windows.Forms.CheckBox cbUpToAmount;
        private System.Windows.Forms.Button btSaveDocument;
        private System.Windows.Forms.Button btPrintAll;
        private System.Windows.Forms.Button btSaveAllDocuments;
    }
}
