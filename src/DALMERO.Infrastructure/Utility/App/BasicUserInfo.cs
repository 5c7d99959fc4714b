namespace DALMERO.Infrastructure.Utility.App
{
    /// <summary>
    /// 基础用户信息(由WebApp在登录后传入)
    /// </summary>
    public class BasicUserInfo
    {
        /// <summary>
        /// 当前登录人员ID
        /// </summary>
        public string PersonID { get; set; }
    }
}
