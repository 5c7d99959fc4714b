/*
 * Answers whether the signed-in person counts as a principal of the current school, using one
 * query through BaseDAO.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 当前用户信息查询
    /// </summary>
    public class UserInfoDAO : BaseDAO
    {
        public UserInfoDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 当前用户是否本校校长(所属组织为校长)
        /// </summary>
        public bool CheckIsPrincipal()
        {
            // Inner join: a person with no organization row never qualifies. Any organization name
            // containing 校长 counts.
            DataTable dt = ExecuteDataTable("select a.TID from MS03_ContactPerson a join MS05_Organization o on o.TID=a.OrganizationID"
                + " where a.TID=@PersonID and a.ClientID=@SchoolID and a.IsDelete=0 and o.OrgName like '%校长%'");
            // True when at least one row matched.
            return dt.Rows.Count > 0;
        }
    }
}
