/*
 * Property bag for one MS62_Person_Resources row, whose TID SchoolDAO joins to an order's ReleID.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 人员开通的资源(产品) (表 MS62_Person_Resources)
    /// </summary>
    public class MS62_Person_ResourcesInfo
    {
        public Guid? TID { get; set; }
        public string PersonID { get; set; }
        public string ProductID { get; set; }
        public string PType { get; set; }
        /// <summary>
        /// An int? flag that is null when unset.
        /// </summary>
        public int? IsRenew { get; set; }
        public DateTime? ThisPayDate { get; set; }
        public DateTime? NextPayDate { get; set; }
    }
}
