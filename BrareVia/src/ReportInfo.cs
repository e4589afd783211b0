/*
 * Holds report totals, with counters and price starting at zero and currency PLN.
 */
namespace BrareVia
{
    class ReportInfo
    {
        public string Currency = "PLN";
        public int Count = 0;
        public int Quantity = 0;
        public int Price = 0;
        public int nSales = 0;
    }
}
