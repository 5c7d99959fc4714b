/*
 * Declares one thin DAO per table entity. Each subclass only fixes the type argument of
 * BaseTableDAO and passes the user info to the base constructor, so all reading and writing comes
 * from the base class.
 */
using WS.DAL.Base;
using WS.Entity;
using WS.Utility;

namespace WS.DAL
{
    /// <summary>
    /// 微信账户
    /// </summary>
    public class MS10_WeChart_PersonDAO : BaseTableDAO<MS10_WeChart_PersonInfo>
    {
        /// <summary>
        /// Handles the same MS10_WeChart_Person table that WxManageDAO queries with its own SQL.
        /// </summary>
        public MS10_WeChart_PersonDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 咨询(意向)
    /// </summary>
    public class MS46_SaleConsultDAO : BaseTableDAO<MS46_SaleConsultInfo>
    {
        public MS46_SaleConsultDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 咨询跟进方式记录
    /// </summary>
    public class TS46_03_FollowTypeLogDAO : BaseTableDAO<TS46_03_FollowTypeLogInfo>
    {
        public TS46_03_FollowTypeLogDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 人员开通的资源(产品)
    /// </summary>
    public class MS62_Person_ResourcesDAO : BaseTableDAO<MS62_Person_ResourcesInfo>
    {
        /// <summary>
        /// Rows of this table are joined from MS63 orders, on ReleID, in
        /// SchoolDAO.GetClientFinanceDetail.
        /// </summary>
        public MS62_Person_ResourcesDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 学校按月订单
    /// </summary>
    public class MS63_SchoolOrder_InMonthsDAO : BaseTableDAO<MS63_SchoolOrder_InMonthsInfo>
    {
        /// <summary>
        /// Rows of this table feed GetClientFinanceList and GetClientFinanceDetail in SchoolDAO,
        /// which treat IsPay=1 as paid.
        /// </summary>
        public MS63_SchoolOrder_InMonthsDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 题库
    /// </summary>
    public class MS71_QuestionsBankDAO : BaseTableDAO<MS71_QuestionsBankInfo>
    {
        public MS71_QuestionsBankDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 试卷题目
    /// </summary>
    public class TS72_01_ExamDetailDAO : BaseTableDAO<TS72_01_ExamDetailInfo>
    {
        /// <summary>
        /// TS72_01 through TS72_04 each get their own DAO; the three child entities below it each
        /// carry a DetailID string.
        /// </summary>
        public TS72_01_ExamDetailDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 试卷题目选项
    /// </summary>
    public class TS72_02_ExamDetail_OptionsDAO : BaseTableDAO<TS72_02_ExamDetail_OptionsInfo>
    {
        public TS72_02_ExamDetail_OptionsDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 试卷题目连线图片
    /// </summary>
    public class TS72_03_ExamDetail_LineImgsDAO : BaseTableDAO<TS72_03_ExamDetail_LineImgsInfo>
    {
        public TS72_03_ExamDetail_LineImgsDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }

    /// <summary>
    /// 试卷题目语音
    /// </summary>
    public class TS72_04_ExamDetail_WordAudioDAO : BaseTableDAO<TS72_04_ExamDetail_WordAudioInfo>
    {
        public TS72_04_ExamDetail_WordAudioDAO(WSUserInfo pUserInfo) : base(pUserInfo) { }
    }
}
