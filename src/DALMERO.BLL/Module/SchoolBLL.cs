/*
 * A business-layer facade for institution, server log, finance and staff lookups. Every method
 * creates a new SchoolDAO bound to the current user's info and returns its DataSet unchanged,
 * keeping no state between calls.
 */
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL;
using WS.DAL.Module;
using WS.Entity;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 机构业务层
    /// </summary>
    public class SchoolBLL : BaseBLL
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pUserInfo"></param>
        public SchoolBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }
        /// <summary>
        /// start and end set the paging window, and Condition and OrderBy are handed to the data
        /// layer as given; nothing is checked here.
        /// </summary>
        public DataSet GetSchoolList(int start, int end, string Condition, string OrderBy)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetSchoolList(start, end, Condition, OrderBy);
        }
        /// <summary>
        /// Here ClientID and Condition come before the paging values, unlike in GetSchoolList.
        /// </summary>
        public DataSet GetServerLog(string ClientID, string Condition, int start, int end)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetServerLog(ClientID, Condition, start, end);
        }
        public DataSet GetSchoolStageInfo(string ClientID)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetSchoolStageInfo(ClientID);
        }
        public DataSet GetServerLogDetail(string LogID)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetServerLogDetail(LogID);
        }

        public DataSet GetSysLoginPersonOrg()
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetSysLoginPersonOrg();
        }
        public DataSet GetLeagueSchoolList()
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);            
            return dao.GetLeagueSchoolList();
        }
        public DataSet GetManagePersonList()
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetManagePersonList();
        }
        public DataSet GetClientType()
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetClientType();
        }
        /// <summary>
        /// BeginDate and EndDate are passed on as strings and are not parsed here.
        /// </summary>
        public DataSet GetClientFinanceList(int start, int end, string Condition, string OrderBy,string BeginDate,string EndDate)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetClientFinanceList(start, end, Condition, OrderBy,BeginDate,EndDate);
        }
        /// <summary>
        /// The parameter order differs from GetClientFinanceList: ClientID and Condition come
        /// before start and end, and OrderBy comes last.
        /// </summary>
        public DataSet GetClientFinanceDetail( string ClientID,string Condition, int start, int end, string OrderBy)
        {
            var dao = new SchoolDAO(this.CurrentUserInfo);
            return dao.GetClientFinanceDetail(ClientID, Condition, start, end, OrderBy);
        }
        
    }
}
