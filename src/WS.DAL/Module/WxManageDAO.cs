/*
 * Supports WeChat sign-in. It looks up accounts in MS10_WeChart_Person by user name or by OpenID,
 * and finds staff and students by login name together with their school's MicCode. It also writes
 * OpenIDs back. The two write methods take the caller's IDbTransaction, so a binding step can
 * update the WeChat account and the student row together and commit or roll back both as one.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 微信登录查询
    /// </summary>
    public class WxManageDAO : BaseDAO
    {
        public WxManageDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 按用户名取微信账户
        /// </summary>
        public DataSet GetPersonInWx(string username)
        {
            // Only undeleted accounts are returned; WeImgUrl comes back under the alias
            // HeadImgUrl, and the stored Password column is included in the row.
            return ExecuteDataSet("select TID, UserName, Password, OpenID, WeName, WeImgUrl as HeadImgUrl, AccType, SchoolID, PhoneNo"
                + " from MS10_WeChart_Person where UserName=@username and IsDelete=0", new { username });
        }

        /// <summary>
        /// 按登录名取教师(员工)及其学校编码
        /// </summary>
        public DataSet GetPersonInTeacher(string username)
        {
            // Inner join on an undeleted client: staff whose school is deleted or absent return no
            // row.
            return ExecuteDataSet("select c.ClientID as ClientId, s.MicCode, c.TID as ContactPersonId, c.RealName, c.Password, c.Pic_Url, c.Telephone, c.UserName as Username"
                + " from MS03_ContactPerson c join MS01_Client s on s.TID=c.ClientID and s.IsDelete=0"
                + " where c.UserName=@username and c.IsDelete=0", new { username });
        }

        /// <summary>
        /// 按登录名取学生及其学校编码
        /// </summary>
        public DataSet GetPersonInStudent(string username)
        {
            // Applies the same school rule as GetPersonInTeacher, to MS15_Student.
            return ExecuteDataSet("select t.ClientID as ClientId, s.MicCode, t.TID as StudentID, t.StudentName, t.Password, t.Photo_Url, t.UserName as Username"
                + " from MS15_Student t join MS01_Client s on s.TID=t.ClientID and s.IsDelete=0"
                + " where t.UserName=@username and t.IsDelete=0", new { username });
        }

        /// <summary>
        /// 保存微信账户的OpenID
        /// </summary>
        public void SyncOpenID(string TID, string openid, IDbTransaction transaction)
        {
            // Runs inside the given transaction and matches by TID alone, whatever IsDelete holds.
            ExecuteNonQuery("update MS10_WeChart_Person set OpenID=@openid where TID=@TID", new { TID, openid }, transaction);
        }

        /// <summary>
        /// 按OpenID取绑定的微信账户
        /// </summary>
        public DataSet GetPersonInWxByOpenId(string openid)
        {
            // Unlike GetPersonByOpenID, returns Remark, MicCode, OrgPersonID, AccType and
            // SchoolID.
            return ExecuteDataSet("select Remark, OpenID, UserName, OrgPersonID, WeName, WeImgUrl as HeadImgUrl, MicCode, AccType, SchoolID"
                + " from MS10_WeChart_Person where OpenID=@openid and IsDelete=0", new { openid });
        }

        /// <summary>
        /// 同步学生(MS15)的OpenID, 无学生记录时新增
        /// </summary>
        public void SyncMs15(string openid, string personID, IDbTransaction transaction)
        {
            // MySQL upsert. When the insert hits an existing primary or unique key, only OpenID is
            // overwritten. Otherwise a minimal student row is created, with personID as its TID
            // and the current school as ClientID. @SchoolID and @PersonID are not in the argument
            // object, so they depend on BaseDAO binding them.
            ExecuteNonQuery("insert into MS15_Student (TID, ClientID, OpenID, CreatePersonID, CreateDateTime, IsDelete)"
                + " values (@StudentID, @SchoolID, @openid, @PersonID, now(), 0) on duplicate key update OpenID=@openid",
                new { openid, StudentID = personID }, transaction);
        }

        /// <summary>
        /// 按OpenID取微信账户(PersonID为账户TID)
        /// </summary>
        public DataSet GetPersonByOpenID(string openid)
        {
            // The account's TID is returned under the name PersonID.
            return ExecuteDataSet("select TID as PersonID, OpenID, WeName, WeImgUrl from MS10_WeChart_Person where OpenID=@openid and IsDelete=0",
                new { openid });
        }
    }
}
