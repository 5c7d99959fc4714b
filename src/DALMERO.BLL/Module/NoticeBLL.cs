using System;
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 消息通知业务类
    /// </summary>
    public class NoticeBLL : BaseBLL
    {
        /// <summary>
        /// 消息通知业务类构造函数
        /// </summary>
        public NoticeBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle 


        #endregion

        #region MySql

        /// <summary>
        /// 获取消息提醒
        /// </summary>
        /// <returns></returns>
        public object GetUnSee()
        {
            NoticeDAO noticeDAO = new NoticeDAO(CurrentUserInfo);
            DataSet ds = noticeDAO.GetUnSee();
            // Tables[0] holds the system unread count and Tables[1] the school count. Each is read
            // from the first cell of the first row, and an empty table counts as 0.
            DataTable dtSys = ds.Tables[0];
            DataTable dtSchool = ds.Tables[1];
            int NumSys = 0;
            int NumSchool = 0;
            if (dtSys.Rows.Count > 0)
                NumSys = Convert.ToInt32(dtSys.Rows[0][0]);
            if (dtSchool.Rows.Count > 0)
                NumSchool = Convert.ToInt32(dtSchool.Rows[0][0]);


            // All is the plain sum, so 3 system and 2 school give All = 5.
            return new GetUnSeeInfo { System = NumSys, School = NumSchool, All = NumSys + NumSchool };

        }

        /// <summary>
        /// 获取最新未读消息
        /// </summary>
        /// <returns></returns>
        public object GetNewestUnSee()
        {
            NoticeDAO noticeDAO = new NoticeDAO(CurrentUserInfo);
            DataSet ds = noticeDAO.GetNewestUnSee();
            DataTable dtCreatePerson = ds.Tables[0];
            DataTable NewNotice = ds.Tables[1];
            string PID = "";
            if (dtCreatePerson.Rows.Count > 0)
            {
                PID = dtCreatePerson.Rows[0][0].ToString();
            }
            // When the first row of Tables[0] names the current person, an empty table is returned
            // instead of the newest notices. An empty Tables[0] leaves PID as "", which matches
            // only a PersonID of "".
            if (PID == CurrentUserInfo.PersonID)
            {
                return new DataTable();
            }
            return NewNotice;


        }

        /// <summary>
        /// 获取消息
        /// </summary>
        /// <returns></returns>
        public DataSet GetSystemNotice(int start, int end)
        {
            NoticeDAO noticeDAO = new NoticeDAO(CurrentUserInfo);

            return noticeDAO.GetSystemNotice(start, end);


        }
        public class GetUnSeeInfo
        {
            public int System { get; set; }
            public int School { get; set; }
            public int All { get; set; }
        }

        /// <summary>
        /// 根据ID获取周考
        /// </summary>
        /// <param name="TID">周考ID</param>
        /// <returns></returns>
        public DataTable GetActivityByID(string TID)
        {
            ActivityDAO ActivityDAO = new ActivityDAO(CurrentUserInfo);
            return ActivityDAO.GetActivityByID(TID);
        }

        #endregion

    }
}
