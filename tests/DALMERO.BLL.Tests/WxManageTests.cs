/*
 * Integration tests for the WeChat login and image-compression code in WxManageBLL, run against a
 * real database and temp files. Each test seeds its own rows under fresh GUID-based keys. It then
 * calls a login method and checks the returned object's properties and the rows written to
 * MS10_WeChart_Person. It also checks the has-account flag: 1 for success, 0 for a rejected
 * password and 2 for an unknown user.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DALMERO.BLL.Module;
using WS.Utility;
using Xunit;

namespace DALMERO.BLL.Tests
{
    /// <summary>
    /// xUnit never runs tests in one collection in parallel, so these tests do not interleave their
    /// inserts and triggers with other "db" tests.
    /// </summary>
    [Collection("db")]
    public class WxManageTests
    {
        /// <summary>
        /// School ID that the tests expect on accounts created from an OpenID alone.
        /// </summary>
        private const string DefaultSchool = "a7c2e178-fb18-40c8-9e16-e118a6a796bf";

        /// <summary>
        /// Reads each named public property by reflection and joins the values with "|", e.g. TID
        /// "x" and AccType "teacher" give "x|teacher". An unknown name makes GetProperty return
        /// null, so the call throws.
        /// </summary>
        private static string Props(object obj, params string[] names)
        {
            return string.Join("|", names.Select(n => obj.GetType().GetProperty(n).GetValue(obj)));
        }

        /// <summary>
        /// Joins the named columns of the first result row with "|". It fails if the query returns
        /// no rows.
        /// </summary>
        private static string Row(string sql, object value, params string[] columns)
        {
            var row = Db.Query(sql, value).Rows[0];
            return string.Join("|", columns.Select(c => row[c]));
        }

        /// <summary>
        /// Presets the flag to -1 so an untouched flag cannot pass for 0, 1 or 2.
        /// </summary>
        private static object Login(string username, string password, string openid, out int isHasAcc)
        {
            isHasAcc = -1;
            return new WxManageBLL(new WSUserInfo()).AccountLogin("M1", openid, username, password, ref isHasAcc);
        }

        [Fact]
        public void AccountLogin_checks_the_account_or_makes_one_for_a_teacher_or_student()
        {
            // Fresh keys per run keep these rows from colliding with rows left by earlier runs.
            // The 20 hex characters plus a one-letter prefix make each username distinct.
            string school = Guid.NewGuid().ToString(), acc = Guid.NewGuid().ToString(), id = Guid.NewGuid().ToString("N").Substring(0, 20);
            string wx = "w" + id, tea = "t" + id, stu = "s" + id, openid = "o" + id;
            const string files = "https://www.school-files.example/MicSchoolFiles";
            Db.Exec("insert into MS01_Client (TID, MicCode) values (@p0, 'C9')", school);
            Db.Exec("insert into MS10_WeChart_Person (TID, UserName, Password, WeImgUrl, AccType, SchoolID, PhoneNo) values (@p0, @p1, 'abc', 'h.png', 'teacher', @p2, '139')", acc, wx, school);
            Db.Exec("insert into MS03_ContactPerson (TID, ClientID, UserName, RealName, Password, Pic_Url, Telephone) values (@p1, @p0, @p1, '王老师', 'pw', '../t.png', '138')", school, tea);
            Db.Exec("insert into MS15_Student (TID, ClientID, UserName, StudentName, Password, Photo_Url) values (@p1, @p0, @p1, '小明', 'sp', '')", school, stu);
            // A contact person with no real name and an empty picture, used to check the default
            // image.
            Db.Exec("insert into MS03_ContactPerson (TID, ClientID, UserName, Password, Pic_Url) values (@p1, @p0, @p1, 'pw', '')", school, "e" + id);
            int has;

            // The stored password is 'abc', so a match on "ABC" shows the comparison ignores case.
            // A successful login also stores the OpenID on the account.
            var obj = Login(wx, "ABC", openid, out has);
            Assert.Equal(1, has);
            Assert.Equal(acc + "|h.png|teacher|" + school + "|139", Props(obj, "TID", "WeImgUrl", "AccType", "SchoolID", "PhoneNo"));
            Assert.Equal(openid, Db.Query("select OpenID from MS10_WeChart_Person where TID=@p0", acc).Rows[0][0]);

            obj = Login(tea, "PW", openid, out has);
            Assert.Equal(1, has);
            // A teacher login with no account creates one built from the contact row. The '../' in
            // the picture path is replaced by the files root.
            Assert.Equal(Props(obj, "TID") + "|" + school + "|" + school + "|teacher|C9|" + tea + "|王老师|" + files + "/t.png|138|" + openid,
                Row("select * from MS10_WeChart_Person where UserName=@p0", tea, "TID", "ClientID", "SchoolID", "AccType", "MicCode", "OrgPersonID", "WeName", "WeImgUrl", "PhoneNo", "OpenID"));

            Login(stu, "sp", openid, out has);
            Assert.Equal(1, has);
            // An empty student photo falls back to the default student picture.
            Assert.Equal("student|" + school + "|" + stu + "|小明|" + files + "/StudentUpLoadImages/defaltPhoto.png",
                Row("select * from MS10_WeChart_Person where UserName=@p0", stu, "AccType", "SchoolID", "OrgPersonID", "OrgPersonName", "WeImgUrl"));

            Assert.Equal(files + "/StudentUpLoadImages/defaltPhoto.png", Props(Login("e" + id, "pw", openid, out has), "WeImgUrl"));

            // A wrong password gives 0, while a username that exists nowhere gives 2.
            Login(wx, "bad", openid, out has);
            Assert.Equal(0, has);
            Login("n" + id, "abc", openid, out has);
            Assert.Equal(2, has);
        }

        [Fact]
        public void WxOpenIDLogin_makes_a_student_for_a_new_openid_then_prefers_its_wx_account()
        {
            string openid = Guid.NewGuid().ToString();
            int has = 0;
            // An unseen OpenID creates a student and a matching account marked "wx" under the
            // default school.
            var obj = new WxManageBLL(new WSUserInfo()).WxOpenIDLogin(openid, "", "", "", ref has);
            Assert.Equal(1, has);
            string person = Props(obj, "TID");
            Assert.Equal("wx|student|C0064|骄傲的橙子|https://www.school-files.example/MicSchoolFiles/StudentUpLoadImages/defaltPhoto.png|" + DefaultSchool + "|" + DefaultSchool + "|" + person,
                Row("select * from MS10_WeChart_Person where OpenID=@p0", openid, "Remark", "AccType", "MicCode", "WeName", "WeImgUrl", "SchoolID", "ClientID", "OrgPersonID"));
            // The generated username does not accept "111111", so the test expects 0.
            Login(Props(obj, "userName"), "111111", openid, out has);
            Assert.Equal(0, has);
            Assert.Equal(openid + "|" + DefaultSchool, Row("select * from MS15_Student where TID=@p0", person, "OpenID", "ClientID"));

            // A second account row sharing the OpenID shows that the next call still returns the
            // first "wx" student and ignores the new name and picture arguments.
            Db.Exec("insert into MS10_WeChart_Person (TID, OpenID, OrgPersonID, AccType) values (@p0, @p1, 'other', 'teacher')", "!" + Guid.NewGuid().ToString("N"), openid);
            has = 0;
            obj = new WxManageBLL(new WSUserInfo()).WxOpenIDLogin(openid, "n", "i", "m", ref has);
            Assert.Equal(1, has);
            Assert.Equal(person + "|student|C0064", Props(obj, "TID", "AccType", "MicCode"));
        }

        [Fact]
        public void LoginByOpenID_makes_an_open_account_for_a_new_openid_then_returns_it()
        {
            string openid = Guid.NewGuid().ToString();
            var obj = new WxManageBLL(Db.NewUser()).LoginByOpenID(openid, "Tom", "t.png");
            // The returned PersonID must equal the account row's TID.
            Assert.Equal(Props(obj, "PersonID") + "|open|C0064|Tom|t.png|" + DefaultSchool,
                Row("select * from MS10_WeChart_Person where OpenID=@p0", openid, "TID", "AccType", "MicCode", "WeName", "WeImgUrl", "SchoolID"));
            int has;
            // The account this creates must not accept "123456".
            Login(Row("select * from MS10_WeChart_Person where OpenID=@p0", openid, "UserName"), "123456", openid, out has);
            Assert.Equal(0, has);

            // A repeat call with empty name and picture returns the stored values and adds no
            // second row.
            var again = new WxManageBLL(Db.NewUser()).LoginByOpenID(openid, "", "");
            Assert.Equal(Props(obj, "PersonID", "OpenID", "WeName", "WeImgUrl"), Props(again, "PersonID", "OpenID", "WeName", "WeImgUrl"));
            Assert.Equal(1, Db.Query("select * from MS10_WeChart_Person where OpenID=@p0", openid).Rows.Count);
        }

        [Fact]
        public void A_database_error_in_a_login_rolls_back_and_reaches_the_caller_as_APIException()
        {
            string openid = Guid.NewGuid().ToString();
            // A MySQL trigger that fails any MS15_Student insert carrying this OpenID, so the
            // student step of WxOpenIDLogin errors partway through.
            Db.Exec("create trigger FailMs15 before insert on MS15_Student for each row if new.OpenID = '" + openid + "' then signal sqlstate '45000'; end if");
            Exception ex;
            try
            {
                int has = 0;
                ex = Record.Exception(() => new WxManageBLL(new WSUserInfo()).WxOpenIDLogin(openid, "", "", "", ref has));
            }
            finally
            {
                // Dropping the trigger in finally keeps it from breaking later tests even if the
                // call hangs or throws.
                Db.Exec("drop trigger FailMs15");
            }
            Assert.Equal("APIException", ex.GetType().Name);
            // No account row survives, so the earlier writes were undone with the failed insert.
            Assert.Equal(0, Db.Query("select * from MS10_WeChart_Person where OpenID=@p0", openid).Rows.Count);
        }

        [Fact]
        public void CompressImage_copies_a_small_file_and_halves_a_large_picture_into_a_fitting_jpeg()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string small = Path.Combine(dir, "s.png"), big = Path.Combine(dir, "b.png"), q90 = Path.Combine(dir, "q90.jpg"), result = Path.Combine(dir, "r.jpg");
            // Seeded random noise compresses poorly and repeatably, which makes the JPEG sizes
            // large and stable.
            var rnd = new Random(1);
            using (var bmp = new Bitmap(20, 20)) bmp.Save(small, ImageFormat.Png);
            using (var bmp = new Bitmap(400, 300))
            {
                for (int x = 0; x < 400; x++)
                    for (int y = 0; y < 300; y++) bmp.SetPixel(x, y, Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256)));
                bmp.Save(big, ImageFormat.Png);
            }
            var bll = new WxManageBLL(new WSUserInfo());

            // A 20×20 PNG is already under the 10 KB limit, so it is copied unchanged.
            Assert.True(bll.CompressImage(small, Path.Combine(dir, "s2.png"), 90, 10));
            Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(dir, "s2.png")));

            // Measures the size at quality 90 with no effective limit.
            bll.CompressImage(big, q90, 90, 100000, false);
            // Sets the limit 1 KB below that size. For example, a 60,000-byte file gives 58 − 1 =
            // 57 KB, so the result must be at most 58,368 bytes and the method must shrink the
            // image further.
            int limit = (int)(new FileInfo(q90).Length / 1024) - 1;
            Assert.True(bll.CompressImage(big, result, 90, limit));
            Assert.InRange(new FileInfo(result).Length, 1, limit * 1024);
            using (var img = Image.FromFile(result))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                // The 400×300 source must come back halved to 200×150.
                Assert.Equal(new Size(200, 150), img.Size);
            }
            Directory.Delete(dir, true);
        }
    }
}
