/*
 * Property bag for one TS46_03_FollowTypeLog row.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 咨询跟进方式记录 (表 TS46_03_FollowTypeLog)
    /// </summary>
    public class TS46_03_FollowTypeLogInfo
    {
        public Guid? TID { get; set; }
        /// <summary>
        /// ConsultID is a string, while TID is a Guid?.
        /// </summary>
        public string ConsultID { get; set; }
        public int? FollowType { get; set; }
    }
}
