/*
 * Serves cost-type and cost-detail queries through CostDAO, with each call building a new DAO from
 * CurrentUserInfo. Most methods pass the DAO result through or take its first table.
 * GetCostDetailList also turns a page number into a row range and a type ID into a filter fragment
 * before querying.
 */
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using NPOI.XWPF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Web;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 支出业务类
    /// </summary>
    public class CostBLL : BaseBLL
    {
        /// <summary>
        /// 支出业务类构造函数
        /// </summary>
        public CostBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle
        /// <summary>
        /// 获取资源最大的排序编号
        /// </summary>
        public DataTable GetMaxCostTypeNo()
        {
            CostDAO CostDAO = new CostDAO(CurrentUserInfo);
            // Only the first table of the DAO's DataSet is returned; any further tables are
            // dropped.
            return CostDAO.GetMaxCostTypeNo().Tables[0];
        }
        #endregion

        #region MySql

        /// <summary>
        /// 获取支出类型
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetTypeList()
        {
            CostDAO CostDAO = new CostDAO(CurrentUserInfo);
            return CostDAO.GetTypeList().Tables[0];
        }

        /// <summary>
        /// 获取支出类型
        /// </summary>
        /// <returns></returns>
        public DataSet GetModelList()
        {
            CostDAO CostDAO = new CostDAO(CurrentUserInfo);
            // Unlike GetTypeList, this returns the whole DataSet.
            return CostDAO.GetModelList();
        }

        /// <summary>
        /// 获取支出明细
        /// </summary>
        /// <param name="LabelDate">查询时间月份</param>
        /// <param name="PageIndex">查询页索引</param>
        /// <param name="PageNum">查询记录数</param>
        /// <param name="TypeID">支出类型</param>
        /// <param name="OrderBy">排序</param>
        /// <returns></returns>
        public DataSet GetCostDetailList(string LabelDate, int PageIndex, int PageNum, int TypeID, string OrderBy)
        {
            CostDAO CostDAO = new CostDAO(CurrentUserInfo);
            // PageIndex counts from 1: PageIndex 3 with PageNum 20 gives MinNum 40 and MaxNum 60,
            // and PageIndex 0 gives a negative MinNum.
            int MinNum = (PageIndex - 1) * PageNum;
            int MaxNum = PageIndex * PageNum;

            string strWhere = "";
            // TypeID 0 means no type filter and leaves strWhere empty. Any other value becomes '
            // t.CostType=5' for TypeID 5, with no WHERE or AND keyword of its own.
            if (TypeID != 0)
            {
                strWhere += " t.CostType=" + TypeID;
            }
            // LabelDate and OrderBy go through untouched; only the page range and the filter are
            // derived here.
            return CostDAO.GetCostDetailList(LabelDate, MinNum, MaxNum, strWhere, OrderBy);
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
