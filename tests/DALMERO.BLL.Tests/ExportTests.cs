/*
 * Tests of the export helpers. Each test makes an NPOI workbook or a zip land at a fixed path on
 * disk, then reads it back to check headers, merged regions, cell styles, date formats and
 * hyperlinks. ExportBLL builds a sheet from a list of header rows; ExcelExport builds one from an
 * XML column layout plus a DataTable. ModelConvert maps table rows to objects and back, matching
 * columns with property names. Db.NewUser only supplies a user object to the constructors; this
 * class is not in the "db" collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using DALMERO.BLL.Module;
using ICSharpCode.SharpZipLib.Zip;
using MELNOTIX.VSFA.Web.Base.Common;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALMERO.BLL.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Columns are added without a type, so every value is stored as a string; each object[]
        /// becomes one row.
        /// </summary>
        private static DataTable Table(string columns, params object[][] rows)
        {
            var dt = new DataTable();
            foreach (var c in columns.Split(',')) dt.Columns.Add(c);
            foreach (var r in rows) dt.Rows.Add(r);
            return dt;
        }

        [Fact]
        public void ExportToExcel_writes_merged_headers_and_body()
        {
            // Two header rows: on the first, 学生 has colspan 2 and 成绩 has rowspan 2. The second row
            // holds the three leaf columns, whose HeadID names the data column and is empty for
            // 备注.
            var heads = new List<ExportBLL.Head>
            {
                new ExportBLL.Head { Rows = new List<ExportBLL.HeadColumns> {
                    new ExportBLL.HeadColumns { HeadText = "学生", colspan = 2 },
                    new ExportBLL.HeadColumns { HeadText = "成绩", rowspan = 2 } } },
                new ExportBLL.Head { Rows = new List<ExportBLL.HeadColumns> {
                    new ExportBLL.HeadColumns { HeadText = "姓名", HeadID = "Name" },
                    new ExportBLL.HeadColumns { HeadText = "数学", HeadID = "Math" },
                    new ExportBLL.HeadColumns { HeadText = "备注", HeadID = "" } } }
            };
            // The result is a URL rather than a path. The body row has only Name and Math.
            string url = new ExportBLL(Db.NewUser()).ExportToExcel("成绩单", heads, Table("Name,Math", new object[] { "张三", "95" }));

            Assert.StartsWith("www.selvevo.net//ExportToExcel//", url);
            // The file is found by taking the URL's last segment and looking it up under the fixed
            // export directory.
            string file = "E://WebSiteFiles//selvevo//ExportToExcel//" + url.Substring(url.LastIndexOf('/') + 1);
            using (var fs = File.OpenRead(file))
            {
                ISheet sheet = new XSSFWorkbook(fs).GetSheet("成绩单");
                // Expected merges are rows 0–1 of column 0, and columns 1–2 of row 0, with 成绩 in
                // cell (0,1).
                Assert.Equal(2, sheet.NumMergedRegions);
                Assert.Equal("0:1,0:0", Region(sheet, 0));
                Assert.Equal("0:0,1:2", Region(sheet, 1));
                Assert.Equal("成绩", sheet.GetRow(0).GetCell(1).StringCellValue);
                // The body starts on row 2, below the two header rows, and 备注, having no HeadID,
                // is written as an empty string.
                Assert.Equal(new[] { "张三", "95", "" }, sheet.GetRow(2).Cells.Select(c => c.StringCellValue));
            }
        }

        /// <summary>
        /// Formats merged region i as FirstRow:LastRow,FirstColumn:LastColumn, e.g. "1:2,1:1" for
        /// rows 1–2 of column 1.
        /// </summary>
        private static string Region(ISheet sheet, int i)
        {
            var r = sheet.GetMergedRegion(i);
            return r.FirstRow + ":" + r.LastRow + "," + r.FirstColumn + ":" + r.LastColumn;
        }

        [Fact]
        public void AddImportRole_writes_rules_and_marks_required_columns()
        {
            // The role set's first table maps template id T1 to a table id; its second table gives
            // each column's rule text and sample value.
            var role = new DataSet();
            role.Tables.Add(Table("id,table_Id", new object[] { "T1", "consult" }));
            role.Tables.Add(Table("table_Id,text,role,demo", new object[] { "consult", "学生姓名", "必填", "张三" }));
            // The config set names the sheet for T1 and marks each column's notnull flag as "1" or
            // "0".
            var config = new DataSet();
            config.Tables.Add(Table("id,table_Id,text", new object[] { "T1", "consult", "咨询" }));
            config.Tables.Add(Table("table_Id,text,notnull",
                new object[] { "consult", "学生姓名", "1" }, new object[] { "consult", "备注", "0" }));
            // The template lands in the working directory and is read back below.
            string file = Path.GetFullPath("import-template.xlsx");

            new ExportBLL(Db.NewUser()).AddImportRole(new XSSFWorkbook(), config, role, "T1", file);

            using (var fs = File.OpenRead(file))
            {
                var book = new XSSFWorkbook(fs);
                // The rule row sits at row index 4, with text, rule and sample in columns 2 to 4.
                var rules = book.GetSheet("导入规则").GetRow(4);
                Assert.Equal("学生姓名|必填|张三", string.Join("|", Enumerable.Range(2, 3).Select(i => rules.GetCell(i).StringCellValue)));
                var header = book.GetSheet("咨询").GetRow(0);
                Assert.Equal("学生姓名", header.GetCell(0).StringCellValue);
                // The required header (notnull 1) is filled coral and the optional one (0) grey 40
                // percent.
                Assert.Equal(HSSFColor.Coral.Index, header.GetCell(0).CellStyle.FillForegroundColor);
                Assert.Equal(HSSFColor.Grey40Percent.Index, header.GetCell(1).CellStyle.FillForegroundColor);
            }
        }

        /// <summary>
        /// In the tests below, Class (AutoMerged 1) gets merged over equal neighbouring values, the
        /// 3.yyyy-MM-dd Type formats Birthday, and _Hyperlink becomes a link.
        /// </summary>
        private const string Xml = "<Table><Columns>"
            + "<Column Name='Name' HeaderText='姓名' AutoMerged='0' Width='10' Type='' />"
            + "<Column Name='Class' HeaderText='班级' AutoMerged='1' Width='10' Type='1' />"
            + "<Column Name='Birthday' HeaderText='生日' AutoMerged='0' Width='' Type='3.yyyy-MM-dd' />"
            + "<Column Name='Memo' HeaderText='备注' AutoMerged='0' Width='10' Type='' />"
            + "<Column Name='_Hyperlink' HeaderText='照片' AutoMerged='0' Width='10' Type='' />"
            + "</Columns></Table>";

        [Fact]
        public void DownExcelFiles_leaves_out_unticked_columns_formats_dates_merges_and_links()
        {
            // TID is not in the layout, so it gets no column, but each row's link is built from
            // it.
            var dt = Table("TID,Name,Class,Birthday,Memo,_Hyperlink",
                new object[] { "1", "甲", "一班", "2026-12-10 08:30:00", "x", "看照片" },
                new object[] { "2", "乙", "一班", "2026-01-02", "y", "看照片" },
                new object[] { "3", "丙", "二班", "", "z", "看照片" },
                new object[] { "4", "丁", "二班", "", "w", "看照片" });
            // An unselected item drops that column, Memo, from the sheet.
            var items = new ListItemCollection { new ListItem("备注", "Memo") { Selected = false } };

            // Although the name passed is .xls, the file is read back as E:\students.xlsx.
            new ExcelExport(Db.NewUser()).DownExcelFiles("students.xls", dt, Xml, items, true);

            using (var fs = File.OpenRead(@"E:\students.xlsx"))
            {
                ISheet sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                Assert.Equal(new[] { "姓名", "班级", "生日", "照片" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
                // 2026-12-10 08:30:00 is cut to the yyyy-MM-dd pattern, and an empty date stays
                // empty.
                Assert.Equal("2026-12-10", sheet.GetRow(1).GetCell(2).StringCellValue);
                Assert.Equal("", sheet.GetRow(3).GetCell(2).StringCellValue);
                // Class values 一班, 一班, 二班, 二班 give two merges in column 1: rows 1–2 and rows 3–4.
                Assert.Equal(2, sheet.NumMergedRegions);
                Assert.Equal("1:2,1:1", Region(sheet, 0));
                Assert.Equal("3:4,1:1", Region(sheet, 1));
                // Row 4 holds TID 4, so its photo link is PhotoDir/4.
                Assert.Equal("PhotoDir/4", sheet.GetRow(4).GetCell(3).Hyperlink.Address);
                // The merged column is centred, and the others stay at General.
                Assert.Equal(HorizontalAlignment.General, sheet.GetRow(1).GetCell(0).CellStyle.Alignment);
                Assert.Equal(HorizontalAlignment.Center, sheet.GetRow(1).GetCell(1).CellStyle.Alignment);
            }
        }

        [Fact]
        public void DownPhotoFiles_zips_the_sheet_with_each_rows_photos()
        {
            // Photos are read from TestFiles under the working directory. Their contents are plain
            // text so the zipped copies can be compared.
            Directory.CreateDirectory("TestFiles");
            File.WriteAllText("TestFiles/a1.jpg", "photo a1");
            File.WriteAllText("TestFiles/a2.png", "photo a2");
            File.WriteAllText("TestFiles/b1.jpg", "photo b1");
            // PhotoList names each row's photos, separated by commas.
            var dt = Table("TID,Name,_Hyperlink,PhotoList",
                new object[] { "1", "甲", "看照片", "a1.jpg,a2.png" }, new object[] { "2", "乙", "看照片", "b1.jpg" });
            // Renaming Class to X, a column the table lacks, leaves no merged column; of the
            // layout, only Name and _Hyperlink are in the table.
            string xml = Xml.Replace("<Column Name='Class'", "<Column Name='X'");

            new ExcelExport(Db.NewUser()).DownPhotoFiles(dt, xml, null, "T1");

            using (var zip = new ZipFile("E:/PhotoDown/ExcelAndPhotoT1.zip"))
            {
                var names = zip.Cast<ZipEntry>().Select(e => e.Name).ToList();
                // Photos go to PhotoDir/{TID}/{position in PhotoList} plus the extension, so TID
                // 1's a1.jpg and a2.png become 0.jpg and 1.png.
                Assert.Contains("PhotoDir/1/0.jpg", names);
                Assert.Contains("PhotoDir/1/1.png", names);
                Assert.Contains("PhotoDir/2/0.jpg", names);
                var sheet = new XSSFWorkbook(zip.GetInputStream(zip.GetEntry("QuoteReport.xlsx"))).GetSheetAt(0);
                // With Name in column 0, the link sits in column 1 and points to the row's photo
                // folder.
                Assert.Equal("PhotoDir/2", sheet.GetRow(2).GetCell(1).Hyperlink.Address);
                Assert.Equal("photo b1", new StreamReader(zip.GetInputStream(zip.GetEntry("PhotoDir/2/0.jpg"))).ReadToEnd());
            }

            // A second run with one row and a new id must give an archive without the removed
            // row's folder.
            dt.Rows.RemoveAt(1);
            new ExcelExport(Db.NewUser()).DownPhotoFiles(dt, xml, null, "T2");
            // The sorted entry list must be exactly row 1's two photos plus the sheet.
            using (var zip = new ZipFile("E:/PhotoDown/ExcelAndPhotoT2.zip"))
                Assert.Equal("PhotoDir/1/0.jpg,PhotoDir/1/1.png,QuoteReport.xlsx", string.Join(",", zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n)));
        }

        public class Pupil
        {
            public string Name { get; set; }
            public int Age { get; set; }
            /// <summary>
            /// Grade is nullable so a DBNull cell can map to null, unlike Age.
            /// </summary>
            public int? Grade { get; set; }
        }

        [Fact]
        public void ModelConvert_turns_tables_into_objects_and_back()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Age", typeof(int));
            dt.Columns.Add("Grade", typeof(int));
            dt.Rows.Add("甲", 7, 1);
            dt.Rows.Add("乙", 8, 2);
            // In the all-DBNull row, Name becomes null, Age its default 0, and Grade null.
            dt.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
            var ds = new DataSet();
            ds.Tables.Add(dt);
            var convert = new ModelConvert<Pupil>();

            var list = convert.FillModel(ds);
            // The third pupil joins as "0": the null Name adds nothing and Age is 0.
            Assert.Equal("甲7,乙8,0", string.Join(",", list.Select(p => p.Name + p.Age)));
            Assert.Equal("乙", convert.FillModel(dt.Rows[1]).Name);
            Assert.Null(convert.FillModel(dt.Rows[2]).Grade);
            // A missing table index and an empty table both give null, not an empty list.
            Assert.Null(convert.FillModel(ds, 1));
            Assert.Null(convert.FillModel(new DataTable()));

            var back = convert.FillDataSet(list).Tables[0];
            // The rebuilt table is named after the type.
            Assert.Equal("Pupil", back.TableName);
            Assert.Equal(8, back.Rows[1]["Age"]);
            // A null property goes back as DBNull.
            Assert.Equal(DBNull.Value, back.Rows[2]["Name"]);
            // An empty list gives null as well.
            Assert.Null(convert.FillDataTable(new List<Pupil>()));
        }
    }
}
