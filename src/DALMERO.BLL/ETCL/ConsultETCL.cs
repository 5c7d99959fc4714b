/*
 * Imports spreadsheet rows of consultation leads as sales consultation records, in the three
 * stages that ExcelWorkSheetETLTemplate defines. SetColumnMappings pairs each item property key
 * with an Excel header text. Transfer reads every sheet row into a ConsultETCLDataItem by those
 * headers. Check validates the items and looks up channel, list source, intention level and course
 * names in tables from ConsultBLL, writing the matching IDs back onto the same items. Load reads
 * those ID fields and writes one consultation record and one follow-type log per item inside a
 * single database transaction.
 */
using System;
using System.Data;
using System.Collections.Generic;

using DALMERO.Infrastructure.Utility.ETCL;
using WS.Utility;
using DALMERO.Infrastructure.Utility.App;

using DALMERO.BLL.ETCL.Model;
using System.Linq;
using DALMERO.BLL.Module;
using WS.DAL;
using WS.DAL.Base;
using WS.DAL.Module;
using WS.Entity;
using System.Data.SqlClient;

namespace DALMERO.BLL.ETCL
{
    /// <summary>
    /// 课程意向度Excel批量导入器
    /// </summary>
    public class ConsultETCL : ExcelWorkSheetETLTemplate
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pUserInfo">用户信息对象(由WebApp负责传进来)</param>
        public ConsultETCL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        { }

