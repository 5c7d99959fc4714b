/*
 * Reads the menu tree and organization menus. Menu queries are not limited by school. Top-level
 * menus have a null or empty ParentCode, and a child links to its parent's MenuCode rather than
 * its TID.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 菜单查询
    /// </summary>
    public class MenuDAO : BaseDAO
    {
        /// <summary>
        /// Has no where clause, so each caller starts its filter with ' where'.
        /// </summary>
        private const string Columns = "select TID as MenuID, MenuCode, MenuName, ParentCode, MenuLevel, MenuUrl, Sort from MS06_Menu";

        public MenuDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 一级菜单
        /// </summary>
        public DataTable GetMenuParent()
        {
            return ExecuteDataTable(Columns + " where IsDelete=0 and ifnull(ParentCode,'')='' order by Sort");
        }

        /// <summary>
        /// 某菜单的子菜单
        /// </summary>
        public DataTable GetMenuChildren(string ParentCode)
        {
            return ExecuteDataTable(Columns + " where IsDelete=0 and ParentCode=@ParentCode order by Sort", new { ParentCode });
        }

        /// <summary>
        /// 菜单树(id、pId、name)
        /// </summary>
        public DataTable GetMenuForTree()
        {
            // Tree nodes are keyed by MenuCode with ParentCode as pId, so the tree follows codes;
            // MenuID carries the TID alongside.
            return ExecuteDataTable("select MenuCode as id, ParentCode as pId, MenuName as name, TID as MenuID from MS06_Menu"
                + " where IsDelete=0 order by Sort");
        }

        /// <summary>
        /// 菜单详细
        /// </summary>
        public DataSet GetMenuDetail(string MenuID)
        {
            // No IsDelete filter is applied, so a deleted menu is still returned by its ID.
            return ExecuteDataSet(Columns + " where TID=@MenuID", new { MenuID });
        }

        /// <summary>
        /// 可作上级的菜单(一级菜单)
        /// </summary>
        public DataSet GetMenuParentNode()
        {
            return ExecuteDataSet("select MenuCode, MenuName from MS06_Menu where IsDelete=0 and ifnull(ParentCode,'')='' order by Sort");
        }

        /// <summary>
        /// 组织及其所属公司(学校)的详细
        /// </summary>
        public DataSet GetOrgDetail(string OrgID)
        {
            // The left join keeps the organization even when its client row is missing, with null
            // client fields.
            return ExecuteDataSet("select o.TID as OrgID, o.OrgName, o.ParentID, c.TID as ClientID, c.ClientName, c.MicCode"
                + " from MS05_Organization o left join MS01_Client c on c.TID=o.ClientID where o.TID=@OrgID",
                new { OrgID });
        }

        /// <summary>
        /// 组织的菜单
        /// </summary>
        public DataSet GetOrgMenu(string OrgID)
        {
            // The menu's IsDelete test sits in the join condition, so deleted menus drop out even
            // when the org-menu link is still live.
            return ExecuteDataSet("select m.TID as MenuID, m.MenuCode, m.MenuName, m.ParentCode, m.MenuLevel, m.MenuUrl"
                + " from TS05_01_OrgMenu ts05 join MS06_Menu m on m.TID=ts05.MenuID and m.IsDelete=0"
                + " where ts05.OrgID=@OrgID and ts05.IsDelete=0 order by m.Sort",
                new { OrgID });
        }
    }
}
