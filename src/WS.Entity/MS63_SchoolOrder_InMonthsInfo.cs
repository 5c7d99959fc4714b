/*
 * Property bag for one MS63_SchoolOrder_InMonths row.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 学校按月订单 (表 MS63_SchoolOrder_InMonths)
    /// </summary>
    public class MS63_SchoolOrder_InMonthsInfo
    {
        public Guid? TID { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// Matched to the MS62_Person_Resources TID in SchoolDAO.GetClientFinanceDetail.
        /// </summary>
        public string ReleID { get; set; }
        public decimal? OrderAmount { get; set; }
        /// <summary>
        /// SchoolDAO counts an order as paid only when IsPay is 1.
        /// </summary>
        public int? IsPay { get; set; }
        public DateTime? PayDate { get; set; }
    }
}
