// Stand-in for the half of FTDI's D2XX .NET wrapper (third-party, not served by the registries
// here) that Shared's FTD2XX_NET/FTDI.cs uses: the status its driver entry points return.
namespace FTD2XX_NET
{
    public partial class FTDI
    {
        /// <summary>
        /// The driver's answer to a call: FT_OK, or the error it met.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
        }
    }
}
