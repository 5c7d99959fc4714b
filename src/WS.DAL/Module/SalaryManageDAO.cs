/*
 * Reads salary, bonus, staff, organization and group data for the current school. Each paged
 * method builds one from-and-where text and appends the caller's condition string, then sends it
 * twice in one batch. The first copy is ordered and limited by @start, @rows, with rows being end
 * minus start; the second is a count, so table 0 is the page and table 1 the total. Condition and
 * order strings are spliced in as text, so callers must pass fragments that start with 'and' and
 * use the aliases named in each parameter comment.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 工资、员工及分组查询
    /// </summary>
    public class SalaryManageDAO : BaseDAO
    {
        public SalaryManageDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 某月工资一页(表0, 含上月工资LastSalary)及总数(表1)
        /// </summary>
        /// <param name="SqlWhere">条件片段(o.OrgID、a.Realname)</param>
        /// <param name="OrderBy">排序(如 Salary desc)</param>
        public DataSet GetSalaryListByLabelDate(string LabelDate, int start, int end, string beginDate, string endDate, string lastMonth, string SqlWhere, string OrderBy)
        {
            // s is the chosen month's salary row and l the same person's row for lastMonth, so
            // LastSalary is null when that row is missing. If more than one live row matched
            // lastMonth for a person, that person would appear once per match. The organization
            // subquery has no school or deletion filter, so even a deleted organization still
            // supplies its name.
            string from = " from MS07_Salary s"
                + " join MS03_ContactPerson a on a.TID=s.PersonID"
                + " left join (select TID as OrgID, OrgName from MS05_Organization) o on o.OrgID=a.OrganizationID"
                + " left join MS07_Salary l on l.PersonID=s.PersonID and l.LabelDate=@lastMonth and l.ClientID=@SchoolID and l.IsDelete=0"
                + " where s.ClientID=@SchoolID and s.IsDelete=0 and s.LabelDate=@LabelDate " + SqlWhere;
            // OrderBy follows 'order by' directly, so it must be a full sort expression such as
            // 'Salary desc'. The count statement leaves it out.
            return ExecuteDataSet("select s.TID as SalaryID, a.TID as ContactPersonId, a.RealName, a.UserName, o.OrgID, o.OrgName,"
                + " s.Salary, s.Bonus, l.Salary as LastSalary" + from + " order by " + OrderBy
                + " limit @start, @rows; select count(1)" + from,
                new { LabelDate, lastMonth, start, rows = end - start });
        }

        /// <summary>
        /// 本校员工一页(表0)及总数(表1)
        /// </summary>
        /// <param name="SqlWhere">条件片段(a.OrganizationID)</param>
        public DataSet GetEmployeeList(int start, int end, string SqlWhere)
        {
            string from = " from MS03_ContactPerson a left join MS05_Organization o on o.TID=a.OrganizationID"
                + " where a.ClientID=@SchoolID and a.IsDelete=0 " + SqlWhere;
            return ExecuteDataSet("select a.TID as ContactPersonId, a.UserName, a.RealName, a.Telephone, a.AccountStatus, a.OrganizationID, o.OrgName"
                + from + " order by a.RealName limit @start, @rows; select count(1)" + from,
                new { start, rows = end - start });
        }

        /// <summary>
        /// 本校所有组织
        /// </summary>
        public DataSet GetOrganizationList()
        {
            // EmployeeManageDAO.GetOrgNodeList also returns this result, so a change to these
            // columns reaches that method too.
            return ExecuteDataSet("select TID as OrgID, OrgName, ParentID from MS05_Organization"
                + " where ClientID=@SchoolID and IsDelete=0 order by CreateDateTime");
        }

        /// <summary>
        /// 本校的下级组织(有上级的组织)
        /// </summary>
        public DataSet GetChildOrgList()
        {
            // Both a null and an empty ParentID fail this test, so top-level organizations are
            // left out either way.
            return ExecuteDataSet("select TID as OrgID, OrgName, ParentID from MS05_Organization"
                + " where ClientID=@SchoolID and IsDelete=0 and ParentID<>'' order by CreateDateTime");
        }

        /// <summary>
        /// 某月工资报表一页(表0)及总数(表1)
        /// </summary>
        /// <param name="SqlWhere">条件片段(t.OrganizationID)</param>
        /// <param name="OrderBy">金额的排序方向(如 desc)</param>
        public DataSet GetSalaryReportList(string LabelDate, int start, int end, string SqlWhere, string OrderBy)
        {
            // Passes a fixed column name, which GetReportList puts into both the select and the
            // order by.
            return GetReportList("Salary", LabelDate, start, end, SqlWhere, OrderBy);
        }

        /// <summary>
        /// 某月奖金报表一页(表0)及总数(表1)
        /// </summary>
        /// <param name="SqlWhere">条件片段(t.OrganizationID)</param>
        /// <param name="OrderBy">金额的排序方向(如 desc)</param>
        public DataSet GetBounsReportList(string LabelDate, int start, int end, string SqlWhere, string OrderBy)
        {
            return GetReportList("Bonus", LabelDate, start, end, SqlWhere, OrderBy);
        }

        private DataSet GetReportList(string column, string LabelDate, int start, int end, string SqlWhere, string OrderBy)
        {
            // column is placed into the SQL text, and the two public wrappers pass only Salary or
            // Bonus. The derived table t exposes the amount under that same name, so SqlWhere and
            // the sort can refer to it.
            string from = " from (select a.TID as ContactPersonId, a.RealName, a.OrganizationID, o.OrgName, s." + column
                + " from MS07_Salary s join MS03_ContactPerson a on a.TID=s.PersonID"
                + " left join MS05_Organization o on o.TID=a.OrganizationID"
                + " where s.ClientID=@SchoolID and s.IsDelete=0 and s.LabelDate=@LabelDate) t where 1=1 " + SqlWhere;
            // Here OrderBy is only a direction: with column Salary and OrderBy 'desc', the sort
            // becomes 'order by t.Salary desc'.
            return ExecuteDataSet("select t.*" + from + " order by t." + column + " " + OrderBy
                + " limit @start, @rows; select count(1)" + from,
                new { LabelDate, start, rows = end - start });
        }

        /// <summary>
        /// 本校分组列表(组长、所属组织、人数)
        /// </summary>
        public DataSet GetGroupListInfo()
        {
            // A correlated subquery counts live member rows per group, so a group with no members
            // shows 0 instead of dropping out. GroupType is joined to an organization ID, so the
            // group type name is that organization's name.
            return ExecuteDataSet("select g.TID as GroupID, g.GroupName, g.ManagePersonID, m.RealName as ManagePersonName,"
                + " g.GroupType, o.OrgName as GroupTypeName,"
                + " (select count(1) from TS42_01_GroupMember gm where gm.GroupID=g.TID and gm.IsDelete=0) as MemberNum"
                + " from MS42_DepartmentGroup g left join MS03_ContactPerson m on m.TID=g.ManagePersonID"
                + " left join MS05_Organization o on o.TID=g.GroupType"
                + " where g.ClientID=@SchoolID and g.IsDelete=0 order by g.CreateDateTime");
        }

        /// <summary>
        /// 分组详细: 分组(表0)及组员(表1)
        /// </summary>
        public DataSet GetGroupDetailInfo(string GroupID)
        {
            return ExecuteDataSet("select g.TID as GroupID, g.GroupName, m.RealName as ManagePersonName, o.OrgName as GroupTypeName"
                + " from MS42_DepartmentGroup g left join MS03_ContactPerson m on m.TID=g.ManagePersonID"
                + " left join MS05_Organization o on o.TID=g.GroupType where g.TID=@GroupID;"
                + " select p.TID as ContactPersonId, p.RealName, p.UserName, o.OrgName"
                + " from TS42_01_GroupMember gm join MS03_ContactPerson p on p.TID=gm.PersonID"
                + " left join MS05_Organization o on o.TID=p.OrganizationID"
                + " where gm.GroupID=@GroupID and gm.IsDelete=0 order by p.RealName",
                new { GroupID });
        }

        /// <summary>
        /// 修改分组用: 分组的各ID(表0)及组员(表1)
        /// </summary>
        public DataSet GetGroupDetailForUpdate(string GroupID)
        {
            // Unlike GetGroupDetailInfo, this keeps the raw ManagePersonID and GroupType IDs on
            // the group row and joins no organization for the members.
            return ExecuteDataSet("select g.TID as GroupID, g.GroupName, g.ManagePersonID, m.RealName as ManagePersonName, g.GroupType"
                + " from MS42_DepartmentGroup g left join MS03_ContactPerson m on m.TID=g.ManagePersonID where g.TID=@GroupID;"
                + " select gm.PersonID as ContactPersonId, p.RealName from TS42_01_GroupMember gm"
                + " join MS03_ContactPerson p on p.TID=gm.PersonID where gm.GroupID=@GroupID and gm.IsDelete=0 order by p.RealName",
                new { GroupID });
        }

        /// <summary>
        /// 组织(或其下级组织)中还未进任何分组的人员
        /// </summary>
        /// <param name="Condition">条件片段(p.ContactPersonId)</param>
        public DataSet GetPersonNotInGroup(string OrganizationID, string Condition)
        {
            // A person qualifies when they are in the given organization or in a direct child of
            // it; deeper descendants are not included. The not exists ignores membership in
            // deleted groups, so someone whose only group was deleted counts as ungrouped.
            // Condition follows it and must start with 'and'.
            return ExecuteDataSet("select p.ContactPersonId, p.RealName, p.UserName, p.OrgName"
                + " from (select a.TID as ContactPersonId, a.RealName, a.UserName, a.OrganizationID, s.OrgName, s.ParentID"
                + " from MS03_ContactPerson a left join MS05_Organization s on s.TID=a.OrganizationID"
                + " where a.ClientID=@SchoolID and a.IsDelete=0) p"
                + " where (p.OrganizationID=@OrganizationID or p.ParentID=@OrganizationID)"
                + " and not exists (select 1 from TS42_01_GroupMember gm join MS42_DepartmentGroup g on g.TID=gm.GroupID and g.IsDelete=0"
                + " where gm.PersonID=p.ContactPersonId and gm.IsDelete=0) " + Condition + " order by p.RealName",
                new { OrganizationID });
        }
    }
}
