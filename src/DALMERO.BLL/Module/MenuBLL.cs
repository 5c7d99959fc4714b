/*
 * Serves menu and organization queries through MenuDAO, with each call building a new DAO from
 * CurrentUserInfo. GetMenu picks between two DAO queries by its type flag; every other method
 * returns the DAO result unchanged.
 */
using System.Data;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 菜单业务类
    /// </summary>
    public class MenuBLL : BaseBLL
    {
        /// <summary>
        /// 菜单业务类构造函数
        /// </summary>
        public MenuBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        #region Oracle


        #endregion

        #region MySql

        /// <summary>
        /// 获取菜单列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetMenu(int type, string ParentCode)
        {

            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            // A type of 0 fetches top-level menus and ignores ParentCode; any other value, 1 or -1
            // alike, fetches the children of ParentCode.
            if (type == 0)
            {
                return MenuDAO.GetMenuParent();
            }
            else
            {
                return MenuDAO.GetMenuChildren(ParentCode);
            }

        }
        /// <summary>
        /// 获取菜单列表(树形)
        /// </summary>
        /// <returns></returns>
        public DataTable GetMenuForTree()
        {
            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            // The result is returned as one flat DataTable; nothing here builds a hierarchy from
            // it.
            return MenuDAO.GetMenuForTree();

        }

        /// <summary>
        /// 获取菜单详细信息
        /// </summary>
        /// <param name="MenuID">菜单ID</param>
        /// <returns></returns>

        public DataSet GetMenuDetail(string MenuID)
        {
            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            // The DataSet comes back whole, with no table picked out here.
            return MenuDAO.GetMenuDetail(MenuID);
        }

        /// <summary>
        /// 获取菜单父节点
        /// </summary>
        /// <returns></returns>

        public DataSet GetMenuParentNode()
        {
            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            return MenuDAO.GetMenuParentNode();
        }

        /// <summary>
        /// 获取公司详细
        /// </summary>
        /// <param name="OrgID">当前机构ID</param>
        /// <returns></returns>
        public DataSet GetOrgDetail(string OrgID)
        {
            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            // OrgID is forwarded as given, with no check at this layer.
            return MenuDAO.GetOrgDetail(OrgID);

        }

        /// <summary>
        /// 获取当前机构菜单
        /// </summary>
        /// <param name="OrgID">当前机构ID</param>
        /// <returns></returns>
        public DataSet GetOrgMenu(string OrgID)
        {
            MenuDAO MenuDAO = new MenuDAO(CurrentUserInfo);
            // The organization's menus follow the same pattern and come back as the full DataSet.
            return MenuDAO.GetOrgMenu(OrgID);

        }





        #endregion

    }
}
