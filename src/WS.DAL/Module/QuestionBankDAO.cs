/*
 * Reads dictionary entries and question modes, without any school filter. Each method sends two
 * statements built from one select, so both tables have the same columns.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 题库字典及题型查询
    /// </summary>
    public class QuestionBankDAO : BaseDAO
    {
        public QuestionBankDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 题干字典(Q001版本、Q002场景、Q003词类…): 表0、表1均为全部项(TID, ParentID, Key, Value)
        /// </summary>
        /// <param name="code">字典编码</param>
        public DataSet GetQsCommonType(string code)
        {
            // Key and Value are back-quoted so the SQL reads them as column names.
            string select = "select TID, ParentID, `Key`, `Value` from MS69_QsCommonType where TypeCode=@code and IsDelete=0";
            return ExecuteDataSet(select + " order by sort; " + select + " order by sort", new { code });
        }

        /// <summary>
        /// 题型: 表0为顶级题型, 表1为全部题型(TID, ModeName)
        /// </summary>
        public DataSet GetQuestionModeList()
        {
            string select = "select TID, ParentID, ModeName from MS70_QuestionMode where IsDelete=0";
            // Top-level means a null or empty ParentID.
            return ExecuteDataSet(select + " and ifnull(ParentID,'')='' order by sort; " + select + " order by sort");
        }
    }
}
