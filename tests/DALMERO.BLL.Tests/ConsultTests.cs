/*
 * Each test instance seeds a fresh school with organizations, contact people, one sales group and
 * three enquiries. It then calls ConsultBLL as different people to check permissions, lookup
 * lists, enquiry lists, statistics and reminders. It also checks the Excel import through
 * ConsultETCL. IDs carry the school's first eight characters so repeated runs do not collide, and
 * Column strips that prefix again before comparing.
 */
using System;
using System.Data;
using System.Linq;
using DALMERO.BLL.ETCL;
using DALMERO.BLL.Module;
using DALMERO.Infrastructure.Utility.ETCL;
using WS.DAL.Module;
using WS.Utility;
using Xunit;

namespace DALMERO.BLL.Tests
{
    [Collection("db")]
    public class ConsultTests
    {
        // a school: principal P, market K, sales manager M of group G (S1 in it), sales S2 outside it;
        // enquiries c1 (by K, followed by S1), c2 (by K, followed by S2, exempt), c3 (by P, followed by M)
        private readonly string school = Guid.NewGuid().ToString();

        public ConsultTests()
        {
            // The sales group's GroupType is the sales organization's ID, its manager is M, and
            // its only member row is S1.
            Db.Exec("insert into MS05_Organization (TID, ClientID, OrgName, ParentID) values (@p1, @p0, '校长', 'root'), (@p2, @p0, '市场部', 'root'), (@p3, @p0, '销售部', 'root/sale');"
                + "insert into MS03_ContactPerson (TID, ClientID, RealName, UserName, OrganizationID) values"
                + " (@p4, @p0, '王校长', 'wang', @p1), (@p5, @p0, '孔市场', 'kong', @p2), (@p6, @p0, '马经理', 'ma', @p3), (@p7, @p0, '宋小一', 'song1', @p3), (@p8, @p0, '孙小二', 'sun2', @p3);"
                + "insert into MS42_DepartmentGroup (TID, ClientID, ManagePersonID, GroupType) values (@p9, @p0, @p6, @p3);"
                + "insert into TS42_01_GroupMember (TID, ClientID, GroupID, PersonID) values (uuid(), @p0, @p9, @p7);"
                + "insert into MS46_SaleConsult (TID, ClientID, StudentName, ParentTel, ChannelID, CreatePersonID, FollowPersonID, LastFollowType, CreateDateTime, NextFollowDate) values"
                + " (@p10, @p0, '张一', '13800000001', null, @p5, @p7, 2, '2026-03-02 10:00', '2026-03-01'),"
                + " (@p11, @p0, '张二', '13800000002', null, @p5, @p8, 1, '2026-03-03 10:00', null),"
                + " (@p12, @p0, '李三', '13800000003', null, @p4, @p6, 2, '2026-04-01 10:00', '2026-03-01')",
                school, Id("pr"), Id("mk"), Id("sa"), Id("P"), Id("K"), Id("M"), Id("S1"), Id("S2"), Id("G"), Id("c1"), Id("c2"), Id("c3"));
        }

        /// <summary>
        /// The prefix keeps IDs unique per instance while leaving the readable suffix for
        /// assertions.
        /// </summary>
        private string Id(string name) { return school.Substring(0, 8) + "-" + name; }

        private ConsultBLL As(string person) { return new ConsultBLL(new WSUserInfo { SchoolID = school, PersonID = Id(person) }); }

        /// <summary>
        /// Values are sorted after the prefix is stripped, so these assertions ignore query order.
        /// </summary>
        private string Column(DataSet ds, string column, int table = 0)
        {
            return string.Join(",", ds.Tables[table].Rows.Cast<DataRow>().Select(r => r[column].ToString().Replace(school.Substring(0, 8) + "-", "")).OrderBy(v => v));
        }

        [Fact]
        public void Principal_and_market_or_sales_group_people_may_use_the_consult_pages()
        {
            Assert.True(new UserInfoDAO(new WSUserInfo { SchoolID = school, PersonID = Id("P") }).CheckIsPrincipal());
            Assert.False(new UserInfoDAO(new WSUserInfo { SchoolID = school, PersonID = Id("M") }).CheckIsPrincipal());
            // P, M and S1 get 1. S2 and K get 0: S2 is in the sales organization but not in the
            // group.
            Assert.Equal(new[] { 1, 1, 1, 0, 0 }, new[] { "P", "M", "S1", "S2", "K" }.Select(p => As(p).GetLoginInfo()));
        }

