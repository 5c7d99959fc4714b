/*
 * Reads organizations, menus and staff for rights management, with tree data aliased as id, pId
 * and name. GetOrgNodeList delegates to SalaryManageDAO with the same user. Several methods splice
 * a caller-built condition string into the SQL, so that text must begin with 'and' and use the
 * aliases named in its parameter comment.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 权限管理查询: 组织、菜单及组织中的人员
    /// </summary>
    public class EmployeeManageDAO : BaseDAO
    {
        public EmployeeManageDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 本校组织树(id、pId、name)
        /// </summary>
        public DataSet GetOrgTree()
        {
            return ExecuteDataSet("select TID as id, ParentID as pId, OrgName as name from MS05_Organization"
                + " where ClientID=@SchoolID and IsDelete=0 order by CreateDateTime");
        }

        /// <summary>
        /// 本校组织节点
        /// </summary>
        public DataSet GetOrgNodeList()
        {
            return new SalaryManageDAO(CurrentUserInfo).GetOrganizationList();
        }

        /// <summary>
        /// 菜单节点
        /// </summary>
        public DataSet GetMenuNodeList()
        {
            // Menus are not filtered by school, so every school gets the same list.
            return ExecuteDataSet("select TID as MenuID, MenuCode, MenuName, ParentCode, MenuLevel from MS06_Menu"
                + " where IsDelete=0 order by Sort");
        }

        /// <summary>
        /// 所选组织的菜单
        /// </summary>
        /// <param name="sqlWhere">条件片段(ts05.OrgID in (...))</param>
        public DataSet GetMenuByOrg(string sqlWhere)
        {
            // sqlWhere lands between 'ts05.IsDelete=0 ' and the order by, so it must start with
            // 'and' or be empty.
            return ExecuteDataSet("select ts05.OrgID, ts05.MenuID, m.MenuCode, m.MenuName, m.ParentCode"
                + " from TS05_01_OrgMenu ts05 join MS06_Menu m on m.TID=ts05.MenuID and m.IsDelete=0"
                + " where ts05.ClientID=@SchoolID and ts05.IsDelete=0 " + sqlWhere + " order by m.Sort");
        }

        /// <summary>
        /// 组织中的人员一页(表0)及总数(表1); ParentOrgID为人员所在组织的上级
        /// </summary>
        /// <param name="SqlWhere">条件片段(t.ParentOrgID、t.AccountStatus、t.Username、t.RealName)</param>
        public DataSet GetPersonInOrgList(int start, int end, string SqlWhere)
        {
            // The inner select exposes the organization's ParentID as ParentOrgID so SqlWhere can
            // filter on t.ParentOrgID. The same from text is reused for the count, so the page and
            // the total share one filter.
            string from = " from (select a.TID as ContactPersonId, a.UserName, a.RealName, a.Telephone, a.AccountStatus,"
                + " a.OrganizationID, s.OrgName, s.ParentID as ParentOrgID"
                + " from MS03_ContactPerson a left join MS05_Organization s on s.TID=a.OrganizationID"
                + " where a.ClientID=@SchoolID and a.IsDelete=0) t where 1=1 " + SqlWhere;
            return ExecuteDataSet("select t.*" + from + " order by t.RealName limit @start, @rows; select count(1)" + from,
                new { start, rows = end - start });
        }

        /// <summary>
        /// 当前用户所在组织某一级的菜单
        /// </summary>
        public DataSet GetOrgMenu(int Level)
        {
            // The organization is looked up from @PersonID, which is not in this call's parameter
            // object. A person with no organization makes the subquery null, so no rows match.
            return ExecuteDataSet("select m.TID as MenuID, m.MenuCode, m.MenuName, m.ParentCode, m.MenuUrl"
                + " from TS05_01_OrgMenu ts05 join MS06_Menu m on m.TID=ts05.MenuID and m.IsDelete=0"
                + " where ts05.IsDelete=0 and m.MenuLevel=@Level"
                + " and ts05.OrgID=(select OrganizationID from MS03_ContactPerson where TID=@PersonID) order by m.Sort",
                new { Level });
        }
    }
}
