/*
 * Tests of the word, sentence and talk question-bank importers. Each test builds a workbook with
 * Excel and Sheet, runs Process on it, and reads what landed in MS71_QuestionsBank for a fresh
 * school. Cell texts are expected to turn into the keys of the dictionary rows seeded by the
 * constructor. A file with any fault gets its faults reported per row or sheet and loads nothing.
 */
using System;
using System.IO;
using System.Linq;
using DALMERO.BLL.ETCL;
using DALMERO.Infrastructure.Utility.ETCL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALMERO.BLL.Tests
{
    [Collection("db")]
    public class QuestionBankImportTests
    {
        public QuestionBankImportTests()
        {
            // xUnit builds the class once per test, so insert ignore lets the seed run again
            // without duplicate-key errors. Q003 holds 名词 (n) with child 可数名词 (cn), and Q007 holds
            // 过去时 (PT) with child 一般过去时 (SP).
            Db.Exec("insert ignore into MS70_QuestionMode (TID, ModeName) values ('m-word', '单词拼写'), ('m-sent', '句子翻译'); "
                + "insert ignore into MS69_QsCommonType (TID, TypeCode, ParentID, `Key`, `Value`) values "
                + "('d1', 'Q003', null, 'n', '名词'), ('d2', 'Q003', 'd1', 'cn', '可数名词'), ('d3', 'Q005', '', 'A', '动物'), "
                + "('d4', 'Q010', null, 'V1', 'a'), ('d5', 'Q011', null, 'C1', 'b'), ('d6', 'Q001', null, 'E1', '人教版'), "
                + "('d7', 'Q007', null, 'T1', '一般现在时'), ('d8', 'Q008', null, 'VA', '主动'), ('d9', 'Q006', null, 'S1', '陈述句'), "
                + "('d10', 'Q009', null, 'TH1', '家庭'), ('d11', 'Q002', null, 'SC1', '问路'), "
                + "('d12', 'Q007', null, 'PT', '过去时'), ('d13', 'Q007', 'd12', 'SP', '一般过去时')");
        }

        /// <summary>Writes a workbook whose sheets hold the given rows (the first row is the header).</summary>
        internal static string Excel(bool xlsx, params Tuple<string, string[][]>[] sheets)
        {
            // xlsx selects the XSSF format, and otherwise the older xls (HSSF) format is used, so
            // both file types get tested.
            IWorkbook book = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            foreach (var s in sheets)
            {
                ISheet sheet = book.CreateSheet(s.Item1);
                for (int r = 0; r < s.Item2.Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < s.Item2[r].Length; c++) row.CreateCell(c).SetCellValue(s.Item2[r][c]);
                }
            }
            // A new GUID file name in the working directory keeps the files of different tests
            // apart.
            string file = Path.GetFullPath(Guid.NewGuid() + (xlsx ? ".xlsx" : ".xls"));
            using (var fs = File.Create(file)) book.Write(fs);
            return file;
        }

        internal static Tuple<string, string[][]> Sheet(string name, string header, params string[] rows)
        {
            // Splitting on commas keeps empty fields, so "a,,b" gives three cells and blanks are
            // written as empty strings.
            return Tuple.Create(name, new[] { header.Split(',') }.Concat(rows.Select(r => r.Split(','))).ToArray());
        }

        private static string Stored(string schoolID, string columns)
        {
            // A row's values are joined by | and rows by ;, in whatever order the query returns
            // them.
            var dt = Db.Query("select " + columns + " from MS71_QuestionsBank where ClientID=@p0", schoolID);
            return string.Join(";", dt.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void Word_questions_land_with_their_mode_and_types()
        {
            var user = Db.NewUser();
            // The dog row's last cell, the edition, is a single space.
            string file = Excel(true, Sheet("单词", "题型,英文文本,中文文本,词类,分类,所属元音,所属辅音,版本",
                "单词拼写,cat,猫,可数名词,动物,a,b,人教版", "单词拼写,dog,狗,名词,,,, "));
            CheckResult[] results;
            int count;

            Assert.True(new QuestionBankWordETCL(user).Process(file, out results, out count));

            Assert.Empty(results);
            Assert.Equal(2, count);
            // 可数名词 is stored as its parent's key followed by its own, n,cn. Empty type cells show
            // as empty through ifnull, ele_Mode holds the fixed 题干, and IsEnabled is 0. Both sides
            // are sorted because row order is not fixed.
            Assert.Equal("m-word|题干|cat|猫|n,cn|A|V1|C1|E1|0;m-word|题干|dog|狗|n|||||0".Split(';').OrderBy(s => s),
                Stored(user.SchoolID, "Qs_Mode, ele_Mode, EN_Title, CN_Title, word_type, ifnull(name_type,''), ifnull(vowel_type,''), ifnull(consonant_type,''), ifnull(edition_type,''), IsEnabled").Split(';').OrderBy(s => s));
        }

        [Fact]
        public void Sentence_questions_land_from_an_xls_file_with_a_child_tense()
        {
            var user = Db.NewUser();
            // The .xls file goes through the HSSF path. The tense 一般过去时, a child of 过去时, is stored
            // as PT,SP.
            string file = Excel(false, Sheet("句子", "题型,英文文本,中文文本,时态,语态,句式,版本", "句子翻译,I ran,我跑了,一般过去时,主动,陈述句,人教版"));
            CheckResult[] results;
            int count;

            Assert.True(new QuestionBankSentenceETCL(user).Process(file, out results, out count));

            Assert.Equal(1, count);
            Assert.Equal("m-sent|I ran|我跑了|PT,SP|VA|S1|E1", Stored(user.SchoolID, "Qs_Mode, EN_Title, CN_Title, tense_type, voice_type, sentence_type, edition_type"));
        }

        [Fact]
        public void Talk_questions_land_with_theme_and_scene()
        {
            var user = Db.NewUser();
            // Talk questions use the sentence mode 句子翻译, and the empty edition cell leaves
            // edition_type empty.
            string file = Excel(true, Sheet("会话", "题型,英文文本,中文文本,主题,场景,版本", "句子翻译,Where is it?,在哪?,家庭,问路,"));
            CheckResult[] results;
            int count;

            Assert.True(new QuestionBankTalkETCL(user).Process(file, out results, out count));

            Assert.Equal(1, count);
            Assert.Equal("m-sent|Where is it?|在哪?|TH1|SC1|", Stored(user.SchoolID, "Qs_Mode, EN_Title, CN_Title, theme_type, scene_type, ifnull(edition_type,'')"));
        }

        [Fact]
        public void Faults_are_reported_one_by_one_and_nothing_is_loaded()
        {
            var user = Db.NewUser();
            // Three faults: a blank mode on the dog row, 动词 missing from the word types, and a
            // second sheet without the 版本 column; the cat row itself is valid.
            string file = Excel(true,
                Sheet("单词", "题型,英文文本,中文文本,词类,分类,所属元音,所属辅音,版本", "单词拼写,cat,猫,名词,,,,", ",dog,狗,名词,,,,", "单词拼写,pig,猪,动词,,,,"),
                Sheet("缺列", "题型,英文文本,中文文本,词类,分类,所属元音,所属辅音", "单词拼写,cow,牛,名词,,,"));
            CheckResult[] results;
            int count;

            Assert.False(new QuestionBankWordETCL(user).Process(file, out results, out count));

            // The messages come in that order, row faults before the sheet fault.
            Assert.Equal(new[] { "[题型]不能为空.", "系统中[词类]无法找到值为[动词]的信息.", "工作表[缺列]缺少列[版本]." }, results.Select(r => r.Message));
            // The dog row reports 2 and the pig row 3.
            Assert.Equal(new[] { 2, 3 }, results.Take(2).Select(r => r.CheckedDataItem.RowIndex));
            // OriginalRow is keyed by header text and keeps the raw cells of the failing row.
            Assert.Equal("猪", results[1].CheckedDataItem.OriginalRow["中文文本"]);
            Assert.Equal(0, count);
            // Nothing is stored for the school, not even the valid cat row.
            Assert.Equal("", Stored(user.SchoolID, "TID"));
        }
    }
}
