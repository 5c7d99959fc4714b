/*
 * Answers like-related queries. GetRecordLaudNum reduces a two-table DataSet from LaudDAO to a
 * total count and a 0/1 flag for the given person. The two record lookups return the DAO's DataSet
 * unchanged, and GetOrgNoteID goes through CommunityDAO instead of LaudDAO. Each call builds its
 * DAO from CurrentUserInfo, and nothing is kept between calls.
 */
using System;
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 点赞业务类
    /// </summary>
    public class LaudBLL : BaseBLL
    {
        /// <summary>
        /// 点赞业务类构造函数
        /// </summary>
        public LaudBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle 


        #endregion

        #region MySql

        /// <summary>
        /// 获取记录点赞量
        /// </summary>
        /// <param name="RecordID">记录ID</param>
        /// <param name="RType">记录类型</param>
        /// <param name="PersonID">人员ID</param>
        /// <returns>记录点赞量</returns>
        public object GetRecordLaudNum(string RecordID, string RType, string PersonID)
        {
            LaudDAO LaudDAO = new LaudDAO(CurrentUserInfo);
            DataSet ds = LaudDAO.GetRecordLaudNum(RecordID, RType, PersonID);
            // Table 0 must hold at least one row with a numeric first cell. An empty table throws
            // IndexOutOfRangeException, and DBNull makes Convert.ToInt32 throw.
            int LaudCount = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            // Any count above zero in table 1 collapses to 1, so 3 becomes 1 and 0 stays 0.
            int MyLaug = Convert.ToInt32(ds.Tables[1].Rows[0][0]) > 0 ? 1 : 0;
            // The anonymous object takes its property names from the locals, LaudCount and MyLaug.
            return new { LaudCount, MyLaug };
        }

        /// <summary>
        /// 根据记录ID获取当前记录对应的内容以及内容星级
        /// </summary>
        /// <param name="RecordID">当前记录ID</param>
        /// <param name="RecordTableName">当前记录表名</param>
        /// <returns>当前记录对应的内容以及内容星级</returns>
        public DataSet GetClassAndScoreByRecord(string RecordID, string RecordTableName)
        {
            LaudDAO LaudDAO = new LaudDAO(CurrentUserInfo);
            // RecordTableName is passed through as given, with no check here.
            return LaudDAO.GetClassAndScoreByRecord(RecordID, RecordTableName);
        }

        /// <summary>
        /// 获取分享记录
        /// </summary>
        /// <param name="PersonID">人员ID</param>
        /// <param name="RecordID">记录ID</param>
        /// <param name="RecordTableName">记录表名</param>
        /// <returns>分享记录ID</returns>
        public DataSet GetPersonShareInfo(string PersonID, string RecordID, string RecordTableName)
        {
            LaudDAO LaudDAO = new LaudDAO(CurrentUserInfo);
            return LaudDAO.GetPersonShareInfo(PersonID, RecordID, RecordTableName);
        }


        /// <summary>
        /// 获取回复标记ID
        /// </summary>
        /// <param name="ParentID"></param>
        /// <returns></returns>
        public string GetOrgNoteID(string ParentID)
        {
            CommunityDAO CommunityDAO = new CommunityDAO(CurrentUserInfo);
            // This is the same lookup as CommunityBLL.GetOrgNoteID: it reads the first cell of the
            // first row, throws on an empty table and gives an empty string for DBNull.
            return CommunityDAO.GetOrgNoteID(ParentID).Rows[0][0].ToString();
        }


        /// <summary>
        /// 笔记类
        /// </summary>
        public class Note
        {
            /// <summary>
            /// 评论ID
            /// </summary>
            public string TID { get; set; }

            /// <summary>
            /// 姓名
            /// </summary>
            public string PersonName { get; set; }

            /// <summary>
            /// 头像
            /// </summary>
            public string PhotoUrl { get; set; }

            /// <summary>
            /// 时间
            /// </summary>
            public string CreateDateTime { get; set; }

            /// <summary>
            /// 内容
            /// </summary>
            public string Content { get; set; }
        }
        #endregion

    }
}
