/*
 * Runs MySQL commands for DAO subclasses. Each call opens its own connection from the "MySql"
 * connection string, unless a transaction supplies the connection. Every command receives
 * @SchoolID and @PersonID from the current user, plus the caller's parameters; these may be a
 * dictionary or an object whose public properties become parameters. MySqlException is rewrapped
 * as OperationExpection, carrying the server error number. BaseTableDAO builds insert and update
 * statements for one table from an entity's non-null properties.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using MySqlConnector;
using WS.Utility;

namespace WS.DAL.Base
{
    /// <summary>
    /// 数据访问基类: 连接配置文件中名为MySql的数据库, 以参数执行SQL
    /// </summary>
    public class BaseDAO
    {
        public BaseDAO(WSUserInfo pUserInfo)
        {
            CurrentUserInfo = pUserInfo;
        }

        /// <summary>
        /// 当前用户信息
        /// </summary>
        public WSUserInfo CurrentUserInfo { get; set; }

        /// <summary>
        /// 打开一个新的数据库连接
        /// </summary>
        internal static MySqlConnection OpenConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["MySql"].ConnectionString);
            try
            {
                conn.Open();
            }
            catch (MySqlException ex)
            {
                // The connection that failed to open is disposed before the rethrow, so the caller
                // never receives it.
                conn.Dispose();
                throw new OperationExpection(ex.Number, ex.Message, ex);
            }
            return conn;
        }

        /// <summary>
        /// 执行查询, 每条语句的结果为一张表.
        /// SQL中可用@SchoolID、@PersonID(当前用户)及pParams的各属性(或字典的键)作参数.
        /// </summary>
        protected DataSet ExecuteDataSet(string pSql, object pParams = null, IDbTransaction pTran = null)
        {
            DataSet ds = new DataSet();
            // Fill adds one table per result set, so a batch of several select statements yields
            // Tables[0], Tables[1] and so on, in statement order.
            Execute(pSql, pParams, pTran, cmd => new MySqlDataAdapter(cmd).Fill(ds));
            return ds;
        }

        /// <summary>
        /// 执行查询, 返回第一张结果表
        /// </summary>
        protected DataTable ExecuteDataTable(string pSql, object pParams = null)
        {
            return ExecuteDataSet(pSql, pParams).Tables[0];
        }

        /// <summary>
        /// 执行增删改, 返回影响的行数
        /// </summary>
        protected int ExecuteNonQuery(string pSql, object pParams, IDbTransaction pTran)
        {
            int count = 0;
            Execute(pSql, pParams, pTran, cmd => count = cmd.ExecuteNonQuery());
            return count;
        }

        private void Execute(string pSql, object pParams, IDbTransaction pTran, Action<MySqlCommand> pAction)
        {
            // Keys are case-insensitive, so a caller key such as "schoolid" replaces the default
            // @SchoolID instead of adding a second parameter.
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            values["SchoolID"] = CurrentUserInfo == null ? null : CurrentUserInfo.SchoolID;
            values["PersonID"] = CurrentUserInfo == null ? null : CurrentUserInfo.PersonID;
            // A dictionary is used as it is; any other object is read by reflection, so an
            // anonymous object such as new { ConsultID } works. Caller values are applied after
            // the user defaults and override them.
            IDictionary<string, object> given = pParams as IDictionary<string, object>;
            if (given == null && pParams != null)
            {
                given = pParams.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(pParams));
            }
            foreach (KeyValuePair<string, object> pair in given ?? new Dictionary<string, object>())
            {
                values[pair.Key] = pair.Value;
            }
            // With a transaction, the command runs on the transaction's connection, which must be
            // a MySqlConnection and is left open here.
            MySqlConnection conn = pTran == null ? OpenConnection() : (MySqlConnection)pTran.Connection;
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(pSql, conn, (MySqlTransaction)pTran))
                {
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        // Guid values are sent as their string form, and null becomes DBNull.
                        object value = pair.Value is Guid ? pair.Value.ToString() : pair.Value;
                        // Every entry is added even when the SQL does not use it, which is why
                        // @SchoolID and @PersonID can appear in any statement.
                        cmd.Parameters.AddWithValue("@" + pair.Key, value ?? DBNull.Value);
                    }
                    pAction(cmd);
                }
            }
            catch (MySqlException ex)
            {
                throw new OperationExpection(ex.Number, ex.Message, ex);
            }
            finally
            {
                // Only a connection opened by this method is disposed; a connection that belongs
                // to a transaction stays with its owner.
                if (pTran == null)
                {
                    conn.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// 单表数据访问基类: 表名为实体类名去掉Info
    /// </summary>
    public class BaseTableDAO<T> : BaseDAO where T : class
    {
        public BaseTableDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        private static string TableName
        {
            // The last four characters are dropped whatever they are: ConsultOrderInfo becomes
            // ConsultOrder, and a type name shorter than four characters throws.
            get { return typeof(T).Name.Substring(0, typeof(T).Name.Length - "Info".Length); }
        }

        /// <summary>
        /// 新增: 插入实体中已赋值的属性, 并记录ClientID、CreatePersonID、CreateDateTime, IsDelete=0
        /// </summary>
        public void Create(T pEntity, IDbTransaction pTran)
        {
            // Null properties are left out of the insert. ClientID (taken from SchoolID), the
            // creator, the creation time and IsDelete are then set, overwriting any entity values
            // with the same names.
            Dictionary<string, object> values = GetNonNullValues(pEntity);
            values["ClientID"] = CurrentUserInfo.SchoolID;
            values["CreatePersonID"] = CurrentUserInfo.PersonID;
            values["CreateDateTime"] = DateTime.Now;
            values["IsDelete"] = 0;
            ExecuteNonQuery(string.Format("insert into {0} ({1}) values ({2})", TableName,
                string.Join(",", values.Keys.Select(k => "`" + k + "`")),
                string.Join(",", values.Keys.Select(k => "@" + k))), values, pTran);
        }

        /// <summary>
        /// 按TID更新实体中不为null的属性
        /// </summary>
        public int UpdateNotNull(T pEntity, IDbTransaction pTran)
        {
            Dictionary<string, object> values = GetNonNullValues(pEntity);
            // TID stays out of the set list but remains a parameter for the where clause. The
            // result is the number of rows affected.
            return ExecuteNonQuery(string.Format("update {0} set {1} where TID=@TID", TableName,
                string.Join(",", values.Keys.Where(k => k != "TID").Select(k => "`" + k + "`=@" + k))), values, pTran);
        }

        private static Dictionary<string, object> GetNonNullValues(T pEntity)
        {
            // Value-type properties are never null, so a 0 or false is always written, while a
            // null reference or nullable value is skipped.
            return typeof(T).GetProperties()
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(pEntity)))
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Key, p => p.Value);
        }
    }
}
