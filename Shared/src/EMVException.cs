/*
 * Exception carrying an integer error code with its message; only this class or subclasses can
 * change the code.
 */
using System;

namespace Shared
{
    public class EMVException:System.Exception
    {
        public EMVException(string message,int code)
            : base(message)
        {   
            errorCode = code;
        }

        public int errorCode { get; protected set; }
    }
}
