/*
 * Property bag for one MS46_SaleConsult row; its nullable value types let an unset field stay null
 * instead of becoming 0.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 咨询(意向) (表 MS46_SaleConsult)
    /// </summary>
    public class MS46_SaleConsultInfo
    {
        public Guid? TID { get; set; }
        public string OrderNo { get; set; }
        public string CustomSource { get; set; }
        public string StudentID { get; set; }
        public string StudentName { get; set; }
        public int? Sex { get; set; }
        public string ParentName { get; set; }
        public string ParentTel { get; set; }
        public string OldSchoolName { get; set; }
        public string InvitationPerson { get; set; }
        /// <summary>
        /// Birthday is a string, not a DateTime, so no date parsing happens here.
        /// </summary>
        public string Birthday { get; set; }
        public int? ChannelID { get; set; }
        public int? ConsultType { get; set; }
        public int? IntentionLevel { get; set; }
        public string ListCourseID { get; set; }
        public string ListCourseName { get; set; }
        public string Content { get; set; }
        public string Stage { get; set; }
        /// <summary>
        /// Has the same int? type as FollowType in TS46_03_FollowTypeLogInfo.
        /// </summary>
        public int? LastFollowType { get; set; }
    }
}
