/*
 * Turns the rows of an Excel worksheet into new question-bank records for talk items. Transfer
 * reads each row into a QsBankETCLDataItem of trimmed strings covering mode, English and Chinese
 * text, theme, scene and edition. Check looks up theme, scene, edition and question mode in
 * dictionary tables, writes the matching keys onto the item, and collects an error for each blank
 * mode or unknown name. Load inserts one MS71_QuestionsBankInfo per item in a single transaction,
 * reading the *ID fields that only Check fills in.
 */
using DALMERO.BLL.ETCL.Model;
using WS.DAL;
using WS.DAL.Base;
using WS.DAL.Module;
using WS.Entity;
using DALMERO.Infrastructure.Utility.ETCL;
using WS.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace DALMERO.BLL.ETCL
{
    /// <summary>
    /// 题库Talk ETL
    /// </summary>
    public class QuestionBankTalkETCL : ExcelWorkSheetETLTemplate
    {
        /// <summary>
        /// CurrentUserInfo later returns the user info given here; the DAOs and the transaction
        /// helper are built from it.
        /// </summary>
        public QuestionBankTalkETCL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }


        /// <summary>
        /// Pairs six item property names with worksheet header texts, each added with true as the
        /// third argument. Transfer reads cells by these headers, and Check's error messages quote
        /// them.
        /// </summary>
        protected override void SetColumnMappings()
        {
            base.Mapping.Add("QsMode", "题型", true);
            base.Mapping.Add("EnTitle", "英文文本", true);
            base.Mapping.Add("CnTitle", "中文文本", true);
            base.Mapping.Add("ThemeType", "主题", true);
            base.Mapping.Add("SceneType", "场景", true);    
            base.Mapping.Add("EditionType", "版本", true);
           
        }


        protected override Infrastructure.Utility.ETCL.IExcelETLDataItem[] Transfer(System.Data.DataTable pSourceDataTable)
        {
            List<IExcelETLDataItem> dataItems = new List<IExcelETLDataItem>();
            // A null or row-less table returns an empty array without running the structure check.
            if (pSourceDataTable != null && pSourceDataTable.Rows.Count > 0)
            {
                // Checked once, before any cell is read, against the headers returned for the
                // mappings.
                EnsureDataTableStructureIsValidate(pSourceDataTable, Mapping.GetMustExistsTargetColumnNames());
                WSUserInfo userInfo = CurrentUserInfo as WSUserInfo;
                TrimTransferor trimTransferor = new TrimTransferor();
                for (int i = 0; i < pSourceDataTable.Rows.Count; i++)
                {
                    DataRow row = pSourceDataTable.Rows[i];
                    QsBankETCLDataItem dataItem = new QsBankETCLDataItem();

                    //试题题型
                    dataItem.QsMode = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("QsMode"), trimTransferor);
                    //英文文本                    
                    dataItem.EnTitle = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("EnTitle"), trimTransferor);
                    //中文文本
                    dataItem.CnTitle = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("CnTitle"), trimTransferor);
                    //主题
                    dataItem.ThemeType = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("ThemeType"), trimTransferor);
                    //场景
                    dataItem.SceneType = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("SceneType"), trimTransferor);
                    //版本
                    dataItem.EditionType = Infrastructure.Utility.ETCL.Transform.ToString(row, Mapping.GetTargetColumnNameBy("EditionType"), trimTransferor);
                     
                    // RowIndex starts at 1 for the first data row (i = 0).
                    dataItem.RowIndex = i + 1;
                    dataItem.SheetName = CurrentWorkSheet.Name;
                    dataItems.Add(dataItem);
                }
            }
            return dataItems.ToArray();
        }


        /// <summary>
        /// Returns false if any row produced at least one error. Every item still comes back in
        /// pCheckItems, and each problem gets its own entry in oResults.
        /// </summary>
        protected override bool Check(Infrastructure.Utility.ETCL.IExcelETLDataItem[] pDataItems, string SheetName, out Infrastructure.Utility.ETCL.CheckResult[] oResults, out Infrastructure.Utility.ETCL.IExcelETLDataItem[] pCheckItems)
        {

            WSUserInfo userInfo = CurrentUserInfo as WSUserInfo;
            //题干字典类
            QuestionBankDAO QBDao = new QuestionBankDAO(userInfo);
            //主题
            DataTable dtTheme = QBDao.GetQsCommonType("Q009").Tables[0];
            //场景
            DataTable dtScene = QBDao.GetQsCommonType("Q002").Tables[0];
            //版本
            DataTable dtEdition = QBDao.GetQsCommonType("Q001").Tables[0];
            //题型
            DataTable dtQsMode = QBDao.GetQuestionModeList().Tables[1];

            bool isOk = true;
            List<CheckResult> lstCheckResult = new List<CheckResult>();
            QsBankETCLDataItem[] items = null;
            List<IExcelETLDataItem> Lst = new List<IExcelETLDataItem>();



            items = base.ConvertTo<QsBankETCLDataItem>(pDataItems).ToArray();
            if (items != null && items.Length > 0)
            {
                Infrastructure.Utility.ISpecification<Infrastructure.Utility.ETCL.IETLDataItem> notNullChecker = new Infrastructure.Utility.ETCL.NotNullChecker();
                for (int i = 0; i < items.Length; i++)
                {
                    //本行数据
                    QsBankETCLDataItem _CurrentItem = items[i];
                    // A blank question mode gives one required-field error; the mode lookup below
                    // skips blank values, so it adds no second error.
                    if (string.IsNullOrEmpty(_CurrentItem.QsMode))
                    {
                        isOk = false;
                        CheckResult _CheckResult = new CheckResult();
                        _CheckResult.CheckedDataItem = _CurrentItem;
                        _CheckResult.CheckType = CheckType.SchemaCheck;
                        _CheckResult.ServerityLevel = ServerityLevel.Error;
                        _CheckResult.Message = string.Format("[{0}]不能为空.", base.Mapping.GetTargetColumnNameBy("QsMode"));

                        lstCheckResult.Add(_CheckResult);
                    }

                    // PID is the optional parent-key prefix, cleared before each lookup that can
                    // have a parent so a parent found for theme cannot leak into scene.
                    string PID = "";
                    //主题
                    if (!string.IsNullOrEmpty(_CurrentItem.ThemeType))
                    {
                        // Doubling single quotes keeps the cell text a valid literal in the filter
                        // expression. If several rows share the Value, the first one wins.
                        DataRow[] dr = dtTheme.Select(" Value='" + _CurrentItem.ThemeType.Replace("'", "''") + "'");
                        if (dr.Length > 0)
                        {
                            // With a parent, the stored ID is the parent's Key, a comma, then the
                            // row's own Key. Example: own Key B and a parent row with Key A give
                            // ThemeTypeID "A,B". With no ParentID, or no row with that TID, it is
                            // "B".
                            if (!string.IsNullOrEmpty(dr[0]["ParentID"].ToString()))
                            {
                                DataRow[] drp = dtTheme.Select(" TID='" + dr[0]["ParentID"].ToString() + "'");
                                if (drp.Length > 0)
                                {
                                    PID = drp[0]["Key"].ToString() + ",";
                                }
                            }
                            _CurrentItem.ThemeTypeID = PID + dr[0]["Key"].ToString();

                        }
                        else
                        {
                            // An unknown theme makes the whole check fail and leaves ThemeTypeID
                            // unset; the other fields of the row are still checked.
                            isOk = false;
                            CheckResult _CheckResult = new CheckResult();
                            _CheckResult.CheckedDataItem = _CurrentItem;
                            _CheckResult.CheckType = CheckType.SchemaCheck;
                            _CheckResult.ServerityLevel = ServerityLevel.Error;
                            _CheckResult.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", base.Mapping.GetTargetColumnNameBy("ThemeType"), _CurrentItem.ThemeType);

                            lstCheckResult.Add(_CheckResult);
                        }
                    }

                    // Scene uses the same parent-prefix rule, starting from an empty prefix.
                    PID = "";
                    //场景
                    if (!string.IsNullOrEmpty(_CurrentItem.SceneType))
                    {
                        DataRow[] dr = dtScene.Select(" Value='" + _CurrentItem.SceneType.Replace("'", "''") + "'");
                        if (dr.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(dr[0]["ParentID"].ToString()))
                            {
                                DataRow[] drp = dtScene.Select(" TID='" + dr[0]["ParentID"].ToString() + "'");
                                if (drp.Length > 0)
                                {
                                    PID = drp[0]["Key"].ToString() + ",";
                                }
                            }
                            _CurrentItem.SceneTypeID = PID + dr[0]["Key"].ToString();

                        }
                        else
                        {
                            isOk = false;
                            CheckResult _CheckResult = new CheckResult();
                            _CheckResult.CheckedDataItem = _CurrentItem;
                            _CheckResult.CheckType = CheckType.SchemaCheck;
                            _CheckResult.ServerityLevel = ServerityLevel.Error;
                            _CheckResult.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", base.Mapping.GetTargetColumnNameBy("SceneType"), _CurrentItem.SceneType);

                            lstCheckResult.Add(_CheckResult);
                        }
                    }


                    //版本
                    if (!string.IsNullOrEmpty(_CurrentItem.EditionType))
                    {
                        // Editions store only the matched Key, with no parent prefix.
                        DataRow[] dr = dtEdition.Select(" Value='" + _CurrentItem.EditionType.Replace("'", "''") + "'");
                        if (dr.Length > 0)
                        {
                            _CurrentItem.EditionTypeID = dr[0]["Key"].ToString();

                        }
                        else
                        {
                            isOk = false;
                            CheckResult _CheckResult = new CheckResult();
                            _CheckResult.CheckedDataItem = _CurrentItem;
                            _CheckResult.CheckType = CheckType.SchemaCheck;
                            _CheckResult.ServerityLevel = ServerityLevel.Error;
                            _CheckResult.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", base.Mapping.GetTargetColumnNameBy("EditionType"), _CurrentItem.EditionType);

                            lstCheckResult.Add(_CheckResult);
                        }
                    }

                    //题型
                    if (!string.IsNullOrEmpty(_CurrentItem.QsMode))
                    {
                        DataRow[] dr = dtQsMode.Select(" ModeName='" + _CurrentItem.QsMode.Replace("'", "''") + "'");
                        if (dr.Length > 0)
                        {
                            _CurrentItem.QsModeID = dr[0]["TID"].ToString();

                        }
                        else
                        {
                            isOk = false;
                            CheckResult _CheckResult = new CheckResult();
                            _CheckResult.CheckedDataItem = _CurrentItem;
                            _CheckResult.CheckType = CheckType.SchemaCheck;
                            _CheckResult.ServerityLevel = ServerityLevel.Error;
                            _CheckResult.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", base.Mapping.GetTargetColumnNameBy("QsMode"), _CurrentItem.QsMode);

                            lstCheckResult.Add(_CheckResult);
                        }
                    }
                    // Items with errors are included as well, so the caller must use the return
                    // value and oResults to filter them.
                    Lst.Add(_CurrentItem);
                }
            }

            pCheckItems = Lst.ToArray();
            oResults = lstCheckResult.ToArray();
            return isOk;
        }


        /// <summary>
        /// Returns the number of items converted once every insert commits. Returns 0 for null or
        /// empty input, without creating a transaction.
        /// </summary>
        protected override int Load(Infrastructure.Utility.ETCL.IExcelETLDataItem[] pItems)
        {
            if (pItems != null && pItems.Length > 0)
            {
                WSUserInfo userInfo = CurrentUserInfo as WSUserInfo;
                //创建事务
                TransactionHelper transHelper = new TransactionHelper(userInfo);
                QsBankETCLDataItem[] newItems = null;
                newItems = base.ConvertTo<QsBankETCLDataItem>(pItems).ToArray();
                // One transaction covers all inserts, so any failure discards the whole batch.
                IDbTransaction transaction = transHelper.CreateTransaction();
                // The using block disposes the transaction's connection after both commit and
                // failure.
                using (transaction.Connection)
                {
                    try
                    {
                        MS71_QuestionsBankDAO ms71DAO = new MS71_QuestionsBankDAO(userInfo);
                        //新增的数据
                        MS71_QuestionsBankInfo entity = new MS71_QuestionsBankInfo();

                        for (int i = 0; i < newItems.Length; i++)
                        {
                            QsBankETCLDataItem newItem = newItems[i];

                            Guid tid = Guid.NewGuid();

                            // Each item gets a new entity, so properties from one row cannot
                            // remain on the next.
                            entity = new MS71_QuestionsBankInfo();
                            entity.TID = tid ;
                            // Fixed values shared by every record: the ele_Mode text, the three
                            // IsShow flags set to 1, and IsEnabled set to 0.
                            entity.ele_Mode = "题干";                                              
                            entity.Qs_Mode = newItem.QsModeID;/*试题题型*/
                            entity.IsShowAudio = 1;
                            entity.IsShowImg= 1;
                            entity.IsShowTitle = 1;
                            entity.IsEnabled = 0;
                            entity.EN_Title = newItem.EnTitle;
                            entity.CN_Title = newItem.CnTitle;
                            // A classification is copied only when Check found a key for it.
                            // Otherwise the entity keeps its default value for that property.
                            if (!string.IsNullOrEmpty(newItem.ThemeTypeID))
                            {
                                entity.theme_type = newItem.ThemeTypeID;/*主题*/
                            }
                            if (!string.IsNullOrEmpty(newItem.SceneTypeID))
                            {
                                entity.scene_type = newItem.SceneTypeID;/*场景*/
                            }
                            if (!string.IsNullOrEmpty(newItem.EditionTypeID))
                            {
                                entity.edition_type = newItem.EditionTypeID;/*版本*/
                            }
                            ms71DAO.Create(entity, transaction);
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        // Rollback runs only while the connection is open. The original exception
                        // is then rethrown unchanged.
                        if (transaction.Connection != null && transaction.Connection.State == ConnectionState.Open)
                        {
                            transaction.Rollback();
                        }
                        throw;
                    }
                }
                // Reports the number of items handed in, not an affected-row count from the
                // database.
                return newItems.Length ;
            }
            else
            {
                return 0;
            }
        }
        
    }
}
