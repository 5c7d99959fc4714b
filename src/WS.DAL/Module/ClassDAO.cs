/*
 * Reads course types, class types and classes for the current school. Class queries share one
 * select list and one from-and-where block that adds the course type, class type and teacher
 * names. The list methods send the same where text twice in one batch, once paged and once
 * counted, so table 0 is the page and table 1 the total.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 班级查询
    /// </summary>
    public class ClassDAO : BaseDAO
    {
        public ClassDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        private const string ClassInfo = "select c.TID as ClassID, c.ClassNo, c.ClassName, c.CourseTypeID, ct.TypeName as CourseTypeName,"
            + " c.ClassTypeID, t.TypeName as ClassTypeName, c.TeacherID, p.RealName as TeacherName";

        /// <summary>
        /// Left joins keep a class whose course type, class type or teacher row is missing, with
        /// null names in those columns.
        /// </summary>
        private const string ClassFrom = " from MS20_Class c left join MS21_CourseType ct on ct.TID=c.CourseTypeID"
            + " left join MS22_ClassType t on t.TID=c.ClassTypeID left join MS03_ContactPerson p on p.TID=c.TeacherID"
            + " where c.ClientID=@SchoolID and c.IsDelete=0 ";

        /// <summary>
        /// 本校课程类型
        /// </summary>
        public DataSet GetCourseType()
        {
            return ExecuteDataSet("select TID, TypeName from MS21_CourseType where ClientID=@SchoolID and IsDelete=0 order by Sort");
        }

        /// <summary>
        /// 本校班级类型
        /// </summary>
        public DataSet GetClassType()
        {
            return ExecuteDataSet("select TID, TypeName from MS22_ClassType where ClientID=@SchoolID and IsDelete=0 order by Sort");
        }

        /// <summary>
        /// 班级基本信息
        /// </summary>
        public DataSet GetClassBaseInfo(string ClassID)
        {
            return ExecuteDataSet(ClassInfo + ClassFrom + "and c.TID=@ClassID", new { ClassID });
        }

        /// <summary>
        /// 选择班级: 班级名称含检索词的一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">检索词</param>
        public DataSet GetClassListForChoose(int start, int end, string Condition)
        {
            // A null or empty search term becomes '%%', which matches every class name that is not
            // null.
            string where = ClassFrom + "and c.ClassName like concat('%', ifnull(@Condition, ''), '%')";
            // rows is end minus start: start 20 and end 40 give limit 20, 20, which is the 21st to
            // 40th classes by number.
            return ExecuteDataSet(ClassInfo + where + " order by c.ClassNo limit @start, @rows; select count(1)" + where,
                new { start, rows = end - start, Condition });
        }

        /// <summary>
        /// 学生所在班级: 学生姓名、账号或班级名称含检索词的一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">检索词</param>
        public DataSet GetStudentClassList(int start, int end, string Condition)
        {
            // concat_ws joins student name, user name and class name with '|' and skips null
            // fields, so one term is tested against all three at once. Only rows whose link, class
            // and student are all undeleted are counted.
            string where = " from TS20_01_ClassStudent cs join MS20_Class c on c.TID=cs.ClassID join MS15_Student s on s.TID=cs.StudentID"
                + " where cs.ClientID=@SchoolID and cs.IsDelete=0 and c.IsDelete=0 and s.IsDelete=0"
                + " and concat_ws('|', s.StudentName, s.UserName, c.ClassName) like concat('%', ifnull(@Condition, ''), '%')";
            return ExecuteDataSet("select s.TID as StudentID, s.StudentName, s.UserName, c.TID as ClassID, c.ClassNo, c.ClassName" + where
                + " order by s.StudentName, c.ClassNo limit @start, @rows; select count(1)" + where,
                new { start, rows = end - start, Condition });
        }
    }
}
