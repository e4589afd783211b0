/*
 * Turns a CashDocument into a non-fiscal record: ParseBin copies its signature lines, raw text,
 * newline-split lines and timestamp, then finds the ID, while TryParse fails without non-fiscal
 * data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrareVia
{
    class NonFiscalObject : EmptyObject
    {
        public NonFiscalObject()
            : base()
        {
            this.Title = "Niefiskalny";
        }

        public void ParseBin(CashDocument doc)
        {
            ParseSignature(doc.DocLines);
            RawString = doc.DocText;
            RawData.AddRange(doc.DocText.Split(new char[] {'\n'}));
            // Accepts only two-digit day-month-year with 24-hour time, such as 05-03-21 14:30:00;
            // anything else throws.
            Date = DateTime.ParseExact(doc.Date, "dd-MM-yy HH:mm:ss", null);
            FindID();
        }

        protected override bool TryParse(int index)
        {
            // Exceptions from the printed-date lookup are caught, so they yield false.
            try
            {
				if(NonFiscalData.Count == 0)
					return false;
				
                FindPrintedDate();
                return true;
            }
            catch { }
            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("NONFISCAL");
            return sb.ToString();
        }
    }
}
