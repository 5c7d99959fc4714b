/*
 * Reads data about client schools across the whole platform, not only the signed-in school: school
 * lists, service logs, stages, order totals and pick lists. Each method builds one SQL text and
 * passes it, with an anonymous parameter object, to ExecuteDataSet from BaseDAO, so no state is
 * kept between calls. The paged methods share one pattern. A single from/where string is reused
 * for a page statement and a count statement in the same batch, so table 0 holds the page and
 * table 1 holds the filtered total. The start and end arguments become the MySQL limit offset and
 * row count.
 */
using System.Data;
using WS.DAL.Base;
using WS.Utility;

namespace WS.DAL.Module
{
    /// <summary>
    /// 平台对各客户学校的查询(不限于当前学校)
    /// </summary>
    public class SchoolDAO : BaseDAO
    {
        public SchoolDAO(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 学校列表一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">搜索词(学校名称、MicCode)</param>
        /// <param name="OrderBy">排序(如 ClientName desc), 空则按创建时间倒序</param>
        public DataSet GetSchoolList(int start, int end, string Condition, string OrderBy)
        {
            // Shared by the page and count statements, so the total always uses the same joins and
            // filters as the page. The left joins keep a school whose type or manager row is
            // absent; those names come back null.
            string from = " from MS01_Client c left join MS02_ClientType t on t.TID=c.ClientType"
                + " left join MS03_ContactPerson m on m.TID=c.ManagePersonID"
                + " where c.IsDelete=0 and (c.ClientName like @Word or c.MicCode like @Word)";
            // Paging example: start 20 and end 30 give limit 20, 10, which is rows 21 to 30 of the
            // ordered list. A null or empty Condition makes Word '%%', which matches every
            // non-null name or MicCode.
            return ExecuteDataSet("select c.TID as ClientID, c.ClientName, c.MicCode, c.ClientType, t.TypeName as ClientTypeName,"
                + " c.IsLeague, c.ManagePersonID, m.RealName as ManagePersonName, c.CreateDateTime" + from
                + " order by " + (string.IsNullOrEmpty(OrderBy) ? "c.CreateDateTime desc" : OrderBy)
                + " limit @start, @rows; select count(1)" + from,
                new { Word = "%" + Condition + "%", start, rows = end - start });
        }

        /// <summary>
        /// 学校的服务日志一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">搜索词(标题、内容)</param>
        public DataSet GetServerLog(string ClientID, string Condition, int start, int end)
        {
            // Restricted to one ClientID and to undeleted logs. The search word is tried on both
            // Title and Content.
            string from = " from TS01_01_ServerLog l left join MS03_ContactPerson p on p.TID=l.CreatePersonID"
                + " where l.ClientID=@ClientID and l.IsDelete=0 and (l.Title like @Word or l.Content like @Word)";
            // Newest logs come first. Paging works as in GetSchoolList, with rows = end - start.
            return ExecuteDataSet("select l.TID as LogID, l.Title, l.Content, l.CreateDateTime, p.RealName as ServerPersonName" + from
                + " order by l.CreateDateTime desc limit @start, @rows; select count(1)" + from,
                new { ClientID, Word = "%" + Condition + "%", start, rows = end - start });
        }

        /// <summary>
        /// 服务日志详细
        /// </summary>
        public DataSet GetServerLogDetail(string LogID)
        {
            // Looks up the log by its TID with no IsDelete test. The left joins still return the
            // log, with null ClientName or ServerPersonName, when those rows are absent.
            return ExecuteDataSet("select l.TID as LogID, l.ClientID, c.ClientName, l.Title, l.Content, l.CreateDateTime, p.RealName as ServerPersonName"
                + " from TS01_01_ServerLog l left join MS01_Client c on c.TID=l.ClientID"
                + " left join MS03_ContactPerson p on p.TID=l.CreatePersonID where l.TID=@LogID",
                new { LogID });
        }

        /// <summary>
        /// 学校经历的各阶段(按日期)
        /// </summary>
        public DataSet GetSchoolStageInfo(string ClientID)
        {
            // Only undeleted stages of the given client, oldest StageDate first.
            return ExecuteDataSet("select TID as StageID, StageName, StageDate, Remark from TS01_02_ClientStage"
                + " where ClientID=@ClientID and IsDelete=0 order by StageDate",
                new { ClientID });
        }

        /// <summary>
        /// 当前登录人员及其组织
        /// </summary>
        public DataSet GetSysLoginPersonOrg()
        {
            // @PersonID is not among this call's arguments, so it has to be bound by the BaseDAO
            // execute helper. The left join yields null OrgID and OrgName for a person with no
            // organization.
            return ExecuteDataSet("select a.TID as ContactPersonId, a.RealName, o.TID as OrgID, o.OrgName"
                + " from MS03_ContactPerson a left join MS05_Organization o on o.TID=a.OrganizationID where a.TID=@PersonID");
        }

        /// <summary>
        /// 加盟学校
        /// </summary>
        public DataSet GetLeagueSchoolList()
        {
            // Not tied to @SchoolID. Returns undeleted clients flagged IsLeague=1 across the
            // platform, ordered by name.
            return ExecuteDataSet("select TID as ClientID, ClientName, MicCode from MS01_Client"
                + " where IsLeague=1 and IsDelete=0 order by ClientName");
        }

        /// <summary>
        /// 可作学校负责人的平台人员(当前学校在职人员)
        /// </summary>
        public DataSet GetManagePersonList()
        {
            // Only undeleted staff with AccountStatus=1 who belong to the school bound to
            // @SchoolID.
            return ExecuteDataSet("select TID as ContactPersonId, RealName, UserName from MS03_ContactPerson"
                + " where ClientID=@SchoolID and IsDelete=0 and AccountStatus=1 order by RealName");
        }

        /// <summary>
        /// 学校类型
        /// </summary>
        public DataSet GetClientType()
        {
            // No IsDelete filter is applied; rows follow the Sort column.
            return ExecuteDataSet("select TID as ClientTypeID, TypeName from MS02_ClientType order by Sort");
        }

        /// <summary>
        /// 各学校一段时间内已付订单的笔数及金额一页(表0)及学校总数(表1)
        /// </summary>
        /// <param name="Condition">搜索词(学校名称、MicCode)</param>
        /// <param name="OrderBy">排序(如 OrderAmount asc), 空则按金额倒序</param>
        /// <param name="BeginDate">开始日期yyyy-MM-dd, 空则不限</param>
        /// <param name="EndDate">结束日期yyyy-MM-dd(含), 空则不限</param>
        public DataSet GetClientFinanceList(int start, int end, string Condition, string OrderBy, string BeginDate, string EndDate)
        {
            // Counts schools alone, without the order join. Table 0 groups by c.TID, so this
            // equals the number of schools that the paged list can show.
            string clients = " from MS01_Client c where c.IsDelete=0 and (c.ClientName like @Word or c.MicCode like @Word)";
            // The paid, undeleted and date conditions sit in the left join's on clause rather than
            // in where. This keeps a school with no matching orders in the list, with
            // count(f.TID)=0, and ifnull turns its null sum into 0. A null or empty BeginDate or
            // EndDate drops that bound. EndDate is inclusive because PayDate is compared with
            // EndDate plus one day, so a payment late in the evening of EndDate still counts.
            return ExecuteDataSet("select c.TID as ClientID, c.ClientName, c.MicCode, count(f.TID) as OrderNum,"
                + " ifnull(sum(f.OrderAmount),0) as OrderAmount"
                + " from MS01_Client c left join MS63_SchoolOrder_InMonths f on f.ClientID=c.TID and f.IsDelete=0 and f.IsPay=1"
                + " and (ifnull(@BeginDate,'')='' or f.PayDate>=@BeginDate)"
                + " and (ifnull(@EndDate,'')='' or f.PayDate<date_add(@EndDate, interval 1 day))"
                + " where c.IsDelete=0 and (c.ClientName like @Word or c.MicCode like @Word)"
                + " group by c.TID, c.ClientName, c.MicCode order by " + (string.IsNullOrEmpty(OrderBy) ? "OrderAmount desc" : OrderBy)
                + " limit @start, @rows; select count(1)" + clients,
                new { Word = "%" + Condition + "%", BeginDate, EndDate, start, rows = end - start });
        }

        /// <summary>
        /// 学校的订单一页(表0)及总数(表1)
        /// </summary>
        /// <param name="Condition">搜索词(订单号)</param>
        /// <param name="OrderBy">排序(如 OrderAmount desc), 空则按付款时间倒序</param>
        public DataSet GetClientFinanceDetail(string ClientID, string Condition, int start, int end, string OrderBy)
        {
            // Covers every undeleted order of the client, paid or not, matched on OrderNo only.
            // The left join to MS62_Person_Resources on ReleID keeps orders with no resource row;
            // they get null PersonID, ProductID and PType.
            string from = " from MS63_SchoolOrder_InMonths f left join MS62_Person_Resources r on r.TID=f.ReleID"
                + " where f.ClientID=@ClientID and f.IsDelete=0 and f.OrderNo like @Word";
            // With the default PayDate desc, MySQL places unpaid orders with a null PayDate after
            // all paid ones.
            return ExecuteDataSet("select f.TID as OrderID, f.OrderNo, f.OrderAmount, f.IsPay, f.PayDate, r.PersonID, r.ProductID, r.PType" + from
                + " order by " + (string.IsNullOrEmpty(OrderBy) ? "f.PayDate desc" : OrderBy)
                + " limit @start, @rows; select count(1)" + from,
                new { ClientID, Word = "%" + Condition + "%", start, rows = end - start });
        }
    }
}
