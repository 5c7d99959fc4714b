/*
 * Business-layer methods behind the consultation, follow-up, order and statistics screens, each
 * creating a fresh ConsultManageDAO (and often a UserInfoDAO) bound to CurrentUserInfo and
 * returning the DataSet the DAO produces. When UserInfoDAO.CheckIsPrincipal returns false, most
 * query methods build an extra SQL fragment that limits rows to the current PersonID plus the
 * members of groups that person manages, where the group's organization name contains a keyword.
 * Free-text filters are passed through EscapeSql and spliced into LIKE clauses before the DAO
 * call. Paged methods turn a 1-based page index and a page size into start/end row bounds. Nothing
 * is cached between calls, so each call queries the permission again.
 */
using System;
using System.Data;
using System.Linq;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    public class ConsultBLL : BaseBLL
    {
        /// <summary>
        /// Hands the user info to BaseBLL, which exposes it as CurrentUserInfo; every DAO created
        /// in this class is built from it.
        /// </summary>
        public ConsultBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; % and _ are left as they are and keep their LIKE meaning; null stays
        /// null, and concatenating null in C# adds nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns 1 for a principal, or when the DAO's GetLoginInfo query yields at least one row
        /// in its first table, otherwise 0; the DAO query only runs for non-principals.
        /// </summary>
        public int GetLoginInfo()
        {
            int type = 0;
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (hasPermission)
            {
                type = 1;
            }
            else
            {
                if (ConsultManageDAO.GetLoginInfo().Tables[0].Rows.Count > 0 )
                {
                    type = 1;
                }              
            }
            return type;
        }


        /// <summary>
        /// The principal flag is passed to the DAO, which chooses what list to return from it.
        /// </summary>
        public DataSet GetCreatePersonList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();

            return ConsultManageDAO.GetCreatePersonList(hasPermission);
        }

        public DataSet GetChannelList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetChannelList();
        }
        public DataSet GetConsultTypeList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetConsultTypeList();
        }

        public DataSet GetIntentionLevelList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetIntentionLevelList();
        }

        public DataSet GetFollowStatusList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetFollowStatusList();
        }

        public DataSet GetLabelList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetLabelList();
        }

        public DataSet GetCourseList()
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetCourseList();
        }

        /// <summary>
        /// Builds two separate fragments for the DAO: sqlWhere limits a.ContactPersonId for
        /// non-principals, and sqlCondition carries the optional organization and name filters;
        /// both start with " and " so the DAO can append them to an existing WHERE.
        /// </summary>
        public DataSet GetFollowManList(string OrgID, string Condition)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string sqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                // The subquery is a UNION ALL of the caller's own PersonID and the PersonIDs of
                // non-deleted members of non-deleted groups the caller manages; because
                // ms05.OrgName is tested in the WHERE, groups whose organization name lacks the
                // keyword (here '销售') add no members even though the join is a left join.
                sqlWhere += " and a.ContactPersonId in (";
                sqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                sqlWhere += "  union all";
                sqlWhere += "  select ts42.PersonID";
                sqlWhere += "  from MS42_DepartmentGroup as ms42";
                sqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                sqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                sqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
            }

            string sqlCondition = "";
            if (!string.IsNullOrEmpty(OrgID))
            {
                // Substring match on ParentID, so an OrgID of "12" also matches a ParentID such as
                // "a12b".
                sqlCondition += " and s.ParentID like '%" + EscapeSql(OrgID) + "%'";
            }

            if (!string.IsNullOrEmpty(Condition))
            {
                // One search term is matched against either the real name or the user name.
                sqlCondition += " and (a.RealName like '%" + EscapeSql(Condition) + "%' or a.UserName like '%" + EscapeSql(Condition) + "%')";
            }

            return ConsultManageDAO.GetFollowManList(sqlWhere, sqlCondition);
        }

        /// <summary>
        /// Search text matches StudentName or UserName; the query itself is delegated to
        /// StudentBLL.GetStudentForWindows rather than a DAO.
        /// </summary>
        public DataSet GetStudentList(string CommonCon, int PageIndex, int PageNum)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            if (!string.IsNullOrEmpty(CommonCon))
            {
                SqlWhere = " and (StudentName like '%" + EscapeSql(CommonCon) + "%' or UserName like '%" + EscapeSql(CommonCon) + "%')";
            }
            // PageIndex starts at 1: page 3 of 20 gives start 40 and end 60.
            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;
            StudentBLL StudentBLL = new StudentBLL(CurrentUserInfo);
            return StudentBLL.GetStudentForWindows(SqlWhere, start, end);

        }

        /// <summary>
        /// Unlike the paged methods, start and end arrive as row bounds and go to the DAO
        /// unchanged, as do Condition, the dates and OrderBy.
        /// </summary>
        public DataSet GetConsultListForMarket(string Condition, string BeginDate, string EndDate, int start, int end, string OrderBy)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                // Same membership subquery as above, but it filters on the record creator and uses
                // the '市场' organization keyword.
                SqlWhere += " and ms46.CreatePersonID in (";
                SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                SqlWhere += "  union all";
                SqlWhere += "  select ts42.PersonID";
                SqlWhere += "  from MS42_DepartmentGroup as ms42";
                SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%市场%')";
            }

            return ConsultManageDAO.GetConsultListForMarket(Condition, BeginDate, EndDate, start, end, SqlWhere, OrderBy);
        }

        /// <summary>
        /// Principals get no restriction. For others, CheckIsGroupManage decides: with SearchType
        /// "全部咨询", a group manager sees everything when FollowType is "1", only LastFollowType '1'
        /// rows followed by the caller or the caller's members when FollowType is "-1", and
        /// otherwise all rows followed by the caller or the caller's members; a non-manager is
        /// always limited to that set. With any other SearchType, a manager is not restricted,
        /// while a non-manager is.
        /// </summary>
        public DataSet GetConsultListForSale(string Condition, string BeginDate, string EndDate, int start, int end, string SearchType, string OrderBy,string FollowType)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                // A non-empty first table means the caller manages a group; the query runs only
                // for non-principals.
                DataSet dsCheck = ConsultManageDAO.CheckIsGroupManage();
                if (SearchType == "全部咨询")
                {
                    if (dsCheck.Tables[0].Rows.Count > 0)
                    {
                        // Empty branch on purpose: a group manager asking for FollowType "1" gets
                        // no follow-person filter at all.
                        if (FollowType == "1")
                        {
                        }
                        else if (FollowType == "-1")//查询免回访
                        {
                            // The parenthesis opened here is closed at the end of this block, so
                            // the LastFollowType test and the follow-person list must hold
                            // together.
                            SqlWhere += " and (ms46.LastFollowType='1'";//自己的免回访
                            SqlWhere += " and ms46.FollowPersonID in (";
                            SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                            SqlWhere += "  union all";
                            SqlWhere += "  select ts42.PersonID";
                            SqlWhere += "  from MS42_DepartmentGroup as ms42";
                            SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                            SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                            SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
                            SqlWhere += "  )";
                           
                        }
                        else
                        {
                            SqlWhere += " and ms46.FollowPersonID in (";
                            SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                            SqlWhere += "  union all";
                            SqlWhere += "  select ts42.PersonID";
                            SqlWhere += "  from MS42_DepartmentGroup as ms42";
                            SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                            SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                            SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
                        }
                    }
                    else
                    {
                        SqlWhere += " and ms46.FollowPersonID in (";
                        SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                        SqlWhere += "  union all";
                        SqlWhere += "  select ts42.PersonID";
                        SqlWhere += "  from MS42_DepartmentGroup as ms42";
                        SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                        SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                        SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
                    }
                }
                else if (dsCheck.Tables[0].Rows.Count == 0)
                {
                        SqlWhere += " and ms46.FollowPersonID in (";
                        SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                        SqlWhere += "  union all";
                        SqlWhere += "  select ts42.PersonID";
                        SqlWhere += "  from MS42_DepartmentGroup as ms42";
                        SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                        SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                        SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
                }
            }

            return ConsultManageDAO.GetConsultListForSale(Condition, BeginDate, EndDate, start, end, SqlWhere, OrderBy);
        }

        /// <summary>
        /// Thin pass-through; ConsultID reaches the DAO unchanged, as in GetFollowRecordList below.
        /// </summary>
        public DataSet GetConsultDetail(string ConsultID)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetConsultDetail(ConsultID);
        }

        public DataSet GetFollowRecordList(string ConsultID)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            return ConsultManageDAO.GetFollowRecordList(ConsultID);
        }

        /// <summary>
        /// Header figures for a date range; non-principals are limited on t.PersonID using the '销售'
        /// keyword, and the dates go to the DAO as given.
        /// </summary>
        public DataSet GetConsultHead(string BeginDate, string EndDate)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string sqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                sqlWhere += " and t.PersonID in (";
                sqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                sqlWhere += "  union all";
                sqlWhere += "  select ts42.PersonID";
                sqlWhere += "  from MS42_DepartmentGroup as ms42";
                sqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                sqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                sqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
            }

            return ConsultManageDAO.GetConsultHead(BeginDate, EndDate, sqlWhere);
        }

        /// <summary>
        /// Non-principals are limited on p.ContactPersonId with the '销售' keyword, then the 1-based
        /// page is turned into start/end bounds.
        /// </summary>
        public DataSet GetOrderForSale(string BeginDate, string EndDate, int PageIndex, int PageNum)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                SqlWhere += " and p.ContactPersonId in (";
                SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                SqlWhere += "  union all";
                SqlWhere += "  select ts42.PersonID";
                SqlWhere += "  from MS42_DepartmentGroup as ms42";
                SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
            }

            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            DataSet ds=ConsultManageDAO.GetOrderForSale(BeginDate, EndDate, start, end, SqlWhere);
            return ds;
        }

        /// <summary>
        /// Same shape as GetOrderForSale, but the group keyword is '市场'.
        /// </summary>
        public DataSet GetStatisticsForMarket(string BeginDate, string EndDate, int PageIndex, int PageNum)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                SqlWhere += " and p.ContactPersonId in (";
                SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                SqlWhere += "  union all";
                SqlWhere += "  select ts42.PersonID";
                SqlWhere += "  from MS42_DepartmentGroup as ms42";
                SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%市场%')";
            }

            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            return ConsultManageDAO.GetStatisticsForMarket(BeginDate, EndDate, start, end, SqlWhere);
        }

        /// <summary>
        /// Same shape as GetOrderForSale with the '销售' keyword, calling the sales statistics query.
        /// </summary>
        public DataSet GetStatisticsForSale(string BeginDate, string EndDate, int PageIndex, int PageNum)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                SqlWhere += " and p.ContactPersonId in (";
                SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                SqlWhere += "  union all";
                SqlWhere += "  select ts42.PersonID";
                SqlWhere += "  from MS42_DepartmentGroup as ms42";
                SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%销售%')";
            }

            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            return ConsultManageDAO.GetStatisticsForSale(BeginDate, EndDate, start, end, SqlWhere);
        }

        /// <summary>
        /// Type does two jobs: its escaped text is the organization-name keyword in the membership
        /// subquery, and "市场" picks GetAppiontList while any other value, null included, picks
        /// GetAppiontListForSale; with a null Type the keyword becomes '%%'.
        /// </summary>
        public DataSet GetAppiontList(string BeginDate, string EndDate, int PageIndex, int PageNum, string Condition, string Type)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);
            string SqlWhere = "";
            UserInfoDAO UserInfoDAO = new UserInfoDAO(CurrentUserInfo);
            bool hasPermission = UserInfoDAO.CheckIsPrincipal();
            if (!hasPermission)
            {
                SqlWhere += " and p.ContactPersonId in (";
                SqlWhere += "  select '" + CurrentUserInfo.PersonID + "' as PersonID";
                SqlWhere += "  union all";
                SqlWhere += "  select ts42.PersonID";
                SqlWhere += "  from MS42_DepartmentGroup as ms42";
                SqlWhere += "  left join TS42_01_GroupMember as ts42 on ms42.TID = ts42.GroupID and ts42.IsDelete = 0";
                SqlWhere += "  left join MS05_Organization as ms05 on ms42.GroupType = ms05.TID";
                SqlWhere += "  where ms42.ManagePersonID = '" + CurrentUserInfo.PersonID + "' and ms42.IsDelete = 0 and ms05.OrgName like '%" + EscapeSql(Type) + "%')";
            }

            int start = (PageIndex - 1) * PageNum;
            int end = (PageIndex) * PageNum;

            if (Type == "市场")
            {
                return ConsultManageDAO.GetAppiontList(BeginDate, EndDate, start, end, SqlWhere, Condition);
            }
            else
            {
                return ConsultManageDAO.GetAppiontListForSale(BeginDate, EndDate, start, end, SqlWhere, Condition);
                 
            }
        }


        /// <summary>
        /// Passes the phone number to the DAO unchanged.
        /// </summary>
        public DataSet GetPhoneNoForCheck(string PhoneNo)
        {
            ConsultManageDAO ConsultManageDAO = new ConsultManageDAO(CurrentUserInfo);


            return ConsultManageDAO.GetPhoneNoForCheck(PhoneNo);
        }

        /// <summary>
        /// The reminder methods below add no permission fragment here; Condition, start and end
        /// reach the DAO exactly as given.
        /// </summary>
        public DataSet GetRemindFollowing(string Condition, int start, int end)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetRemindFollowing(Condition, start, end);
        }

        public DataSet GetRemindDaily(string Condition, int start, int end)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetRemindDaily(Condition, start, end);
        }

        public DataSet GetRemindOrderAmount(string Condition, int start, int end)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetRemindOrderAmount(Condition, start, end);
        }

        public DataSet GetRemindBackFollow(string Condition, int start, int end)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetRemindBackFollow(Condition, start, end);
        }

        /// <summary>
        /// Returns whatever counts the DAO's GetRemindNum query produces, with no filtering here.
        /// </summary>
        public DataSet GetRemindNum()
        {
            return new ConsultManageDAO(CurrentUserInfo).GetRemindNum();
        }

        /// <summary>
        /// Dates are passed through unchanged, with no per-user restriction added in this layer.
        /// </summary>
        public DataSet GetSchoolAchieve(string BeginDate, string EndDate)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetSchoolAchieve(BeginDate, EndDate);
        }

        /// <summary>
        /// Condition and the row bounds go to the DAO as given.
        /// </summary>
        public DataSet GetAuditionClassList(string Condition, int start, int end)
        {
            return new ConsultManageDAO(CurrentUserInfo).GetAuditionClassList(Condition, start, end);
        }
    }
}
