/*
 * Integration tests that seed rows into the shared database and check what the activity, class,
 * notice, community, like, cost and score BLL classes return. Each test takes a user from
 * Db.NewUser and inserts rows under its SchoolID. It also inserts decoys that carry another
 * ClientID or IsDelete=1, then asserts exactly which rows come back and in what order. Col
 * flattens a column into a comma-joined string, and Prop reads a property by name through
 * reflection from whatever object a method returns.
 */
using System.Collections;
using System.Data;
using System.Linq;
using DALMERO.BLL.Module;
using Xunit;

namespace DALMERO.BLL.Tests
{
    /// <summary>
    /// The db collection is shared with the other test classes here, so xUnit runs them one after
    /// another instead of in parallel against the same database.
    /// </summary>
    [Collection("db")]
    public class ActivityNoticeCommunityTests
    {
        /// <summary>
        /// Values are joined in row order, so each assertion that uses Col checks sorting as well
        /// as which rows appear.
        /// </summary>
        private static string Col(DataTable dt, string column = "TID")
        {
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[column]));
        }

        /// <summary>
        /// GetProperty returns null for an unknown name, so a misspelled property fails with a
        /// NullReferenceException rather than an assertion message.
        /// </summary>
        private static object Prop(object o, string name)
        {
            return o.GetType().GetProperty(name).GetValue(o);
        }

        [Fact]
        public void Weekly_tests_templates_mine_by_id_common_and_a_persons_levels()
        {
            var user = Db.NewUser();
            // Each activity isolates one rule: a1 is a template, a2 was created by the user, a3 is
            // common weekly, a4 is common but of type 'm', a5 belongs to another client and a6 is
            // deleted. The @p0 and @p1 placeholders bind to the trailing arguments in order.
            Db.Exec("insert into MS80_Activity (TID, ClientID, ActName, ActType, IsTemplate, IsCommon, CreatePersonID, CreateDateTime, IsDelete) values "
                + "('a1', @p0, '模板', 'w', 1, 0, 'x', now(), 0), ('a2', @p0, '我的', 'w', 0, 0, @p1, now(), 0), ('a3', @p0, '通用', 'w', 0, 1, 'x', now(), 0), "
                + "('a4', @p0, '月考', 'm', 0, 1, 'x', now(), 0), ('a5', 'other', '外校', 'w', 1, 1, @p1, now(), 0), ('a6', @p0, '删', 'w', 1, 1, @p1, now(), 1)",
                user.SchoolID, user.PersonID);
            // Person s1 has two AType 1 entries (l1 on a2, l3 on a3) and one AType 2 entry (l2).
            // l4 belongs to s2.
            Db.Exec("insert into TS80_01_WA_Level (TID, ClientID, ActivityID, PersonID, AType, Level, ClassNo, Content, ImgUrl, CreateDateTime, IsDelete) values "
                + "('l1', @p0, 'a2', 's1', 1, 3, 101, '很好', 'l1.png', '2024-05-02', 0), ('l2', @p0, 'a2', 's1', 2, 3, 101, '', '', '2024-05-03', 0), "
                + "('l3', @p0, 'a3', 's1', 1, 2, 102, '', 'l3.png', '2024-05-04', 0), ('l4', @p0, 'a3', 's2', 1, 3, 101, '', 'l4.png', '2024-05-04', 0)", user.SchoolID);
            var bll = new ActivityBLL(user);
            var cls = new ClassBLL(user);

            // Only a1 is returned: a5 is another client's template and a6 is deleted.
            Assert.Equal("a1", Col(bll.GetTempInfo()));
            // a5 and a6 were also created by this person but are excluded for being in another
            // school or deleted.
            Assert.Equal("a2", Col(bll.GetMyActivity()));
            Assert.Equal("通用", Col(bll.GetActivityByID("a3"), "ActName"));
            // A lookup by ID is still limited to the user's school, so another client's activity
            // yields no rows.
            Assert.Equal(0, bll.GetActivityByID("a5").Rows.Count);
            // a4 is dropped by the type filter and a1 because it is not common.
            Assert.Equal("a3", Col(bll.GetCommonActivity("w")));

            // l2 is dropped by AType and l4 by person. The expected order puts l3, dated
            // 2024-05-04, ahead of l1, dated 2024-05-02.
            Assert.Equal("l3,l1", Col(bll.GetWA_Level("s1", 1)));
            Assert.Equal("通用,我的", Col(cls.GetWA_Level("s1", 1), "ActName"));
            // l2 has an empty ImgUrl and is left out even though no AType is passed.
            Assert.Equal("l3.png,l1.png", Col(bll.GetWA_Level_Img("s1"), "ImgUrl"));
            Assert.Equal("l3,l1", Col(cls.GetWA_Level_Img("s1")));
            // Only l1 matches all four keys: person s1, AType 1, Level 3, ClassNo 101.
            Assert.Equal("很好", Col(bll.GetWA_LevelForCheck("s1", 1, 3, 101), "Content"));
            Assert.Equal("l1", Col(cls.GetWA_LevelForCheck("s1", 1, 3, 101)));
        }

        [Fact]
        public void Classes_types_info_classes_to_choose_and_a_students_classes()
        {
            var user = Db.NewUser();
            // The course types are sorted in reverse of their insertion order by Sort. Class type
            // kt2, class c4 and membership m4 are deleted, and ct3 and c5 belong to another
            // client.
            Db.Exec("insert into MS21_CourseType (TID, ClientID, TypeName, Sort, IsDelete) values ('ct1', @p0, '自然拼读', 2, 0), ('ct2', @p0, '语法', 1, 0), ('ct3', 'other', '外校', 0, 0);"
                + "insert into MS22_ClassType (TID, ClientID, TypeName, Sort, IsDelete) values ('kt1', @p0, '小班', 1, 0), ('kt2', @p0, '删', 2, 1);"
                + "insert into MS03_ContactPerson (TID, ClientID, RealName, IsDelete) values ('ct-t1', @p0, '王老师', 0);"
                + "insert into MS20_Class (TID, ClientID, ClassNo, ClassName, CourseTypeID, ClassTypeID, TeacherID, IsDelete) values "
                + "('c1', @p0, 101, '启蒙一班', 'ct1', 'kt1', 'ct-t1', 0), ('c2', @p0, 102, '启蒙二班', 'ct2', 'kt1', 'ct-t1', 0), ('c3', @p0, 103, '提高班', 'ct1', 'kt1', null, 0), "
                + "('c4', @p0, 104, '启蒙删', 'ct1', 'kt1', null, 1), ('c5', 'other', 105, '启蒙外校', 'ct3', null, null, 0);"
                + "insert into MS15_Student (TID, ClientID, StudentName, UserName, IsDelete) values ('cs-s1', @p0, '张三', 'zs', 0), ('cs-s2', @p0, '李四', 'ls', 0);"
                + "insert into TS20_01_ClassStudent (TID, ClientID, ClassID, StudentID, IsDelete) values "
                + "('m1', @p0, 'c1', 'cs-s1', 0), ('m2', @p0, 'c3', 'cs-s1', 0), ('m3', @p0, 'c2', 'cs-s2', 0), ('m4', @p0, 'c2', 'cs-s1', 1)", user.SchoolID);
            var bll = new ClassBLL(user);

            // Course types come back by Sort ascending: ct2 (Sort 1) before ct1 (Sort 2).
            Assert.Equal("语法,自然拼读", Col(bll.GetCourseType().Tables[0], "TypeName"));
            Assert.Equal("kt1", Col(bll.GetClassType().Tables[0]));
            var info = bll.GetClassBaseInfo("c1").Tables[0].Rows[0];
            // A single row resolves the class's course type, class type and teacher names from
            // their own tables.
            Assert.Equal("101|启蒙一班|自然拼读|小班|王老师", string.Join("|", new[] { "ClassNo", "ClassName", "CourseTypeName", "ClassTypeName", "TeacherName" }.Select(c => info[c])));

            // The name filter matches c1 and c2: c3 lacks the text, c4 is deleted and c5 is
            // another school's. Page arguments (1, 2) return only c2, while the count table still
            // reports both.
            var choose = bll.GetClassListForChoose(1, 2, "启蒙");
            Assert.Equal("c2", Col(choose.Tables[0], "ClassID"));
            // The count is compared as a long because MySQL's count returns BIGINT.
            Assert.Equal(2L, choose.Tables[1].Rows[0][0]);

            // The student reaches c1 and c3 through m1 and m2. c2 is missing because membership m4
            // is deleted.
            var mine = bll.GetStudentClassList(0, 10, "张三");
            Assert.Equal("启蒙一班,提高班", Col(mine.Tables[0], "ClassName"));
            Assert.Equal(2L, mine.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Notices_unseen_counts_newest_unseen_system_notices_and_a_weekly_test()
        {
            var user = Db.NewUser();
            var colleague = Db.NewUser();
            // The colleague shares the school but is a different person, so each person's seen
            // state can differ.
            colleague.SchoolID = user.SchoolID;
            // n1 and n2 are system notices with a null ClientID, and n3 is the school's own. n4
            // and n5 are excluded by client and deletion. The user has seen n2 and the colleague
            // has seen n3.
            Db.Exec("insert into MS30_Notice (TID, ClientID, NoticeType, Title, CreatePersonID, CreateDateTime, IsDelete) values "
                + "('n1', null, 1, '系统一', 'admin', '2024-05-01', 0), ('n2', null, 1, '系统二', 'admin', '2024-05-02', 0), "
                + "('n3', @p0, 2, '本校', @p1, '2024-05-03', 0), ('n4', 'other', 2, '外校', 'x', '2024-05-04', 0), ('n5', @p0, 2, '删', 'x', '2024-05-05', 1);"
                + "insert into TS30_01_NoticeSee (TID, ClientID, NoticeID, CreatePersonID, IsDelete) values ('v1', @p0, 'n2', @p1, 0), ('v2', @p0, 'n3', @p2, 0);"
                + "insert into MS80_Activity (TID, ClientID, ActName, IsDelete) values ('na1', @p0, '五月周考', 0)",
                user.SchoolID, user.PersonID, colleague.PersonID);
            var bll = new NoticeBLL(user);

            var unSee = (NoticeBLL.GetUnSeeInfo)bll.GetUnSee();
            // For the user, n1 is the unseen system notice and n3 the unseen school notice, even
            // though the user created n3.
            Assert.Equal("1,1,2", unSee.System + "," + unSee.School + "," + unSee.All);

            // The user has seen n2, the newest system notice, and gets no row; the still-unseen n1
            // and n3 do not take its place. The colleague has not seen n2 and gets it.
            Assert.Equal(0, ((DataTable)bll.GetNewestUnSee()).Rows.Count);
            Assert.Equal("系统二", Col((DataTable)new NoticeBLL(colleague).GetNewestUnSee(), "Title"));

            var page = bll.GetSystemNotice(1, 2);
            // Two system notices exist, and page arguments (1, 2) return only n1.
            Assert.Equal("n1", Col(page.Tables[0]));
            Assert.Equal(2L, page.Tables[1].Rows[0][0]);

            Assert.Equal("五月周考", Col(bll.GetActivityByID("na1"), "ActName"));
        }

        [Fact]
        public void Community_list_with_counts_notes_with_their_own_replies_and_the_root_note()
        {
            var user = Db.NewUser();
            // Names and photos are looked up by CreatePersonID in either the student or the
            // contact-person table. Notes cn1 and cn2 are top level, one with a null ParentID and
            // one with an empty one. cr1 and cr2 reply to cn1, and cr3 replies to cr2.
            Db.Exec("insert into MS15_Student (TID, ClientID, StudentName, Photo_Url, IsDelete) values ('co-s1', @p0, '张三', 's.png', 0);"
                + "insert into MS03_ContactPerson (TID, ClientID, RealName, Pic_Url, IsDelete) values ('co-t1', @p0, '王老师', 't.png', 0);"
                + "insert into MS35_Community (TID, ClientID, PostType, MainContent, CreatePersonID, CreateDateTime, IsDelete) values "
                + "('p1', @p0, '1', '第一帖', 'co-s1', '2024-05-01', 0), ('p2', @p0, '2', '第二帖', 'co-t1', '2024-05-02', 0), ('p3', @p0, '1', '第三帖', 'co-t1', '2024-05-03', 0), "
                + "('p4', 'other', '1', '外校', 'x', '2024-05-04', 0), ('p5', @p0, '3', '删', 'x', '2024-05-05', 1);"
                + "insert into TS35_01_CommunityNote (TID, ClientID, CommunityID, ParentID, MainContent, CreatePersonID, CreateDateTime, IsDelete) values "
                + "('cn1', @p0, 'p1', null, '笔记一', 'co-s1', '2024-05-01', 0), ('cn2', @p0, 'p1', '', '笔记二', 'co-t1', '2024-05-02', 0), "
                + "('cr1', @p0, 'p1', 'cn1', '回复一', 'co-t1', '2024-05-03', 0), ('cr2', @p0, 'p1', 'cn1', '回复二', 'co-s1', '2024-05-04', 0), "
                + "('cr3', @p0, 'p1', 'cr2', '回复的回复', 'co-s1', '2024-05-05', 0)", user.SchoolID);
            var bll = new CommunityBLL(user);

            var list = bll.GetCommunityList("1", 1, 1);
            // p1 and p3 are the type-1 posts, and the one-row page holds p3, whose author is
            // resolved from the contact-person table.
            Assert.Equal("p3|王老师|t.png", string.Join("|", new[] { "TID", "PersonName", "PhotoUrl" }.Select(c => ((DataTable)Prop(list, "Data")).Rows.Cast<DataRow>().Single()[c])));
            // TotalCount counts the filtered type. Count1 through Count3 count types 1 to 3
            // separately, and deleted p5 leaves Count3 at 0.
            Assert.Equal("2,2,1,0", string.Join(",", new[] { "TotalCount", "Count1", "Count2", "Count3" }.Select(p => Prop(list, p))));

            var notes = ((IEnumerable)bll.GetCommunityDetail("p1", 1, 10)).Cast<object>().ToList();
            // cn2 comes first with an empty reply list. cn1 lists only its direct replies cr1 and
            // cr2; cr3, which replies to a reply, is not nested here.
            Assert.Equal("cn2:,cn1:cr1 王老师 t.png 回复一;cr2 张三 s.png 回复二", string.Join(",", notes.Select(n => Prop(n, "TID") + ":"
                + string.Join(";", ((IEnumerable)Prop(n, "NoteList")).Cast<CommunityBLL.Note>().Select(r => r.TID + " " + r.PersonName + " " + r.PhotoUrl + " " + r.Content)))));
            Assert.Equal("张三", Prop(notes[1], "PersonName"));

            // The root lookup climbs cr3 to cr2 to cn1. A note that is already top level returns
            // its own ID.
            Assert.Equal("cn1", bll.GetOrgNoteID("cr3"));
            Assert.Equal("cn1", new LaudBLL(user).GetOrgNoteID("cn1"));
        }

        [Fact]
        public void Likes_a_records_count_and_mine_its_content_and_stars_and_my_share()
        {
            var user = Db.NewUser();
            // k1 is the user's like on a level record. k2 is another person's like, k3 has a
            // different RType and k4 is deleted.
            Db.Exec("insert into MS36_Laud (TID, ClientID, RecordID, RType, CreatePersonID, IsDelete) values "
                + "('k1', @p0, 'lr1', 'level', @p1, 0), ('k2', @p0, 'lr1', 'level', 'x', 0), ('k3', @p0, 'lr1', 'post', 'y', 0), ('k4', @p0, 'lr1', 'level', 'y', 1);"
                + "insert into TS80_01_WA_Level (TID, ClientID, PersonID, Level, Content, IsDelete) values ('lr1', @p0, 's1', 4, '发音清楚', 0);"
                + "insert into MS37_Share (TID, ClientID, RecordID, RecordTableName, CreatePersonID, IsDelete) values "
                + "('sh1', @p0, 'lr1', 'TS80_01_WA_Level', @p1, 0), ('sh2', @p0, 'lr1', 'TS80_01_WA_Level', 'x', 0)", user.SchoolID, user.PersonID);
            var bll = new LaudBLL(user);

            var mine = bll.GetRecordLaudNum("lr1", "level", user.PersonID);
            // LaudCount counts k1 and k2. MyLaug is 1 because the user owns k1.
            Assert.Equal("2,1", Prop(mine, "LaudCount") + "," + Prop(mine, "MyLaug"));
            // Person y only has a like of another RType and a deleted one, so MyLaug is 0.
            Assert.Equal(0, Prop(bll.GetRecordLaudNum("lr1", "level", "y"), "MyLaug"));

            var record = bll.GetClassAndScoreByRecord("lr1", "TS80_01_WA_Level").Tables[0].Rows[0];
            Assert.Equal("发音清楚 4", record["Content"] + " " + record["Level"]);
            // Only sh1 is returned, because sh2 was shared by someone else.
            Assert.Equal("sh1", Col(bll.GetPersonShareInfo(user.PersonID, "lr1", "TS80_01_WA_Level").Tables[0]));
        }

        [Fact]
        public void Costs_types_models_highest_type_number_and_a_months_details_paged_and_by_type()
        {
            var user = Db.NewUser();
            Db.Exec("insert into MS90_CostType (TID, ClientID, TypeNo, TypeName, IsDelete) values ('t1', @p0, 1, '房租', 0), ('t3', @p0, 3, '水电', 0), ('t9', 'other', 9, '外校', 0);"
                + "insert into MS91_CostModel (TID, ClientID, ModelName, CostType, Amount, IsDelete) values ('cm1', @p0, '电费', 3, 200, 0), ('cm2', @p0, '删', 1, 1, 1);"
                + "insert into TS90_01_CostDetail (TID, ClientID, CostType, Amount, CostDate, IsDelete) values "
                + "('d1', @p0, 1, 5000, '2024-05-03', 0), ('d2', @p0, 3, 200, '2024-05-10', 0), ('d3', @p0, 3, 300, '2024-05-20', 0), "
                + "('d4', @p0, 3, 100, '2024-06-01', 0), ('d5', @p0, 3, 100, '2024-05-21', 1)", user.SchoolID);
            var bll = new CostBLL(user);

            // The maximum is 3; another school's type 9 is ignored.
            Assert.Equal(3, System.Convert.ToInt32(bll.GetMaxCostTypeNo().Rows[0][0]));
            Assert.Equal("房租,水电", Col(bll.GetTypeList(), "TypeName"));
            // Deleted cm2 is excluded, and cm1's type number 3 resolves to its type name.
            Assert.Equal("电费 水电", Col(bll.GetModelList().Tables[0], "ModelName") + " " + Col(bll.GetModelList().Tables[0], "TypeName"));

            // Through CostBLL, a type of 0 applies no type filter, and (1, 2) yields the first two
            // rows, newest date first. The count of 3 leaves out June's d4 and deleted d5.
            var all = bll.GetCostDetailList("2024-05", 1, 2, 0, "");
            Assert.Equal("d3,d2", Col(all.Tables[0]));
            Assert.Equal(3L, all.Tables[1].Rows[0][0]);
            // Type 3 leaves d2 (200) and d3 (300). Ordered by amount descending, page (2, 1) is
            // d2.
            var water = bll.GetCostDetailList("2024-05", 2, 1, 3, " t.Amount desc");
            Assert.Equal("d2 水电", Col(water.Tables[0]) + " " + Col(water.Tables[0], "TypeName"));
            Assert.Equal(2L, water.Tables[1].Rows[0][0]);
            // Calling the DAO directly needs the raw t.CostType fragment and zero-based bounds,
            // and it gives the same count of 2.
            Assert.Equal(2L, new WS.DAL.Module.CostDAO(user).GetCostDetailList("2024-05", 0, 10, "t.CostType=3", "").Tables[1].Rows[0][0]);
        }

        [Fact]
        public void Scores_system_settings_settings_by_type_and_a_students_cash_list()
        {
            var user = Db.NewUser();
            // ss1 is a system setting with no ClientID. ss3 belongs to another client and ss4 is
            // deleted.
            Db.Exec("insert into MS95_ScoreSet (TID, ClientID, SetType, SetName, Score, IsDelete) values "
                + "('ss1', null, 'system', '登录', 1, 0), ('ss2', @p0, 'sign', '签到', 2, 0), ('ss3', 'other', 'sign', '外校', 3, 0), ('ss4', @p0, 'sign', '删', 4, 1);"
                + "insert into MS96_ScoreCash (TID, ClientID, StudentID, Score, Remark, CreateDateTime, IsDelete) values "
                + "('sc1', @p0, 'sc-s1', 50, '铅笔', '2024-05-01', 0), ('sc2', @p0, 'sc-s1', 80, '书包', '2024-05-02', 0), ('sc3', @p0, 'sc-s2', 10, '贴纸', '2024-05-02', 0)",
                user.SchoolID);
            var bll = new ScoreBLL(user);

            Assert.Equal("ss1", Col(bll.GetScoreSetInfo("system")));
            Assert.Equal("签到", Col(bll.GetScoreSetInfo("sign"), "SetName"));
            // Only the student's own cash rows return, with 2024-05-02 ahead of 2024-05-01.
            Assert.Equal("书包,铅笔", Col(bll.GetCashScoreList("sc-s1").Tables[0], "Remark"));
        }
    }
}
