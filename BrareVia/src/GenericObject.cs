using System;
using System.Globalization;

namespace BrareVia
{
    /// <summary>
    /// A document shown as it is: its printout, with no further parsing.
    /// </summary>
    class GenericObject : DataObject
    {
        public GenericObject()
        {
            Title = "Dokument";
        }

        public GenericObject(string title, string text, DateTime date)
        {
            Title = title;
            RawString = text;
            RawData.AddRange(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
            Date = date;
        }

        public void ParseBin(CashDocument doc)
        {
            ParseSignature(doc.DocLines);
            RawString = doc.DocText;
            RawData.AddRange(doc.DocText.Split('\n'));
            DateTime.TryParseExact(doc.Date, "dd-MM-yy HH:mm:ss", null, DateTimeStyles.None, out Date);
            int id;
            if (int.TryParse(doc.RecNumber, out id))
                ID = id;
        }

        protected override bool TryParse(int index)
        {
            return true;
        }

        public override string ToString()
        {
            return Title + "\r\n";
        }
    }
}
