/*
 * Defines the kinds of search; members take implicit values 0 through 7, in order.
 */
namespace BrareVia
{
	#region CommandStructures
	internal enum SearchType
	{
		FiscalReceipts,
		CancelledReceipts,
		NonFiscal,
		Reports,
		Events,
		All,
		DocumentNumber,
		NIPNumber
	}
	#endregion
}
