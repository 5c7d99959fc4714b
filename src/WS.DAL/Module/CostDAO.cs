/*
 * Reads one school's cost types, cost templates and monthly cost details through
 * BaseDAO.ExecuteDataSet. Every query filters on @SchoolID, which no method here passes itself,
 * and skips rows with IsDelete=1. Templates and details store a type number in CostType, so they
 * join MS90_CostType on TypeNo plus ClientID rather than on the type's TID.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 支出查询: 明细与模板的CostType为类型的TypeNo
    /// </summary>
    public class CostDAO : BaseDAO
    {
        public CostDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 本校支出类型的最大编号(无类型时为0)
        /// </summary>
        public DataSet GetMaxCostTypeNo()
        {
            // ifnull turns the empty-set NULL of max into 0, so a school with no types still gets
            // one row. For example, types 1 and 3 give 3, and another school's type 9 does not
            // count.
            return ExecuteDataSet("select ifnull(max(TypeNo), 0) as MaxTypeNo from MS90_CostType where ClientID=@SchoolID and IsDelete=0");
        }

        /// <summary>
        /// 本校支出类型
        /// </summary>
        public DataSet GetTypeList()
        {
            return ExecuteDataSet("select TID, TypeNo, TypeName from MS90_CostType where ClientID=@SchoolID and IsDelete=0 order by TypeNo");
        }

        /// <summary>
        /// 本校支出模板
        /// </summary>
        public DataSet GetModelList()
        {
            // The left join keeps templates whose type number has no live type; their TypeName
            // comes back NULL. Matching on ClientID as well stops another school's type with the
            // same number from joining.
            return ExecuteDataSet("select m.TID, m.ModelName, m.CostType, t.TypeName, m.Amount from MS91_CostModel m"
                + " left join MS90_CostType t on t.TypeNo=m.CostType and t.ClientID=m.ClientID and t.IsDelete=0"
                + " where m.ClientID=@SchoolID and m.IsDelete=0 order by m.CostType, m.ModelName");
        }

        /// <summary>
        /// 某月支出明细的一页(表0)及总数(表1)
        /// </summary>
        /// <param name="LabelDate">月份(yyyy-MM)</param>
        /// <param name="strWhere">条件片段(t.CostType), 前面不带and</param>
        /// <param name="OrderBy">排序(不带order by), 空时按日期倒序</param>
        public DataSet GetCostDetailList(string LabelDate, int MinNum, int MaxNum, string strWhere, string OrderBy)
        {
            // The same from/where fragment feeds both the page query and the count, so the total
            // always reflects the same filter. Rows are matched to the month by formatting
            // CostDate as '%Y-%m' and comparing it with LabelDate, for example '2024-05'. strWhere
            // is appended verbatim after " and " and must use the alias t.
            string where = " from TS90_01_CostDetail t left join MS90_CostType ct on ct.TypeNo=t.CostType and ct.ClientID=t.ClientID and ct.IsDelete=0"
                + " where t.ClientID=@SchoolID and t.IsDelete=0 and date_format(t.CostDate, '%Y-%m')=@LabelDate"
                + (string.IsNullOrEmpty(strWhere) ? "" : " and " + strWhere);
            // The two statements return two tables: the page, then the count. MinNum is a
            // zero-based offset and the row count is MaxNum - MinNum, so (0, 10) gives the first
            // ten rows. OrderBy is inserted verbatim; when it is empty, the newest CostDate comes
            // first.
            return ExecuteDataSet("select t.TID, t.CostType, ct.TypeName, t.Amount, t.CostDate, t.Remark" + where
                + " order by " + (string.IsNullOrEmpty(OrderBy) ? "t.CostDate desc" : OrderBy) + " limit @start, @rows; select count(1)" + where,
                new { LabelDate, start = MinNum, rows = MaxNum - MinNum });
        }
    }
}
