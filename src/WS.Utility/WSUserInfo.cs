using DALMERO.Infrastructure.Utility.App;

namespace WS.Utility
{
    /// <summary>
    /// 当前用户信息: 人员及其所属学校(客户)
    /// </summary>
    public class WSUserInfo : BasicUserInfo
    {
        /// <summary>
        /// 当前学校ID(即各表的ClientID)
        /// </summary>
        public string SchoolID { get; set; }
    }
}
