/*
 * A business-layer facade for course type, class type, class and level data. Each method creates a
 * fresh data-access object bound to the current user's info and returns its result unchanged, so
 * no state is kept between calls.
 */
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 班级业务层
    /// </summary>
    public class ClassBLL : BaseBLL
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pUserInfo"></param>
        public ClassBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }
        public DataSet GetCourseType()
        {
            var dao = new ClassDAO(this.CurrentUserInfo);
            return dao.GetCourseType();
        }
        public DataSet GetClassType()
        {
            var dao = new ClassDAO(this.CurrentUserInfo);
            return dao.GetClassType();
        }
        public DataSet GetClassBaseInfo(string ClassID)
        {
            var dao = new ClassDAO(this.CurrentUserInfo);
            return dao.GetClassBaseInfo(ClassID);
        }
        /// <summary>
        /// start and end are passed straight through as the paging window, and Condition is handed
        /// to the data layer as given, with no checks here.
        /// </summary>
        public DataSet GetClassListForChoose(int start, int end, string Condition)
        {
            var dao = new ClassDAO(this.CurrentUserInfo);
            return dao.GetClassListForChoose(start, end, Condition);
        }
        public DataSet GetStudentClassList(int start, int end, string Condition)
        {
            var dao = new ClassDAO(this.CurrentUserInfo);
            return dao.GetStudentClassList(start, end, Condition);
        }
        /// <summary>
        /// The level queries use ActivityDAO rather than ClassDAO, and they return a DataTable
        /// instead of a DataSet.
        /// </summary>
        public DataTable GetWA_Level(string PersonID, int AType)
        {
            var dao = new ActivityDAO(this.CurrentUserInfo);
            return dao.GetWA_Level(PersonID, AType);
        }
        public DataTable GetWA_Level_Img(string PersonID)
        {
            var dao = new ActivityDAO(this.CurrentUserInfo);
            return dao.GetWA_Level_Img(PersonID);
        }
        public DataTable GetWA_LevelForCheck(string PersonID, int AType, int Level, int ClassNo)
        {
            var dao = new ActivityDAO(this.CurrentUserInfo);
            return dao.GetWA_LevelForCheck(PersonID, AType, Level, ClassNo);
        }
    }
}