        [Fact]
        public void Lookup_lists_serve_the_pages()
        {
            Db.Exec("insert into MS47_Channel (ClientID, ChannelName) values (@p0, '地推'); insert into MS20_Course (TID, ClientID, CourseName) values (uuid(), @p0, '英语')", school);
            // The dictionary rows have fixed TIDs and no ClientID, so insert ignore lets repeated
            // runs skip existing keys instead of failing.
            Db.Exec("insert ignore into MS00_Dictionary (TID, DictType, `Key`, `Value`) values ('ct1', 'ConsultType', 1, '来电'), ('il1', 'IntentionLevel', 3, '高'), ('ft1', 'FollowType', 1, '免回访'), ('lb1', 'Label', 1, '重点')");
            var bll = As("M");
            Assert.Equal("地推", Column(bll.GetChannelList(), "ChannelName"));
            Assert.Contains("1:来电", bll.GetConsultTypeList().Tables[0].Rows.Cast<DataRow>().Select(r => r["Key"] + ":" + r["Value"]));
            Assert.Contains("高", Column(bll.GetIntentionLevelList(), "Value"));
            Assert.Contains("免回访", Column(bll.GetFollowStatusList(), "Value"));
            Assert.Contains("重点", Column(bll.GetLabelList(), "Value"));
            Assert.Equal("英语", Column(bll.GetCourseList(), "CourseName"));
            // The manager sees himself and group member S1, and the second call's filters narrow
            // that to S1.
            Assert.Equal("M,S1", Column(bll.GetFollowManList("", ""), "ContactPersonId"));
            Assert.Equal("S1", Column(bll.GetFollowManList("sale", "song"), "ContactPersonId"));
            Assert.Equal("K,M,P,S1,S2", Column(As("P").GetFollowManList("", ""), "ContactPersonId"));
            // The principal's creator list holds the two people who created enquiries; the market
            // person sees only himself.
            Assert.Equal("K,P", Column(As("P").GetCreatePersonList(), "ContactPersonId"));
            Assert.Equal("K", Column(As("K").GetCreatePersonList(), "ContactPersonId"));
            // The phone check finds c2's existing number.
            Assert.Equal(1, bll.GetPhoneNoForCheck("13800000002").Tables[0].Rows.Count);
        }

        [Fact]
        public void Enquiry_lists_are_scoped_by_permission_with_detail_and_follow_records()
        {
            Func<string, string, string, string> sale = (person, search, followType) =>
                Column(As(person).GetConsultListForSale(search, "", "", 0, 10, "全部咨询", "", followType), "ConsultID");
            Assert.Equal("c1,c2,c3", sale("P", "", ""));
            // S1 sees only c1, which he follows. M sees c1 and his own c3 but not c2, whose
            // follower is outside the group.
            Assert.Equal("c1", sale("S1", "", ""));
            Assert.Equal("c1,c3", sale("M", "", ""));
            Db.Exec("update MS46_SaleConsult set LastFollowType=1 where TID=@p0", Id("c1"));
            // With c1's LastFollowType changed to 1, the "-1" filter leaves c1 for M.
            Assert.Equal("c1", sale("M", "", "-1"));
            Assert.Equal("c2", sale("P", "张二", ""));
            var market = As("K").GetConsultListForMarket("", "2026-03-03", "2026-03-31", 0, 10, "ms46.StudentName");
            // c1 was created on 2026-03-02, before the range, so only c2 remains, with a count of
            // 1.
            Assert.Equal("c2", Column(market, "ConsultID"));
            Assert.Equal(1L, market.Tables[1].Rows[0][0]);
            var page = As("P").GetConsultListForMarket("", "", "", 1, 2, "ms46.CreateDateTime");
            // Ordered by creation time, page (1, 2) holds c2, the second of three.
            Assert.Equal("c2", Column(page, "ConsultID"));
            Assert.Equal(3L, page.Tables[1].Rows[0][0]);

            var detail = As("P").GetConsultDetail(Id("c1")).Tables[0].Rows[0];
            Assert.Equal("张一|孔市场|宋小一", detail["StudentName"] + "|" + detail["CreatePersonName"] + "|" + detail["FollowPersonName"]);
            Db.Exec("insert into TS46_03_FollowTypeLog (TID, ClientID, ConsultID, FollowType, CreatePersonID, CreateDateTime) values (uuid(), @p0, @p1, 2, @p2, now())", school, Id("c1"), Id("S1"));
            // The follower name is resolved from the log row's CreatePersonID.
            Assert.Equal("宋小一", Column(As("P").GetFollowRecordList(Id("c1")), "FollowPersonName"));
        }

