/*
 * Exception that carries an integer Code alongside the usual message and inner exception, and
 * serves as the base for the coded exceptions.
 */
using System;

namespace Daldavex.Messaging.Synchronizer.Core.Exceptions
{
    public class CustomException : Exception
    {
        /// <summary>
        /// Set by every constructor; the derived classes pass 401 and 403.
        /// </summary>
        public int Code { get; set; }

        public CustomException(int code)
        {
            this.Code = code;
        }

        public CustomException(int code, string message) : base(message)
        {
            this.Code = code;
        }

        public CustomException(int code, string message, Exception innerException) : base(message, innerException)
        {
            this.Code = code;
        }
    }
}
