/*
 * Recognises a printout as a VAT-rate change report: it matches when the non-fiscal section holds
 * the spaced rate marker, and its text form is a single fixed heading line.
 */
using System;

namespace BrareVia
{
    class ChangeRatesObject : EmptyObject
    {
        public ChangeRatesObject()
            : base()
        {
            Title = "Rate";
        }

        protected override bool TryParse(int index)
        {
            try
            {
                // An empty non-fiscal section cannot hold the marker, and any exception below also
                // yields false; FindPrintedDate may still overwrite Date first.
                if (NonFiscalData.Count == 0)
                    return false;

                FindPrintedDate();

                foreach (var item in NonFiscalData)
                {
                    if (item.Contains("S T A W E K   P T U") == true)
                        return true;
                }

                return false;
            }
            catch { }

            return false;
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            builder.AppendLine("CHANGE VAT RATES");

            return builder.ToString();
        }
    }
}
