/*
 * Builds one shared list of report objects, ready to display, from a cash register's data. The
 * data comes either from a decoded fiscal memory image or from a Windows-1250 text export that
 * holds one document per line after the first. The fiscal-memory path formats each record type as
 * a text entry and hands Z reports and receipts to ReportObject and SaleObject. It also re-encodes
 * many records as event buffers with a 16-byte header via BuildEvent, so that EventObject parses
 * them like device events. The file path sends each line to a parser chosen by its document type,
 * then links rate changes to the following Z report and attaches logo bitmaps by ID. All entry
 * points append to the static Objects list, and the FiscalMemory path sorts the list by date at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using static BrareVia.CashRegister;
using Shared;

namespace BrareVia
{
    /// <summary>
    /// Kasa fiskalna Sybedor
    /// </summary>
    class Parser : Formatter
    {
        /// <summary>
        /// Lista obiektów z raportem
        /// </summary>
        public static List<DataObject> Objects = new List<DataObject>();

        /// <summary>
        /// Parsowanie pamięci fiskalnej
        /// </summary>
        public static void Parse(FiscalMemory memory)
        {
            // Every record type is read up front because later sections cross-reference them: the
            // fiscalization printout reads the first header, VAT, register, serial, unique-number,
            // firmware and currency records, and Z reports need headers, currencies, VAT changes
            // and signatures.
            FMZReport[] zReports = memory.Records[FMRecordType.ZReport].GetRecordsAs<FMZReport>();
            FMZSignature[] zSignature = memory.Records[FMRecordType.ZSignature].GetRecordsAs<FMZSignature>();

            FMReceipt[] receipts = memory.Records[FMRecordType.Receipt].GetRecordsAs<FMReceipt>();
            FMEvent[] events = memory.Records[FMRecordType.Event].GetRecordsAs<FMEvent>();
            FMCurrencyChange[] currencyChange = memory.Records[FMRecordType.Currency].GetRecordsAs<FMCurrencyChange>();

            FMHeaderChange[] headerChange = memory.Records[FMRecordType.HeaderChange].GetRecordsAs<FMHeaderChange>();
            FMTaxNumber[] taxNumber = memory.Records[FMRecordType.TAXNumber].GetRecordsAs<FMTaxNumber>();
            FMVatChange[] vatChange = memory.Records[FMRecordType.VATRate].GetRecordsAs<FMVatChange>();
            // The NIP line shown on reports comes from the first tax-number record alone; with no
            // such record it is an empty string.
            string nip = ((taxNumber.Length > 0) ? "NIP: " + FiscalMemory.GetStringElement(taxNumber[0].TaxNumber) : "");
            FMFirmwareChange[] firmware = memory.Records[FMRecordType.FirmwareChange].GetRecordsAs<FMFirmwareChange>();
            
            FMRegister[] register = memory.Records[FMRecordType.Register].GetRecordsAs<FMRegister>();
            FMUnregister[] unregister = memory.Records[FMRecordType.Unregister].GetRecordsAs<FMUnregister>();
            FMEJClose[] ejClose = memory.Records[FMRecordType.EJClose].GetRecordsAs<FMEJClose>();
            FMFiscalNumber[] fiscalNumber = memory.Records[FMRecordType.FiscalNumber].GetRecordsAs<FMFiscalNumber>();
            FMPublicKey[] pkTLS = memory.Records[FMRecordType.PublicKeyTLS].GetRecordsAs<FMPublicKey>();
            FMPublicKey[] pk = memory.Records[FMRecordType.PublicKey].GetRecordsAs<FMPublicKey>();
            FMServiceNIP[] serviceNIP = memory.Records[FMRecordType.ServiceNIP].GetRecordsAs<FMServiceNIP>();
            FMEJOpen[] ejOpen = memory.Records[FMRecordType.EJOpen].GetRecordsAs<FMEJOpen>();
            FMFiscalize[] fiscalize = memory.Records[FMRecordType.Fiscalize].GetRecordsAs<FMFiscalize>();
            FMFiscalizeConfirm[] fiscalizeConfirm = memory.Records[FMRecordType.FiscalizeConfirmation].GetRecordsAs<FMFiscalizeConfirm>();
            FMDefiscalize[] defiscalize = memory.Records[FMRecordType.Defiscalize].GetRecordsAs<FMDefiscalize>();
            FMUniqueNumber[] uniqueNumber = memory.Records[FMRecordType.UniqueNumber].GetRecordsAs<FMUniqueNumber>();
            FMRAMClearing[] ramclearing = memory.Records[FMRecordType.RAMClearing].GetRecordsAs<FMRAMClearing>();
            
            // Each section below formats one record type into a GenericObject, building its text
            // line by line and taking its date from the record, so the final sort can interleave
            // these entries with reports and receipts.
            for (int i = 0; i < defiscalize.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ZAMKNIECIE TRYBU FISKALNEGO");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", defiscalize[i].Date));
                // A Type of 0 prints as automatic; any other value prints as manual.
                sb.AppendLine(BuildSplitString("TYP", (defiscalize[i].Type == 0) ? "AUTOMATYCZNE" : "MANUALNE"));

                // GenericObject receives a list title, the formatted text and the DateTime from
                // GetDateElement, which the final sort compares.
                GenericObject obj = new GenericObject("Zamknięcie", sb.ToString(), FiscalMemory.GetDateElement(defiscalize[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < uniqueNumber.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("NUMER UNIKATOWY");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", uniqueNumber[i].Date));
                sb.AppendLine(BuildSplitString("NUMER UNIKATOWY", FiscalMemory.GetStringElement(uniqueNumber[i].Number)));

                GenericObject obj = new GenericObject("Numer unikatowy", sb.ToString(), FiscalMemory.GetDateElement(uniqueNumber[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < ramclearing.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ZEROWANIE RAM");
                // Counters print as position/total; the second of three RAM clearings shows 2/3.
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + ramclearing.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", ramclearing[i].Date));
                // D4 zero-pads to four digits, so report 7 prints as 0007; D7 does the same for
                // receipt numbers below.
                sb.AppendLine(BuildSplitString("NR RAPORTU DOBOWEGO", ramclearing[i].NumZReports.ToString("D4")));
                // Any non-zero Flag adds the emergency-close line; zero adds nothing.
                if (ramclearing[i].Flag != 0) sb.AppendLine("ZAMKNIĘTA AWARYJNIE");

                GenericObject obj = new GenericObject("Zerowanie RAM", sb.ToString(), FiscalMemory.GetDateElement(ramclearing[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < currencyChange.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("WALUTA EWIDENCYJNA");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + currencyChange.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("NR RAPORTU OD KTÓREGO OBOWIĄZUJE", currencyChange[i].ZReportNumber.ToString("D4")));
                sb.AppendLine(BuildSplitString("DATA", currencyChange[i].Date));
                sb.AppendLine(BuildSplitString("NAZWA", FiscalMemory.GetStringElement(currencyChange[i].Currency)));

                GenericObject obj = new GenericObject("Zmiana waluty", sb.ToString(), FiscalMemory.GetDateElement(currencyChange[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < taxNumber.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("NIP");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", taxNumber[i].Date));
                sb.AppendLine(BuildSplitString("NUMER", FiscalMemory.GetStringElement(taxNumber[i].TaxNumber)));

                GenericObject obj = new GenericObject("NIP", sb.ToString(), FiscalMemory.GetDateElement(taxNumber[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < fiscalize.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                FMFiscalize f = fiscalize[i];
                // The fiscalization printout reuses the first header record and the NIP. An empty
                // header list makes headerChange[0] throw IndexOutOfRangeException, and the other
                // [0] lookups below behave the same way for their arrays.
                ReportObject.ParseHeader(sb, headerChange[0], nip);

                sb.AppendLine("     RAPORT FISKALNY");
                sb.AppendLine("     FISKALIZACI");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("FISKALIZACJA", f.Date));
                sb.AppendLine(separator);
                sb.AppendLine(CenterString("STAWKI PTU", LINE_LEN));
                // Seven VAT slots are printed from the first VAT record alone, and a slot holding
                // exactly 10000 is left out. The VAT-change section below prints all seven slots
                // and passes true as the last BuildTax argument.
                for (int j = 0; j < 7; j++)
                {
                    if (vatChange[0].Vat[j] != 10000)
                        sb.AppendLine(BuildTax("", j, vatChange[0].Vat[j], false));
                }
                sb.AppendLine(separator);
                // Both values are fixed literals and are not read from memory.
                sb.AppendLine(BuildSplitString("KATEGORIA KASY", "00"));
                sb.AppendLine(BuildSplitString("NUMERACJA PARAGONУW", "DOBOWA"));
                sb.AppendLine(BuildSplitString("NUMER EWIDENCYJNY", FiscalMemory.GetStringElement(register[0].Type)));
                sb.AppendLine(BuildSplitString("NUMER FABRYCZNY", FiscalMemory.GetStringElement(fiscalNumber[0].Number)));
                // The protected-memory number is the first unique number with .001 appended.
                sb.AppendLine(BuildSplitString("PAMIĘĆ CHRONIONA", FiscalMemory.GetStringElement(uniqueNumber[0].Number) + ".001"));
                string version = FiscalMemory.GetStringElement(firmware[0].Verrsion);
                // The model is the text before the first space of the first firmware version; a
                // version without a space makes the whole string the model.
                string model = version.Split(' ')[0];
                sb.AppendLine(BuildSplitString("TYP/MODEL", model ));    
                sb.AppendLine(BuildSplitString("WERSJA PROGRAMU", version ));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("URZĄD SKARBOWY", FiscalMemory.GetStringElement(f.TaxOfficeID)));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DANE SERWISU", FiscalMemory.GetStringElement(f.ServiceManServiceNIP)));
                sb.AppendLine(BuildSplitString("DANE SERWISANTA", FiscalMemory.GetStringElement(f.ServiceManName)));
                sb.AppendLine(BuildSplitString("NUMER IDENTYFIKATORA", FiscalMemory.GetStringElement(f.ServiceManID)));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("WALUTA EWIDENCYJNA", FiscalMemory.GetStringElement(currencyChange[0].Currency)));
                sb.AppendLine(separator);
                // The closing line repeats the fiscalization date under an empty label.
                sb.AppendLine(BuildSplitString("", f.Date));

                GenericObject obj = new GenericObject("Fiskalizacja", sb.ToString(), FiscalMemory.GetDateElement(f.Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < fiscalizeConfirm.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("POTWIERDZENIE FISKALLIZACJI");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", fiscalizeConfirm[i].Date));

                GenericObject obj = new GenericObject("Potw. fiskalizacji", sb.ToString(), FiscalMemory.GetDateElement(fiscalizeConfirm[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < firmware.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("FIRMWARE");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + firmware.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(FiscalMemory.GetStringElement(firmware[i].Verrsion));
                // The SHA1 bytes are printed as a single hex line.
                sb.AppendLine(Utils.HexToString(firmware[i].SHA1));
                sb.AppendLine(BuildSplitString("DATA", firmware[i].Date));

                GenericObject obj = new GenericObject("Zmiana firmware", sb.ToString(), FiscalMemory.GetDateElement(firmware[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < headerChange.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ZMIANA NAGŁÓWKA");
                sb.AppendLine(BuildSplitString("NUMER ZMIANY", (i + 1).ToString() + "/" + headerChange.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", headerChange[i].Date));
                sb.AppendLine(BuildSplitString("NR RAPORTU OD KTÓREGO OBOWIĄZUJE", headerChange[i].NumZReport.ToString("D4")));
                // Passing null instead of the NIP prints this header without a tax number.
                ReportObject.ParseHeader(sb, headerChange[i], null);

                GenericObject obj = new GenericObject("Zmiana nagłówka", sb.ToString(), FiscalMemory.GetDateElement(headerChange[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < register.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("NUMER EWIDENCYJNY");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", register[i].Date));
                sb.AppendLine(BuildSplitString("NUMER", FiscalMemory.GetStringElement(register[i].Type)));

                GenericObject obj = new GenericObject("Nr ewidencyjny", sb.ToString(), FiscalMemory.GetDateElement(register[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < unregister.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                // Unregistration entries reuse the registration heading and show only the date.
                sb.AppendLine("NUMER EWIDENCYJNY");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", unregister[i].Date));

                GenericObject obj = new GenericObject("Wyrejestrowanie", sb.ToString(), FiscalMemory.GetDateElement(unregister[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < ejClose.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ZAMKNIĘCIE PAMIĘCI CHRONIONEJ");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + ejClose.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", ejClose[i].Date));
                sb.AppendLine("NUMER OSTATNIEGO PARAGONU W MOMENCIE");
                sb.AppendLine(BuildSplitString("ZAMKNIĘCIA", ejClose[i].LastReceiptNumber.ToString("D7")));
                sb.AppendLine("NR OSTANIEGO RAPORTU DOBOWEGO W MOMENCIE");
                sb.AppendLine(BuildSplitString("ZAMKNIĘCIA", ejClose[i].LastZReport.ToString("D4")));
                // Any non-zero lost-or-defective flag adds the closed-flag line.
                if (ejClose[i].FlagLostOrDeffective != 0) sb.AppendLine(BuildSplitString("FLAGA", "ZAMKNIĘTA"));
                sb.AppendLine(BuildSplitString("NUMER LOGO", ejClose[i].LogoCountNmber));
                sb.AppendLine(BuildSplitString("NUMER LOGO EFT", ejClose[i].LogoEFTNmber));

                GenericObject obj = new GenericObject("Zamknięcie PCH", sb.ToString(), FiscalMemory.GetDateElement(ejClose[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < fiscalNumber.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Numer seryjny");
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("NUMER SERYJNY", FiscalMemory.GetStringElement(fiscalNumber[i].Number)));
                sb.AppendLine(BuildSplitString("DATA", fiscalNumber[i].Date));

                GenericObject obj = new GenericObject("Numer seryjny", sb.ToString(), FiscalMemory.GetDateElement(fiscalNumber[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < pkTLS.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("KLUCZ TLS");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + pkTLS.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", pkTLS[i].Date));
                sb.AppendLine("TYP KLUCZA");
                sb.AppendLine("KLUCZ PUBLICZNY TLS");
                sb.AppendLine("TYP KLUCZA PUBLICZNEGO");
                sb.AppendLine("KLUCZ:");
                // Only the first KeyLength bytes of Key are converted to hex, so bytes past the
                // key length never appear.
                string key = Utils.HexToString(pkTLS[i].Key, 0, pkTLS[i].KeyLength);
                // The hex string is cut into slices of LINE_LEN characters, and Math.Min gives the
                // last slice the remainder; with a width of 40, a 100-character key prints as
                // lines of 40, 40 and 20.
                for (int j = 0; j < key.Length; j += LINE_LEN)
                {
                    Int32 length = Math.Min(LINE_LEN, key.Length - j);
                    sb.AppendLine(key.Substring(j, length));
                }

                GenericObject obj = new GenericObject("Klucz publiczny TLS", sb.ToString(), FiscalMemory.GetDateElement(pkTLS[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < pk.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("KLUCZ");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + pk.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", pk[i].Date));
                sb.AppendLine("TYP KLUCZA");
                sb.AppendLine("KLUCZ");
                sb.AppendLine("TYP KLUCZA PUBLICZNEGO");
                sb.AppendLine("KLUCZ:");
                // Wrapped the same way as the TLS key above.
                string key = Utils.HexToString(pk[i].Key, 0, pk[i].KeyLength);
                for (int j = 0; j < key.Length; j += LINE_LEN)
                {
                    Int32 length = Math.Min(LINE_LEN, key.Length - j);
                    sb.AppendLine(key.Substring(j, length));
                }

                GenericObject obj = new GenericObject("Klucz publiczny", sb.ToString(), FiscalMemory.GetDateElement(pk[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < serviceNIP.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("NIP SERWISU");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + serviceNIP.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", serviceNIP[i].Date));
                sb.AppendLine(BuildSplitString("NUMER", FiscalMemory.GetStringElement(serviceNIP[i].Number)));
                sb.AppendLine("NUMER RAPORTU DOBOWEGO OD KTÓREGO NIP");
                sb.AppendLine(BuildSplitString("JEST UŻYWANY", serviceNIP[i].NumZReportsAfterItIsValid.ToString("D4")));


                GenericObject obj = new GenericObject("NIP serwisu", sb.ToString(), FiscalMemory.GetDateElement(serviceNIP[i].Date));
                Objects.Add(obj);
            }
            for (int i = 0; i < vatChange.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ZMIANA STAWEK PTU");
                sb.AppendLine(BuildSplitString("NUMER ZMIANY", (i + 1).ToString() + "/" + vatChange.Length.ToString()));
                sb.AppendLine(separator);
                for (int j = 0; j < 7; j++)
                {
                    sb.AppendLine(BuildTax("", j, vatChange[i].Vat[j], true));
                }
                // VAT changes are dated by the first fiscal document under the new rates, and that
                // date also decides their place in the sort.
                sb.AppendLine(BuildSplitString("DATA", vatChange[i].DateFistFiscalDocument));
                sb.AppendLine(BuildSplitString("NR RAPORTU OD KTÓREGO OBOWIĄZUJĄ", vatChange[i].NumZReport.ToString("D4")));

                GenericObject obj = new GenericObject("Stawki PTU", sb.ToString(), FiscalMemory.GetDateElement(vatChange[i].DateFistFiscalDocument));
                Objects.Add(obj);
            }
            // Starts at index 1, so the first protected-memory open record gets no entry, while
            // the numbering still counts it: the second record prints as 2/N.
            for (int i = 1; i < ejOpen.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("OTWARCIE PAMIĘCI CHRONIONEJ");
                sb.AppendLine(BuildSplitString("NUMER", (i + 1).ToString() + "/" + ejOpen.Length.ToString()));
                sb.AppendLine(separator);
                sb.AppendLine(BuildSplitString("DATA", ejOpen[i].Date));
                sb.AppendLine("NUMER OSTATNIEGO PARAGONU W MOMENCIE");
                sb.AppendLine(BuildSplitString("OTWARCIA", ejOpen[i].LastReceiptNumber.ToString("D7")));
                sb.AppendLine("NR OSTANIEGO RAPORTU DOBOWEGO W MOMENCIE");
                sb.AppendLine(BuildSplitString("OTWARCIA", ejOpen[i].LastZReport.ToString("D4")));
                sb.AppendLine(BuildSplitString("NUMER LOGO", ejOpen[i].LogoCountNmber));
                sb.AppendLine(BuildSplitString("NUMER LOGO EFT", ejOpen[i].LogoEFTNmber));

                GenericObject obj = new GenericObject("Otwarcie PCH", sb.ToString(), FiscalMemory.GetDateElement(ejOpen[i].Date));
                Objects.Add(obj);
            }
            // Z reports and receipts get dedicated objects that read the records themselves
            // instead of text built here.
            for (int i = 0; i < zReports.Length; i++ )
            {
                ReportObject obj = new ReportObject();
                // Report i receives the whole report array plus the i-th signature, so zSignature
                // needs at least as many entries as zReports or this index throws.
                obj.ParseFM(zReports, i, headerChange, currencyChange, vatChange, zSignature[i], nip);
                Objects.Add(obj);
            }

            // Daily sale numbers restart at 1 whenever NumZReport differs from the previous
            // receipt's, so reports 5,5,6,6,6 give 1,2,1,2,3. The count follows storage order, so
            // receipts must be grouped by report; an interleaved order restarts the count at each
            // change.
            int[] saleNumbers = new int[receipts.Length];
            int lastz = -1;
            int count = 0;
            for (int i = 0; i < receipts.Length; i++ )
            {
                if (receipts[i].NumZReport != lastz)
                {
                    lastz = receipts[i].NumZReport;
                    count = 1;
                }
                saleNumbers[i] = count++;
            }

            for (int i = 0; i < receipts.Length; i++)
            {
                SaleObject obj = new SaleObject();
                obj.ParseFM(receipts[i], zReports, headerChange, currencyChange, saleNumbers[i], nip);
                Objects.Add(obj);
            }

            for (int i = 0; i < events.Length; i++)
            {
                var eObj = new EventObject();
                
                // The buffer follows BuildEvent's 16-byte header: class, type, two-byte report
                // number, four zero bytes and eight date bytes, followed by the stored payload.
                // Its length is therefore payload plus 16, sized exactly rather than padded to
                // 256.
                byte[] data = new byte[events[i].Data.Length + 16];
                int k = 0;
                data[k++] = (byte)tagRClass.EVENT_REC;
                data[k++] = events[i].Type;
                // Report number and year are stored little-endian: report 258 becomes bytes 2 then
                // 1.
                data[k++] = (byte)events[i].NumZReports;
                data[k++] = (byte)(events[i].NumZReports >> 8);
                //zerowanie sumy kontrolowej
                data[k++] = 0;
                data[k++] = 0;
                data[k++] = 0;
                data[k++] = 0;

                data[k++] = (byte)events[i].Date.date.YYYY;
                data[k++] = (byte)(events[i].Date.date.YYYY >> 8);
                data[k++] = events[i].Date.date.MM;
                data[k++] = events[i].Date.date.DD;
                data[k++] = events[i].Date.time.HH;
                data[k++] = events[i].Date.time.MM;
                data[k++] = events[i].Date.time.SS;
                data[k++] = events[i].Date.time.DST;

                Array.Copy(events[i].Data, 0, data, k, events[i].Data.Length);

                List<byte[]> eventData = new List<byte[]>();
                eventData.Add(data);
                // Stored events are numbered by their 1-based position, whereas the synthesized
                // events below all pass 1.
                eObj.ParseRawData(i + 1, eventData);

                Objects.Add(eObj);
            }

            // From here on, records already shown as text entries are also re-encoded as device
            // events so the event view lists them; each one uses BuildEvent's header layout.
            for (int i = 0; i < fiscalize.Length; i++)
            {
                // Fiscalization events are tied to report number 1, and RAM clearings to their own
                // stored report count.
                EventObject obj = ComposeEvent(tagSubClassEvent.OPEN_FISCAL_MODE, 1, fiscalize[i].Date, null);
                Objects.Add(obj);
            }
            for (int i = 0; i < ramclearing.Length; i++)
            {
                EventObject obj = ComposeEvent(tagSubClassEvent.MEMORY_FAIL, ramclearing[i].NumZReports, ramclearing[i].Date, null);
                Objects.Add(obj);
            }

            // Starting at 1 skips the first VAT record, so only later records become rate-change
            // events. Each of the seven rates is written as two little-endian bytes, giving a
            // 14-byte payload; a rate of 2300 is written as 0xFC, 0x08.
            for (int i = 1; i < vatChange.Length; i++)
            {
                List<byte> data = new List<byte>();
                for (int j = 0; j < 7; j++)
                {
                    data.Add((byte)vatChange[i].Vat[j]);
                    data.Add((byte)(vatChange[i].Vat[j] >> 8));
                }
                EventObject obj = ComposeEvent(tagSubClassEvent.CHANGE_VAT_RATES, vatChange[i].NumZReport, vatChange[i].DateFistFiscalDocument, data.ToArray());
                Objects.Add(obj);
            }
            for (int i = 1; i < currencyChange.Length; i++)
            {
                List<byte> data = new List<byte>();
                // The payload is the first three currency bytes followed by a zero byte.
                for (int j = 0; j < 3; j++)
                {
                    data.Add(currencyChange[i].Currency[j]);
                }
                data.Add(0);
                EventObject obj = ComposeEvent(tagSubClassEvent.CHANGE_MAIN_CURRENCY, currencyChange[i].ZReportNumber, currencyChange[i].Date, data.ToArray());
                Objects.Add(obj);
            }
            for (int i = 0; i < defiscalize.Length; i++)
            {
                // Defiscalization events use the count of Z reports in memory as their report
                // number.
                EventObject obj = ComposeEvent(tagSubClassEvent.CLOSE_FISCAL_MODE, zReports.Length, defiscalize[i].Date, null);
                Objects.Add(obj);
            }

            for (int i = 1; i < firmware.Length; i++)
            {
                List<byte> data = new List<byte>();
                // The payload is the raw version bytes followed directly by the SHA1 bytes, with
                // no length or separator between them.
                data.AddRange(firmware[i].Verrsion);
                data.AddRange(firmware[i].SHA1);
                EventObject obj = ComposeEvent(tagSubClassEvent.UPDATE_FIRMWARE, firmware[i].NumZReport, firmware[i].Date, data.ToArray());
                Objects.Add(obj);
            }
            for (int i = 1; i < ejOpen.Length; i++)
            {
                List<byte> data = new List<byte>();
                // The payload is the 1-based position i+1 as a little-endian 16-bit value; the
                // second record (i = 1) gives bytes 2, 0.
                data.Add((byte)(i + 1));
                data.Add((byte)((i + 1) >> 8));
                EventObject obj = ComposeEvent(tagSubClassEvent.CHANGE_PROTECTED_MEMORY, ejOpen[i].LastZReport, ejOpen[i].Date, data.ToArray());
                Objects.Add(obj);
            }

            // Each header change after the first becomes one EventObject holding six address
            // events, one per field, in the order street, house, apartment, town, postal code,
            // post office.
            for (int i = 1; i < headerChange.Length; i++)
            {
                List<byte[]> eventData = new List<byte[]>();
                // The 100-byte buffer is cleared before each field so that a shorter field leaves
                // zeros instead of bytes from the previous field. A field longer than 99 bytes
                // does not fit after the type byte, and Array.Copy throws.
                byte[] data = new byte[100];
                Array.Clear(data, 0, data.Length);

                data[0] = (byte)tagSubClassHeaderType.HEADER_STREET;
                Array.Copy(headerChange[i].Street, 0, data, 1, headerChange[i].Street.Length);
                // BuildEvent copies the buffer into a new array, so reusing data for the next
                // field does not change the record already added.
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                Array.Clear(data, 0, data.Length);
                data[0] = (byte)tagSubClassHeaderType.HEADER_HOUSE_NUMBER;
                Array.Copy(headerChange[i].House, 0, data, 1, headerChange[i].House.Length);
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                Array.Clear(data, 0, data.Length);
                data[0] = (byte)tagSubClassHeaderType.HEADER_APARTMENT_NUMBER;
                Array.Copy(headerChange[i].Apartment, 0, data, 1, headerChange[i].Apartment.Length);
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                Array.Clear(data, 0, data.Length);
                data[0] = (byte)tagSubClassHeaderType.HEADER_TOWN;
                Array.Copy(headerChange[i].Town, 0, data, 1, headerChange[i].Town.Length);
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                Array.Clear(data, 0, data.Length);
                data[0] = (byte)tagSubClassHeaderType.HEADER_POSTAL_CODE;
                Array.Copy(headerChange[i].PostalCode, 0, data, 1, headerChange[i].PostalCode.Length);
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                Array.Clear(data, 0, data.Length);
                data[0] = (byte)tagSubClassHeaderType.HEADER_POST_OFFICE;
                Array.Copy(headerChange[i].PostalOffice, 0, data, 1, headerChange[i].PostalOffice.Length);
                eventData.Add(BuildEvent(tagSubClassEvent.CHANGE_ADDRESS, headerChange[i].NumZReport, headerChange[i].Date, data));

                EventObject obj = new EventObject();
                // All six address events are parsed together as a single event numbered 1.
                obj.ParseRawData(1, eventData);

                Objects.Add(obj);
            }
            // Key changes after the first, for both key kinds, are split into chunked events by
            // ComposeChangePKEvent.
            for (int i = 1; i < pk.Length; i++)
            {
                Objects.Add(ComposeChangePKEvent(pk[i], false));
            }
            for (int i = 1; i < pkTLS.Length; i++)
            {
                Objects.Add(ComposeChangePKEvent(pkTLS[i], true));
            }

            // The final order is by Date, and ties are ordered by ID; List.Sort is not stable, so
            // this second comparison is what orders entries that share a date.
            Objects.Sort((a, b) =>
            {
                Int32 c = a.Date.CompareTo(b.Date);
                if (c != 0) return c;
                return a.ID.CompareTo(b.ID);
            });
        }

        /// <summary>
        /// Splits a key of KeyLength bytes into parts of at most 100 bytes, wraps each part as one
        /// public-key-exchange event and parses all parts into one EventObject; a 256-byte key
        /// gives parts 0, 1 and 2 of 100, 100 and 56 bytes. Each payload is a 5-byte prefix (1 for
        /// TLS or 0, part index, total length high byte then low byte, part length) plus the key
        /// bytes, so at most 105 buffer bytes are used. A KeyLength of 0 parses an empty list.
        /// </summary>
        private static EventObject ComposeChangePKEvent(FMPublicKey pk, bool tls)
        {
            List<byte[]> eventData = new List<byte[]>();
            byte[] data = new byte[256];
            int lenRead = 0;
            int part = 0;

            while (lenRead < pk.KeyLength)
            {
                int curLen = Math.Min(100, pk.KeyLength - lenRead);
                int p = 0;

                data[p++] = (byte)(tls ? 1 : 0);
                data[p++] = (byte)(part);
                // Unlike the report number and date, the total key length is big-endian: 300
                // becomes 1 then 44.
                data[p++] = (byte)(pk.KeyLength >> 8);
                data[p++] = (byte)(pk.KeyLength);
                data[p++] = (byte)(curLen);

                // BuildEvent copies only the first p bytes, so bytes left in this reused buffer by
                // a longer earlier part are not passed on.
                Array.Copy(pk.Key, lenRead, data, p, curLen);
                p += curLen;

                eventData.Add(BuildEvent(tagSubClassEvent.EXCHANGE_PUBLIC_KEY, pk.NumZReport, pk.Date, data, p));

                part++;
                lenRead += curLen;
            }
            EventObject obj = new EventObject();
            obj.ParseRawData(1, eventData);
            return obj;
        }

        /// <summary>
        /// Encodes one event record into a fresh 256-byte array. Byte 0 is the event record class,
        /// byte 1 the subtype, bytes 2-3 the report number little-endian, bytes 4-7 zero, and bytes
        /// 8-15 hold year (little-endian), month, day, hour, minute, second and DST. The payload
        /// starts at offset 16: a length of -1 copies all of it, otherwise only its first length
        /// bytes. Unused bytes stay zero, a payload over 240 bytes makes Array.Copy throw, and
        /// report numbers keep only their low 16 bits.
        /// </summary>
        private static byte[] BuildEvent(tagSubClassEvent type, int numZ, FMDateTime date, byte[] data, int length = -1)
        {
            byte[] bin = new byte[256];
            int p = 0;

            bin[p++] = (byte)tagRClass.EVENT_REC;
            bin[p++] = (byte)type;
            bin[p++] = (byte)numZ;
            bin[p++] = (byte)(numZ >> 8);
            //zerowanie sumy kontrolowej
            bin[p++] = 0;
            bin[p++] = 0;
            bin[p++] = 0;
            bin[p++] = 0;

            bin[p++] = (byte)date.date.YYYY;
            bin[p++] = (byte)(date.date.YYYY >> 8);
            bin[p++] = date.date.MM;
            bin[p++] = date.date.DD;
            bin[p++] = date.time.HH;
            bin[p++] = date.time.MM;
            bin[p++] = date.time.SS;
            bin[p++] = date.time.DST;

            if (data != null)
            {
                if (length == -1) length = data.Length;
                Array.Copy(data, 0, bin, p, length);
                p++;
            }

            return bin;
        }
        /// <summary>
        /// Wraps a single BuildEvent record in a list and parses it as event number 1, giving a
        /// standalone EventObject.
        /// </summary>
        private static EventObject ComposeEvent(tagSubClassEvent type, int numZ, FMDateTime date, byte[] data, int length = -1)
        {
            EventObject eObj = new EventObject();
            byte[] bin = BuildEvent(type, numZ, date, data, length);

            List<byte[]> eventData = new List<byte[]>();
            eventData.Add(bin);
            eObj.ParseRawData(1, eventData);
            return eObj;
        }

        /// <summary>
        /// Loads a text export, skipping the first line, and turns each remaining line into one
        /// object chosen by its document type. Sales and voids share SaleObject, and types not
        /// listed fall back to GenericObject.
        /// </summary>
        public static void Parse(String file)
        {
            // Code page 1250 must be available to Encoding.GetEncoding; on .NET Core and later
            // that requires a registered code page provider, otherwise the call throws.
            String[] strings = File.ReadAllLines(file, Encoding.GetEncoding(1250));

            for (int i = 1; i < strings.Length; i++)
            {
                // The CashDocument is built before the try, so an exception from its constructor
                // is not logged for the line and ends the whole load.
                CashDocument doc = new CashDocument(strings[i], i);
                try
                {
                    if (doc.DocType == DocumentType.Sale || doc.DocType == DocumentType.Void)
                    {
                        SaleObject obj = new SaleObject();
                        obj.ParseBin(doc);
                        Objects.Add(obj);
                    }
                    else if (doc.DocType == DocumentType.ZReport)
                    {
                        ReportObject obj = new ReportObject();

                        obj.ParseBin(doc);
                        Objects.Add(obj);
                    }
                    else if (doc.DocType == DocumentType.Other)
                    {
                        NonFiscalObject obj = new NonFiscalObject();
                        obj.ParseBin(doc);
                        Objects.Add(obj);
                    }
                    else if (doc.DocType == DocumentType.Event)
                    {
                        EventObject obj = new EventObject();
                        obj.ParseBin(doc);
                        Objects.Add(obj);
                    }
                    else if (doc.DocType == DocumentType.FirstShipmentSchedule)
                    {
                        // These entries carry no date, so they get DateTime's default value and
                        // have no real position in time.
                        Objects.Add(new GenericObject("Harmonogram", doc.DocText, new DateTime()));
                    }
                    else if (doc.DocType == DocumentType.RegistrationNumber)
                    {
                        Objects.Add(new GenericObject("Numer Ewidencyjny", doc.DocText, new DateTime()));
                    }
                    else if (doc.DocType == DocumentType.ProtectedMemoryNumber)
                    {
                        Objects.Add(new GenericObject("Nr Pam. Chronionej", doc.DocText, new DateTime()));
                    }
                    else if (doc.DocType == DocumentType.FirstPK || doc.DocType == DocumentType.FirstPKTLS)
                    {
                        bool tls = (doc.DocType == DocumentType.FirstPKTLS);

                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("TYP KLUCZA");
                        sb.AppendLine("KLUCZ" + (tls ? " TLS" : ""));
                        sb.AppendLine("TYP KLUCZA PUBLICZNEGO");
                        sb.AppendLine("KLUCZ:");

                        // Only the first binary block of the document is shown as the key, wrapped
                        // to LINE_LEN like the fiscal-memory keys.
                        String key = Utils.HexToString(doc.DocBin[0]);
                        for (int j = 0; j < key.Length; j += LINE_LEN)
                        {
                            Int32 len = Math.Min(LINE_LEN, key.Length - j);
                            sb.AppendLine(key.Substring(j, len));
                        }
                        // The title gets a TLS suffix only for the TLS key document.
                        Objects.Add(new GenericObject("Klucz publiczny" + (tls ? " TLS" : ""), sb.ToString(), new DateTime()));
                    }
                    else if (doc.DocType == DocumentType.Logo)
                    {
                        Objects.Add(new LogoObject(doc, false));
                    }
                    else if (doc.DocType == DocumentType.LogoEFT)
                    {
                        Objects.Add(new LogoObject(doc, true));
                    }
                    else if (doc.DocType == DocumentType.Fiscalize)
                    {
                        GenericObject obj = new GenericObject();
                        obj.ParseBin(doc);
                        // The title is assigned after ParseBin, so it overrides any title ParseBin
                        // sets.
                        obj.Title = "Raport fiskalizacji";
                        Objects.Add(obj);
                    }
                    else if (doc.DocType == DocumentType.PaidInOutAdvance)
                    {
                        GenericObject obj = new GenericObject();
                        obj.ParseBin(doc);
                        obj.Title = "Wpłata/Wypłata";
                        Objects.Add(obj);
                    }
                    else 
                    {
                        GenericObject obj = new GenericObject();
                        obj.ParseBin(doc);
                        Objects.Add(obj);
                    }

                }
                catch (Exception e)
                {
                    // A failing line is logged with its message, the file name, the line index and
                    // the raw text, and the loop moves on to the next line. Each branch adds its
                    // object only after parsing succeeds.
                    Log.Write("Error parsing block: " + e.Message + 
                        "\r\n\tFile: " + file + "(" + i + ")\r\n" + strings[i]
                        );
                }
            }
            // Walks the list in its current order. Each ChangeRatesObject date is held until the
            // next ReportObject, which receives it as NewRatesDate, and the held date is then
            // reset. With the order rates(D1), rates(D2), report, report, only the first report
            // gets D2 and the second gets nothing. The walk covers all of Objects, including
            // entries from earlier loads.
            DateTime dateChangeRates = DateTime.MinValue;
            //Ustawienie daty zmiany stawek
            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i] is ChangeRatesObject)
                {
                    dateChangeRates = Objects[i].Date;
                }
                if (Objects[i] is ReportObject && dateChangeRates != DateTime.MinValue)
                {
                    ReportObject report = (ReportObject)Objects[i];
                    report.NewRatesDate = dateChangeRates;
                    dateChangeRates = DateTime.MinValue;
                }
            }
            //Przypisanie grafik
            Dictionary<Int32, Bitmap> updatedLogo = new Dictionary<Int32, Bitmap>();
            // Logo bitmaps are indexed by ID; when several logos share an ID, the later one in the
            // list wins.
            foreach (var elem in Objects)
            {
                if (elem is LogoObject) 
                {
                    updatedLogo[elem.ID] = elem.Image;
                }
            }
            
            foreach (var elem in Objects)
            {
                if (elem is LogoObject)
                {
                    // NOP
                }
                else
                {
                    // Objects without raw text lines keep their current image.
                    if (elem.RawData == null) continue;

                    foreach (String s in elem.RawData)
                    {
                        if (s.Contains(" GRAFIKA: "))
                        {
                            // The logo ID is the trimmed text between the first and second colons,
                            // so a line ending in GRAFIKA: 3 yields 3. A non-numeric value makes
                            // Int32.Parse throw, and no handler surrounds this loop.
                            Int32 logoid = Int32.Parse(s.Split(':')[1].Trim());
                            if (updatedLogo.ContainsKey(logoid))
                            {
                                elem.Image = updatedLogo[logoid];
                            }
                            // Only the first graphic line of each object is considered, whether or
                            // not its ID matched a loaded logo.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads a text export through _TextParse and then applies the same rate-date walk as
        /// Parse(String); no logo assignment or sorting happens here.
        /// </summary>
        public static void TextParse(String file)
        {
            _TextParse(file);
            DateTime dateChangeRates = DateTime.MinValue;
            //Ustawienie daty zmiany stawek
            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i] is ChangeRatesObject)
                {
                    dateChangeRates = Objects[i].Date;
                }
                if (Objects[i] is ReportObject && dateChangeRates != DateTime.MinValue)
                {
                    ReportObject report = (ReportObject)Objects[i];
                    report.NewRatesDate = dateChangeRates;
                    dateChangeRates = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Reads the export like Parse(String), skipping the first line, but handles only sale-type
        /// documents. Each one is split on newline characters and offered to five text parsers, and
        /// every parser whose Parse returns true adds its own object, so one document can produce
        /// several entries. Other document types are skipped.
        /// </summary>
        private static void _TextParse(String file)
        {
            String[] strings = File.ReadAllLines(file, Encoding.GetEncoding(1250));
            
            for (int i = 1; i < strings.Length; i++)
            {
                // As in Parse(String), the CashDocument is created before the try, so an exception
                // from its constructor ends the load.
                CashDocument doc = new CashDocument(strings[i], i);
                String[] lines = doc.DocText.Split('\n');
                if (lines.Length == 0) continue;

                try
                {
                    if (doc.DocType == DocumentType.Sale)
                    {
                        SaleObject obj = new SaleObject();
                        // Every parser gets the same lines and the document's date, and the order
                        // of these calls fixes the order of objects added from one document.
                        if (obj.Parse(lines, doc.Date)) Objects.Add(obj);

                        ReportObject repObj = new ReportObject();
                        if (repObj.Parse(lines, doc.Date)) Objects.Add(repObj);

                        EmptyObject emptyObj = new EmptyObject();
                        if (emptyObj.Parse(lines, doc.Date)) Objects.Add(emptyObj);
                        
                        NonFiscalObject nonfiscalObj = new NonFiscalObject();
                        if (nonfiscalObj.Parse(lines, doc.Date)) Objects.Add(nonfiscalObj);

                        ChangeRatesObject ratesObj = new ChangeRatesObject();
                        if (ratesObj.Parse(lines, doc.Date)) Objects.Add(ratesObj);
                    }                    
                }
                catch (Exception e)
                {
                    // The log reproduces every line of the failing document, each indented with a
                    // tab.
                    StringBuilder sb = new StringBuilder();
                    foreach (var line in lines) sb.AppendLine("\t" + line);
                    Log.Write("Error parsing block: " + e.Message +
                        "\r\n\tFile: " + file + "(" + i + ")\r\n" + sb.ToString() 
                        );
                }
            }
        }

    }
}
