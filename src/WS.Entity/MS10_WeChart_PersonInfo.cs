/*
 * Property bag for one MS10_WeChart_Person row; TID is a Guid? that stays null until set, while
 * the other ids are plain strings.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 微信账户 (表 MS10_WeChart_Person)
    /// </summary>
    public class MS10_WeChart_PersonInfo
    {
        public Guid? TID { get; set; }
        public string UserName { get; set; }
        public string OpenID { get; set; }
        public string SchoolID { get; set; }
        public string AccType { get; set; }
        public string MicCode { get; set; }
        public string OrgPersonID { get; set; }
        public string OrgPersonName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Holds the column that WxManageDAO selects under the alias HeadImgUrl.
        /// </summary>
        public string WeImgUrl { get; set; }
        public string WeName { get; set; }
        public string PhoneNo { get; set; }
        public string Remark { get; set; }
    }
}