        [Fact]
        public void Statistics_and_reminders_count_the_period()
        {
            // Appointment a1 (March) and order o1 (March, 3000 ordered, 1000 paid) belong to c1.
            // a2 (now) and o2 (April) belong to c3.
            Db.Exec("insert into TS46_02_Appoint (TID, ClientID, ConsultID, AppointDate) values (@p1, @p0, @p2, '2026-03-10 15:00'), (@p4, @p0, @p3, now());"
                + "insert into MS48_ConsultOrder (TID, ClientID, ConsultID, OrderAmount, PaidAmount, OrderDate) values (@p5, @p0, @p2, 3000, 1000, '2026-03-20'), (@p6, @p0, @p3, 500, 500, '2026-04-02')",
                school, Id("a1"), Id("c1"), Id("c3"), Id("a2"), Id("o1"), Id("o2"));
            var head = As("P").GetConsultHead("2026-03-01", "2026-03-31").Tables[0].Rows[0];
            // March holds c1 and c2 (c3 is from April), one appointment and one order worth 3000.
            Assert.Equal("2|1|1|3000.00", string.Join("|", head.ItemArray));
            // S2 sees only c2, which has no appointment or order.
            Assert.Equal("1|0|0|0.00", string.Join("|", As("S2").GetConsultHead("2026-03-01", "2026-03-31").Tables[0].Rows[0].ItemArray));

            Assert.Equal("o1", Column(As("P").GetOrderForSale("2026-03-01", "2026-03-31", 1, 10), "OrderID"));
            // Over the whole year M sees o1 and o2, which come from enquiries followed by S1 and
            // by M.
            Assert.Equal("o1,o2", Column(As("M").GetOrderForSale("2026-01-01", "2026-12-31", 1, 10), "OrderID"));
            var market = As("P").GetStatisticsForMarket("2026-03-01", "2026-03-31", 1, 10).Tables[0].Rows[0];
            // The market person created c1 and c2 in March, which brought one appointment and one
            // order.
            Assert.Equal("孔市场|2|1|1", market["RealName"] + "|" + market["ConsultNum"] + "|" + market["AppointNum"] + "|" + market["OrderNum"]);
            Assert.Equal("M,S1", Column(As("M").GetStatisticsForSale("", "", 1, 10), "ContactPersonId"));
            Assert.Equal("S1", Column(As("S1").GetStatisticsForSale("", "", 1, 10), "ContactPersonId"));
            // The 3000 order is credited to S1, who follows c1.
            Assert.Equal("3000.00", As("P").GetStatisticsForSale("2026-03-01", "2026-03-31", 1, 10).Tables[0].Select("RealName='宋小一'")[0]["OrderAmount"].ToString());
            Assert.Equal("a1", Column(As("K").GetAppiontList("2026-03-01", "2026-03-31", 1, 10, "", "市场"), "AppointID"));
            Assert.Equal("a1,a2", Column(As("M").GetAppiontList("", "", 1, 10, "", "销售"), "AppointID"));
            Assert.Equal("a2", Column(As("P").GetAppiontList("", "", 1, 10, "李", "销售"), "AppointID"));

            var s1 = As("S1");
            Assert.Equal("", Column(s1.GetRemindFollowing("", 0, 10), "ConsultID"));
            Assert.Equal("c1", Column(s1.GetRemindBackFollow("", 0, 10), "ConsultID"));
            Assert.Equal("c1", Column(s1.GetRemindOrderAmount("", 0, 10), "ConsultID"));
            Assert.Equal("c3", Column(As("M").GetRemindDaily("", 0, 10), "ConsultID"));
            Assert.Equal("0|0|1|1", string.Join("|", s1.GetRemindNum().Tables[0].Rows[0].ItemArray));
            // For the school in March: two enquiries, one order, 3000 ordered and 1000 paid.
            Assert.Equal("2|1|3000.00|1000.00", string.Join("|", As("P").GetSchoolAchieve("2026-03-01", "2026-03-31").Tables[0].Rows[0].ItemArray));

            Db.Exec("insert into MS20_Class (TID, ClientID, ClassNo, ClassName) values (@p1, @p0, 1, '启蒙一班'), (@p2, @p0, 2, '提高班'), (uuid(), @p0, 3, '一班旧'), (uuid(), @p3, 1, '启蒙一班')",
                school, Id("k1"), Id("k2"), Guid.NewGuid().ToString());
            var classes = As("S1").GetAuditionClassList("一班", 0, 1);
            // Two of this school's classes contain the fragment, and the page of one row holds k1.
            // The same-named class of another school is excluded.
            Assert.Equal("k1", Column(classes, "ClassID"));
            Assert.Equal(2L, classes.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Student_search_pages_the_schools_students()
        {
            Db.Exec("insert into MS15_Student (TID, ClientID, StudentName, UserName) values (uuid(), @p0, '张一', 'zy'), (uuid(), @p0, '李四', 'zhang4'), (uuid(), @p0, '王五', 'ww')", school);
            var ds = As("P").GetStudentList("zh", 1, 1);
            // The search matches the user name "zhang4" as well as student names, and page (1, 1)
            // returns that one match.
            Assert.Equal("李四", Column(ds, "StudentName"));
            Assert.Equal(1L, ds.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Enquiry_import_resolves_names_and_loads_only_a_clean_sheet()
        {
            Db.Exec("insert into MS47_Channel (ClientID, ChannelName) values (@p0, '地推'); insert into MS20_Course (TID, ClientID, CourseName) values (@p1, @p0, '英语'), (@p2, @p0, '数学')", school, Id("en"), Id("ma"));
            Db.Exec("insert ignore into MS00_Dictionary (TID, DictType, `Key`, `Value`) values ('ct1', 'ConsultType', 1, '来电'), ('il1', 'IntentionLevel', 3, '高')");
            const string header = "学生姓名,学生性别,岁数/年龄,家长姓名,手机号,座机号,小区/学校,渠道来源,邀约人员,名单来源,咨询课程,意向度,沟通内容/备注,阶段";
            var user = new WSUserInfo { SchoolID = school, PersonID = Id("K") };
            CheckResult[] results;
            int count;

            // Course names within a cell use the full-width comma because ASCII commas separate
            // cells here.
            string bad = QuestionBankImportTests.Excel(true, QuestionBankImportTests.Sheet("咨询", header,
                "赵六,男,6,赵父,13800000002,,,地推,,来电,英语,高,,", "钱七,女,x,钱母,13900000009,,,电视,,,英语，数学，语文，美术,,,", "钱八,女,,钱母,13900000009,,,,,,,,,"));
            Assert.False(new ConsultETCL(user).Process(bad, out results, out count));
            // Row one reuses c2's phone. Row two has a non-numeric age, an unknown channel and
            // four courses. Row three repeats row two's phone within the sheet, so duplicates are
            // caught within the file as well as against the database.
            Assert.Equal(new[] { "[手机号]已经存在.", "[岁数/年龄]必须是数字(可带1位小数).", "系统中[渠道来源]无法找到值为[电视]的信息.", "[咨询课程]包含的信息必须小于等于3个。", "[手机号]已经存在." },
                results.Select(r => r.Message));
            // Any failing row blocks the whole sheet, so nothing is loaded.
            Assert.Equal(0, count);
            Assert.False(new ConsultETCL(user).Process(QuestionBankImportTests.Excel(true, QuestionBankImportTests.Sheet("咨询", header + ",阶段")), out results, out count));
            // A duplicated header column is rejected before any row is checked.
            Assert.Equal("工作表[咨询]的列[阶段]重复.", results.Single().Message);

            string good = QuestionBankImportTests.Excel(true, QuestionBankImportTests.Sheet("咨询", header,
                "赵六,男,6.5,赵父,13900000001,,阳光小区,地推,老周,来电,英语，数学,高,想学英语,初访"));
            Assert.True(new ConsultETCL(user).Process(good, out results, out count));
            Assert.Equal(1, count);
            var row = Db.Query("select * from MS46_SaleConsult where ClientID=@p0 and ParentTel='13900000001'", school).Rows[0];
            // An age of 6.5 becomes 78 months, so Birthday is today minus 78 months.
            Assert.Equal(DateTime.Now.AddMonths(-78).ToString("yyyy-MM-dd"), row["Birthday"]);
            // 男 maps to Sex 1, 来电 to ConsultType 1 and 高 to IntentionLevel 3. The two course names
            // resolve to their IDs. CustomSource is 新增, LastFollowType is 1 and the importing user
            // is the creator.
            Assert.Equal("赵六|1|阳光小区|老周|1|3|" + Id("en") + "," + Id("ma") + "|英语,数学|新增|1|" + Id("K"),
                string.Join("|", new[] { "StudentName", "Sex", "OldSchoolName", "InvitationPerson", "ConsultType", "IntentionLevel", "ListCourseID", "ListCourseName", "CustomSource", "LastFollowType", "CreatePersonID" }.Select(c => row[c])));
            // The import also writes one follow log with FollowType 1.
            Assert.Equal(1L, Db.Query("select count(1) from TS46_03_FollowTypeLog where ConsultID=@p0 and FollowType=1", row["TID"]).Rows[0][0]);
            // The channel name resolves to the school's channel ID.
            Assert.Equal(Db.Query("select ChannelID from MS47_Channel where ClientID=@p0", school).Rows[0][0], row["ChannelID"]);
        }
    }
}
