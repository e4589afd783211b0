/*
 * Exception that carries a numeric device error code alongside its message, readable through
 * errorCode.
 */
using System;

namespace Shared
{
    public class DeviceException : Exception
    {
        public DeviceException(String message, int code)
            : base (message)
        {
            errorCode = code;
        }
        public int errorCode { get; private set; }
    }
}
