/*
 * Integration tests that run the employee, menu and school BLL classes against the MySQL database
 * rebuilt by the shared "db" fixture. Each test seeds a fresh school through School, whose ids all
 * start with a per-call prefix. It then adds its own menu, group, client or order rows and checks
 * the DataSets the BLLs return, column by column. Rows of a second school are seeded alongside, so
 * an expected value that leaves them out shows the per-school filtering. Tables without a
 * ClientID, such as MS06_Menu, are shared by every test, so checks on them filter on the prefix.
 */
using System.Data;
using System.Linq;
using DALMERO.BLL.Module;
using WS.Utility;
using Xunit;

namespace DALMERO.BLL.Tests
{
    /// <summary>
    /// Joining the "db" collection makes Db's constructor run once before these tests, and xUnit
    /// does not run the tests of one collection in parallel with each other.
    /// </summary>
    [Collection("db")]
    public class EmployeeMenuSchoolTests
    {
        /// <summary>The column's values of the rows (that pass the filter), comma-joined.</summary>
        private static string Col(DataTable dt, string column, string filter = "")
        {
            // An empty filter selects every row, and a DBNull value turns into an empty string
            // when joined, which the tree test's leading comma relies on.
            return string.Join(",", dt.Select(filter).Select(r => r[column]));
        }

        /// <summary>
        /// A school with 销售部 (D) and its positions 顾问 (P1) and 主管 (P2); 张三 and 张小明 in P1, 李四 (disabled) in P2,
        /// their salaries of 2027-03 and 张三's of 2027-02; a staff member and a salary of another school.
        /// The ids are the school's prefix (k) and a name.
        /// </summary>
        private static WSUserInfo School(out string k)
        {
            // The second user only lends its SchoolID, which marks the outside staff member x1 and
            // the outside salary s5.
            var user = Db.NewUser();
            var other = Db.NewUser();
            // The first 13 characters of a GUID string (8 hex digits, a hyphen and 4 more) change
            // from call to call, so ids built on this prefix don't clash between tests that share
            // one database.
            k = user.SchoolID.Substring(0, 13);
            // D is the root with a null ParentID; P1 and P2 hang under it and are created one day
            // apart in that order, which the expected list orders follow.
            Db.Exec("insert into MS05_Organization (TID, ClientID, OrgName, ParentID, CreateDateTime) values "
                + "(@p1, @p0, '销售部', null, '2027-01-01'), (@p2, @p0, '顾问', @p1, '2027-01-02'), (@p3, @p0, '主管', @p1, '2027-01-03')",
                user.SchoolID, k + "D", k + "P1", k + "P2");
            // x1 is filed under this school's P1 but carries the other school's ClientID, and a3
            // has AccountStatus 0, so lists that leave them out show filtering by school or by
            // status.
            Db.Exec("insert into MS03_ContactPerson (TID, ClientID, UserName, RealName, OrganizationID, AccountStatus) values "
                + "(@p1, @p0, 'zs', '张三', @p4, 1), (@p2, @p0, 'zxm', '张小明', @p4, 1), (@p3, @p0, 'ls', '李四', @p5, 0), (@p6, @p7, 'zw', '张外', @p4, 1)",
                user.SchoolID, k + "a1", k + "a2", k + "a3", k + "P1", k + "P2", k + "x1", other.SchoolID);
            // March rows: a1 5000 + 800, a2 6000 + 300, a3 7000 + 500; a1 also has 4500 in
            // February, and s5 is the other school's 9000 for x1.
            Db.Exec("insert into MS07_Salary (TID, ClientID, PersonID, LabelDate, Salary, Bonus) values "
                + "(@p1, @p0, @p2, '2027-03', 5000, 800), (@p3, @p0, @p4, '2027-03', 6000, 300), (@p5, @p0, @p6, '2027-03', 7000, 500), "
                + "(@p7, @p0, @p2, '2027-02', 4500, 0), (@p8, @p9, @p10, '2027-03', 9000, 0)",
                user.SchoolID, k + "s1", k + "a1", k + "s2", k + "a2", k + "s3", k + "a3", k + "s4", k + "s5", other.SchoolID, k + "x1");
            return user;
        }

