using System.Drawing;
using System.IO;

namespace BrareVia
{
    /// <summary>
    /// A logo of protected memory. Its index, which printouts name after " GRAFIKA: ", is the ID.
    /// </summary>
    class LogoObject : DataObject
    {
        public LogoObject(CashDocument doc, bool eft)
        {
            ID = int.Parse(doc.RecNumber);
            Title = (eft ? "Logo EFT " : "Logo ") + ID;
            Image = new Bitmap(new MemoryStream(doc.DocBin[0]));
            RawData.Add(Title);
        }

        protected override bool TryParse(int index)
        {
            return false;
        }
    }
}
