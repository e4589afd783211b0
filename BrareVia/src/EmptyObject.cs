/*
 * Fallback printout kind that matches when ParseHeader found no Type line, and whose text form is
 * the fixed EMPTY label.
 */
using System.Text;

namespace BrareVia
{
    class EmptyObject : DataObject
    {
        protected override bool TryParse(int index)
        {
            try
            {
                return string.IsNullOrEmpty(Type);
            }
            catch
            {
            }

            return false;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendLine("EMPTY");

            return builder.ToString();
        }
    }
}
