/*
 * Turns community data from CommunityDAO into shapes ready to return to a caller. The list query
 * unpacks a multi-table DataSet into rows plus four counts. The detail query nests reply rows
 * under their parent posts as Note objects, and the note-ID lookup reduces a table to one string.
 * Every call builds a fresh CommunityDAO from CurrentUserInfo, and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 社区业务类
    /// </summary>
    public class CommunityBLL : BaseBLL
    {
        /// <summary>
        /// 社区业务类构造函数
        /// </summary>
        public CommunityBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle 


        #endregion

        #region MySql


        /// <summary>
        /// 获取社区列表
        /// </summary>
        /// <returns></returns>
        public object GetCommunityList(string Common, int PageIndex, int PageNum)
        {
            CommunityDAO CommunityDAO = new CommunityDAO(CurrentUserInfo);
            DataSet ds = CommunityDAO.GetCommunityList(Common, PageIndex, PageNum);
            // The DataSet needs at least five tables, and tables 1 to 4 must each hold a row whose
            // first cell is a number. An empty table throws IndexOutOfRangeException, and a DBNull
            // cell makes Convert.ToInt32 throw.
            return new
            {
                Data = ds.Tables[0],
                TotalCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]),
                Count1 = Convert.ToInt32(ds.Tables[2].Rows[0][0]),
                Count2 = Convert.ToInt32(ds.Tables[3].Rows[0][0]),
                Count3 = Convert.ToInt32(ds.Tables[4].Rows[0][0])
            };
        }

        /// <summary>
        /// 获取社区详细
        /// </summary>
        /// <returns></returns>
        public object GetCommunityDetail(string TID, int PageIndex, int PageNum)
        {
            CommunityDAO CommunityDAO = new CommunityDAO(CurrentUserInfo);
            DataSet ds = CommunityDAO.GetCommunityDetail(TID, PageIndex, PageNum);
            DataTable dt = ds.Tables[0];
            DataTable dtOrgNote = ds.Tables[2];
            int TotalCount = 0;
            // The total count falls back to 0 when table 1 has no rows.
            if (ds.Tables[1].Rows.Count > 0)
                TotalCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
            List<Note> InnerNoteList = new List<Note>();
            Note oNote = new Note();
            List<object> resultList = new List<object>();
            foreach (DataRow row in dt.Rows)
            {
                // Replies for this post are the rows of table 2 whose ParentID equals the post's
                // TID as text; for example, post TID 42 collects every reply with ParentID '42'.
                DataRow[] dr = dtOrgNote.Select(" ParentID='" + row["TID"].ToString() + "'");
                // A new list per post keeps replies from leaking between posts, and a post without
                // replies gets an empty list rather than null.
                InnerNoteList = new List<Note>();
                if (dr.Length > 0)
                {
                    foreach (DataRow RowNote in dr)
                    {
                        oNote = new Note();
                        oNote.TID = RowNote["TID"].ToString();
                        oNote.PersonName = RowNote["PersonName"].ToString();
                        oNote.PhotoUrl = RowNote["PhotoUrl"].ToString();
                        oNote.CreateDateTime = RowNote["CreateDateTime"].ToString();
                        // The MainContent column becomes Content, both here and on the post
                        // itself.
                        oNote.Content = RowNote["MainContent"].ToString();
                        InnerNoteList.Add(oNote);
                    }
                }

                // Each post becomes an anonymous object with the same five fields as Note plus its
                // NoteList.
                var resultRow = new
                {
                    TID = row["TID"].ToString(),
                    PersonName = row["PersonName"].ToString(),
                    PhotoUrl = row["PhotoUrl"].ToString(),
                    CreateDateTime = row["CreateDateTime"].ToString(),
                    Content = row["MainContent"].ToString(),
                    NoteList = InnerNoteList
                };
                resultList.Add(resultRow);
            }
            // Holds one entry per row of table 0, in that table's order; an empty table 0 gives an
            // empty list.
            return resultList;
        }


        /// <summary>
        /// 获取回复标记ID
        /// </summary>
        /// <param name="ParentID"></param>
        /// <returns></returns>
        public string GetOrgNoteID(string ParentID)
        {
            CommunityDAO CommunityDAO = new CommunityDAO(CurrentUserInfo);
            // Reads the first cell of the first row. An empty result table throws
            // IndexOutOfRangeException, while a DBNull cell yields an empty string.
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
