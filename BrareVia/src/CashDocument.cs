/*
 * Turns one pipe-separated text record into a cash-register document. It fills the header fields,
 * then decodes a comma-separated list of base64 command blocks into CashLine objects. Each
 * CashLine reads its type tag from the shared tagRCMType header of its bytes. It keeps the raw
 * bytes so the typed Cmd accessors can reinterpret them later. GetLinesOfType filters those lines
 * by tag and reinterprets each matching line's bytes as the requested struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrareVia
{
    class CashLine
    {
        /// <summary>
        /// Set once in the constructor; DocData is not re-read to update it, so replacing DocData
        /// leaves Type stale.
        /// </summary>
        public CashRegister.tagRClass Type;
        public byte[] DocData;

        public CashLine(byte[] data)
        {
            DocData = data;
            Type = CashRegister.ByteArrayToStructure<CashRegister.tagRCMType>(DocData).type;
        }

        /// <summary>
        /// Every accessor parses DocData again on each call, whatever Type holds; callers must pick
        /// the accessor that matches Type.
        /// </summary>
        public CashRegister.tagRCMDsell CmdSell { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDsell>(DocData); } }
        public CashRegister.tagRCMDbottle CmdBottle { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDbottle>(DocData); } }
        public CashRegister.tagRCMDpay CmdPay { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDpay>(DocData); } }
        public CashRegister.tagRCMDtotal CmdTotal { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDtotal>(DocData); } }
        public CashRegister.tagRCMDconverter CmdConverter { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDconverter>(DocData); } }

        public CashRegister.tagRCMDopen CmdOpen { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDopen>(DocData); } }
        public CashRegister.tagRCMDrapo CmdRapo { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDrapo>(DocData); } }
        public CashRegister.tagRCMDperc CmdPerc { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDperc>(DocData); } }
        public CashRegister.tagRCMDallvoid CmdAllVoid { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDallvoid>(DocData); } }
        public CashRegister.tagRCMDinvoice CmdInvoice { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDinvoice>(DocData); } }
        public CashRegister.tagRCMDabonat CmdAbonat { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDabonat>(DocData); } }
        public CashRegister.tagRCMDadvPayment CmdAdvPayment { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDadvPayment>(DocData); } }
        public CashRegister.tagRCMDSignature CmdSignature { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDSignature>(DocData); } }
        public CashRegister.tagRCMDEvent CmdEvent { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDEvent>(DocData); } }
        public CashRegister.tagRCMDclient CmdClient { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDclient>(DocData); } }

        public CashRegister.tagRCMDreport CmdReportData { get { return CashRegister.ByteArrayToStructure<CashRegister.tagRCMDreport>(DocData); } }
    }

    class CashDocument
    {
        public string            DocNumber;
        public string            RecNumber;
        public string            Date;
        public DocumentType      DocType;
        public int               ZNumber;
        public CashLine[]        DocLines;
        public string            DocText;
        /// <summary>
        /// Holds the same decoded arrays as DocLines, in the same order.
        /// </summary>
        public List<byte[]>      DocBin = new List<byte[]>();

        /// <summary>
        /// Expected fields after the split are an ignored first field, then record number, date,
        /// document type, Z number, comma-separated base64 lines and base64 text; too few fields
        /// throw IndexOutOfRangeException, and non-numeric type or Z fields throw FormatException.
        /// </summary>
        public CashDocument(string line, int docNumber)
        {
            string[] lineData = line.Split('|');
            int i = 0;

            // doc-number
            DocNumber = docNumber.ToString("D5");
            // The first field is skipped because the number comes from docNumber instead, padded
            // to five digits, e.g. 42 becomes "00042".
            i++;

            RecNumber = lineData[i++];
            // Only the " DST" marker is stripped; the rest of the date text is kept as is.
            Date = lineData[i++].Replace(" DST", "");
            DocType = (DocumentType)int.Parse(lineData[i++]);
            ZNumber = int.Parse(lineData[i++]);

            List<CashLine> docLines = new List<CashLine>();
            // Each comma-separated part is one command block.
            foreach (string s in lineData[i++].Split(','))
            {
                byte[] data = Convert.FromBase64String(s);
                DocBin.Add(data);
                docLines.Add(new CashLine(data));
            }
            DocLines = docLines.ToArray();

            // An empty text field gives DocText "" rather than null.
            string textB64 = lineData[i++];
            if(!string.IsNullOrEmpty(textB64))
            {
                DocText = Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(textB64));
            }
            else
            {
                DocText = "";
            }
        }

        public T[] GetLinesOfType<T>(CashRegister.tagRClass type)
            where T : struct
        {
            List<T> retval = new List<T>();
            foreach(var dl in DocLines)
            {
                if(dl.Type == type)
                {
                    // Matching is by tag only, so T must be the struct that belongs to that tag.
                    retval.Add(CashRegister.ByteArrayToStructure<T>(dl.DocData));
                }
            }
            return retval.ToArray();
        }
    }
}
