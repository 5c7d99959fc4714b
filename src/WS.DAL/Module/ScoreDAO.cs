/*
 * Reads score settings and one student's score spending; each method issues one MySQL query
 * through the BaseDAO helpers and shares no state.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 积分查询
    /// </summary>
    public class ScoreDAO : BaseDAO
    {
        public ScoreDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 系统积分设置(全平台)
        /// </summary>
        public DataTable GetSystemScoreInfo()
        {
            // Ignores the school: rows with SetType 'system' apply to the whole platform.
            return ExecuteDataTable("select TID, SetType, SetName, Score from MS95_ScoreSet where SetType='system' and IsDelete=0 order by SetName");
        }

        /// <summary>
        /// 本校某类型的积分设置
        /// </summary>
        public DataTable GetScoreSetInfo(string Type)
        {
            // Returns the same columns as the system query, but scoped to @SchoolID and to the
            // caller's Type.
            return ExecuteDataTable("select TID, SetType, SetName, Score from MS95_ScoreSet where ClientID=@SchoolID and IsDelete=0 and SetType=@Type order by SetName",
                new { Type });
        }

        /// <summary>
        /// 学员的积分消费列表
        /// </summary>
        public DataSet GetCashScoreList(string StudentID)
        {
            // Returned as a DataSet holding one table: the given student's spending within
            // @SchoolID, newest first.
            return ExecuteDataSet("select TID, Score, Remark, CreateDateTime from MS96_ScoreCash where ClientID=@SchoolID and IsDelete=0 and StudentID=@StudentID order by CreateDateTime desc",
                new { StudentID });
        }
    }
}
