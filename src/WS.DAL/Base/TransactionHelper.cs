/*
 * Each call opens a new connection through BaseDAO and begins a transaction on it; the constructor
 * does not use the user info passed to it.
 */
using System.Data;
using WS.Utility;

namespace WS.DAL.Base
{
    /// <summary>
    /// 事务帮助类: 打开连接并开始事务, 由调用方提交或回滚并释放连接
    /// </summary>
    public class TransactionHelper
    {
        public TransactionHelper(WSUserInfo pUserInfo)
        {
        }

        /// <summary>
        /// 创建事务
        /// </summary>
        public IDbTransaction CreateTransaction()
        {
            return BaseDAO.OpenConnection().BeginTransaction();
        }
    }
}
