/*
 * Records a product purchase for a person. It creates or updates the person's resource row, then
 * writes a paid order linked to that row, both on the caller's transaction.
 * UpdateOrderForPersonInSchool only sets IsRenew on an existing resource row.
 */
using System;
using System.Data;
using System.IO;
using DALMERO.BLL.Base;
using WS.DAL;
using WS.Entity;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    public class SchoolOrderBLL : BaseBLL
    {
        public SchoolOrderBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }
        public void CreateOrderForPersonInSchool(string ActivteID, string NextPayDate, string ProductID, string PersonID, string PType, decimal Price, int ProductDuration, IDbTransaction pTran)
        {
            var personDao = new MS62_Person_ResourcesDAO(this.CurrentUserInfo);
            MS62_Person_ResourcesInfo entity = new MS62_Person_ResourcesInfo();
            entity.PersonID = PersonID;
            entity.ProductID = ProductID;
            entity.PType = PType;
            entity.IsRenew = 1;
            entity.ThisPayDate = DateTime.Now;
            entity.NextPayDate = Convert.ToDateTime(NextPayDate);
            // An empty ActivteID creates a new resource row; otherwise the row with that TID is
            // updated. Guid.Parse throws FormatException on a malformed id.
            if (string.IsNullOrEmpty(ActivteID))
            {
                entity.TID = Guid.NewGuid();
                personDao.Create(entity, pTran);
            }
            else
            {
                entity.TID = Guid.Parse(ActivteID);
                personDao.UpdateNotNull(entity, pTran);
            }
            //生成订单
            var orderDao = new MS63_SchoolOrder_InMonthsDAO(this.CurrentUserInfo);
            MS63_SchoolOrder_InMonthsInfo orderEntity = new MS63_SchoolOrder_InMonthsInfo();
            orderEntity.TID = Guid.NewGuid();
            // The 17-character timestamp loses its first two year digits, leaving a 15-character
            // order number. Orders made in the same millisecond get the same number.
            var OrderNo = DateTime.Now.ToString("yyyyMMddhhmmssfff");
            OrderNo = OrderNo.Substring(2, OrderNo.Length - 2);
            orderEntity.OrderNo = OrderNo;
            // ReleID links the order to the resource row through its TID, whether that row is new
            // or existing.
            orderEntity.ReleID = entity.TID.ToString(); //PersonResourceID
            orderEntity.OrderAmount = Price;
            orderEntity.IsPay = 1;
            orderEntity.PayDate = DateTime.Now;

            orderDao.Create(orderEntity, pTran);
        }
        public void UpdateOrderForPersonInSchool(string ActivteID, IDbTransaction pTran)
        {
            var personDao = new MS62_Person_ResourcesDAO(this.CurrentUserInfo);
            // Only IsRenew and the key are set on this entity.
            MS62_Person_ResourcesInfo entity = new MS62_Person_ResourcesInfo();
            entity.IsRenew = 1;
            entity.TID = Guid.Parse(ActivteID);
            personDao.UpdateNotNull(entity, pTran);

        }
    }
}
