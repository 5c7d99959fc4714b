/*
 * Signs people in either by username and password or by an OpenID, and shrinks image files to a
 * size limit. Each login method first reads matching person rows, then opens a transaction and
 * writes any new person record inside it. It commits and returns an anonymous object that the
 * caller serialises. AccountLogin also reports its outcome through a ref code. When no person is
 * found, the OpenID methods create one with fixed defaults and a random password. CompressImage is
 * independent of the logins: it redraws the image at half size and re-saves it as JPEG, lowering
 * quality until the file fits.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using WS.DAL;
using WS.DAL.Base;
using WS.DAL.Module;
using WS.Utility;
using WS.Entity;
using DALMERO.BLL.Base;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
namespace DALMERO.BLL.Module
{
    /// <summary>
    /// Every DAO is built from CurrentUserInfo, so the login methods that change SchoolID or
    /// PersonID on it affect the DAOs created afterwards in the same call.
    /// </summary>
    public class WxManageBLL : BaseBLL
    {
        public WxManageBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
		{          
		}
        /// <summary>
        /// IsHasAcc ends as 1 for a matched password, 0 for a wrong one and 2 when no linked,
        /// teacher or student account has the username. Only on 1 does the returned object carry
        /// account fields; otherwise it is a bare object.
        /// </summary>
        public object AccountLogin(string MicCode,string openid,string username,string password,ref int IsHasAcc) 
        {

            WxManageDAO objDal = new WxManageDAO(this.CurrentUserInfo);
            // This lookup runs before the transaction exists, so the linked-account read is not
            // part of it.
            DataTable dt = objDal.GetPersonInWx(username).Tables[0];
            object obj = new object();
            // The using block disposes the transaction's connection even when an exception other
            // than OperationExpection escapes.
            IDbTransaction transaction = new TransactionHelper(this.CurrentUserInfo).CreateTransaction();
            using (transaction.Connection)
            {
                try
                {
                    // An existing linked row wins: teacher and student tables are only searched
                    // when this lookup is empty.
                    if (dt.Rows.Count > 0)
                    {
                        //登录成功
                        if (password.ToUpper() == dt.Rows[0]["Password"].ToString().ToUpper())
                        {
                            // The password check ignores case on both sides, so "abc" matches a
                            // stored "ABC".
                            IsHasAcc = 1;
                            // A linked row without an OpenID is bound to the caller's openid. The
                            // in-memory row is updated too, so the returned OpenID is the new
                            // value. SyncOpenID is given null rather than the open transaction.
                            if (dt.Rows[0]["OpenID"].ToString() == "")
                            {
                                new WxManageDAO(this.CurrentUserInfo).SyncOpenID(dt.Rows[0]["TID"].ToString(), openid, null);
                                dt.Rows[0]["OpenID"] = openid;
                            }
                            obj = new { OpenID =dt.Rows[0]["OpenID"].ToString(), userName = dt.Rows[0]["UserName"].ToString(), TID = dt.Rows[0]["TID"].ToString(), WeName = dt.Rows[0]["WeName"].ToString(), WeImgUrl = dt.Rows[0]["HeadImgUrl"].ToString(), MicCode = MicCode, AccType = dt.Rows[0]["AccType"].ToString(), SchoolID = dt.Rows[0]["SchoolID"].ToString(), PhoneNo = dt.Rows[0]["PhoneNo"].ToString() };
                        }
                        //密码错误
                        else
                        {
                            IsHasAcc = 0;
                        }
                    }
                    else
                    {
                        //教师信息
                        DataTable teadt = objDal.GetPersonInTeacher(username).Tables[0];
                        //学生信息
                        DataTable stuDt = objDal.GetPersonInStudent(username).Tables[0];
                        // The candidate record gets a fresh TID. It is only saved if the password
                        // below matches.
                        MS10_WeChart_PersonInfo adddo = new MS10_WeChart_PersonInfo();
                        adddo.TID = Guid.NewGuid();
                        adddo.UserName = username;
                        adddo.OpenID = openid;
                        //老师
                        if (teadt.Rows.Count > 0) 
                        {

                            // Teacher data is used when both tables match the username, because
                            // the student branch is an else-if.
                            adddo.SchoolID = teadt.Rows[0]["ClientId"].ToString();
                            adddo.AccType = "teacher";
                            adddo.MicCode = teadt.Rows[0]["MicCode"].ToString();
                            adddo.OrgPersonID = teadt.Rows[0]["ContactPersonId"].ToString();
                            adddo.OrgPersonName = teadt.Rows[0]["RealName"].ToString();
                            adddo.Password = teadt.Rows[0]["Password"].ToString();
                            string url = teadt.Rows[0]["Pic_Url"].ToString();
                            // An empty or one-character picture path falls back to the default
                            // photo. Substring(2) drops the first two characters, so
                            // "../StudentUpLoadImages/defaltPhoto.png" becomes
                            // "/StudentUpLoadImages/defaltPhoto.png" after the file base.
                            if (url.Length < 2) url = "../StudentUpLoadImages/defaltPhoto.png";
                            adddo.WeImgUrl = "https://www.school-files.example/MicSchoolFiles" + url.Substring(2, url.Length - 2);
                            adddo.WeName = teadt.Rows[0]["RealName"].ToString();
                            adddo.PhoneNo = teadt.Rows[0]["Telephone"].ToString();
                            adddo.UserName = teadt.Rows[0]["Username"].ToString();
                        }
                        //学生
                        else if (stuDt.Rows.Count > 0) 
                        {
                            adddo.SchoolID = stuDt.Rows[0]["ClientId"].ToString();
                            adddo.AccType = "student";
                            adddo.MicCode = stuDt.Rows[0]["MicCode"].ToString();
                            adddo.OrgPersonID = stuDt.Rows[0]["StudentID"].ToString();
                            adddo.OrgPersonName = stuDt.Rows[0]["StudentName"].ToString();
                            adddo.Password = stuDt.Rows[0]["Password"].ToString();
                            string url = stuDt.Rows[0]["Photo_Url"].ToString();
                            if (url.Length < 2) url = "../StudentUpLoadImages/defaltPhoto.png";
                            adddo.WeImgUrl = "https://www.school-files.example/MicSchoolFiles" + url.Substring(2, url.Length - 2);
                            adddo.WeName = stuDt.Rows[0]["StudentName"].ToString();
                            adddo.PhoneNo = stuDt.Rows[0]["Username"].ToString();
                            adddo.UserName = stuDt.Rows[0]["Username"].ToString();
                        
                        }
                        // Reaching here means the username is in neither source table, so nothing
                        // is written.
                        if (teadt.Rows.Count == 0 && stuDt.Rows.Count==0)// 账户不存在
                        {
                            IsHasAcc = 2;
                        }
                        else
                        {
                            // The typed password is compared with the teacher or student password
                            // copied into the candidate record.
                            if (password.ToUpper() == adddo.Password.ToUpper())
                            {
                                //成功
                                IsHasAcc = 1;
                                // These are set before the DAO below is constructed, so the new
                                // record is created under the matched person's school and ID.
                                base.CurrentUserInfo.SchoolID = adddo.SchoolID;
                                base.CurrentUserInfo.PersonID = adddo.OrgPersonID;
                                // Only this Create joins the transaction; the reads above are
                                // outside it.
                                new MS10_WeChart_PersonDAO(this.CurrentUserInfo).Create(adddo, transaction);
                                obj = new { OpenID = adddo.OpenID, userName = adddo.UserName, TID = adddo.TID.ToString(), WeName = adddo.WeName, WeImgUrl = adddo.WeImgUrl, MicCode = MicCode, AccType = adddo.AccType, SchoolID = adddo.SchoolID, PhoneNo = adddo.PhoneNo };
                            }
                            else //密码错误
                            {
                                IsHasAcc = 0;
                            }
                        }
                    }
                    // Commit also runs for the wrong-password and missing-account paths, where
                    // nothing was written.
                    transaction.Commit();
                }
                catch (OperationExpection ex)
                {

                    // Rollback is only attempted while the connection is still open. The error is
                    // then rethrown as APIException with the same code and message.
                    if ((transaction.Connection != null) && (transaction.Connection.State == ConnectionState.Open))
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    throw new APIException(ex.ErrorCode, ex.Message);
                }
                finally
                {
                    transaction.Dispose();
                }
            }

            return obj;
        }
        /// <summary>
        /// IsHasAcc is always 1 on return, because an unknown OpenID gets a new account created
        /// instead of a failure.
        /// </summary>
        public object WxOpenIDLogin(string openid, string WeName, string WeImgUrl, string MicCode,ref int IsHasAcc) 
        {
            WxManageDAO objDal = new WxManageDAO(this.CurrentUserInfo);
            // Several rows can share one OpenID. The selection below decides which one is
            // reported.
            DataTable dt = objDal.GetPersonInWxByOpenId(openid).Tables[0];
            object obj = new object();
            IDbTransaction transaction = new TransactionHelper(this.CurrentUserInfo).CreateTransaction();
            using (transaction.Connection)
            {
                try
                {
                    if (dt.Rows.Count > 0)
                    {
                        IsHasAcc = 1;
                        // A row marked 'wx' (the mark this method gives the records it creates) is
                        // preferred; otherwise the first row is used. TID in the result is the
                        // OrgPersonID, not the row's TID.
                        DataRow [] dw = dt.Select(" Remark='wx'");
                        if (dw.Length > 0)
                        {
                            obj = new { OpenID = dw[0]["OpenID"].ToString(), userName = dw[0]["UserName"].ToString(), TID = dw[0]["OrgPersonID"].ToString(), WeName = dw[0]["WeName"].ToString(), WeImgUrl = dw[0]["HeadImgUrl"].ToString(), MicCode = dw[0]["MicCode"].ToString(), AccType = dw[0]["AccType"].ToString(), SchoolID = dw[0]["SchoolID"].ToString() };
                        }
                        else
                        {
                            obj = new { OpenID = dt.Rows[0]["OpenID"].ToString(), userName = dt.Rows[0]["UserName"].ToString(), TID = dt.Rows[0]["OrgPersonID"].ToString(), WeName = dt.Rows[0]["WeName"].ToString(), WeImgUrl = dt.Rows[0]["HeadImgUrl"].ToString(), MicCode = dt.Rows[0]["MicCode"].ToString(), AccType = dt.Rows[0]["AccType"].ToString(), SchoolID = dt.Rows[0]["SchoolID"].ToString() };
                        }
                        
                    }
                    else
                    {
                        // A new person gets fixed school and code defaults, a random OrgPersonID
                        // and an empty OrgPersonName.
                        MS10_WeChart_PersonInfo dojs = new MS10_WeChart_PersonInfo();

                        dojs.TID = Guid.NewGuid();
                        dojs.OpenID = openid;
                        dojs.Remark = "wx";
                        // The 17-digit timestamp loses its two leading century digits, leaving a
                        // 15-digit username. Two creations in the same millisecond would get the
                        // same name.
                        string allstr = DateTime.Now.ToString("yyyyMMddHHmmssfff").ToString();
                        dojs.UserName = allstr.Substring(2, allstr.Length - 2);
                        // With no picture supplied, the default photo path is used, trimmed by two
                        // characters and joined to the file base. A supplied picture URL is stored
                        // as given.
                        if (WeImgUrl =="")
                        {
                            string url = WeImgUrl == "" ? "../StudentUpLoadImages/defaltPhoto.png" : WeImgUrl;
                            dojs.WeImgUrl = "https://www.school-files.example/MicSchoolFiles" + url.Substring(2, url.Length - 2);
                        }
                        else
                        {
                            dojs.WeImgUrl = WeImgUrl;
                        }
                        
                        // Empty nickname and code inputs are replaced by fixed defaults; the
                        // school ID is always the fixed value.
                        dojs.WeName = WeName == "" ? "骄傲的橙子" : WeName;
                        dojs.SchoolID = "a7c2e178-fb18-40c8-9e16-e118a6a796bf";
                        dojs.AccType = "student";
                        dojs.MicCode = MicCode == "" ? "C0064" : MicCode;
                        dojs.OrgPersonID = Guid.NewGuid().ToString();
                        dojs.OrgPersonName = "";
                        //随机密码: 此账户以OpenID登录
                        byte[] secret = new byte[16];
                        using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(secret);
                        // The 16 random bytes become 32 uppercase hex characters once
                        // BitConverter's dashes are removed. The caller is never told this value,
                        // so the account is reached only through its OpenID.
                        dojs.Password = BitConverter.ToString(secret).Replace("-", "");
                        IsHasAcc = 1;
                        // The user info is updated before the create and sync DAOs are built, so
                        // they work under the new school and person.
                        this.CurrentUserInfo.SchoolID = dojs.SchoolID;
                        this.CurrentUserInfo.PersonID = dojs.OrgPersonID;
                        // The record create and the SyncMs15 call below share the transaction, so
                        // a rollback undoes both.
                        new MS10_WeChart_PersonDAO(this.CurrentUserInfo).Create(dojs, transaction);
                        // 同步MS15
                        new WxManageDAO(this.CurrentUserInfo).SyncMs15(openid, dojs.OrgPersonID, transaction);
                        obj = new { OpenID = dojs.OpenID, userName = dojs.UserName, TID = dojs.OrgPersonID, WeName = dojs.WeName, WeImgUrl = dojs.WeImgUrl, MicCode = dojs.MicCode, AccType = dojs.AccType, SchoolID = dojs.SchoolID };
                    }
                    transaction.Commit();
                }
                catch (OperationExpection ex)
                {

                    if ((transaction.Connection != null) && (transaction.Connection.State == ConnectionState.Open))
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    throw new APIException(ex.ErrorCode, ex.Message);
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            return obj;
        }
        /// <summary>
        /// Returns PersonID, OpenID, WeName and WeImgUrl in both branches. Unlike WxOpenIDLogin, it
        /// has no ref code and leaves CurrentUserInfo unchanged.
        /// </summary>
        public object LoginByOpenID(string openid, string WeName, string WeImgUrl) 
        {
            WxManageDAO objDal = new WxManageDAO(this.CurrentUserInfo);
            DataTable dt = objDal.GetPersonByOpenID(openid).Tables[0];
            object obj = new object();
            IDbTransaction transaction = new TransactionHelper(this.CurrentUserInfo).CreateTransaction();
            using (transaction.Connection)
            {
                try
                {
                    // Only the first matching row is reported when several share the OpenID.
                    if (dt.Rows.Count > 0)
                    {
                        obj = new { PersonID = dt.Rows[0]["PersonID"].ToString(), OpenID = dt.Rows[0]["OpenID"].ToString(), WeName = dt.Rows[0]["WeName"].ToString(), WeImgUrl = dt.Rows[0]["WeImgUrl"].ToString() };
                    }
                    else 
                    {
                        MS10_WeChart_PersonInfo dojs = new MS10_WeChart_PersonInfo();

                        dojs.TID = Guid.NewGuid();
                        // The username is a 15-digit timestamp, built the same way as in
                        // WxOpenIDLogin.
                        string allstr = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        allstr = allstr.Substring(2, allstr.Length - 2);
                        dojs.UserName = allstr;
                        dojs.OpenID = openid;
                        dojs.WeImgUrl = WeImgUrl;
                        dojs.WeName = WeName;
                        dojs.SchoolID = "a7c2e178-fb18-40c8-9e16-e118a6a796bf";
                        // New accounts here are typed "open", and the nickname and picture are
                        // stored as given with no defaults.
                        dojs.AccType = "open";
                        dojs.MicCode = "C0064";
                        //随机密码: 此账户以OpenID登录
                        byte[] secret = new byte[16];
                        using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(secret);
                        dojs.Password = BitConverter.ToString(secret).Replace("-", "");
                        new MS10_WeChart_PersonDAO(this.CurrentUserInfo).Create(dojs, transaction);
                        // For a new record, PersonID is the freshly generated TID.
                        obj = new { PersonID = dojs.TID.ToString(), OpenID = dojs.OpenID, WeName = WeName, WeImgUrl = WeImgUrl };
                    }
                    transaction.Commit();
                }
                catch (OperationExpection ex)
                {

                    if ((transaction.Connection != null) && (transaction.Connection.State == ConnectionState.Open))
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    throw new APIException(ex.ErrorCode, ex.Message);
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            return obj;
        }
        //压缩图片
        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="sFile">原图路径（绝对路径）</param>
        /// <param name="dFile">压缩后保存位置（绝对路径）</param>
        /// <param name="flag">压缩质量（1-100）</param>
        /// <param name="size">压缩后图片的最大大小</param>
        /// <param name="sfsc">是否是第一次调用</param>
        /// <returns></returns>
        public bool CompressImage(string sFile, string dFile, int flag = 90, int size = 1024, bool sfsc = true)
        {
            //如果是第一次调用，原始图像大小小于要压缩的大小，则直接复制文件，并且返回true
            FileInfo firstFileInfo = new FileInfo(sFile);
            // Only the first call may copy the file untouched. With size 1024, the limit is
            // 1,048,576 bytes. Recursive calls pass false, so they always re-encode.
            if (sfsc == true && firstFileInfo.Length < size * 1024)
            {
                firstFileInfo.CopyTo(dFile);
                return true;
            }
            // Image loading happens outside the try below, so a missing or unreadable source
            // throws instead of returning false.
            Image iSource = Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            // The output canvas is always half the source size. For example, 4000x3000 gives
            // 2000x1500.
            int dHeight = iSource.Height / 2;
            int dWidth = iSource.Width / 2;
            int sW = 0, sH = 0;
            //按比例缩放
            Size tem_size = new Size(iSource.Width, iSource.Height);

            // For 4000x3000: 4000 exceeds 1500, and 4000*1500 is not greater than 4000*2000. So
            // sH=1500 and sW=4000*1500/3000=2000, filling the canvas exactly.
            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
                if ((tem_size.Width * dHeight) > (tem_size.Width * dWidth))
                {
                    sW = dWidth;
                    sH = (dWidth * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    sH = dHeight;
                    sW = (tem_size.Width * dHeight) / tem_size.Height;
                }
            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }

            // Graphics is disposed right after drawing, while the bitmap lives until the finally
            // block.
            Bitmap ob = new Bitmap(dWidth, dHeight);
            Graphics g = Graphics.FromImage(ob);

            // The background colour only shows where the drawn rectangle is smaller than the
            // canvas.
            g.Clear(Color.WhiteSmoke);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // The offsets centre the scaled image. They are 0,0 when it fills the canvas.
            g.DrawImage(iSource, new Rectangle((dWidth - sW) / 2, (dHeight - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);

            g.Dispose();

            //以下代码为保存图片时，设置压缩质量
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            // The quality value goes straight to the encoder's Quality parameter. The first call
            // uses the default 90.
            qy[0] = flag;//设置压缩的比例1-100
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;

            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The first encoder whose description is exactly "JPEG" is used.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    ob.Save(dFile, jpegICIinfo, ep);//dFile是压缩后的新路径
                    FileInfo fi = new FileInfo(dFile);
                    // An over-limit result triggers another pass from the original source, 10
                    // quality points lower.
                    if (fi.Length > 1024 * size)
                    {
                        flag = flag - 10;
                        // From 90 the passes go 90, 80 … 10. If the file is still too large at 10,
                        // flag reaches 0 and the method returns false without another save.
                        return flag > 0 && CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    // Without a JPEG encoder the image is saved once in its source format, with no
                    // quality setting or size check.
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                // Any failure while encoding or saving becomes false. The source image and bitmap
                // are still disposed in finally.
                return false;
            }
            finally
            {
                iSource.Dispose();
                ob.Dispose();
            }
        }
    }
}
