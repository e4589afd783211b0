using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BrareVia
{
    /// <summary>
    /// One event of the register. Each frame is one tagRCMDEvent* record; an event may span several
    /// frames (the six address fields of a CHANGE_ADDRESS, the parts of a key).
    /// </summary>
    class EventObject : DataObject
    {
        public CashRegister.tagSubClassEvent EventType;
        public int ZReportNum = 0;

        public EventObject()
        {
            Title = "Zdarzenie";
        }

        protected override bool TryParse(int index)
        {
            return false;
        }

        /// <summary>
        /// An event document of protected memory: its EVENT_REC records, numbered by the document.
        /// </summary>
        public void ParseBin(CashDocument doc)
        {
            ParseSignature(doc.DocLines);
            var frames = new List<byte[]>();
            foreach (var line in doc.DocLines)
                if (line.Type == CashRegister.tagRClass.EVENT_REC)
                    frames.Add(line.DocData);
            ParseRawData(int.Parse(doc.RecNumber), frames);
        }

        public void ParseRawData(int id, List<byte[]> frames)
        {
            ID = id;
            var head = Read<CashRegister.tagRCMDEvent>(frames[0]);
            EventType = head.eventType;
            ZReportNum = head.nZrep;
            Date = ToDate(head.datetime);
            Title = GetEventName(EventType);

            RawData.Clear();
            RawData.Add(CenterString("ZDARZENIE"));
            RawData.Add(Title);
            RawData.Add(separator);
            RawData.Add(BuildSplitString("DATA", Date));
            RawData.Add(BuildSplitString("NR RAPORTU DOBOWEGO", ZReportNum.ToString("D4")));
            switch (EventType)
            {
                case CashRegister.tagSubClassEvent.CHANGE_VAT_RATES:
                    var vat = Read<CashRegister.tagRCMDEventChangeVAT>(frames[0]);
                    for (int j = 0; j < vat.valVat.Length; j++)
                        RawData.Add(BuildTax("", j, vat.valVat[j], true));
                    break;
                case CashRegister.tagSubClassEvent.CHANGE_MAIN_CURRENCY:
                    RawData.Add(BuildSplitString("WALUTA", CashGetString(Read<CashRegister.tagRCMDEventChangeCurrency>(frames[0]).currency)));
                    break;
                case CashRegister.tagSubClassEvent.CHANGE_DATE_TIME:
                    RawData.Add(BuildSplitString("DATA PRZED ZMIANĄ", ToDate(Read<CashRegister.tagRCMDEventChangeDateTime>(frames[0]).dateBeforeChange)));
                    break;
                case CashRegister.tagSubClassEvent.CHANGE_ADDRESS:
                    string[] fields = { "ULICA", "NUMER DOMU", "NUMER LOKALU", "MIEJSCOWOŚĆ", "KOD POCZTOWY", "POCZTA" };
                    foreach (var frame in frames)
                    {
                        var header = Read<CashRegister.tagRCMDEventChangeHeader>(frame).header;
                        int f = (int)header.type;
                        RawData.Add(BuildSplitString(f < fields.Length ? fields[f] : f.ToString(), CashGetString(header.headerData)));
                    }
                    break;
                case CashRegister.tagSubClassEvent.CHANGE_PROTECTED_MEMORY:
                    RawData.Add(BuildSplitString("NUMER PAMIĘCI CHRONIONEJ", Read<CashRegister.tagRCMDEventChangeProtMemory>(frames[0]).prot_mem_id.ToString("D3")));
                    break;
                case CashRegister.tagSubClassEvent.ERROR_VALIDATION_EJ:
                    RawData.Add(BuildSplitString("NUMER PAMIĘCI CHRONIONEJ", Read<CashRegister.tagRCMDEventErrorValidation>(frames[0]).prot_mem_id.ToString("D3")));
                    break;
                case CashRegister.tagSubClassEvent.CHANGE_REP_SERVER_ADR:
                    var repository = Read<CashRegister.tagRCMDEventChangeRepServer>(frames[0]).repository;
                    RawData.Add(BuildSplitString("REPOZYTORIUM", repository.type.ToString()));
                    RawData.Add(CashGetString(repository.addr));
                    break;
                case CashRegister.tagSubClassEvent.UPDATE_FIRMWARE:
                    var version = Read<CashRegister.tagRCMDEventFWUpdate>(frames[0]).version;
                    RawData.Add(BuildSplitString("WERSJA PROGRAMU", CashGetString(version.fwVersion)));
                    RawData.Add(Shared.Utils.HexToString(version.fwChecksum));
                    break;
                case CashRegister.tagSubClassEvent.DOWNLOAD_FIRMWARE:
                    RawData.Add(CashGetString(Read<CashRegister.tagRCMDEventFWDownload>(frames[0]).updateLink));
                    break;
                case CashRegister.tagSubClassEvent.SALE_BLOCK:
                case CashRegister.tagSubClassEvent.OTHER_SALE_BLOCK:
                    RawData.Add(BuildSplitString("PRZYCZYNA", Read<CashRegister.tagRCMDEventSaleBlock>(frames[0]).saleBlockType.ToString()));
                    break;
                case CashRegister.tagSubClassEvent.SAVE_SCHEDULE_IN_PM:
                    var schedule = Read<CashRegister.tagRCMDEventSaveSchedule>(frames[0]).schedule;
                    RawData.Add(BuildSplitString("CZĘSTOTLIWOŚĆ WYSYŁKI", schedule.sendFreq.ToString()));
                    RawData.Add(BuildSplitString("CZĘSTOTLIWOŚĆ POLECEŃ", schedule.checkCmdFreq.ToString()));
                    RawData.Add(BuildSplitString("TYP WYSYŁKI", CashGetString(schedule.shipmentType)));
                    break;
                case CashRegister.tagSubClassEvent.SERVICE_MODE:
                    RawData.Add(BuildSplitString("STAN", Read<CashRegister.tagRCMDEventServiceMode>(frames[0]).serviceModeState != 0 ? "WŁĄCZONY" : "WYŁĄCZONY"));
                    break;
                case CashRegister.tagSubClassEvent.TECHNICAL_INSPECT:
                    RawData.Add(BuildSplitString("SERWISANT", CashGetString(Read<CashRegister.tagRCMDEventTechnicalInspect>(frames[0]).serviceman_id)));
                    break;
                case CashRegister.tagSubClassEvent.EXCHANGE_PUBLIC_KEY:
                    var key = new List<byte>();
                    bool tls = false;
                    foreach (var frame in frames)
                    {
                        var pk = Read<CashRegister.tagRCMDEventExchangePK>(frame).publicKey;
                        tls = pk.keyType == CashRegister.tagSubClassPubKey.KEY_TLS;
                        for (int j = 0; j < pk.nBytes && j < pk.keyData.Length; j++)
                            key.Add(pk.keyData[j]);
                    }
                    RawData.Add("KLUCZ PUBLICZNY" + (tls ? " TLS" : ""));
                    string hex = Shared.Utils.HexToString(key.ToArray());
                    for (int j = 0; j < hex.Length; j += LINE_LEN)
                        RawData.Add(hex.Substring(j, Math.Min(LINE_LEN, hex.Length - j)));
                    break;
            }
            RawString = string.Join("\n", RawData);
        }

        /// <summary>
        /// Reads a record from a frame that may be shorter than the record's full size.
        /// </summary>
        static T Read<T>(byte[] frame) where T : struct
        {
            byte[] full = new byte[Math.Max(frame.Length, CashRegister.Size<T>())];
            Array.Copy(frame, full, frame.Length);
            return CashRegister.ByteArrayToStructure<T>(full);
        }

        static DateTime ToDate(CashRegister.DTime t)
        {
            try
            {
                return new DateTime(t.date.YYYY, t.date.MM, t.date.DD, t.time.hh, t.time.mm, t.time.ss);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        public static string GetEventName(CashRegister.tagSubClassEvent type)
        {
            switch (type)
            {
                case CashRegister.tagSubClassEvent.MEMORY_FAIL: return "Awaria pamięci";
                case CashRegister.tagSubClassEvent.ERROR_VALIDATION_EJ: return "Błąd weryfikacji pamięci chronionej";
                case CashRegister.tagSubClassEvent.POWER_FAIL: return "Zanik zasilania";
                case CashRegister.tagSubClassEvent.SALE_BLOCK: return "Blokada sprzedaży";
                case CashRegister.tagSubClassEvent.ERROR_UPDATE_FIRMWARE: return "Błąd aktualizacji programu";
                case CashRegister.tagSubClassEvent.LOST_COUNTERS: return "Utrata liczników";
                case CashRegister.tagSubClassEvent.CHANGE_VAT_RATES: return "Zmiana stawek PTU";
                case CashRegister.tagSubClassEvent.CHANGE_DATE_TIME: return "Zmiana daty i czasu";
                case CashRegister.tagSubClassEvent.CHANGE_MAIN_CURRENCY: return "Zmiana waluty ewidencyjnej";
                case CashRegister.tagSubClassEvent.CHANGE_REP_SERVER_ADR: return "Zmiana adresu repozytorium";
                case CashRegister.tagSubClassEvent.CLOSE_FISCAL_MODE: return "Zamknięcie trybu fiskalnego";
                case CashRegister.tagSubClassEvent.UPDATE_FIRMWARE: return "Aktualizacja programu";
                case CashRegister.tagSubClassEvent.SERVICE_MODE: return "Tryb serwisowy";
                case CashRegister.tagSubClassEvent.CHANGE_PROTECTED_MEMORY: return "Wymiana pamięci chronionej";
                case CashRegister.tagSubClassEvent.TECHNICAL_INSPECT: return "Przegląd techniczny";
                case CashRegister.tagSubClassEvent.DOWNLOAD_FIRMWARE: return "Pobranie programu";
                case CashRegister.tagSubClassEvent.CHANGE_ADDRESS: return "Zmiana adresu";
                case CashRegister.tagSubClassEvent.EXCHANGE_PUBLIC_KEY: return "Wymiana klucza publicznego";
                case CashRegister.tagSubClassEvent.OTHER_SALE_BLOCK: return "Inna blokada sprzedaży";
                case CashRegister.tagSubClassEvent.SAVE_SCHEDULE_IN_PM: return "Zapis harmonogramu transmisji";
                case CashRegister.tagSubClassEvent.OPEN_FISCAL_MODE: return "Rozpoczęcie trybu fiskalnego";
                default: return type.ToString();
            }
        }

        public override string ToString()
        {
            return "EVENT " + EventType + "\r\n";
        }
    }
}
