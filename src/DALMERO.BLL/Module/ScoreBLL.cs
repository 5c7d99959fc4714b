/*
 * Reads score settings and score spending through ScoreDAO, building a new DAO from
 * CurrentUserInfo on each call.
 */
using System;
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 积分业务类
    /// </summary>
    public class ScoreBLL : BaseBLL
    {
        /// <summary>
        /// 积分业务类构造函数
        /// </summary>
        public ScoreBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle 



        #endregion

        #region MySql

        /// <summary>
        /// 查找积分设置
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        public DataTable GetScoreSetInfo(string Type)
        {
            ScoreDAO ScoreDAO = new ScoreDAO(CurrentUserInfo);
            // One of the branches below always replaces this empty table.
            DataTable dt = new DataTable();
            // The comparison is exact and case-sensitive: only 'system' takes the system query,
            // while 'System' is sent to GetScoreSetInfo as an ordinary type.
            if (Type == "system")
            {
                dt = ScoreDAO.GetSystemScoreInfo();
            }
            else
            {
                dt = ScoreDAO.GetScoreSetInfo(Type);
            }
            return dt;
        }
        /// <summary>
        /// 获取积分消费列表
        /// </summary>
        /// <param name="StudentID">学员ID</param>
        /// <returns>积分消费列表</returns>
        public DataSet GetCashScoreList(string StudentID)
        {
            // The DAO is created inline, and its DataSet is returned unchanged.
            return new ScoreDAO(CurrentUserInfo).GetCashScoreList(StudentID);
        }
        #endregion

    }
}
