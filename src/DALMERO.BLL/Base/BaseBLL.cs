using WS.Utility;

namespace DALMERO.BLL.Base
{
    /// <summary>
    /// 业务类基类: 保存当前用户信息, 各DAO以同一用户信息创建
    /// </summary>
    public abstract class BaseBLL
    {
        protected BaseBLL(WSUserInfo pUserInfo)
        {
            CurrentUserInfo = pUserInfo;
        }

        /// <summary>
        /// 当前用户信息
        /// </summary>
        public WSUserInfo CurrentUserInfo { get; set; }
    }
}
