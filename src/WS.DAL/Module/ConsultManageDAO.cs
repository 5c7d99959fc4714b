/*
 * Read-only queries over consultations (MS46_SaleConsult) and their appointments, orders and
 * follow logs, each returned as a DataSet. The SQL is built from shared fragments: the Staff
 * subquery, ConsultColumns with ConsultFrom, Search and Period. Every query is limited to the
 * school through @SchoolID, which BaseDAO supplies. Paged lists go through GetPage, which returns
 * the page in table 0 and the total count in table 1. Caller strings such as SqlWhere and OrderBy
 * are appended to the SQL verbatim. Many public methods are thin variants that differ only in a
 * person column or a condition fragment.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 咨询(意向)及销售跟进查询
    /// </summary>
    public class ConsultManageDAO : BaseDAO
    {
        public ConsultManageDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 员工(a、p): ContactPersonId, ClientID, RealName, UserName, OrganizationID
        /// </summary>
        private const string Staff = "(select TID as ContactPersonId, ClientID, RealName, UserName, OrganizationID from MS03_ContactPerson where IsDelete=0)";

        /// <summary>
        /// 咨询列表的列及关联(ms46为咨询)
        /// </summary>
        private const string ConsultColumns = "select ms46.TID as ConsultID, ms46.OrderNo, ms46.StudentID, ms46.StudentName, ms46.Sex, ms46.Birthday,"
            + " ms46.ParentName, ms46.ParentTel, ms46.OldSchoolName, ms46.InvitationPerson, ms46.ChannelID, ch.ChannelName,"
            + " ms46.ConsultType, ct.`Value` as ConsultTypeName, ms46.IntentionLevel, il.`Value` as IntentionLevelName,"
            + " ms46.ListCourseID, ms46.ListCourseName, ms46.Content, ms46.Stage, ms46.LastFollowType, ft.`Value` as FollowTypeName,"
            + " ms46.CreatePersonID, c.RealName as CreatePersonName, ms46.FollowPersonID, f.RealName as FollowPersonName,"
            + " ms46.NextFollowDate, ms46.CreateDateTime";

        /// <summary>
        /// The fragment ends inside a where clause, so anything appended after it must begin with "
        /// and". Left joins keep consultations that lack a channel, dictionary entry or staff row,
        /// with those names coming out null.
        /// </summary>
        private const string ConsultFrom = " from MS46_SaleConsult ms46"
            + " left join MS47_Channel ch on ch.ChannelID=ms46.ChannelID"
            + " left join MS00_Dictionary ct on ct.DictType='ConsultType' and ct.`Key`=ms46.ConsultType"
            + " left join MS00_Dictionary il on il.DictType='IntentionLevel' and il.`Key`=ms46.IntentionLevel"
            + " left join MS00_Dictionary ft on ft.DictType='FollowType' and ft.`Key`=ms46.LastFollowType"
            + " left join " + Staff + " c on c.ContactPersonId=ms46.CreatePersonID"
            + " left join " + Staff + " f on f.ContactPersonId=ms46.FollowPersonID"
            + " where ms46.ClientID=@SchoolID and ms46.IsDelete=0";

        /// <summary>
        /// 按检索词(@Condition)匹配学生、家长姓名及电话
        /// </summary>
        private const string Search = " and (@Condition='' or ms46.StudentName like concat('%',@Condition,'%')"
            + " or ms46.ParentName like concat('%',@Condition,'%') or ms46.ParentTel like concat('%',@Condition,'%'))";

        /// <summary>
        /// 日期列在@BeginDate至@EndDate(yyyy-MM-dd, 含当天)之间, 为空时不限
        /// </summary>
        private static string Period(string pColumn)
        {
            // A blank bound disables that side of the filter. The end bound is compared as less
            // than the next day, so a datetime at any time on the end day still counts.
            return string.Format(" and (@BeginDate='' or {0}>=@BeginDate) and (@EndDate='' or {0}<date_add(@EndDate, interval 1 day))", pColumn);
        }

        /// <summary>
        /// 一页数据(表0)及总数(表1)
        /// </summary>
        private DataSet GetPage(string pColumns, string pFromWhere, string pOrderBy, int start, int end, object pParams)
        {
            // start is the offset and end is exclusive: start 20, end 30 gives "limit 20, 10", the
            // 21st to 30th rows. The count wraps the same from/where in a subquery, so grouped
            // queries count groups instead of rows. Both statements run in one command with the
            // same parameters.
            return ExecuteDataSet(pColumns + pFromWhere + " order by " + pOrderBy + " limit " + start + ", " + (end - start)
                + "; select count(1) from (select 1" + pFromWhere + ") t", pParams);
        }

        /// <summary>
        /// 当前用户是否管理或属于市场、销售分组
        /// </summary>
        public DataSet GetLoginInfo()
        {
            // An empty table means the user neither manages nor belongs to a market or sales
            // group. A managed group can appear once per matching member row.
            return ExecuteDataSet("select ms42.TID from MS42_DepartmentGroup ms42 join MS05_Organization ms05 on ms05.TID=ms42.GroupType"
                + " left join TS42_01_GroupMember ts42 on ts42.GroupID=ms42.TID and ts42.IsDelete=0"
                + " where ms42.ClientID=@SchoolID and ms42.IsDelete=0 and (ms05.OrgName like '%市场%' or ms05.OrgName like '%销售%')"
                + " and (ms42.ManagePersonID=@PersonID or ts42.PersonID=@PersonID)");
        }

        /// <summary>
        /// 当前用户管理的分组
        /// </summary>
        public DataSet CheckIsGroupManage()
        {
            return ExecuteDataSet("select TID from MS42_DepartmentGroup where ClientID=@SchoolID and ManagePersonID=@PersonID and IsDelete=0");
        }

        /// <summary>
        /// 咨询的录入人: 有权限时全部, 否则仅本人
        /// </summary>
        public DataSet GetCreatePersonList(bool hasPermission)
        {
            // When @hasPermission is true the person filter is switched off; distinct is needed
            // because the join gives one row per consultation.
            return ExecuteDataSet("select distinct p.ContactPersonId, p.RealName from MS46_SaleConsult ms46 join " + Staff + " p on p.ContactPersonId=ms46.CreatePersonID"
                + " where ms46.ClientID=@SchoolID and ms46.IsDelete=0 and (@hasPermission or p.ContactPersonId=@PersonID) order by p.RealName", new { hasPermission });
        }

        /// <summary>
        /// 渠道来源
        /// </summary>
        public DataSet GetChannelList()
        {
            return ExecuteDataSet("select ChannelID, ChannelName from MS47_Channel where ClientID=@SchoolID and IsDelete=0 order by ChannelID");
        }

        private DataSet GetDictionary(string pDictType)
        {
            // The dictionary is not filtered by ClientID, so these lists are the same for every
            // school; rows are ordered by sort, then key.
            return ExecuteDataSet("select `Key`, `Value` from MS00_Dictionary where DictType=@pDictType order by sort, `Key`", new { pDictType });
        }

        /// <summary>
        /// 名单来源
        /// </summary>
        public DataSet GetConsultTypeList()
        {
            return GetDictionary("ConsultType");
        }

        /// <summary>
        /// 意向度
        /// </summary>
        public DataSet GetIntentionLevelList()
        {
            return GetDictionary("IntentionLevel");
        }

        /// <summary>
        /// 跟进方式
        /// </summary>
        public DataSet GetFollowStatusList()
        {
            return GetDictionary("FollowType");
        }

        /// <summary>
        /// 标签
        /// </summary>
        public DataSet GetLabelList()
        {
            return GetDictionary("Label");
        }

        /// <summary>
        /// 课程
        /// </summary>
        public DataSet GetCourseList()
        {
            return ExecuteDataSet("select TID as CourseId, CourseName from MS20_Course where ClientID=@SchoolID and IsDelete=0 order by CourseName");
        }

        /// <summary>
        /// 跟进人(本校员工a及其组织s)
        /// </summary>
        public DataSet GetFollowManList(string sqlWhere, string sqlCondition)
        {
            // sqlWhere and sqlCondition are appended after the ClientID filter, so each must begin
            // with " and"; only non-deleted staff are listed.
            return ExecuteDataSet("select a.ContactPersonId, a.RealName, a.UserName, s.OrgName from " + Staff + " a"
                + " left join MS05_Organization s on s.TID=a.OrganizationID where a.ClientID=@SchoolID" + sqlWhere + sqlCondition + " order by a.RealName");
        }

        /// <summary>
        /// 家长电话已有的咨询
        /// </summary>
        public DataSet GetPhoneNoForCheck(string PhoneNo)
        {
            // An empty table means no active consultation in this school has that parent phone.
            return ExecuteDataSet("select TID from MS46_SaleConsult where ClientID=@SchoolID and IsDelete=0 and ParentTel=@PhoneNo", new { PhoneNo });
        }

        /// <summary>
        /// 市场咨询列表(按录入时间)
        /// </summary>
        public DataSet GetConsultListForMarket(string Condition, string BeginDate, string EndDate, int start, int end, string SqlWhere, string OrderBy)
        {
            // null search and date arguments become "", which turns those filters off instead of
            // comparing with NULL. A blank OrderBy falls back to newest first.
            return GetPage(ConsultColumns, ConsultFrom + Search + Period("ms46.CreateDateTime") + SqlWhere,
                string.IsNullOrEmpty(OrderBy) ? "ms46.CreateDateTime desc" : OrderBy, start, end,
                new { Condition = Condition ?? "", BeginDate = BeginDate ?? "", EndDate = EndDate ?? "" });
        }

        /// <summary>
        /// 销售跟进咨询列表(按录入时间)
        /// </summary>
        public DataSet GetConsultListForSale(string Condition, string BeginDate, string EndDate, int start, int end, string SqlWhere, string OrderBy)
        {
            // This runs the same query as the market list; any sales-only restriction has to come
            // through SqlWhere.
            return GetConsultListForMarket(Condition, BeginDate, EndDate, start, end, SqlWhere, OrderBy);
        }

        /// <summary>
        /// 咨询详细
        /// </summary>
        public DataSet GetConsultDetail(string ConsultID)
        {
            // It uses the same columns and joins as the lists, without paging, so table 0 has at
            // most one row for this school.
            return ExecuteDataSet(ConsultColumns + ConsultFrom + " and ms46.TID=@ConsultID", new { ConsultID });
        }

        /// <summary>
        /// 咨询的跟进记录
        /// </summary>
        public DataSet GetFollowRecordList(string ConsultID)
        {
            return ExecuteDataSet("select t.TID, t.FollowType, ft.`Value` as FollowTypeName, p.RealName as FollowPersonName, t.CreateDateTime"
                + " from TS46_03_FollowTypeLog t left join MS00_Dictionary ft on ft.DictType='FollowType' and ft.`Key`=t.FollowType"
                + " left join " + Staff + " p on p.ContactPersonId=t.CreatePersonID"
                + " where t.ClientID=@SchoolID and t.ConsultID=@ConsultID and t.IsDelete=0 order by t.CreateDateTime desc", new { ConsultID });
        }

        /// <summary>
        /// 期间的咨询、预约、签单数及签单金额(t.PersonID为跟进人)
        /// </summary>
        public DataSet GetConsultHead(string BeginDate, string EndDate, string sqlWhere)
        {
            // Consultations, appointments and orders are unioned as Kind 1, 2 and 3, each with its
            // own date in DT, so the period applies to each event's own date. sum(t.Kind=1) counts
            // because a comparison yields 1 or 0. Example: two consultations, one appointment and
            // one order of 500 in range give 2, 1, 1, 500. sqlWhere can filter on t.PersonID, the
            // follower.
            return ExecuteDataSet("select ifnull(sum(t.Kind=1),0) as ConsultNum, ifnull(sum(t.Kind=2),0) as AppointNum,"
                + " ifnull(sum(t.Kind=3),0) as OrderNum, ifnull(sum(t.Amount),0) as OrderAmount from ("
                + " select 1 as Kind, ms46.FollowPersonID as PersonID, ms46.CreateDateTime as DT, 0 as Amount from MS46_SaleConsult ms46 where ms46.ClientID=@SchoolID and ms46.IsDelete=0"
                + " union all select 2, ms46.FollowPersonID, a.AppointDate, 0 from TS46_02_Appoint a join MS46_SaleConsult ms46 on ms46.TID=a.ConsultID and ms46.IsDelete=0 where a.ClientID=@SchoolID and a.IsDelete=0"
                + " union all select 3, ms46.FollowPersonID, o.OrderDate, o.OrderAmount from MS48_ConsultOrder o join MS46_SaleConsult ms46 on ms46.TID=o.ConsultID and ms46.IsDelete=0 where o.ClientID=@SchoolID and o.IsDelete=0"
                + ") t where 1=1" + Period("t.DT") + sqlWhere, new { BeginDate, EndDate });
        }

        /// <summary>
        /// Only orders whose consultation is not deleted are included, and p is the consultation's
        /// follower.
        /// </summary>
        private const string OrderFrom = " from MS48_ConsultOrder o join MS46_SaleConsult ms46 on ms46.TID=o.ConsultID and ms46.IsDelete=0"
            + " left join " + Staff + " p on p.ContactPersonId=ms46.FollowPersonID where o.ClientID=@SchoolID and o.IsDelete=0";

        /// <summary>
        /// 期间的签单(p为跟进的销售)
        /// </summary>
        public DataSet GetOrderForSale(string BeginDate, string EndDate, int start, int end, string SqlWhere)
        {
            return GetPage("select o.TID as OrderID, ms46.TID as ConsultID, ms46.StudentName, ms46.ParentName, ms46.ParentTel, o.OrderAmount, o.PaidAmount, o.OrderDate,"
                + " p.ContactPersonId, p.RealName", OrderFrom + Period("o.OrderDate") + SqlWhere, "o.OrderDate desc", start, end, new { BeginDate, EndDate });
        }

        /// <summary>
        /// 按人员(p)统计期间录入的咨询及其中已预约、已签单的数量
        /// </summary>
        private DataSet GetStatistics(string pPersonColumn, string BeginDate, string EndDate, int start, int end, string SqlWhere)
        {
            // Consultations created in the period are grouped by the given person column.
            // AppointNum and OrderNum count consultations that have at least one appointment or
            // order on any date; for example, 3 consultations of which 2 have appointments give 3
            // and 2. OrderAmount instead adds up that person's orders dated in the period, across
            // all of their consultations.
            return GetPage("select p.ContactPersonId, p.RealName, count(1) as ConsultNum,"
                + " sum(exists(select 1 from TS46_02_Appoint a where a.ConsultID=ms46.TID and a.IsDelete=0)) as AppointNum,"
                + " sum(exists(select 1 from MS48_ConsultOrder o where o.ConsultID=ms46.TID and o.IsDelete=0)) as OrderNum,"
                + " ifnull((select sum(o.OrderAmount) from MS48_ConsultOrder o join MS46_SaleConsult c on c.TID=o.ConsultID"
                + " where c." + pPersonColumn + "=p.ContactPersonId and c.ClientID=@SchoolID and c.IsDelete=0 and o.IsDelete=0" + Period("o.OrderDate") + "),0) as OrderAmount",
                " from MS46_SaleConsult ms46 join " + Staff + " p on p.ContactPersonId=ms46." + pPersonColumn
                + " where ms46.ClientID=@SchoolID and ms46.IsDelete=0" + Period("ms46.CreateDateTime") + SqlWhere + " group by p.ContactPersonId, p.RealName",
                "ConsultNum desc", start, end, new { BeginDate, EndDate });
        }

        /// <summary>
        /// 市场人员(录入人)统计
        /// </summary>
        public DataSet GetStatisticsForMarket(string BeginDate, string EndDate, int start, int end, string SqlWhere)
        {
            // The person column is the consultation's creator.
            return GetStatistics("CreatePersonID", BeginDate, EndDate, start, end, SqlWhere);
        }

        /// <summary>
        /// 销售人员(跟进人)统计
        /// </summary>
        public DataSet GetStatisticsForSale(string BeginDate, string EndDate, int start, int end, string SqlWhere)
        {
            // The person column is the consultation's follower.
            return GetStatistics("FollowPersonID", BeginDate, EndDate, start, end, SqlWhere);
        }

        private DataSet GetAppoint(string pPersonColumn, string BeginDate, string EndDate, int start, int end, string SqlWhere, string Condition)
        {
            // Appointments are filtered by appointment date, and Search applies to the student and
            // parent fields of the consultation. The list is earliest first; the left join keeps
            // appointments whose person has no staff row.
            return GetPage("select a.TID as AppointID, a.AppointDate, a.IsArrive, ms46.TID as ConsultID, ms46.StudentName, ms46.ParentName, ms46.ParentTel,"
                + " p.ContactPersonId, p.RealName", " from TS46_02_Appoint a join MS46_SaleConsult ms46 on ms46.TID=a.ConsultID and ms46.IsDelete=0"
                + " left join " + Staff + " p on p.ContactPersonId=ms46." + pPersonColumn + " where a.ClientID=@SchoolID and a.IsDelete=0"
                + Period("a.AppointDate") + Search + SqlWhere, "a.AppointDate", start, end,
                new { BeginDate, EndDate, Condition = Condition ?? "" });
        }

        /// <summary>
        /// 市场的预约列表(p为录入人)
        /// </summary>
        public DataSet GetAppiontList(string BeginDate, string EndDate, int start, int end, string SqlWhere, string Condition)
        {
            return GetAppoint("CreatePersonID", BeginDate, EndDate, start, end, SqlWhere, Condition);
        }

        /// <summary>
        /// 销售的预约列表(p为跟进人)
        /// </summary>
        public DataSet GetAppiontListForSale(string BeginDate, string EndDate, int start, int end, string SqlWhere, string Condition)
        {
            return GetAppoint("FollowPersonID", BeginDate, EndDate, start, end, SqlWhere, Condition);
        }

        /// <summary>
        /// 提醒的条件: 跟进人为当前用户的咨询
        /// </summary>
        private const string Following = " and ms46.FollowPersonID=@PersonID and ms46.NextFollowDate<date_add(curdate(), interval 1 day)"
            + " and {0} exists(select 1 from MS48_ConsultOrder o where o.ConsultID=ms46.TID and o.IsDelete=0)";
        /// <summary>
        /// Consultations the current user follows that have an appointment whose date is the
        /// server's current date.
        /// </summary>
        private const string Daily = " and ms46.FollowPersonID=@PersonID and exists(select 1 from TS46_02_Appoint a where a.ConsultID=ms46.TID and a.IsDelete=0 and date(a.AppointDate)=curdate())";
        /// <summary>
        /// Consultations the current user follows that have at least one order whose paid amount is
        /// below its order amount.
        /// </summary>
        private const string OrderAmount = " and ms46.FollowPersonID=@PersonID and exists(select 1 from MS48_ConsultOrder o where o.ConsultID=ms46.TID and o.IsDelete=0 and o.PaidAmount<o.OrderAmount)";

        private DataSet GetRemind(string pWhere, string Condition, int start, int end)
        {
            // The reminder lists have no date period and are ordered by next follow date, then
            // creation time.
            return GetPage(ConsultColumns, ConsultFrom + Search + pWhere, "ms46.NextFollowDate, ms46.CreateDateTime", start, end, new { Condition = Condition ?? "" });
        }

        /// <summary>
        /// 跟进提醒: 未签单且到了下次跟进日期的咨询
        /// </summary>
        public DataSet GetRemindFollowing(string Condition, int start, int end)
        {
            // "not" fills the placeholder in Following, keeping consultations with no order whose
            // next follow date is today or earlier.
            return GetRemind(string.Format(Following, "not"), Condition, start, end);
        }

        /// <summary>
        /// 今日提醒: 今天有预约的咨询
        /// </summary>
        public DataSet GetRemindDaily(string Condition, int start, int end)
        {
            return GetRemind(Daily, Condition, start, end);
        }

        /// <summary>
        /// 欠费提醒: 签单未付清的咨询
        /// </summary>
        public DataSet GetRemindOrderAmount(string Condition, int start, int end)
        {
            return GetRemind(OrderAmount, Condition, start, end);
        }

        /// <summary>
        /// 回访提醒: 已签单且到了下次跟进日期的咨询
        /// </summary>
        public DataSet GetRemindBackFollow(string Condition, int start, int end)
        {
            // An empty placeholder keeps only consultations that already have an order.
            return GetRemind(string.Format(Following, ""), Condition, start, end);
        }

        /// <summary>
        /// 各提醒的数量
        /// </summary>
        public DataSet GetRemindNum()
        {
            // Each count opens with a parenthesis that the appended ") as" closes. The result is
            // one row with the four reminder counts, using the same conditions as the lists but
            // without Search.
            string count = "(select count(1) from MS46_SaleConsult ms46 where ms46.ClientID=@SchoolID and ms46.IsDelete=0";
            return ExecuteDataSet("select " + count + string.Format(Following, "not") + ") as FollowingNum, " + count + Daily + ") as DailyNum, "
                + count + OrderAmount + ") as OrderAmountNum, " + count + string.Format(Following, "") + ") as BackFollowNum");
        }

        /// <summary>
        /// 学校业绩: 期间的咨询数、签单数及签单金额
        /// </summary>
        public DataSet GetSchoolAchieve(string BeginDate, string EndDate)
        {
            // ConsultNum counts consultations by creation date, separately from the order totals,
            // which use order dates. With no orders, OrderNum is 0 and the sums fall back to 0.
            return ExecuteDataSet("select (select count(1) from MS46_SaleConsult ms46 where ms46.ClientID=@SchoolID and ms46.IsDelete=0" + Period("ms46.CreateDateTime") + ") as ConsultNum,"
                + " count(o.TID) as OrderNum, ifnull(sum(o.OrderAmount),0) as OrderAmount, ifnull(sum(o.PaidAmount),0) as PaidAmount"
                + " from MS48_ConsultOrder o where o.ClientID=@SchoolID and o.IsDelete=0" + Period("o.OrderDate"), new { BeginDate, EndDate });
        }

        /// <summary>
        /// 可试听的班级(按班级名检索)
        /// </summary>
        public DataSet GetAuditionClassList(string Condition, int start, int end)
        {
            // A null Condition becomes "", and like '%%' then matches every class; rows are
            // ordered by class number.
            return GetPage("select c.TID as ClassID, c.ClassNo, c.ClassName", " from MS20_Class c where c.ClientID=@SchoolID and c.IsDelete=0"
                + " and c.ClassName like concat('%',@Condition,'%')", "c.ClassNo", start, end, new { Condition = Condition ?? "" });
        }
    }
}
