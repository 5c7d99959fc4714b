/*
 * Exception type that carries a database server error number alongside the message and the inner
 * exception.
 */
using System;

namespace WS.Utility
{
    /// <summary>
    /// 数据库操作异常: ErrorCode为数据库服务器的错误号
    /// </summary>
    [Serializable]
    public class OperationExpection : Exception
    {
        public OperationExpection(int pErrorCode, string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException)
        {
            // ErrorCode can only be set here, so it never changes after construction.
            ErrorCode = pErrorCode;
        }

        /// <summary>
        /// 错误号
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
