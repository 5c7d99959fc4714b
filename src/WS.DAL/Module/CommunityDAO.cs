/*
 * Reads community posts and their notes for the current school, each with the poster's name and
 * picture taken from either the student or the staff table. Paging is 1-based: start is (PageIndex
 * - 1) * PageNum, so page 3 with 10 per page reads rows 21 to 30.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 社区查询: 帖子、笔记及回复, 发布人为学生或员工
    /// </summary>
    public class CommunityDAO : BaseDAO
    {
        public CommunityDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// coalesce prefers the student row, so if an ID matched both tables, the student name and
        /// photo would be used.
        /// </summary>
        private const string Person = ", coalesce(s.StudentName, p.RealName) as PersonName, coalesce(s.Photo_Url, p.Pic_Url) as PhotoUrl, n.CreateDateTime, n.MainContent";

        private const string PersonJoin = " left join MS15_Student s on s.TID=n.CreatePersonID left join MS03_ContactPerson p on p.TID=n.CreatePersonID";

        /// <summary>
        /// 社区帖子的一页(表0)、总数(表1)及类型1、2、3的帖子数(表2~4)
        /// </summary>
        /// <param name="Common">帖子类型, 空为全部</param>
        public DataSet GetCommunityList(string Common, int PageIndex, int PageNum)
        {
            string school = " from MS35_Community n where n.ClientID=@SchoolID and n.IsDelete=0";
            // A null or empty Common turns the type test off. The three type counts in tables 2 to
            // 4 use the plain school filter, so Common does not affect them.
            string where = " from MS35_Community n" + PersonJoin + " where n.ClientID=@SchoolID and n.IsDelete=0 and (ifnull(@Common, '')='' or n.PostType=@Common)";
            return ExecuteDataSet("select n.TID, n.PostType" + Person + where + " order by n.CreateDateTime desc limit @start, @rows; select count(1)" + where
                + "; select count(1)" + school + " and n.PostType='1'; select count(1)" + school + " and n.PostType='2'; select count(1)" + school + " and n.PostType='3'",
                new { Common, start = (PageIndex - 1) * PageNum, rows = PageNum });
        }

        /// <summary>
        /// 帖子的笔记一页(表0)、笔记总数(表1)及全部回复(表2)
        /// </summary>
        public DataSet GetCommunityDetail(string TID, int PageIndex, int PageNum)
        {
            string notes = " from TS35_01_CommunityNote n" + PersonJoin + " where n.CommunityID=@TID and n.ClientID=@SchoolID and n.IsDelete=0";
            // Top-level notes are those with a null or empty ParentID. Replies are the rest; they
            // come back unpaged and oldest first, for the caller to attach by ParentID.
            string top = notes + " and ifnull(n.ParentID, '')=''";
            return ExecuteDataSet("select n.TID" + Person + top + " order by n.CreateDateTime desc limit @start, @rows; select count(1)" + top
                + "; select n.ParentID, n.TID" + Person + notes + " and n.ParentID<>'' order by n.CreateDateTime",
                new { TID, start = (PageIndex - 1) * PageNum, rows = PageNum });
        }

        /// <summary>
        /// 回复最终所回复的笔记ID
        /// </summary>
        public DataTable GetOrgNoteID(string ParentID)
        {
            // A recursive CTE walks up the ParentID links from the given note and keeps the row
            // with no parent, so a reply nested several levels deep returns its root note. A
            // top-level ID passed in is returned as is.
            return ExecuteDataTable("with recursive up as (select TID, ParentID from TS35_01_CommunityNote where TID=@ParentID"
                + " union all select n.TID, n.ParentID from TS35_01_CommunityNote n join up on n.TID=up.ParentID)"
                + " select TID from up where ifnull(ParentID, '')=''", new { ParentID });
        }
    }
}