        /// <summary>
        /// 设置映射列
        /// </summary>
        protected override void SetColumnMappings()
        {
            //添加映射列
            Mapping.Add("StudentName",                "学生姓名", true);
            // Each Add pairs a ConsultETCLDataItem property key with the sheet's header text, and
            // every entry passes true as the third argument. GetTargetColumnNameBy turns the key
            // back into the header, both for reading cells in Transfer and for naming the column
            // in Check's messages.
            Mapping.Add("Sex",                        "学生性别", true);
            // The Birthday key reads an age in years, not a date; Load turns it into a birth date.
            Mapping.Add("Birthday",                   "岁数/年龄", true);
            Mapping.Add("ParentName",                 "家长姓名", true);
            // PhoneNo is the column Check requires and de-duplicates, and Load stores it as
            // ParentTel.
            Mapping.Add("PhoneNo",                    "手机号", true);
            Mapping.Add("MobileNo",                   "座机号", true);
            Mapping.Add("Address",                    "小区/学校", true);
            Mapping.Add("ChannelName",                "渠道来源", true);
            Mapping.Add("YaoPerson",                  "邀约人员", true);
            Mapping.Add("ConsultTypeName",            "名单来源", true);
            Mapping.Add("CourseName",                 "咨询课程", true);
            Mapping.Add("IntentionLevel",             "意向度", true);
            Mapping.Add("Content",                    "沟通内容/备注", true);
            Mapping.Add("Stage",                      "阶段", true);
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="pSourceDataTable"></param>
        /// <returns></returns>
        protected override IExcelETLDataItem[] Transfer(DataTable pSourceDataTable)
        {
            // When the table is null or has no rows, this list stays empty, an empty array is
            // returned, and the structure check is skipped.
            List<IExcelETLDataItem> o_convertedDataItems = new List<IExcelETLDataItem>();
            if (pSourceDataTable != null && pSourceDataTable.Rows.Count > 0)
            {
                // Runs before any row is read and passes the header names that the mapping reports
                // as must-exist.
                EnsureDataTableStructureIsValidate(pSourceDataTable, Mapping.GetMustExistsTargetColumnNames());

                //Transfor列表初始化
                TrimTransferor trimTransferor  = new TrimTransferor();

                //转换处理
                for (int i = 0; i < pSourceDataTable.Rows.Count; i++)
                {
                    DataRow currentRow = pSourceDataTable.Rows[i];
                    ConsultETCLDataItem oItem  = new ConsultETCLDataItem();
                    
                    // Every field is read as a string through the shared TrimTransferor, looked up
                    // by the header mapped to the property key. No type conversion happens here,
                    // so ages and names stay text until Check parses or resolves them.
                    oItem.StudentName                            = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("StudentName"), trimTransferor);
                    oItem.Sex                                    = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("Sex"), trimTransferor);
                    oItem.Birthday                               = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("Birthday"), trimTransferor);
                    oItem.ParentName                             = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("ParentName"), trimTransferor);
                    oItem.PhoneNo                                = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("PhoneNo"), trimTransferor);
                    oItem.MobileNo                               = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("MobileNo"), trimTransferor);
                    oItem.ChannelName                            = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("ChannelName"), trimTransferor);
                    oItem.ConsultTypeName                        = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("ConsultTypeName"), trimTransferor);
                    oItem.CourseName                             = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("CourseName"), trimTransferor);
                    oItem.IntentionLevel                         = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("IntentionLevel"), trimTransferor);
                    oItem.FollowMan                              = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("FollowMan"), trimTransferor);
                    oItem.FollowTypeName                         = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("FollowTypeName"), trimTransferor);
                    oItem.Address                                = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("Address"), trimTransferor);
                    oItem.YaoPerson                              = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("YaoPerson"), trimTransferor);
                    oItem.Content                                = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("Content"), trimTransferor);
                    oItem.Stage                                  = Transform.ToString(currentRow, Mapping.GetTargetColumnNameBy("Stage"), trimTransferor);

                    // RowIndex is one-based over the table's rows, so the first data row gets 1.
                    // Check results carry the item, and with it this index and the sheet name.
                    oItem.RowIndex                               = i + 1;
                    // Takes the name of the worksheet the template is currently processing.
                    oItem.SheetName                              = base.CurrentWorkSheet.Name;
                    
                    o_convertedDataItems.Add(oItem);
                }
            }
            return o_convertedDataItems.ToArray();
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="pDataItems"></param>
        /// <param name="oResults"></param>
        /// <returns></returns>
        protected override bool Check(IExcelETLDataItem[] pDataItems, String SheetName, out CheckResult[] oResults, out IExcelETLDataItem[] pCheckItems)
        {
            // This user info is passed to every ConsultBLL and ConsultManageDAO built below.
            WSUserInfo userInfo = base.CurrentUserInfo as WSUserInfo;
            

            // The lookup tables are loaded once per Check call and then searched in memory with
            // DataTable.Select for every row. Only the phone duplicate test queries the database
            // per row.
            DataTable olvDtChannel = new ConsultBLL(userInfo).GetChannelList().Tables[0];
            DataTable olvDtType = new ConsultBLL(userInfo).GetConsultTypeList().Tables[0];
            DataTable olvDtCourse = new ConsultBLL(userInfo).GetCourseList().Tables[0];
            DataTable olvDtIntentionLevel = new ConsultBLL(userInfo).GetIntentionLevelList().Tables[0];
            DataTable olvDtFollowMan = new ConsultManageDAO(userInfo).GetFollowManList("","").Tables[0];
            DataTable olvDtFollowType = new ConsultBLL(userInfo).GetFollowStatusList().Tables[0];

            

            // Starts true and is cleared by any failed rule, and nothing sets it back. One bad row
            // therefore fails the whole batch, while the loop still checks every remaining row.
            bool boIsPassCheck = true;
            List<CheckResult> oCheckResults = new List<CheckResult>();
            // ConvertTo gives the concrete item type, so the name and ID properties can be read
            // and written directly.
            ConsultETCLDataItem[] ConsultDataItems = null;
            // Receives every item in input order, whether it failed or not, with the IDs filled in
            // by the lookups below. It is returned as pCheckItems.
            List<IExcelETLDataItem> dataItemList = new List<IExcelETLDataItem>();
            
            // 源数据转换(保证所有的源数据腰忽是ConsultETCLDataItem类型，以避免转来转去)
            ConsultDataItems = base.ConvertTo<ConsultETCLDataItem>(pDataItems).ToArray();

            //检查
            if (ConsultDataItems != null && ConsultDataItems.Length > 0)
            {
                NotNullChecker notNullChecker = new NotNullChecker();

                for (int i = 0; i < ConsultDataItems.Length; i++)
                {
                    // The rules run independently, so one row can collect several CheckResult
                    // entries, one per failing rule. Each entry has the DataTypeCheck type and
                    // ErrorAndIgnoreOtherCheck severity.
                    ConsultETCLDataItem currentDataItem = ConsultDataItems[i];

                    //检查必填项
                    if (String.IsNullOrEmpty(currentDataItem.StudentName))
                    {
                        boIsPassCheck = false;
                        CheckResult chkRet = new CheckResult();
                        chkRet.CheckedDataItem = currentDataItem;
                        chkRet.CheckType = CheckType.DataTypeCheck;
                        chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                        chkRet.Message = String.Format("[{0}]不能为空.", Mapping.GetTargetColumnNameBy("StudentName"));
                        oCheckResults.Add(chkRet);
                    }
                    if (String.IsNullOrEmpty(currentDataItem.PhoneNo))
                    {
                        boIsPassCheck = false;
                        CheckResult chkRet = new CheckResult();
                        chkRet.CheckedDataItem = currentDataItem;
                        chkRet.CheckType = CheckType.DataTypeCheck;
                        chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                        chkRet.Message = String.Format("[{0}]不能为空.", Mapping.GetTargetColumnNameBy("PhoneNo"));
                        oCheckResults.Add(chkRet);
                    }
                    else
                    {
                        // A phone number fails if the database returns any row for it, or if an
                        // earlier row of this batch holds exactly the same string. Take(i) only
                        // looks backward: if rows 2 and 5 share a number, row 5 is reported and
                        // row 2 is not, unless the number is already stored.
                        if (new ConsultManageDAO(userInfo).GetPhoneNoForCheck(currentDataItem.PhoneNo).Tables[0].Rows.Count > 0 || ConsultDataItems.Take(i).Any(p => p.PhoneNo == currentDataItem.PhoneNo))
                        {
                            boIsPassCheck = false;
                            CheckResult chkRet = new CheckResult();
                            chkRet.CheckedDataItem = currentDataItem;
                            chkRet.CheckType = CheckType.DataTypeCheck;
                            chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                            chkRet.Message = String.Format("[{0}]已经存在.", Mapping.GetTargetColumnNameBy("PhoneNo"));
                            oCheckResults.Add(chkRet);
                        }
                    }
                    //检查格式
                        double di = 0;
                        // An empty age is allowed. Any other value must parse with Double.TryParse
                        // under the current culture, so "3.5" passes where '.' is the decimal
                        // separator and "3y" fails. The parsed value is not kept, and Load
                        // converts the text again.
                        if (!String.IsNullOrEmpty(currentDataItem.Birthday) && !Double.TryParse(currentDataItem.Birthday, out di))
                        {
                            boIsPassCheck = false;
                            CheckResult chkRet = new CheckResult();
                            chkRet.CheckedDataItem = currentDataItem;
                            chkRet.CheckType = CheckType.DataTypeCheck;
                            chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                            chkRet.Message = String.Format("[{0}]必须是数字(可带1位小数).", Mapping.GetTargetColumnNameBy("Birthday"));
                            oCheckResults.Add(chkRet);
                        }

                        // Channel, list source, intention level and course may be empty. Only a
                        // non-empty value must resolve.
                        if (!String.IsNullOrEmpty(currentDataItem.ChannelName))
                        {
                            // Single quotes are doubled so the name is matched as a literal inside
                            // the Select filter. If several rows share the name, the first row's
                            // ChannelID is taken.
                            DataRow[] drChannel = olvDtChannel.Select(" ChannelName='" + currentDataItem.ChannelName.Replace("'", "''") + "'");
                            if (drChannel.Length > 0)
                            {
                                currentDataItem.ChannelID = drChannel[0]["ChannelID"].ToString();
                            }
                            else
                            {
                                boIsPassCheck = false;
                                CheckResult chkRet = new CheckResult();
                                chkRet.CheckedDataItem = currentDataItem;
                                chkRet.CheckType = CheckType.DataTypeCheck;
                                chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                                chkRet.Message = String.Format("系统中[{0}]无法找到值为[{1}]的信息.", Mapping.GetTargetColumnNameBy("ChannelName"), currentDataItem.ChannelName);
                                oCheckResults.Add(chkRet);
                            }
                        }
                        if (!String.IsNullOrEmpty(currentDataItem.ConsultTypeName))
                        {
                            // The list-source and intention-level tables are matched on their
                            // Value column, and the Key column supplies the ID.
                            DataRow[] drConsultType = olvDtType.Select(" Value='" + currentDataItem.ConsultTypeName.Replace("'", "''") + "'");
                            if (drConsultType.Length > 0)
                            {
                                currentDataItem.ConsultTypeID = drConsultType[0]["Key"].ToString();
                            }
                            else
                            {
                                boIsPassCheck = false;
                                CheckResult chkRet = new CheckResult();
                                chkRet.CheckedDataItem = currentDataItem;
                                chkRet.CheckType = CheckType.DataTypeCheck;
                                chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                                chkRet.Message = String.Format("系统中[{0}]无法找到值为[{1}]的信息.", Mapping.GetTargetColumnNameBy("ConsultTypeName"), currentDataItem.ConsultTypeName);
                                oCheckResults.Add(chkRet);
                            }
                        }
                        if (!String.IsNullOrEmpty(currentDataItem.IntentionLevel))
                        {
                            DataRow[] drIntentionLevel = olvDtIntentionLevel.Select(" Value='" + currentDataItem.IntentionLevel.Replace("'", "''") + "'");
                            if (drIntentionLevel.Length > 0)
                            {
                                currentDataItem.IntentionLevelID = drIntentionLevel[0]["Key"].ToString();
                            }
                            else
                            {
                                boIsPassCheck = false;
                                CheckResult chkRet = new CheckResult();
                                chkRet.CheckedDataItem = currentDataItem;
                                chkRet.CheckType = CheckType.DataTypeCheck;
                                chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                                chkRet.Message = String.Format("系统中[{0}]无法找到值为[{1}]的信息.", Mapping.GetTargetColumnNameBy("IntentionLevel"), currentDataItem.IntentionLevel);
                                oCheckResults.Add(chkRet);
                            }
                        }
                        if (!String.IsNullOrEmpty(currentDataItem.CourseName))
                        {
                            // Full-width commas become ASCII commas. The normalized text is stored
                            // back on the item, so Load saves it as ListCourseName.
                            currentDataItem.CourseName = currentDataItem.CourseName.Replace("，", ",");
                            // More than three comma-separated entries fail the row and skip the
                            // lookup, leaving CourseID unset. A trailing comma counts as an extra
                            // empty entry, so "A,B,C," splits into four.
                            if (currentDataItem.CourseName.Split(',').Length > 3)
                            {
                                boIsPassCheck = false;
                                CheckResult chkRet = new CheckResult();
                                chkRet.CheckedDataItem = currentDataItem;
                                chkRet.CheckType = CheckType.DataTypeCheck;
                                chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                                chkRet.Message = String.Format("[{0}]包含的信息必须小于等于3个。", Mapping.GetTargetColumnNameBy("CourseName"));
                                oCheckResults.Add(chkRet);
                            }
                            else
                            {
                                // Each name is looked up exactly as split, with no trimming, so
                                // "A, B" searches for " B" with a leading space.
                                foreach (String courseName in currentDataItem.CourseName.Split(','))
                                {
                                    DataRow[] drCourse = olvDtCourse.Select(" CourseName='" + courseName.Replace("'", "''") + "'");
                                    if (drCourse.Length > 0)
                                    {
                                        // Each ID is appended with a trailing comma. CourseID
                                        // starts null, and concatenating null with a string yields
                                        // just the string, so found courses with IDs 12 and 15
                                        // give "12,15,".
                                        currentDataItem.CourseID = currentDataItem.CourseID + drCourse[0]["CourseId"].ToString()+",";
                                    }
                                    else
                                    {
                                        boIsPassCheck = false;
                                        CheckResult chkRet = new CheckResult();
                                        chkRet.CheckedDataItem = currentDataItem;
                                        chkRet.CheckType = CheckType.DataTypeCheck;
                                        chkRet.ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck;
                                        chkRet.Message = String.Format("系统中[{0}]无法找到值为[{1}]的信息.", Mapping.GetTargetColumnNameBy("CourseName"), courseName);
                                        oCheckResults.Add(chkRet);
                                    }
                                }
                                // Removes the last comma, turning "12,15," into "12,15". If no
                                // course matched, CourseID becomes "0" instead; the row has
                                // already failed by then.
                                if (!string.IsNullOrEmpty(currentDataItem.CourseID))
                                {
                                    currentDataItem.CourseID = currentDataItem.CourseID.Substring(0, currentDataItem.CourseID.Length - 1);
                                }
                                else
                                {
                                    currentDataItem.CourseID = "0";
                                }
                            }
                        }
                        // Added even when the row failed one or more rules.
                        dataItemList.Add(currentDataItem);
                }
            }
            
            // 4. 返回结果
            pCheckItems = dataItemList.ToArray();
            // Both out arrays are always assigned. For empty input they are empty and the method
            // returns true.
            oResults = oCheckResults.ToArray();
            return boIsPassCheck;
        }

        /// <summary>
        /// 装载
        /// </summary>
        /// <param name="pItems"></param>
        /// <returns></returns>
        protected override int Load(IExcelETLDataItem[] pItems)
        {
            // Null or empty input returns 0 without opening a transaction.
            if (pItems != null && pItems.Length > 0)
            {
                WSUserInfo userInfo = base.CurrentUserInfo as WSUserInfo;

                //源转换

                

                TransactionHelper transHelper = new TransactionHelper(userInfo);
                ConsultETCLDataItem[] lstItem = null;
                
                lstItem = ConvertTo<ConsultETCLDataItem>(pItems).ToArray();
                // One transaction covers every row, so all consultation and log records commit
                // together or the catch rolls them back. The using block disposes the
                // transaction's connection when the loop ends or an exception escapes.
                IDbTransaction trans = transHelper.CreateTransaction();
                using (trans.Connection)
                {
                    try
                    {
                        //意向度对象
                        MS46_SaleConsultDAO dfSC = new MS46_SaleConsultDAO(userInfo);

                        MS46_SaleConsultInfo info = new MS46_SaleConsultInfo();

                        //跟进方式对象
                        TS46_03_FollowTypeLogDAO dfFTL = new TS46_03_FollowTypeLogDAO(userInfo);
                        TS46_03_FollowTypeLogInfo infoFTL = new TS46_03_FollowTypeLogInfo();

                        for (int i = 0; i < lstItem.Length; i++)
                        {
                            ConsultETCLDataItem currentItem = lstItem[i];
                            // A fresh consult info object is made per row, replacing the one
                            // created before the loop.
                            info=new MS46_SaleConsultInfo();
                            info.TID = Guid.NewGuid();
                            // Builds a per-row order number. The row counter is left-padded and
                            // cut to its last two digits (row 1 gives "01", row 123 gives "23")
                            // and appended to the current time as yyyyMMddHHmmssfff. The first two
                            // characters of the year are then dropped, leaving 17 characters.
                            string str_no= "00000" + Convert.ToString(i + 1);
                            string si_no=   str_no.Substring(str_no.Length - 2, 2);
                            string s_no = DateTime.Now.ToString("yyyyMMddHHmmssfff")+si_no;

                            s_no=s_no.Substring(2,s_no.Length-2);
                            info.OrderNo = s_no;
                            info.CustomSource = "新增";
                            info.StudentID ="";

                            info.StudentName = currentItem.StudentName;
                            
                            // "男" maps to 1, "女" maps to 0, and anything else, including an empty
                            // cell, maps to 2.
                            if (currentItem.Sex == "男")
                            {
                                info.Sex = 1;
                            }
                            else
                            {
                                info.Sex = currentItem.Sex == "女"?0:2;
                            }
                            
                            info.ParentName = currentItem.ParentName;
                            // Stores the mobile number, which Check required and de-duplicated, as
                            // the parent's phone.
                            info.ParentTel = currentItem.PhoneNo;
                            info.OldSchoolName = currentItem.Address;
                            info.InvitationPerson = currentItem.YaoPerson;
                            // The age in years becomes a birth date by going back age×12 months
                            // from now, rounded to whole months, so age 3.5 gives -42 months. The
                            // text assigned first is replaced by that computed date.
                            if (!String.IsNullOrEmpty(currentItem.Birthday))
                            {
                                info.Birthday = currentItem.Birthday;
                                Int32 i_month=(Int32)Math.Round(-1*Convert.ToDouble(currentItem.Birthday)*12);
                                info.Birthday=DateTime.Now.AddMonths(i_month).ToString("yyyy-MM-dd");
                            }
                            // Check stored the IDs as strings, so they are converted here. A
                            // missing channel or list source leaves the property untouched.
                            if (!String.IsNullOrEmpty(currentItem.ChannelID))
                            {
                                info.ChannelID = Convert.ToInt32(currentItem.ChannelID);
                            }
                            if (!String.IsNullOrEmpty(currentItem.ConsultTypeID))
                            {
                                info.ConsultType = Convert.ToInt32(currentItem.ConsultTypeID);
                            }
                            // A missing intention level is stored as 1.
                            if (!String.IsNullOrEmpty(currentItem.IntentionLevelID))
                            {
                                info.IntentionLevel = Convert.ToInt32(currentItem.IntentionLevelID);
                            }
                            else
                            {
                                info.IntentionLevel = 1;
                            }
                            // CourseID holds comma-joined IDs such as "12,15", or "0".
                            if (!String.IsNullOrEmpty(currentItem.CourseID))
                            {
                                info.ListCourseID= currentItem.CourseID;
                            }
                            if (!String.IsNullOrEmpty(currentItem.CourseName))
                            {
                                info.ListCourseName = currentItem.CourseName;
                            }
                            info.Content = currentItem.Content;
                            info.Stage = currentItem.Stage;
                            // LastFollowType and the log's FollowType are both 1, so each imported
                            // consult starts with one matching follow-up log entry.
                            info.LastFollowType = 1;

                            // The log info object is created once before the loop and reused. Each
                            // row gives it a new TID and links it to this row's consult through
                            // ConsultID.
                            infoFTL.TID = Guid.NewGuid();
                            infoFTL.ConsultID = info.TID.ToString();
                            infoFTL.FollowType = 1;

                            // The consult is created before its log, and both use the shared
                            // transaction.
                            dfSC.Create(info, trans);
                            dfFTL.Create(infoFTL, trans);

                        }
                        //保存数据，并释放资源
                        
                        trans.Commit();
                    }
                    catch
                    {
                        // Rolls back only while the connection is still open, then rethrows the
                        // original exception so the caller sees the failure.
                        if (trans.Connection != null && trans.Connection.State == ConnectionState.Open) trans.Rollback();
                        throw;
                    }
                }
                // Returns the number of items written. Any failure throws, so this equals the
                // input length.
                return lstItem.Length;
                
            }
            return 0;
        }
    }
}
