/*
 * Counts and lists notices for the current user. System notices apply to every school and school
 * notices only to @SchoolID. A notice counts as unread while the user has no undeleted row for it
 * in TS30_01_NoticeSee.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 消息通知查询: NoticeType 1系统(全平台), 2学校
    /// </summary>
    public class NoticeDAO : BaseDAO
    {
        public NoticeDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        private const string SystemNotice = " from MS30_Notice n where n.NoticeType=1 and n.IsDelete=0";

        private const string SchoolNotice = " from MS30_Notice n where n.NoticeType=2 and n.ClientID=@SchoolID and n.IsDelete=0";

        private const string UnSee = " and not exists (select 1 from TS30_01_NoticeSee v where v.NoticeID=n.TID and v.CreatePersonID=@PersonID and v.IsDelete=0)";

        /// <summary>
        /// 当前用户未读的系统消息数(表0)及学校消息数(表1)
        /// </summary>
        public DataSet GetUnSee()
        {
            return ExecuteDataSet("select count(1)" + SystemNotice + UnSee + "; select count(1)" + SchoolNotice + UnSee);
        }

        /// <summary>
        /// 当前用户最新的未读消息: 发布人(表0)及该消息(表1)
        /// </summary>
        public DataSet GetNewestUnSee()
        {
            // 'and' binds tighter than 'or', so this reads type 1, or type 2 for this school;
            // limit 1 keeps only the newest unread notice. Both statements reuse this text, so
            // tables 0 and 1 come from the same filter and order.
            string newest = " from MS30_Notice n where (n.NoticeType=1 or n.NoticeType=2 and n.ClientID=@SchoolID) and n.IsDelete=0"
                + UnSee + " order by n.CreateDateTime desc limit 1";
            return ExecuteDataSet("select n.CreatePersonID" + newest + "; select n.TID, n.NoticeType, n.Title, n.Content, n.CreateDateTime" + newest);
        }

        /// <summary>
        /// 系统消息的一页(表0)及总数(表1)
        /// </summary>
        public DataSet GetSystemNotice(int start, int end)
        {
            return ExecuteDataSet("select n.TID, n.Title, n.Content, n.CreateDateTime" + SystemNotice
                + " order by n.CreateDateTime desc limit @start, @rows; select count(1)" + SystemNotice,
                new { start, rows = end - start });
        }
    }
}
