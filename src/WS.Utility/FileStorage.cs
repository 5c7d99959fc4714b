/*
 * Turns a stored file name into a physical path under the folder set in the appSettings key
 * FileStoragePath.
 */
using System.Configuration;
using System.IO;

namespace WS.Utility
{
    /// <summary>
    /// 文件存储: 上传文件保存在配置文件appSettings的FileStoragePath所指的文件夹下
    /// </summary>
    public static class FileStorage
    {
        /// <summary>
        /// 取得已存文件的物理路径
        /// </summary>
        /// <param name="pUserInfo">当前用户信息</param>
        /// <param name="pFileName">文件的存储名</param>
        public static string GetFilePath(WSUserInfo pUserInfo, string pFileName)
        {
            // A missing setting becomes empty, and Path.Combine then returns pFileName unchanged.
            string folder = ConfigurationManager.AppSettings["FileStoragePath"] ?? "";
            return Path.Combine(folder, pFileName);
        }
    }
}