        [Fact]
        public void Salary_list_of_a_month_is_filtered_by_organisation_and_name_paged_by_salary_with_last_months()
        {
            string k;
            // The BLL gets School's user, and every result below is limited to that user's school.
            var bll = new EmployeeManageBLL(School(out k));

            // Two of this school's P1 staff match 张; x1 would match too but belongs to the other
            // school. Only one of the two rows comes back, while Tables[1] carries the count taken
            // before paging.
            var ds = bll.GetSalaryListByLabelDate("2027-03", 2, 1, k + "P1", null, "张");

            var row = ds.Tables[0].Rows.Cast<DataRow>().Single();
            // a1's March salary of 5000 comes with a LastSalary of 4500 taken from its February
            // row, both printed with two decimals.
            Assert.Equal("张三|顾问|5000.00|4500.00", string.Join("|", new[] { "RealName", "OrgName", "Salary", "LastSalary" }.Select(c => row[c])));
            // Counts come back as long, hence 2L.
            Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Employees_organisations_and_the_salary_and_bonus_reports()
        {
            string k;
            var bll = new EmployeeManageBLL(School(out k));

            // Only a1 and a2 appear; x1, also filed under P1, belongs to the other school.
            var ds = bll.GetEmployeeList(1, 10, k + "P1", null);
            Assert.Equal("张三,张小明", Col(ds.Tables[0], "RealName"));
            Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
            // All three organisations come back in creation order. GetChildOrgList leaves out D,
            // the only one without a parent.
            Assert.Equal("销售部,顾问,主管", Col(bll.GetOrganizationList().Tables[0], "OrgName"));
            Assert.Equal("顾问,主管", Col(bll.GetChildOrgList().Tables[0], "OrgName"));

            ds = bll.GetSalaryReportList("2027-03", 1, 10, k + "P1", null);
            // The salary report expects a2 (6000) before a1 (5000).
            Assert.Equal("张小明,张三", Col(ds.Tables[0], "RealName"));
            // The sort direction is passed as a raw string with a leading space. Of this school's
            // three March bonuses (300, 500, 800), two rows come back, the lower two. The count of
            // 3 includes disabled a3 and excludes the other school's s5.
            ds = bll.GetBounsReportList("2027-03", 1, 2, null, " asc");
            Assert.Equal("300.00,500.00", Col(ds.Tables[0], "Bonus"));
            Assert.Equal(3L, ds.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Sales_group_list_detail_and_the_people_not_yet_in_a_group()
        {
            string k;
            var user = School(out k);
            // Group G is managed by a3 and typed by org D; its only member is a1.
            Db.Exec("insert into MS42_DepartmentGroup (TID, ClientID, GroupName, ManagePersonID, GroupType) values (@p1, @p0, '销售一组', @p2, @p3)",
                user.SchoolID, k + "G", k + "a3", k + "D");
            Db.Exec("insert into TS42_01_GroupMember (TID, ClientID, GroupID, PersonID) values (@p1, @p0, @p2, @p3)",
                user.SchoolID, k + "m1", k + "G", k + "a1");
            var bll = new EmployeeManageBLL(user);

            var group = bll.GetGroupListInfo().Tables[0].Rows.Cast<DataRow>().Single();
            // Manager and type come back as names (a3's and D's), and MemberNum counts the one
            // member.
            Assert.Equal("销售一组|李四|销售部|1", string.Join("|", new[] { "GroupName", "ManagePersonName", "GroupTypeName", "MemberNum" }.Select(c => group[c])));
            var ds = bll.GetGroupDetailInfo(k + "G");
            Assert.Equal("销售一组", ds.Tables[0].Rows[0]["GroupName"]);
            Assert.Equal("张三", Col(ds.Tables[1], "RealName"));
            // The update variant returns ids rather than names: the manager's TID and each
            // member's ContactPersonId.
            ds = bll.GetGroupDetailForUpdate(k + "G");
            Assert.Equal(k + "a3", ds.Tables[0].Rows[0]["ManagePersonID"]);
            Assert.Equal(k + "a1", Col(ds.Tables[1], "ContactPersonId"));

            // a1 is already in G, and neither a3 nor x1 appears, which leaves a2.
            Assert.Equal("张小明", Col(bll.GetPersonNotInGroup(k + "D", k + "a3").Tables[0], "RealName"));
        }

        [Fact]
        public void Permissions_organisation_tree_menu_nodes_menus_of_organisations_and_people_of_an_organisation()
        {
            string k;
            var user = School(out k);
            // MS06_Menu has no ClientID, so TIDs and MenuCodes carry the prefix to keep these rows
            // apart from other tests' menus; code 0101 is the child of 01.
            Db.Exec("insert into MS06_Menu (TID, MenuCode, MenuName, ParentCode, MenuLevel, Sort) values "
                + "(@p0, @p1, '咨询', null, 1, 1), (@p2, @p3, '咨询列表', @p1, 2, 2)", k + "M1", k + "01", k + "M2", k + "0101");
            // The third link ties M2 to the same OrgID P1 but under another school's ClientID, so
            // GetMenuByOrg(P1) returning only M1 shows that links are read per school.
            Db.Exec("insert into TS05_01_OrgMenu (TID, ClientID, OrgID, MenuID) values (@p1, @p0, @p2, @p3), (@p4, @p0, @p5, @p6), (@p7, @p8, @p2, @p6)",
                user.SchoolID, k + "l1", k + "P1", k + "M1", k + "l2", k + "P2", k + "M2", k + "l3", Db.NewUser().SchoolID);
            var bll = new EmployeeManageBLL(user);

            var tree = bll.GetOrgTree().Tables[0];
            Assert.Equal("销售部,顾问,主管", Col(tree, "name"));
            // The root's null pId joins as an empty string, giving the leading comma.
            Assert.Equal("," + k + "D," + k + "D", Col(tree, "pId"));
            Assert.Equal(k + "D," + k + "P1," + k + "P2", Col(bll.GetOrgNodeList().Tables[0], "OrgID"));
            // The prefix filter drops menus left by other tests in the shared menu table.
            Assert.Equal("咨询,咨询列表", Col(bll.GetMenuNodeList().Tables[0], "MenuName", "MenuCode like '" + k + "%'"));

            Assert.Equal(k + "M1", Col(bll.GetMenuByOrg(k + "P1").Tables[0], "MenuID"));
            // A comma-separated list of org ids returns the menus of both orgs, and an empty
            // string returns none.
            Assert.Equal("咨询,咨询列表", Col(bll.GetMenuByOrg(k + "P1," + k + "P2").Tables[0], "MenuName"));
            Assert.Equal(0, bll.GetMenuByOrg("").Tables[0].Rows.Count);

            // Asking for D returns a1 and a2, who are filed under its child P1, so an org's people
            // include those of the orgs below it; x1 is left out as the other school's.
            var ds = bll.GetPersonInOrgList(k + "D", "张", 1, 10, "1");
            Assert.Equal("张三,张小明", Col(ds.Tables[0], "RealName"));
            Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Menus_top_level_children_tree_detail_parent_nodes_company_and_an_organisations_menus()
        {
            string k;
            var user = School(out k);
            // Makes a1 the logged-in person, so lookups of the current person's organisation
            // resolve to P1.
            user.PersonID = k + "a1";
            // The client's TID is the school id, which is how GetOrgDetail finds the client name
            // and MicCode.
            Db.Exec("insert into MS01_Client (TID, ClientName, MicCode) values (@p0, '英语学校', 'C0099')", user.SchoolID);
            // O is marked deleted and must not show. Under E, 工资 has Sort 3 and 分组 has Sort 2.
            Db.Exec("insert into MS06_Menu (TID, MenuCode, MenuName, ParentCode, MenuLevel, Sort, IsDelete) values "
                + "(@p0, @p1, '员工', null, 1, 1, 0), (@p2, @p3, '工资', @p1, 2, 3, 0), (@p4, @p5, '分组', @p1, 2, 2, 0), (@p6, @p7, '旧菜单', null, 1, 4, 1)",
                k + "E1", k + "E", k + "E2", k + "E01", k + "E3", k + "E02", k + "E4", k + "O");
            Db.Exec("insert into TS05_01_OrgMenu (TID, ClientID, OrgID, MenuID) values (@p1, @p0, @p2, @p3), (@p4, @p0, @p2, @p5)",
                user.SchoolID, k + "l1", k + "P1", k + "E1", k + "l2", k + "E2");
            var bll = new MenuBLL(user);

            // Only E comes back, because O is deleted; the prefix filter drops other tests'
            // top-level menus.
            Assert.Equal("员工", Col(bll.GetMenu(0, null), "MenuName", "MenuCode like '" + k + "%'"));
            // Children come back by Sort, 分组 (2) before 工资 (3).
            Assert.Equal("分组,工资", Col(bll.GetMenu(1, k + "E"), "MenuName"));
            Assert.Equal(k + "E," + k + "E", Col(bll.GetMenuForTree(), "pId", "id like '" + k + "E0%'"));
            Assert.Equal("工资", bll.GetMenuDetail(k + "E2").Tables[0].Rows[0]["MenuName"]);
            Assert.Equal(k + "E", Col(bll.GetMenuParentNode().Tables[0], "MenuCode", "MenuCode like '" + k + "%'"));
            var org = bll.GetOrgDetail(k + "P1").Tables[0].Rows[0];
            Assert.Equal("顾问|英语学校|C0099", org["OrgName"] + "|" + org["ClientName"] + "|" + org["MicCode"]);
            Assert.Equal("员工,工资", Col(bll.GetOrgMenu(k + "P1").Tables[0], "MenuName"));
            // With a1 as the person, GetOrgMenu(2) expects only 工资, the level-2 menu linked to P1;
            // 分组 is also level 2 but is not linked.
            Assert.Equal("工资", Col(new EmployeeManageBLL(user).GetOrgMenu(2).Tables[0], "MenuName"));
        }

        [Fact]
        public void Schools_list_server_log_stages_league_managers_types_and_finance()
        {
            string k;
            var user = School(out k);
            // a1 sits in P1, the org that GetSysLoginPersonOrg later reports.
            user.PersonID = k + "a1";
            Db.Exec("insert into MS02_ClientType (TID, TypeName, Sort) values (@p0, '加盟校', 1)", k + "T");
            // Client names begin with the prefix, so GetSchoolList can be filtered to this test's
            // two schools. C1 is a league school of type T managed by a2; C2 has neither.
            Db.Exec("insert into MS01_Client (TID, ClientName, MicCode, ClientType, IsLeague, ManagePersonID, CreateDateTime) values "
                + "(@p0, @p1, 'C1', @p2, 1, @p3, '2027-01-01'), (@p4, @p5, 'C2', null, 0, null, '2027-01-02')",
                k + "C1", k + "A校", k + "T", k + "a2", k + "C2", k + "B校");
            Db.Exec("insert into TS01_01_ServerLog (TID, ClientID, Title, Content, CreatePersonID, CreateDateTime) values "
                + "(@p0, @p1, '上门培训', '培训老师', @p2, '2027-02-01'), (@p3, @p1, '电话回访', '满意', @p2, '2027-02-02')", k + "L1", k + "C1", k + "a2", k + "L2");
            Db.Exec("insert into TS01_02_ClientStage (TID, ClientID, StageName, StageDate) values (@p0, @p1, '上线', '2027-02-01'), (@p2, @p1, '签约', '2027-01-01')",
                k + "S1", k + "C1", k + "S2");
            // Payment times: 03-01, 03-31 at 10:00, and 04-01.
            Db.Exec("insert into MS63_SchoolOrder_InMonths (TID, ClientID, OrderNo, OrderAmount, IsPay, PayDate) values "
                + "(@p0, @p1, 'N1', 100, 1, '2027-03-01'), (@p2, @p1, 'N2', 50, 1, '2027-03-31 10:00'), (@p3, @p1, 'N3', 30, 1, '2027-04-01')",
                k + "F1", k + "C1", k + "F2", k + "F3");
            var bll = new SchoolBLL(user);

            // With one row per page and names descending, B校 comes first, and Tables[1] still
            // counts both schools.
            var ds = bll.GetSchoolList(0, 1, k, "ClientName desc");
            Assert.Equal(k + "B校", Col(ds.Tables[0], "ClientName"));
            Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
            var school = bll.GetSchoolList(0, 10, k + "A", null).Tables[0].Rows[0];
            Assert.Equal("加盟校|张小明", school["ClientTypeName"] + "|" + school["ManagePersonName"]);

            // Only L1 mentions 培训, in both its title and its content.
            ds = bll.GetServerLog(k + "C1", "培训", 0, 10);
            Assert.Equal(k + "L1", Col(ds.Tables[0], "LogID"));
            Assert.Equal(1L, ds.Tables[1].Rows[0][0]);
            var log = bll.GetServerLogDetail(k + "L1").Tables[0].Rows[0];
            Assert.Equal("上门培训|" + k + "A校|张小明", log["Title"] + "|" + log["ClientName"] + "|" + log["ServerPersonName"]);
            // Stages come back by StageDate: the January 签约 before the February 上线, the reverse of
            // the insert order.
            Assert.Equal("签约,上线", Col(bll.GetSchoolStageInfo(k + "C1").Tables[0], "StageName"));
            Assert.Equal("顾问", bll.GetSysLoginPersonOrg().Tables[0].Rows[0]["OrgName"]);
            Assert.Equal(k + "A校", Col(bll.GetLeagueSchoolList().Tables[0], "ClientName", "ClientName like '" + k + "%'"));
            // Only enabled staff of this school appear; a3 (status 0) and x1 (other school) are
            // absent.
            Assert.Equal("张三,张小明", Col(bll.GetManagePersonList().Tables[0], "RealName"));
            // Contains is used instead of Equal because MS02_ClientType is shared with other
            // tests.
            Assert.Contains("加盟校", Col(bll.GetClientType().Tables[0], "TypeName"));

            // From 03-01 to 03-31, N1 (100) and N2 (50, paid at 10:00 on the last day) add up to
            // 150 from 2 orders. N3 of 04-01 is left out, and C2 shows 0.00 from 0 orders.
            ds = bll.GetClientFinanceList(0, 10, k, null, "2027-03-01", "2027-03-31");
            Assert.Equal("150.00|2,0.00|0", string.Join(",", ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["OrderAmount"] + "|" + r["OrderNum"])));
            // An empty second argument returns all three orders, and ordering by amount descending
            // with two per page keeps N1 (100) and N2 (50).
            ds = bll.GetClientFinanceDetail(k + "C1", "", 0, 2, "f.OrderAmount desc");
            Assert.Equal("N1,N2", Col(ds.Tables[0], "OrderNo"));
            Assert.Equal(3L, ds.Tables[1].Rows[0][0]);
        }
    }
}
