/*
 * An exception that can carry an error code alongside its message; every other constructor passes
 * straight through to Exception.
 */
using MELNOTIX.VSFA.Web.Base.Common;
using System;
using System.Runtime.Serialization;
using DALMERO.BLL.Base;
using WS.DAL;
using WS.Entity;
using WS.Utility;






namespace DALMERO.BLL.Module
{
    [Serializable]
     class APIException : Exception
    {
        private object errorCode;
        private object message;

        public APIException()
        {
        }

        public APIException(string message)
            : base(message)
        {
        }

        public APIException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message object is converted to a string for the base Message, and both raw objects
        /// are also kept in the private fields.
        /// </summary>
        public APIException(object errorCode, object message)
            : base(Convert.ToString(message))
        {
            this.errorCode = errorCode;
            this.message = message;
        }

        protected APIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
