using System;

namespace Shared
{
    public class PinpadException : Exception
    {
        /// <summary>
        /// Native codes map into the shared pinpad error range as -16500 minus the code, as
        /// TorverixException maps them, and the message comes from that mapped value.
        /// </summary>
        public PinpadException(int nativeCode)
            : base(Errors.getErrorDescription(Errors.DT_PPAD_EBASE - nativeCode))
        {
            this.errorCode = Errors.DT_PPAD_EBASE - nativeCode;
            this.nativeCode = nativeCode;
        }
        public int errorCode { get; private set; }
        public int nativeCode { get; private set; }
    }
}
