using DALMERO.BLL.Base;
using WS.DAL.Module;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 登录业务类
    /// </summary>
    class LoginBLL
    {
    }
}
