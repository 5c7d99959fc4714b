/*
 * Imports a sheet of word questions from Excel into the question bank. It works in three steps:
 * Transfer turns each row into a QsBankETCLDataItem, Check resolves each item's text values to IDs
 * from lookup tables, and Load inserts one question-bank record per item in a single transaction.
 * SetColumnMappings supplies the property-to-header pairs that Transfer and Check look up through
 * Mapping. The ID properties that Load writes are set only by Check in this class, so Check has to
 * run on the items before Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using DALMERO.Infrastructure.Utility.ETCL;
using DALMERO.BLL.ETCL.Model;
using WS.DAL.Module;
using WS.Entity;
using DALMERO.Infrastructure.Utility;
using WS.DAL;
using WS.Utility;
using WS.DAL.Base;


namespace DALMERO.BLL.ETCL
{
    /// <summary>
    /// Fills in the mapping and the transfer, check and load steps of ExcelWorkSheetETLTemplate for
    /// one worksheet of word questions.
    /// </summary>
    public class QuestionBankWordETCL: ExcelWorkSheetETLTemplate
    {
        public QuestionBankWordETCL(WSUserInfo pUserInfo) : base(pUserInfo) { }
        /// <summary>
        /// Each entry pairs a QsBankETCLDataItem property name with the sheet's column header. All
        /// eight pass true. Transfer reads cells, and Check builds its messages, by asking
        /// GetTargetColumnNameBy for the header that belongs to a property name, so renaming either
        /// side here must match those calls.
        /// </summary>
        protected override void SetColumnMappings()
        {
            this.Mapping.Add("QsMode", "题型", true);
            this.Mapping.Add("EnTitle", "英文文本", true);
            this.Mapping.Add("CnTitle", "中文文本", true);
            this.Mapping.Add("WordType", "词类", true);
            this.Mapping.Add("NameType", "分类", true);
            this.Mapping.Add("VowelType", "所属元音", true);
            this.Mapping.Add("ConsonantType", "所属辅音", true);
            this.Mapping.Add("EditionType", "版本", true);
        }

        /// <summary>
        /// Reads every row of the sheet, in order, into one item each, without checking any values.
        /// </summary>
        protected override IExcelETLDataItem[] Transfer(System.Data.DataTable pSourceDataTable)
        {
            List<IExcelETLDataItem> _result = new List<IExcelETLDataItem>();
            // A null or empty table skips all work and yields an empty array rather than null.
            if (pSourceDataTable != null && pSourceDataTable.Rows.Count > 0)
            {

                // Checks that the table has the mapped header columns before any row is read.
                base.EnsureDataTableStructureIsValidate(pSourceDataTable, this.Mapping.GetMustExistsTargetColumnNames());
                // One TrimTransferor is shared by every cell read. Each value is passed through it
                // as it is read.
                TrimTransferor _trimTransferor = new TrimTransferor();

                for (int i = 0; i < pSourceDataTable.Rows.Count; i++)
                {
                    DataRow row = pSourceDataTable.Rows[i];
                    QsBankETCLDataItem _item = new QsBankETCLDataItem();
                    _item.QsMode = row.ToString(this.Mapping.GetTargetColumnNameBy("QsMode"), _trimTransferor);
                    _item.EnTitle = row.ToString(this.Mapping.GetTargetColumnNameBy("EnTitle"), _trimTransferor);
                    _item.CnTitle = row.ToString(this.Mapping.GetTargetColumnNameBy("CnTitle"), _trimTransferor);
                    _item.WordType = row.ToString(this.Mapping.GetTargetColumnNameBy("WordType"), _trimTransferor);
                    _item.NameType = row.ToString(this.Mapping.GetTargetColumnNameBy("NameType"), _trimTransferor);
                    _item.VowelType = row.ToString(this.Mapping.GetTargetColumnNameBy("VowelType"), _trimTransferor);
                    _item.ConsonantType = row.ToString(this.Mapping.GetTargetColumnNameBy("ConsonantType"), _trimTransferor);
                    _item.EditionType = row.ToString(this.Mapping.GetTargetColumnNameBy("EditionType"), _trimTransferor);

                    // RowIndex is 1-based over the data rows: the first row in Rows (i = 0) is
                    // reported as 1.
                    _item.RowIndex = i + 1;
                    // Stamped on each item so that a check result can say which sheet the row came
                    // from.
                    _item.SheetName = this.CurrentWorkSheet.Name;

                    _result.Add(_item);

                }
            }
            return _result.ToArray();
        }

        /// <summary>
        /// Validates every item and fills in its ID fields. It returns false if any error was
        /// found, but it still continues through all items and puts every item, valid or not, into
        /// pCheckItems, so a caller has to use the return value or oResults to tell failures apart.
        /// </summary>
        protected override bool Check(IExcelETLDataItem[] pDataItems, string SheetName, out CheckResult[] oResults, out IExcelETLDataItem[] pCheckItems)
        {
            WSUserInfo _userInfo = base.CurrentUserInfo as WSUserInfo;
            // Each lookup table is fetched once per call, before the loop, so the number of rows
            // does not change how many DAO calls are made. Each call takes the second table (index
            // 1) of the returned DataSet, and the code string passed picks which list it is.
            DataTable _WordDataTable = new QuestionBankDAO(_userInfo).GetQsCommonType("Q003").Tables[1];
            DataTable _NameDataTable = new QuestionBankDAO(_userInfo).GetQsCommonType("Q005").Tables[1];
            DataTable _VowelDataTable = new QuestionBankDAO(_userInfo).GetQsCommonType("Q010").Tables[1];
            DataTable _ConsonantDataTable = new QuestionBankDAO(_userInfo).GetQsCommonType("Q011").Tables[1];
            DataTable _EditionDataTable = new QuestionBankDAO(_userInfo).GetQsCommonType("Q001").Tables[1];
            DataTable _QsDataTable = new QuestionBankDAO(_userInfo).GetQuestionModeList().Tables[1];
            



            // Starts true and can only be set to false, so one bad field in any row makes the
            // whole check fail.
            bool _result = true;
            List<CheckResult> _checkResult = new List<CheckResult>();
            QsBankETCLDataItem[] _myItems = null;
            List<IExcelETLDataItem> _checkItems = new List<IExcelETLDataItem>();
            // The loop below reads and writes the properties of the converted QsBankETCLDataItem
            // objects.
            _myItems = base.ConvertTo<QsBankETCLDataItem>(pDataItems).ToArray();

            if (_myItems != null && _myItems.Length > 0)
            {
                for (int i = 0; i < _myItems.Length; i++)
                {
                    QsBankETCLDataItem item = _myItems[i];

                    // A missing QsMode is the only empty value reported as an error. The other
                    // five type fields are optional: when blank they are skipped, their ID stays
                    // unset, and no result is added.
                    if (string.IsNullOrEmpty(item.QsMode))
                    {
                        _result = false;
                        CheckResult _chkRet = new CheckResult();
                        _chkRet.CheckedDataItem = item;
                        _chkRet.CheckType = CheckType.DataTypeCheck;
                        _chkRet.ServerityLevel = ServerityLevel.Error;
                        _chkRet.Message = String.Format("[{0}]不能为空.", this.Mapping.GetTargetColumnNameBy("QsMode"));
                        _checkResult.Add(_chkRet);
                    }

                    // Holds the "parentKey," prefix for the type lookup that is running. Each
                    // later block clears it first, so a prefix from an earlier field cannot leak
                    // into the next ID.
                    string FatherTypeID = "";

                    if (!string.IsNullOrEmpty(item.WordType))
                    {
                        // Matches the cell text against the Value column. Single quotes are
                        // doubled because DataTable.Select uses quoted string literals, so a value
                        // such as O'Neil would otherwise break the filter expression. When several
                        // rows match, only the first is used.
                        DataRow[] _rows = _WordDataTable.Select(" Value='" + item.WordType.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {
                            // An entry with a ParentID gets its parent's Key in front of its own.
                            // Only one level is followed: the parent's own parent is not looked
                            // up.
                            if (!string.IsNullOrEmpty(_rows[0]["ParentID"].ToString()))
                            {
                                DataRow[] _ParentRows = _WordDataTable.Select(" TID='" + _rows[0]["ParentID"].ToString() + "'");
                                if (_ParentRows.Length > 0)
                                {
                                    FatherTypeID = _ParentRows[0]["Key"].ToString() + ",";
                                }
                            }
                            
                            // Example: if the matched row has Key "B2" and its ParentID points to
                            // a row whose Key is "A1", WordTypeID becomes "A1,B2". With no
                            // ParentID, or a ParentID that matches no TID, it is just "B2".
                            item.WordTypeID = FatherTypeID + _rows[0]["Key"].ToString();
                        }
                        else
                        {
                            // An unknown value is reported with the cell text, and the item is
                            // still passed on with WordTypeID left unset.
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("WordType"), item.WordType);
                            _checkResult.Add(_chkRet);
                        }
                    }

                    if (!string.IsNullOrEmpty(item.NameType))
                    {
                        // The same lookup and parent-prefix rule as for WordType, applied to the
                        // NameType table, with the result written to NameTypeID.
                        FatherTypeID = "";
                        DataRow[] _rows = _NameDataTable.Select(" Value='" + item.NameType.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(_rows[0]["ParentID"].ToString()))
                            {
                                DataRow[] _ParentRows = _NameDataTable.Select(" TID='" + _rows[0]["ParentID"].ToString() + "'");
                                if (_ParentRows.Length > 0)
                                {
                                    FatherTypeID = _ParentRows[0]["Key"].ToString() + ",";
                                }
                            }
                            item.NameTypeID = FatherTypeID + _rows[0]["Key"].ToString();
                        }
                        else
                        {
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("NameType"), item.NameType);
                            _checkResult.Add(_chkRet);
                        }
                    }



                    // The same pattern again for VowelType, checked against the vowel table and
                    // written to VowelTypeID.
                    if (!string.IsNullOrEmpty(item.VowelType))
                    {
                        FatherTypeID = "";
                        DataRow[] _rows = _VowelDataTable.Select(" Value='" + item.VowelType.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(_rows[0]["ParentID"].ToString()))
                            {
                                DataRow[] _ParentRows = _VowelDataTable.Select(" TID='" + _rows[0]["ParentID"].ToString() + "'");
                                if (_ParentRows.Length > 0)
                                {
                                    FatherTypeID = _ParentRows[0]["Key"].ToString() + ",";
                                }
                            }
                            item.VowelTypeID = FatherTypeID + _rows[0]["Key"].ToString();
                        }
                        else
                        {
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("VowelType"), item.VowelType);
                            _checkResult.Add(_chkRet);
                        }
                    }


                    // The same pattern for ConsonantType, checked against the consonant table and
                    // written to ConsonantTypeID.
                    if (!string.IsNullOrEmpty(item.ConsonantType))
                    {
                        FatherTypeID = "";
                        DataRow[] _rows = _ConsonantDataTable.Select(" Value='" + item.ConsonantType.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(_rows[0]["ParentID"].ToString()))
                            {
                                DataRow[] _ParentRows = _ConsonantDataTable.Select(" TID='" + _rows[0]["ParentID"].ToString() + "'");
                                if (_ParentRows.Length > 0)
                                {
                                    FatherTypeID = _ParentRows[0]["Key"].ToString() + ",";
                                }
                            }
                            item.ConsonantTypeID = FatherTypeID + _rows[0]["Key"].ToString();
                        }
                        else
                        {
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("ConsonantType"), item.ConsonantType);
                            _checkResult.Add(_chkRet);
                        }
                    }


                    // The same pattern for EditionType, checked against the edition table and
                    // written to EditionTypeID.
                    if (!string.IsNullOrEmpty(item.EditionType))
                    {
                        FatherTypeID = "";
                        DataRow[] _rows = _EditionDataTable.Select(" Value='" + item.EditionType.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {


                            if (!string.IsNullOrEmpty(_rows[0]["ParentID"].ToString()))
                            {
                                DataRow[] _ParentRows = _EditionDataTable.Select(" TID='" + _rows[0]["ParentID"].ToString() + "'");
                                if (_ParentRows.Length > 0)
                                {
                                    FatherTypeID = _ParentRows[0]["Key"].ToString() + ",";
                                }
                            }
                            item.EditionTypeID = FatherTypeID + _rows[0]["Key"].ToString();
                        }
                        else
                        {
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("EditionType"), item.EditionType);
                            _checkResult.Add(_chkRet);
                        }
                    }


                    // Runs after the empty check above, so a blank QsMode produces only the
                    // "cannot be empty" error and no second "not found" error.
                    if (!string.IsNullOrEmpty(item.QsMode))
                    {
                        // Question modes are matched on ModeName rather than Value, and they have
                        // no parent handling.
                        DataRow[] _rows = _QsDataTable.Select(" ModeName='" + item.QsMode.Replace("'", "''") + "'");
                        if (_rows.Length > 0)
                        {
                            // The ID comes from the TID column, unlike the type lookups, which use
                            // Key.
                            item.QsModeID = _rows[0]["TID"].ToString();
                        }
                        else
                        {
                            _result = false;
                            CheckResult _chkRet = new CheckResult();
                            _chkRet.CheckedDataItem = item;
                            _chkRet.CheckType = CheckType.DataTypeCheck;
                            _chkRet.ServerityLevel = ServerityLevel.Error;
                            _chkRet.Message = string.Format("系统中[{0}]无法找到值为[{1}]的信息.", this.Mapping.GetTargetColumnNameBy("QsMode"), item.QsMode);
                            _checkResult.Add(_chkRet);
                        }
                    }
                    // Added whether or not the item produced errors. Any ID lookups that succeeded
                    // are already stored on it.
                    _checkItems.Add(item);
                }
            }

            // Both out parameters are always assigned. With no items they are empty arrays, and
            // the method returns true.
            pCheckItems = _checkItems.ToArray();
            oResults = _checkResult.ToArray();
            return _result;
        }
        /// <summary>
        /// Inserts every item in one transaction and returns how many were inserted. It returns 0,
        /// without creating a transaction, when pItems is null or empty.
        /// </summary>
        protected override int Load(IExcelETLDataItem[] pItems)
        {
            if (pItems != null && pItems.Length != 0)
            {
                WSUserInfo _userInfo = CurrentUserInfo as WSUserInfo;
                TransactionHelper _transHelper = new TransactionHelper(_userInfo);
                QsBankETCLDataItem[] _newItems = null;

                _newItems = base.ConvertTo<QsBankETCLDataItem>(pItems).ToArray();
                // One transaction covers all rows, so a failure on any row leaves none of them
                // inserted.
                IDbTransaction tran = _transHelper.CreateTransaction();
                // Disposes the transaction's connection when the block ends, whether it ends by
                // commit, return or rethrow.
                using (tran.Connection)
                {
                    try
                    {

                        MS71_QuestionsBankDAO _DAO = new MS71_QuestionsBankDAO(_userInfo);
                        MS71_QuestionsBankInfo questionsbank = new MS71_QuestionsBankInfo();
                        for (int i = 0; i < _newItems.Length; i++)
                        {
                            QsBankETCLDataItem item = _newItems[i];
                            // Each record gets a new GUID as its TID, so importing the same sheet
                            // twice creates duplicate questions rather than updating existing
                            // ones.
                            Guid _QsID = Guid.NewGuid();
                            questionsbank = new MS71_QuestionsBankInfo();
                            questionsbank.TID = _QsID;
                            // These fixed values are the same for every imported row. In
                            // particular, IsEnabled = 0 means the flag is stored as 0 for each new
                            // record; nothing in the sheet can change it.
                            questionsbank.ele_Mode = "题干";
                            // Reads the ID that Check resolved from the mode name, not the raw
                            // QsMode text.
                            questionsbank.Qs_Mode = item.QsModeID;
                            questionsbank.IsShowAudio = 1;
                            questionsbank.IsShowImg = 1;
                            questionsbank.IsShowTitle = 1;
                            questionsbank.IsEnabled = 0;
                            questionsbank.EN_Title = item.EnTitle;
                            questionsbank.CN_Title = item.CnTitle;
                            // Only IDs that Check resolved are assigned. For a blank or unresolved
                            // field, that property is left at its default on the new
                            // MS71_QuestionsBankInfo.
                            if (!string.IsNullOrEmpty(item.WordTypeID))
                            {
                                questionsbank.word_type = item.WordTypeID;
                            }
                            if(!string.IsNullOrEmpty(item.NameTypeID))
                            {
                                questionsbank.name_type = item.NameTypeID;
                            }
                            if(!string.IsNullOrEmpty(item.VowelTypeID))
                            {
                                questionsbank.vowel_type = item.VowelTypeID;
                            }
                            if(!string.IsNullOrEmpty(item.ConsonantTypeID))
                            {
                                questionsbank.consonant_type = item.ConsonantTypeID;
                            }
                            if(!string.IsNullOrEmpty(item.EditionTypeID))
                            {
                                questionsbank.edition_type = item.EditionTypeID;
                            }

                            // Every insert is passed the same transaction, so all records commit
                            // or roll back together.
                            _DAO.Create(questionsbank, tran);
                        }

                        // The commit happens only after every item has been created.
                        tran.Commit();

                        // The count is the number of items passed in, because each one produced
                        // one Create call.
                        return _newItems.Length;

                    }
                    catch
                    {
                        // Rolls back only while the connection is still open. The exception is
                        // then rethrown, so the caller sees the original failure, and the using
                        // block closes the connection.
                        if (tran.Connection != null && tran.Connection.State == ConnectionState.Open)
                        {
                            tran.Rollback();
                        }
                        throw;
                    }
                }

            }
            // Reached only when there was nothing to load.
            return 0;
        }
    }
}
