/*
 * Passes activity queries from callers straight to ActivityDAO. Each public method builds a new
 * ActivityDAO from the CurrentUserInfo given to the constructor and returns that call's DataTable
 * unchanged. The class keeps no state of its own and needs no particular call order, and it leaves
 * filtering, empty results and errors to the DAO.
 */
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 活动业务类
    /// </summary>
    public class ActivityBLL : BaseBLL
    {
        /// <summary>
        /// 活动业务类构造函数
        /// </summary>
        public ActivityBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle 
        #endregion

        #region MySql 

        /// <summary>
        /// 获取周考详情
        /// </summary>
        /// <returns>周考列表数据</returns>
        public DataTable GetTempInfo()
        {
            // A DAO is made per call rather than held in a field, so every query runs with the
            // user info this object was constructed with.
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            return ActivityDAO.GetTempInfo();
        }


        /// <summary>
        /// 获取我的周考
        /// </summary>
        /// <returns></returns>
        public DataTable GetMyActivity()
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            return ActivityDAO.GetMyActivity();
        }

        /// <summary>
        /// 根据ID获取周考
        /// </summary>
        /// <param name="TID">周考ID</param>
        /// <returns></returns>
        public DataTable GetActivityByID(string TID)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            // TID goes through as given; this layer does no null or empty check.
            return ActivityDAO.GetActivityByID(TID);
        }

        /// <summary>
        /// 获取通用周考
        /// </summary>
        /// <param name="ActType">类型</param>
        /// <returns></returns>
        public DataTable GetCommonActivity(string ActType)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            // ActType is forwarded unchanged as a string.
            return ActivityDAO.GetCommonActivity(ActType);
        }

        /// <summary>
        /// 根据类型获取周考记录
        /// </summary>
        /// <param name="PersonID">学员id</param>
        /// <param name="AType">类型</param>
        /// <returns>周考记录</returns>
        public DataTable GetWA_Level(string PersonID, int AType)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            // Here the type is an int, unlike the string ActType of GetCommonActivity, so callers
            // pass a number.
            return ActivityDAO.GetWA_Level(PersonID, AType);
        }

        /// <summary>
        /// 查询W
        /// </summary>
        /// <param name="PersonID"></param>
        /// <returns></returns>
        public DataTable GetWA_Level_Img(string PersonID)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            return ActivityDAO.GetWA_Level_Img(PersonID);
        }

        /// <summary>
        /// 获取移动端快速笔记页面展示
        /// </summary>
        /// <param name="PersonID">人员ID</param>
        /// <param name="AType">评价类型</param>
        /// <param name="Level">评价等级</param>
        /// <param name="ClassNo">班级编码</param>
        /// <returns>快速笔记页面展示</returns>
        public DataTable GetWA_LevelForCheck(string PersonID, int AType, int Level, int ClassNo)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            // AType, Level and ClassNo are all int, so the compiler cannot catch them being passed
            // in the wrong order; they are forwarded in the order received.
            return ActivityDAO.GetWA_LevelForCheck(PersonID, AType, Level, ClassNo);
        }
        #endregion

    }
}
