/*
 * Feeds the student picker with one page of the current school's undeleted students in table 0 and
 * their total in table 1; both statements share a single from/where string.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 学生信息查询
    /// </summary>
    public class StudentInfoDAO : BaseDAO
    {
        public StudentInfoDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 学生选择窗口: 本校学生的一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">条件片段(StudentName、UserName)</param>
        public DataSet GetStudentForWindows(string Condition, int start, int end)
        {
            // Condition is appended as raw SQL after the fixed filter, so it must be empty or
            // begin with its own connector such as 'and'.
            string where = " from MS15_Student where ClientID=@SchoolID and IsDelete=0 " + Condition;
            // Sorted by StudentName; for example, start 0 and end 15 return the first 15 rows.
            return ExecuteDataSet("select TID as StudentID, StudentName, UserName, Photo_Url" + where
                + " order by StudentName limit @start, @rows; select count(1)" + where,
                new { start, rows = end - start });
        }
    }
}
