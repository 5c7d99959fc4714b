/*
 * Counts likes on a record and reads the record and a person's share of it. The two like counts
 * use the same filter, and the second adds a person test, so table 1 never exceeds table 0.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 点赞及分享查询
    /// </summary>
    public class LaudDAO : BaseDAO
    {
        public LaudDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 记录的点赞数(表0)及其中该人员的点赞数(表1)
        /// </summary>
        public DataSet GetRecordLaudNum(string RecordID, string RType, string PersonID)
        {
            string where = " from MS36_Laud where ClientID=@SchoolID and IsDelete=0 and RecordID=@RecordID and RType=@RType";
            return ExecuteDataSet("select count(1)" + where + "; select count(1)" + where + " and CreatePersonID=@PersonID",
                new { RecordID, RType, PersonID });
        }

        /// <summary>
        /// 记录的内容及星级(记录表需有Content、Level列)
        /// </summary>
        /// <param name="RecordTableName">记录表名</param>
        public DataSet GetClassAndScoreByRecord(string RecordID, string RecordTableName)
        {
            // The table name is spliced into the SQL text rather than bound, so it must name a
            // table with TID, Content, Level, ClientID and IsDelete columns.
            return ExecuteDataSet("select TID, Content, Level from " + RecordTableName + " where TID=@RecordID and ClientID=@SchoolID and IsDelete=0",
                new { RecordID });
        }

        /// <summary>
        /// 人员对该记录的分享
        /// </summary>
        public DataSet GetPersonShareInfo(string PersonID, string RecordID, string RecordTableName)
        {
            // Here RecordTableName is bound as a value and matched against the share row; it is
            // not used as a table.
            return ExecuteDataSet("select TID, CreateDateTime from MS37_Share where ClientID=@SchoolID and IsDelete=0"
                + " and CreatePersonID=@PersonID and RecordID=@RecordID and RecordTableName=@RecordTableName",
                new { PersonID, RecordID, RecordTableName });
        }
    }
}
