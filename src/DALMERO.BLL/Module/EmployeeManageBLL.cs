/*
 * Business-layer methods for salary and bonus reports, employee lists, signing groups and the
 * organization and menu permission screens. Each method creates a SalaryManageDAO or
 * EmployeeManageDAO bound to CurrentUserInfo, builds an optional SQL fragment from its arguments
 * (string values passed through EscapeSql), and returns the DAO's DataSet. Paged methods convert a
 * 1-based page index and page size into start/end row bounds before the call. No state is kept
 * between calls.
 */
using System;
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    public class EmployeeManageBLL : BaseBLL
    {
        public EmployeeManageBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        { }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal; LIKE wildcards
        /// in the value are not touched, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据工资条目日期查询工资报表
        /// </summary>
        /// <param name="LabelDate">工资条目日期</param>
        /// <returns>工资列表数据集</returns>
        public DataSet GetSalaryListByLabelDate(string LabelDate, int PageIndex, int PageNum, string OrganizationID, string OrderBy, string CommonCondition)
        {
            // PageIndex starts at 1: page 2 of 15 gives rows 15 to 30.
            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            string beginDate, endDate;
            // LabelDate must be a year-month string that, with "-01" appended, parses under the
            // current culture, or Convert.ToDateTime throws; beginDate is the first day of that
            // month, endDate the first day of the next, and lastMonth the previous month as
            // yyyy-MM, with AddMonths rolling across year ends.
            beginDate = Convert.ToDateTime(LabelDate + "-01").ToString("yyyy-MM-dd");
            endDate = Convert.ToDateTime(beginDate).AddMonths(1).ToString("yyyy-MM-dd");
            string lastMonth = Convert.ToDateTime(LabelDate + "-01").AddMonths(-1).ToString("yyyy-MM");

            string SqlWhere = "";
            if (!string.IsNullOrEmpty(OrganizationID))
            {
                // Only a leading wildcard, so this matches OrgIDs that end with the given value.
                SqlWhere = SqlWhere + " and o.OrgID like '%" + EscapeSql(OrganizationID) + "'";
            }
            if (!string.IsNullOrEmpty(CommonCondition))
            {
                SqlWhere = SqlWhere + " and a.Realname like '%" + EscapeSql(CommonCondition) + "%'";
            }
            if (string.IsNullOrEmpty(OrderBy))
            {
                // Default sort when none is given: highest salary first.
                OrderBy = " Salary desc";
            }
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetSalaryListByLabelDate(LabelDate, start, end, beginDate, endDate, lastMonth,SqlWhere,OrderBy);
        }

        public DataSet GetEmployeeList(int PageIndex, int PageNum, string OrganizationID, string OrderBy)
        {
            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            string SqlWhere = "";
            if (!string.IsNullOrEmpty(OrganizationID))
            {
                // Exact match here, unlike the LIKE filters in the report methods.
                SqlWhere = SqlWhere + " and a.OrganizationID='" + EscapeSql(OrganizationID) + "'";
            }
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetEmployeeList(start, end, SqlWhere);
        }

        public DataSet GetOrganizationList()
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetOrganizationList();
        }

        public DataSet GetChildOrgList()
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetChildOrgList();
        }


        /// <summary>
        /// 根据工资条目日期查询工资报表
        /// </summary>
        /// <param name="LabelDate">工资条目日期</param>
        /// <returns>工资列表数据集</returns>
        public DataSet GetSalaryReportList(string LabelDate, int PageIndex, int PageNum, string OrganizationID, string OrderBy)
        {
            // Filters by any OrganizationID that contains the value; an empty OrderBy becomes "
            // desc", a bare direction that the DAO receives as is.
            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            string SqlWhere = "";
            if (!string.IsNullOrEmpty(OrganizationID))
            {
                SqlWhere = SqlWhere + " and t.OrganizationID like '%" + EscapeSql(OrganizationID) + "%'";
            }
            if (string.IsNullOrEmpty(OrderBy))
            {
                OrderBy = " desc";
            }
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetSalaryReportList(LabelDate, start, end, SqlWhere, OrderBy);
        }

        /// <summary>
        /// 根据工资条目日期查询奖金报表
        /// </summary>
        /// <param name="LabelDate">工资条目日期</param>
        /// <returns>奖金列表数据集</returns>
        public DataSet GetBounsReportList(string LabelDate, int PageIndex, int PageNum, string OrganizationID, string OrderBy)
        {
            // Same filtering and default ordering as GetSalaryReportList, calling the bonus query.
            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            string SqlWhere = "";
            if (!string.IsNullOrEmpty(OrganizationID))
            {
                SqlWhere = SqlWhere + " and t.OrganizationID like '%" + EscapeSql(OrganizationID) + "%'";
            }
            if (string.IsNullOrEmpty(OrderBy))
            {
                OrderBy = " desc";
            }
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetBounsReportList(LabelDate, start, end, SqlWhere, OrderBy);
        }

        #region 分组和签单人员
        public DataSet GetGroupListInfo()
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetGroupListInfo();
        }


        public DataSet GetGroupDetailInfo(string GroupID)
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetGroupDetailInfo(GroupID);
        }

        public DataSet GetGroupDetailForUpdate(string GroupID)
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            return SalaryManageDAO.GetGroupDetailForUpdate(GroupID);
        }

        /// <summary>
        /// When a manager is given, that person is left out of the candidate list; OrganizationID
        /// goes to the DAO unchanged.
        /// </summary>
        public DataSet GetPersonNotInGroup(string OrganizationID, string ManagePersonID)
        {
            SalaryManageDAO SalaryManageDAO = new SalaryManageDAO(CurrentUserInfo);
            string Condition = "";
            if (!string.IsNullOrEmpty(ManagePersonID))
            {
                Condition = Condition + " and p.ContactPersonId<>'" + EscapeSql(ManagePersonID) + "'";
            }
            return SalaryManageDAO.GetPersonNotInGroup(OrganizationID, Condition);
        }

        #endregion
        #region 权限管理

        public DataSet GetOrgTree()
        {
            return new EmployeeManageDAO(CurrentUserInfo).GetOrgTree();
        }

        public DataSet GetOrgNodeList()
        {
            return new EmployeeManageDAO(CurrentUserInfo).GetOrgNodeList();
        }

        public DataSet GetMenuNodeList()
        {
            return new EmployeeManageDAO(CurrentUserInfo).GetMenuNodeList();
        }

        /// <summary>
        /// Turns a comma-separated list into an IN clause: "A,B" gives " and ts05.OrgID in
        /// ('A','B')"; Split keeps empty entries and no trimming is done, so "A, B" yields ' B'.
        /// </summary>
        public DataSet GetMenuByOrg(string ListOrgID)
        {
            EmployeeManageDAO EmployeeManageDAO = new EmployeeManageDAO(CurrentUserInfo);
            string sqlWhere = "";
            if (!string.IsNullOrEmpty(ListOrgID))
            {
                sqlWhere += " and ts05.OrgID in (";
                string[] arrGroup = ListOrgID.Split(',');
                for (int i = 0; i < arrGroup.Length; i++)
                {
                    if (i != 0)
                    {
                        sqlWhere += ",";
                    }
                    sqlWhere += "'" + EscapeSql(arrGroup[i]) + "'";
                }
                sqlWhere += ")";
            }
            else
            {
                // With no list, the clause matches only rows whose OrgID is an empty string.
                sqlWhere += "  and ts05.OrgID in ('')";
            }
            return EmployeeManageDAO.GetMenuByOrg(sqlWhere);
        }

        public DataSet GetPersonInOrgList(string OrgID, string CommonCondition, int PageIndex, int PageNum, string AccountStatus)
        {
            int start = 0;
            int end = 10;
            // The 0 and 10 defaults are always overwritten: page 1 of 10 gives start 0 and end 10.
            start = (PageIndex - 1) * PageNum;
            end = (PageIndex) * PageNum;
            string SqlWhere = "";
            if (!string.IsNullOrEmpty(OrgID))
            {
                SqlWhere = SqlWhere + " and t.ParentOrgID='" + EscapeSql(OrgID) + "'";
            }
            // "-1" or an empty status means every account status is returned.
            if (!string.IsNullOrEmpty(AccountStatus) && AccountStatus != "-1")
            {
                SqlWhere = SqlWhere + " and t.AccountStatus='" + EscapeSql(AccountStatus) + "'";
            }
            if (!string.IsNullOrEmpty(CommonCondition))
            {
                // One search term is matched against either the user name or the real name.
                SqlWhere = SqlWhere + " and (t.Username like '%" + EscapeSql(CommonCondition) + "%' or t.RealName like '%" + EscapeSql(CommonCondition) + "%')";
            }

            return new EmployeeManageDAO(CurrentUserInfo).GetPersonInOrgList(start, end, SqlWhere);
        }
        #endregion

        /// <summary>
        /// Level is passed to the DAO unchanged.
        /// </summary>
        public DataSet GetOrgMenu(int Level)
        {
            return new EmployeeManageDAO(CurrentUserInfo).GetOrgMenu(Level);
        }
    }
}
