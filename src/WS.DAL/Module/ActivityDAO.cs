/*
 * Reads activity rows and per-person level records for the current school, all through
 * ExecuteDataTable. Each activity query appends its filter to a shared select that already ends in
 * a where clause on school and deletion, so each fragment starts with 'and'. Level queries read
 * TS80_01_WA_Level under the shared school, deletion and person filter.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 周考查询
    /// </summary>
    public class ActivityDAO : BaseDAO
    {
        public ActivityDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// The trailing space keeps an appended 'and ...' fragment apart from IsDelete=0.
        /// </summary>
        private const string Activity = "select TID, ActName, ActType, Content, CreatePersonID, CreateDateTime from MS80_Activity where ClientID=@SchoolID and IsDelete=0 ";

        private const string PersonLevel = " where w.ClientID=@SchoolID and w.IsDelete=0 and w.PersonID=@PersonID ";

        /// <summary>
        /// 本校的周考模板
        /// </summary>
        public DataTable GetTempInfo()
        {
            return ExecuteDataTable(Activity + "and IsTemplate=1 order by CreateDateTime desc");
        }

        /// <summary>
        /// 当前用户的周考
        /// </summary>
        public DataTable GetMyActivity()
        {
            // No PersonID is passed in a parameter object here, unlike the level queries, so the
            // value for @PersonID must come from something other than this call.
            return ExecuteDataTable(Activity + "and CreatePersonID=@PersonID order by CreateDateTime desc");
        }

        /// <summary>
        /// 根据ID获取周考
        /// </summary>
        public DataTable GetActivityByID(string TID)
        {
            return ExecuteDataTable(Activity + "and TID=@TID", new { TID });
        }

        /// <summary>
        /// 某类型的通用周考
        /// </summary>
        public DataTable GetCommonActivity(string ActType)
        {
            return ExecuteDataTable(Activity + "and IsCommon=1 and ActType=@ActType order by CreateDateTime desc", new { ActType });
        }

        /// <summary>
        /// 人员某评价类型的周考记录(含周考名称)
        /// </summary>
        public DataTable GetWA_Level(string PersonID, int AType)
        {
            return ExecuteDataTable("select w.TID, w.ActivityID, a.ActName, w.AType, w.Level, w.ClassNo, w.CreateDateTime"
                + " from TS80_01_WA_Level w left join MS80_Activity a on a.TID=w.ActivityID" + PersonLevel
                + "and w.AType=@AType order by w.CreateDateTime desc", new { PersonID, AType });
        }

        /// <summary>
        /// 人员带图片的周考记录
        /// </summary>
        public DataTable GetWA_Level_Img(string PersonID)
        {
            // ImgUrl<>'' also drops rows whose ImgUrl is null, because a comparison with null is
            // never true.
            return ExecuteDataTable("select w.TID, w.AType, w.Level, w.ImgUrl, w.CreateDateTime from TS80_01_WA_Level w" + PersonLevel
                + "and w.ImgUrl<>'' order by w.CreateDateTime desc", new { PersonID });
        }

        /// <summary>
        /// 快速笔记: 人员在某班级某评价类型、等级的记录
        /// </summary>
        public DataTable GetWA_LevelForCheck(string PersonID, int AType, int Level, int ClassNo)
        {
            return ExecuteDataTable("select w.TID, w.Content, w.ImgUrl, w.CreateDateTime from TS80_01_WA_Level w" + PersonLevel
                + "and w.AType=@AType and w.Level=@Level and w.ClassNo=@ClassNo order by w.CreateDateTime desc",
                new { PersonID, AType, Level, ClassNo });
        }
    }
}
