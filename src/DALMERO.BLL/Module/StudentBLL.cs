/*
 * Passes a student query string and a start/end pair through to the student data-access object for
 * the current user, and returns its DataSet unchanged.
 */
using System.Data;
using System.Security.Cryptography;
using WS.DAL.Base;
using WS.DAL.Module;
using WS.Utility;
using WS.Entity;
using DALMERO.BLL.Base;
namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 学生信息
    /// </summary>
    public class StudentBLL : BaseBLL
    {
        public StudentBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
		{          
		}

        /// <summary>
        /// Any filtering or paging meaning of Condition, start and end is decided by the DAO, not
        /// here.
        /// </summary>
        public DataSet GetStudentForWindows(string Condition, int start, int end)
        {
            StudentInfoDAO objDal = new StudentInfoDAO(this.CurrentUserInfo);
            return objDal.GetStudentForWindows(Condition,start,end);
        }
    }
}
