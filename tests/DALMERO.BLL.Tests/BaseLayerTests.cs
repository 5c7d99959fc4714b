/*
 * Tests for three BLL paths. SchoolOrderBLL writes person resources and their orders inside a
 * transaction the caller owns. QuestionExamBLL.AddQsInExam copies one question DataSet into
 * several exams. StudentBLL pages a school's students with a where fragment. The Question helper
 * builds the four tables AddQsInExam reads: a question row, options, line images and word audio.
 * Rows reads an exam's child rows back through TS72_01_ExamDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DALMERO.BLL.Module;
using WS.DAL.Base;
using WS.Utility;
using Xunit;

namespace DALMERO.BLL.Tests
{
    [Collection("db")]
    public class BaseLayerTests
    {
        [Fact]
        public void SchoolOrder_creates_a_resource_and_its_order_then_renews_it_in_the_callers_transaction()
        {
            var user = Db.NewUser();
            var bll = new SchoolOrderBLL(user);
            // The caller creates the transaction, disposes its connection through using, and
            // decides whether to commit.
            IDbTransaction tran = new TransactionHelper(user).CreateTransaction();
            using (tran.Connection)
            {
                // An empty resource ID creates a new resource row along with its first order.
                bll.CreateOrderForPersonInSchool("", "2027-01-10", "P1", "S1", "month", 99.5m, 1, tran);
                tran.Commit();
            }
            var res = Db.Query("select * from MS62_Person_Resources where ClientID=@p0", user.SchoolID);
            // The resource records S1 as person, P1 as product, IsRenew 1 and the current user as
            // creator.
            Assert.Equal("S1|P1|month|1|" + user.PersonID, string.Join("|", new[] { "PersonID", "ProductID", "PType", "IsRenew", "CreatePersonID" }.Select(c => res.Rows[0][c])));
            string id = res.Rows[0]["TID"].ToString();
            // The order links to the resource through ReleID set to the resource's TID.
            var order = Db.Query("select * from MS63_SchoolOrder_InMonths where ReleID=@p0", id);
            Assert.Equal(99.5m, order.Rows[0]["OrderAmount"]);
            Assert.Equal(15, order.Rows[0]["OrderNo"].ToString().Length);

            // IsRenew is reset to 0 so the renewal's effect on it is visible.
            Db.Exec("update MS62_Person_Resources set IsRenew=0 where TID=@p0", id);
            tran = new TransactionHelper(user).CreateTransaction();
            using (tran.Connection)
            {
                bll.CreateOrderForPersonInSchool(id, "2027-02-10", "P1", "S1", "month", 99.5m, 1, tran);
                tran.Rollback();
            }
            // After rollback IsRenew is still 0, so the renewal wrote only through the caller's
            // transaction.
            Assert.Equal(0, Db.Query("select IsRenew from MS62_Person_Resources where TID=@p0", id).Rows[0][0]);
            tran = new TransactionHelper(user).CreateTransaction();
            using (tran.Connection)
            {
                bll.CreateOrderForPersonInSchool(id, "2027-02-10", "P1", "S1", "month", 99.5m, 1, tran);
                tran.Commit();
            }
            res = Db.Query("select * from MS62_Person_Resources where ClientID=@p0", user.SchoolID);
            // Renewing an existing ID updates that resource instead of adding one. NextPayDate
            // moves to the new date and a second order is added.
            Assert.Equal(1, res.Rows.Count);
            Assert.Equal(new DateTime(2027, 2, 10), res.Rows[0]["NextPayDate"]);
            Assert.Equal(2, Db.Query("select * from MS63_SchoolOrder_InMonths where ReleID=@p0", id).Rows.Count);

            Db.Exec("update MS62_Person_Resources set IsRenew=0 where TID=@p0", id);
            // Passed a null transaction, the update still sets IsRenew back to 1.
            bll.UpdateOrderForPersonInSchool(id, null);
            Assert.Equal(1, Db.Query("select IsRenew from MS62_Person_Resources where TID=@p0", id).Rows[0][0]);
        }

        /// <summary>
        /// Table 0 holds one question row with the given mode name, answer and English title, plus
        /// a fixed three-word Chinese title. Tables 1 to 3 have columns only; tests add options,
        /// line images or word audio as needed.
        /// </summary>
        private static DataSet Question(string modeName, string answer, string en)
        {
            var ds = new DataSet();
            var qs = ds.Tables.Add();
            foreach (var c in "Qs_Mode,Qs_Img,Qs_Audio,QsCode,IsShowTitle,IsShowImg,IsShowAudio,QsModeName,answer,EN_Title,CN_Title".Split(',')) qs.Columns.Add(c);
            qs.Rows.Add("M1", "q.png", "q.mp3", "Q-7", "1", "0", "1", modeName, answer, en, "我 是 学生");
            var options = ds.Tables.Add();
            foreach (var c in "TID,TextOption,ImgOption,AudioOption,OptionCode".Split(',')) options.Columns.Add(c);
            var lines = ds.Tables.Add();
            foreach (var c in "TID,ImgType,ImgUrl,sort".Split(',')) lines.Columns.Add(c);
            var audio = ds.Tables.Add();
            audio.Columns.Add("AudioUrl");
            audio.Columns.Add("sort");
            return ds;
        }

        private static DataTable Rows(string table, string exam)
        {
            return Db.Query("select d.* from " + table + " d join TS72_01_ExamDetail e on e.TID=d.DetailID where e.ExamID=@p0 order by d.sort", exam);
        }

        [Fact]
        public void AddQsInExam_copies_a_choice_question_into_each_exam_with_shuffled_options()
        {
            var ds = Question("单选", "3", "I am a student");
            for (int i = 1; i <= 6; i++) ds.Tables[1].Rows.Add("O" + i, "text" + i, "", "", i.ToString());
            ds.Tables[3].Rows.Add("w1.mp3", "1");
            string exam1 = Guid.NewGuid().ToString(), exam2 = Guid.NewGuid().ToString();

            // Each exam entry is "examID|sort", so exam2 receives sort 5.
            string id = new QuestionExamBLL(Db.NewUser()).AddQsInExam(new List<string> { exam1 + "|3", exam2 + "|5" }, ds, "Q1", null);

            var detail = Db.Query("select * from TS72_01_ExamDetail where ExamID=@p0", exam2).Rows[0];
            // The returned ID matches the detail row written for exam2, the last exam in the list.
            Assert.Equal(id, detail["TID"]);
            Assert.Equal("5|Q1|M1|Q-7|1|0|I am a student", string.Join("|", new[] { "sort", "OriginalQuestionID", "Qs_Mode", "OriginalQsCode", "IsShowTitle", "IsShowImg", "EN_Title" }.Select(c => detail[c])));
            foreach (var exam in new[] { exam1, exam2 })
            {
                var options = Rows("TS72_02_ExamDetail_Options", exam);
                // Stored options carry codes 1 to 6 in sort order.
                Assert.Equal("123456", string.Concat(options.Rows.Cast<DataRow>().Select(r => r["Code"])));
                string answer = Db.Query("select Answer from TS72_01_ExamDetail where ExamID=@p0", exam).Rows[0][0].ToString();
                // The stored Answer is a new code that maps back through OriginalOptionID to O3,
                // the option whose OptionCode was the original answer 3.
                Assert.Equal("O3", options.Rows.Cast<DataRow>().Single(r => r["Code"].ToString() == answer)["OriginalOptionID"]);
                Assert.Equal("w1.mp3", Rows("TS72_04_ExamDetail_WordAudio", exam).Rows[0]["AudioUrl"]);
            }
        }

        [Fact]
        public void AddQsInExam_keeps_true_false_options_in_order_and_shuffles_sentence_words()
        {
            var ds = Question("判断", "2", "I am a student");
            ds.Tables[1].Rows.Add("T", "对", "", "", "1");
            ds.Tables[1].Rows.Add("F", "错", "", "", "2");
            string exam = Guid.NewGuid().ToString();
            new QuestionExamBLL(Db.NewUser()).AddQsInExam(new List<string> { exam + "|1" }, ds, "Q1", null);
            // True/false options stay in T, F order, so the answer 2 is kept as it was.
            Assert.Equal("T,F", string.Join(",", Rows("TS72_02_ExamDetail_Options", exam).Rows.Cast<DataRow>().Select(r => r["OriginalOptionID"])));
            Assert.Equal("2", Db.Query("select Answer from TS72_01_ExamDetail where ExamID=@p0", exam).Rows[0][0]);

            ds = Question("句子重组", "", "I am a good student");
            exam = Guid.NewGuid().ToString();
            new QuestionExamBLL(Db.NewUser()).AddQsInExam(new List<string> { exam + "|1" }, ds, "Q1", null);
            var detail = Db.Query("select * from TS72_01_ExamDetail where ExamID=@p0", exam).Rows[0];
            // Only the word multiset is compared, since the stored order is a permutation. Ordinal
            // sorting puts "I" ahead of "a" because uppercase letters have lower code points.
            Assert.Equal("I a am good student", string.Join(" ", detail["EN_Title"].ToString().Trim().Split(' ').OrderBy(w => w, StringComparer.Ordinal)));
            Assert.Equal("学生 我 是", string.Join(" ", detail["CN_Title"].ToString().Trim().Split(' ').OrderBy(w => w, StringComparer.Ordinal)));
        }

        [Fact]
        public void AddQsInExam_renumbers_the_line_answer_after_shuffling_the_pictures()
        {
            var ds = Question("连线", "L1:R2;L2:R3;L3:R1", "");
            for (int i = 1; i <= 3; i++)
            {
                ds.Tables[2].Rows.Add("L" + i, "left", "l" + i + ".png", i.ToString());
                ds.Tables[2].Rows.Add("R" + i, "right", "r" + i + ".png", i.ToString());
            }
            string exam = Guid.NewGuid().ToString();
            new QuestionExamBLL(Db.NewUser()).AddQsInExam(new List<string> { exam + "|1" }, ds, "Q1", null);

            var imgs = Rows("TS72_03_ExamDetail_LineImgs", exam).Rows.Cast<DataRow>().ToList();
            // Maps a code such as "R2" to the right-hand image with sort 2 and returns its
            // OriginalImgID.
            Func<string, string> original = code => imgs.Single(r => r["ImgType"].ToString() == (code[0] == 'L' ? "left" : "right") && r["sort"].ToString() == code.Substring(1))["OriginalImgID"].ToString();
            string answer = Db.Query("select Answer from TS72_01_ExamDetail where ExamID=@p0", exam).Rows[0][0].ToString();
            var pairs = answer.Split(';').Select(p => original(p.Split(':')[0]) + ":" + original(p.Split(':')[1])).OrderBy(p => p);
            // Translated back through OriginalImgID, every stored pair equals an original pair, so
            // the answer was renumbered to follow the shuffled pictures.
            Assert.Equal("L1:R2;L2:R3;L3:R1", string.Join(";", pairs));
            // The stored pairs are themselves in ascending order.
            Assert.Equal(answer.Split(';').OrderBy(p => p), answer.Split(';'));
        }

        [Fact]
        public void GetStudentForWindows_pages_the_schools_students_filtered_by_the_fragment()
        {
            var user = Db.NewUser();
            var other = Db.NewUser();
            Db.Exec("insert into MS15_Student (TID, ClientID, StudentName, UserName, IsDelete) values "
                + "('s1', @p0, '张三', 'zs', 0), ('s2', @p0, '张小明', 'zxm', 0), ('s3', @p0, '李四', 'ls', 0), "
                + "('s4', @p0, '张删', 'zd', 1), ('s5', @p1, '张外', 'zw', 0)", user.SchoolID, other.SchoolID);

            // The fragment starts with " and". s1 and s2 match (s3 has neither text, s4 is
            // deleted, s5 is another school's), and page (1, 2) returns only s2.
            var ds = new StudentBLL(user).GetStudentForWindows(" and (StudentName like '%张%' or UserName like '%张%')", 1, 2);

            Assert.Equal("s2", ds.Tables[0].Rows.Cast<DataRow>().Single()["StudentID"]);
            Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
        }
    }
}
