/*
 * Exception that pairs a library errorCode with the device's native code.
 */
using System;

namespace Shared
{
    public class TorverixException : Exception
    {
        /// <summary>
        /// Subtracts the native code from Errors.DT_PPAD_EBASE and uses the result both for the
        /// message lookup and for errorCode. Example: native code 5 gives DT_PPAD_EBASE-5.
        /// </summary>
        public TorverixException(int nativeCode)
            : base(Errors.getErrorDescription(Errors.DT_PPAD_EBASE-nativeCode))
        {
            this.errorCode = Errors.DT_PPAD_EBASE-nativeCode;
            this.nativeCode = nativeCode;
        }
        public TorverixException(String message, int code, int nativecode)
            : base(message)
        {
            this.errorCode = code;
            this.nativeCode = nativecode;
        }
        public int errorCode { get; private set; }
        public int nativeCode { get; private set; }
    }
}
