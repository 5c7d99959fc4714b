/*
 * Reads every worksheet of an Excel workbook into a DataTable and hands each one to subclass hooks
 * that turn its rows into data items and check them. Load runs only when every sheet passed.
 * Process sets the order: SetColumnMappings fills a new ColumnMapping once per call, and then for
 * each sheet CurrentWorkSheet is set, the sheet is read and Transfer runs. A
 * MissingColumnException from reading or converting a sheet becomes a schema result, and that
 * sheet's checks are skipped. Each item's OriginalRow is filled from the DataTable row that its
 * RowIndex points to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DALMERO.Infrastructure.Utility.App;
using NPOI.SS.UserModel;

namespace DALMERO.Infrastructure.Utility.ETCL
{
    /// <summary>
    /// 当前处理的工作表
    /// </summary>
    public class ExcelWorkSheet
    {
        /// <summary>
        /// 工作表名
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Excel工作表批量导入模板: 逐个工作表 转换(Transfer) - 检查(Check), 全部检查通过后装载(Load)
    /// </summary>
    public abstract class ExcelWorkSheetETLTemplate
    {
        protected ExcelWorkSheetETLTemplate(BasicUserInfo pUserInfo)
        {
            CurrentUserInfo = pUserInfo;
        }

        /// <summary>
        /// 当前用户信息
        /// </summary>
        protected BasicUserInfo CurrentUserInfo { get; private set; }

        /// <summary>
        /// 列映射
        /// </summary>
        protected ColumnMapping Mapping { get; private set; }

        /// <summary>
        /// 当前工作表
        /// </summary>
        protected ExcelWorkSheet CurrentWorkSheet { get; private set; }

        /// <summary>
        /// 导入Excel文件(.xls或.xlsx), 每个工作表首行为列标题
        /// </summary>
        /// <param name="pExcelFile">Excel文件路径</param>
        /// <param name="oResults">检查结果(未通过的各项)</param>
        /// <param name="oLoadedCount">装载的行数</param>
        /// <returns>是否全部检查通过</returns>
        public bool Process(string pExcelFile, out CheckResult[] oResults, out int oLoadedCount)
        {
            // A new mapping is created on each call, so mappings from an earlier Process call do
            // not carry over; the subclass fills it before any sheet is read.
            Mapping = new ColumnMapping();
            SetColumnMappings();
            List<CheckResult> results = new List<CheckResult>();
            List<IExcelETLDataItem[]> checkedSheets = new List<IExcelETLDataItem[]>();
            bool isPass = true;
            IWorkbook workbook;
            // The stream is closed as soon as the workbook is built; WorkbookFactory detects
            // whether the file is .xls or .xlsx.
            using (FileStream fs = File.OpenRead(pExcelFile))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                // This must be set before Transfer, because EnsureDataTableStructureIsValidate
                // names the sheet in its message from CurrentWorkSheet.
                CurrentWorkSheet = new ExcelWorkSheet { Name = sheet.SheetName };
                DataTable table;
                IExcelETLDataItem[] items;
                try
                {
                    table = ReadSheet(sheet);
                    items = Transfer(table);
                }
                catch (MissingColumnException ex)
                {
                    // The exception comes from a duplicate header in ReadSheet or a missing column
                    // in Transfer. The result has no CheckedDataItem, and later sheets are still
                    // read, so one run reports the problems of all sheets.
                    isPass = false;
                    results.Add(new CheckResult { CheckType = CheckType.SchemaCheck, ServerityLevel = ServerityLevel.ErrorAndIgnoreOtherCheck, Message = ex.Message });
                    continue;
                }
                foreach (IExcelETLDataItem item in items)
                {
                    // RowIndex is 1-based and counts kept DataTable rows, not sheet rows, because
                    // ReadSheet drops blank rows. Example: header on sheet row 0, row 1 blank, row
                    // 2 filled, so the item with RowIndex 1 reads table.Rows[0], the sheet's row
                    // 2. Transfer must keep RowIndex between 1 and Rows.Count.
                    DataRow row = table.Rows[item.RowIndex - 1];
                    // The column names are unique because ReadSheet rejects duplicate headers, so
                    // ToDictionary cannot hit a repeated key.
                    item.OriginalRow = table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c].ToString());
                }
                CheckResult[] sheetResults;
                IExcelETLDataItem[] checkedItems;
                // With &=, one failing sheet fails the whole run, but the remaining sheets are
                // still checked and their results collected.
                isPass &= Check(items, sheet.SheetName, out sheetResults, out checkedItems);
                results.AddRange(sheetResults);
                checkedSheets.Add(checkedItems);
            }
            oResults = results.ToArray();
            // When any sheet failed, nothing is loaded and the count is 0. Otherwise Load runs
            // once per sheet, in sheet order, and the row counts are added up.
            oLoadedCount = isPass ? checkedSheets.Sum(items => Load(items)) : 0;
            return isPass;
        }

        /// <summary>
        /// The header is the sheet's first physical row. Only header cells with non-blank displayed
        /// text become columns, and columnIndexes records the sheet column behind each DataTable
        /// column, so data under a blank header is ignored. When there is no header row, an empty
        /// table with no columns is returned.
        /// </summary>
        private static DataTable ReadSheet(ISheet pSheet)
        {
            DataTable table = new DataTable(pSheet.SheetName);
            IRow header = pSheet.GetRow(pSheet.FirstRowNum);
            if (header == null)
            {
                return table;
            }
            DataFormatter formatter = new DataFormatter();
            List<int> columnIndexes = new List<int>();
            foreach (ICell cell in header.Cells.Where(c => formatter.FormatCellValue(c).Trim() != ""))
            {
                if (table.Columns.Contains(formatter.FormatCellValue(cell).Trim()))
                {
                    throw new MissingColumnException(string.Format("工作表[{0}]的列[{1}]重复.", pSheet.SheetName, formatter.FormatCellValue(cell).Trim()));
                }
                table.Columns.Add(formatter.FormatCellValue(cell).Trim());
                columnIndexes.Add(cell.ColumnIndex);
            }
            // Data rows run from just below the header to LastRowNum inclusive. A row that was
            // never created gives empty strings, and a row whose values are all blank is not
            // added.
            for (int r = pSheet.FirstRowNum + 1; r <= pSheet.LastRowNum; r++)
            {
                IRow row = pSheet.GetRow(r);
                string[] values = columnIndexes.Select(c => row == null ? "" : formatter.FormatCellValue(row.GetCell(c))).ToArray();
                if (values.Any(v => v.Trim() != ""))
                {
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>
        /// 确认源数据表包含全部必须存在的列, 否则抛出MissingColumnException
        /// </summary>
        protected void EnsureDataTableStructureIsValidate(DataTable pTable, string[] pMustExistColumns)
        {
            // All missing columns are reported in one message; for required columns A and B both
            // absent, the text lists them as [A],[B].
            string[] missing = pMustExistColumns.Where(c => !pTable.Columns.Contains(c)).ToArray();
            if (missing.Length > 0)
            {
                // Process converts this exception into a schema result only when it is thrown
                // during ReadSheet or Transfer.
                throw new MissingColumnException(string.Format("工作表[{0}]缺少列[{1}].", CurrentWorkSheet.Name, string.Join("],[", missing)));
            }
        }

        /// <summary>
        /// 将数据项转为具体类型
        /// </summary>
        protected IEnumerable<T> ConvertTo<T>(IExcelETLDataItem[] pItems)
        {
            // Cast is lazy, so an item that is not a T throws InvalidCastException only when the
            // sequence is enumerated.
            return pItems.Cast<T>();
        }

        /// <summary>
        /// 设置列映射
        /// </summary>
        protected abstract void SetColumnMappings();

        /// <summary>
        /// 转换: 源数据表的每行转为一个数据项
        /// </summary>
        protected abstract IExcelETLDataItem[] Transfer(DataTable pSourceDataTable);

        /// <summary>
        /// 检查: 返回是否全部通过, 及检查结果和检查后的数据项
        /// </summary>
        protected abstract bool Check(IExcelETLDataItem[] pDataItems, string SheetName, out CheckResult[] oResults, out IExcelETLDataItem[] pCheckItems);

        /// <summary>
        /// 装载: 保存数据项, 返回保存的行数
        /// </summary>
        protected abstract int Load(IExcelETLDataItem[] pItems);
    }

    /// <summary>
    /// 工作表缺少必须存在的列(或列标题重复)
    /// </summary>
    public class MissingColumnException : Exception
    {
        /// <summary>
        /// The same exception type is thrown for duplicate headers as well as for missing columns.
        /// </summary>
        public MissingColumnException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
