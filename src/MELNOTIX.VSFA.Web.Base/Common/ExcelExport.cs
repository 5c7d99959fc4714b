/*
 * Exports a DataTable to an Excel workbook through NPOI, using an XML column layout to choose,
 * order, title, size, format and vertically merge the exported columns. Each public entry point
 * first calls InitializeWorkbook, which stores a new XSSF (.xlsx) or HSSF (.xls) workbook in the
 * shared dynamic field according to ExportConfig. GenerateData_07 or GenerateData then fills that
 * workbook, and WriteToStream serializes it. DownExcelFiles saves the result as one file under
 * E:\. DownPhotoFiles also copies each row's photos into numbered folders beside the workbook,
 * links cells to those folders, zips everything and removes the working folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.XSSF.UserModel;   //引入Excel2007空间下的引用
using System.Xml;
using System.Data.OleDb;
using WS.Utility;
using System.Web.UI.WebControls;

namespace MELNOTIX.VSFA.Web.Base.Common
{
    public class ExcelExport
    {
        private WSUserInfo _currentUserInfo;
        /// <summary>
        /// Typed dynamic so the same calls (CreateSheet, CreateCellStyle, CreateFont, Write) bind
        /// at run time to either HSSFWorkbook or XSSFWorkbook; it is null until InitializeWorkbook
        /// runs, so every generator needs that call first.
        /// </summary>
        private dynamic workbook;
        /// <summary>
        /// Format switch: "02" selects XSSF/.xlsx and a title font height of 15, any other value
        /// selects HSSF/.xls and a height of 300.
        /// </summary>
        private string ExportConfig = "";
        public ExcelExport(WSUserInfo CurrentUserInfo)
        {
            this.CurrentUserInfo = CurrentUserInfo;
            // Nothing in the class changes this value later, so every instance takes the .xlsx
            // path.
            ExportConfig = "02";
        }
        public WSUserInfo CurrentUserInfo
        {
            get { return _currentUserInfo; }
            set { _currentUserInfo = value; }
        }

#region EXCEL OFFICE 2003关键函数

        /// <summary>
        /// Serializes the current workbook into a new in-memory stream; callers use ToArray, which
        /// copies every written byte whatever the stream position.
        /// </summary>
        private MemoryStream WriteToStream()
        {
            MemoryStream file = new MemoryStream();
            workbook.Write(file);
            return file;
        }
        /// <summary>
        /// Fills the HSSF workbook, splitting rows across sheets of at most 65524 data rows each,
        /// named name+0, name+1 and so on. Example: 70000 rows gives 70000/65524 = 1, so two
        /// sheets: q=0 takes 65524 rows and q=1 takes 70000-65524 = 4476. When the count is an
        /// exact multiple, such as 65524, the last sheet gets only its header row.
        /// </summary>
        private void GenerateData(string name, DataTable dt, string tableXml, System.Web.UI.WebControls.ListItemCollection chkDataTableItem, bool IsDownPhto)
        {
            //Sheetの名称 
            if (name == "") name = DateTime.Now.ToString("yyyyMMddHHmmss");

            //行、ヘッダ行を除く
            int rowCount = dt.Rows.Count;

            // Running DataTable row index; it is not reset per sheet, so sheet q starts at
            // DataTable row q*65524.
            int j = 0;

            //グループ数
            for (int q = 0; q <= rowCount / 65524; q++)
            {
                //ドキュメントを作成する
                NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet(name + q);

                // Freezes the header row so it stays in view while scrolling.
                sheet.CreateFreezePane(0, 1);
                NPOI.SS.UserModel.IRow row1 = sheet.CreateRow(0);
                row1.Height = 500;

                //Excelタイトル
                NPOI.SS.UserModel.ICellStyle cellStyleTitile = workbook.CreateCellStyle();
                NPOI.SS.UserModel.IDataFormat format = workbook.CreateDataFormat();
                NPOI.SS.UserModel.IFont fontTitile = workbook.CreateFont();
                fontTitile.Boldweight = 700;
                fontTitile.FontHeight = ExportConfig == "02" ? 15 : 300;
                cellStyleTitile.SetFont(fontTitile);
                cellStyleTitile.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                cellStyleTitile.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                cellStyleTitile.BorderTop = cellStyleTitile.BorderBottom =
                  cellStyleTitile.BorderLeft = cellStyleTitile.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;


                // Per-output-column settings from the XML, indexed by output position m, not by
                // DataTable index; the array is sized by the column count, so the number of
                // matching Column elements must not exceed it.
                MyTable[] treeData = new MyTable[dt.Columns.Count];

                // Maps output position to DataTable column index in XML order, e.g. columnA[0] = 3
                // when the first matching Column element names the fourth DataTable column; later
                // reads use dt.Rows[..][k] with k taken from here.
                ArrayList columnA = new ArrayList();

                //ドキュメントのスタイル設定に基づく表題
                XmlDocument xml = new XmlDocument();
                // tableXml is the XML text itself, not a path; each Column element must carry
                // Name, HeaderText, AutoMerged, Width and Type, because a missing attribute makes
                // GetNamedItem return null and the Value read throws.
                xml.LoadXml(tableXml);

                XmlNodeList nodeList = xml.DocumentElement.SelectNodes("//Table//Columns/Column");

                string Name = "";

                // Unchecked list items remove their columns from the caller's DataTable itself, so
                // the removal lasts after the export; on later HSSF sheets the Contains check
                // makes the repeat a no-op.
                if (chkDataTableItem != null)
                {
                    foreach (ListItem item in chkDataTableItem)
                    {
                        if (!item.Selected && dt.Columns.Contains(item.Value))
                            dt.Columns.Remove(item.Value);
                    }
                }
                // Also commits any pending edits in the caller's table, setting every row's
                // RowState to Unchanged.
                dt.AcceptChanges();

                int m = 0;
                // Column elements drive the output order; a Column whose Name matches no DataTable
                // column (compared case-insensitively) is skipped, and DataTable columns absent
                // from the XML are not exported.
                foreach (XmlNode node in nodeList)
                {
                    Name = node.Attributes.GetNamedItem("Name").Value;
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (Name.ToUpper() == dt.Columns[i].ColumnName.ToUpper())
                        {
                            NPOI.SS.UserModel.ICell cell = row1.CreateCell(m);
                            string Text = node.Attributes.GetNamedItem("HeaderText").Value;
                            cell.SetCellValue(Text);

                            treeData[m] = new MyTable();
                            treeData[m].AutoMerged = node.Attributes.GetNamedItem("AutoMerged").Value;
                            // Width counts characters; SetColumnWidth takes 1/256 of a character,
                            // hence the * 256 below, e.g. "20" gives 5120. Width must parse as an
                            // integer.
                            treeData[m].Width = node.Attributes.GetNamedItem("Width").Value;
                            // Type holds the cell kind before the first dot and an optional detail
                            // after it, e.g. "0.00" is numeric with that format; an empty Type
                            // means plain text.
                            treeData[m].CellType = node.Attributes.GetNamedItem("Type").Value;
                            ////デフォルトの列の幅
                            sheet.SetColumnWidth(m, int.Parse(treeData[m].Width) * 256);

                            columnA.Add(i);
                            // An empty HeaderText falls back to the DataTable column name.
                            if (cell.StringCellValue == "")
                            {
                                cell.SetCellValue(dt.Columns[i].ColumnName);
                            }
                            cell.CellStyle = cellStyleTitile;
                            m += 1;
                            // Stops at the first matching DataTable column, so each Column element
                            // yields at most one output column.
                            break;
                        }
                    }
                }

                //中間データ表示力
                NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
                //中間グリッドの変更線
                cellStyle.BorderTop =
                    cellStyle.BorderLeft =
                    cellStyle.BorderRight =
                    cellStyle.BorderBottom =
                    NPOI.SS.UserModel.BorderStyle.Thin;
                //各列的样式(数值格式、合并居中只用于该列)
                NPOI.SS.UserModel.ICellStyle[] columnStyle = new NPOI.SS.UserModel.ICellStyle[columnA.Count];
                // Each output column gets its own clone of the bordered style, because the number
                // format and centring set below change the style object and would otherwise reach
                // every column.
                for (int j1 = 0; j1 < columnA.Count; j1++)
                {
                    columnStyle[j1] = workbook.CreateCellStyle();
                    columnStyle[j1].CloneStyleFrom(cellStyle);
                }

                // Per column, the start row of an open vertical merge run; 0 marks that no run is
                // open.
                int[] firstRow = new int[columnA.Count];//全て０　代表
                // Rows on this sheet: 65524 for each full sheet and the remainder on the last;
                // sheet row i+1 holds DataTable row j.
                for (int i = 0; i < ((q == rowCount / 65524) ? (rowCount - (q * 65524)) : 65524); i++)
                {
                    row1 = sheet.CreateRow(i + 1);
                    for (int j1 = 0; j1 < columnA.Count; j1++)
                    {
                        // Translates output position j1 back to the DataTable column to read.
                        int k = int.Parse(columnA[j1].ToString());
                        NPOI.SS.UserModel.ICell cell = row1.CreateCell(j1);

                        if (treeData[j1].CellType != "")
                        {
                            try
                            {
                                // Dispatches on the part before the first dot; any parse failure
                                // inside a case jumps to the catch, which writes the raw text
                                // instead, so DBNull (text "") or malformed values still export as
                                // strings.
                                switch (treeData[j1].CellType.Split('.')[0])
                                {
                                    case "0"://int型　
                                        // The whole Type string is looked up as a built-in format
                                        // such as "0" or "0.00"; it is set on the column's shared
                                        // style, so it applies to the entire column.
                                        columnStyle[j1].DataFormat = NPOI.HSSF.UserModel.HSSFDataFormat.GetBuiltinFormat(treeData[j1].CellType);

                                        // Exactly "0" writes an integer via Convert.ToInt32; any
                                        // other "0.x" type writes a double under the format above,
                                        // e.g. "12.5" with "0.00".
                                        if (treeData[j1].CellType == "0")
                                            cell.SetCellValue(Convert.ToInt32(dt.Rows[j][k]));
                                        else
                                            cell.SetCellValue(double.Parse(dt.Rows[j][k].ToString()));
                                        break;
                                    case "1"://表示　varchar 
                                        cell.SetCellValue(dt.Rows[j][k].ToString());
                                        break;
                                    case "2":
                                        // bool.Parse accepts "True" or "False" in any letter case;
                                        // other text goes to the catch.
                                        cell.SetCellValue(bool.Parse(dt.Rows[j][k].ToString()));
                                        break;
                                    case "3":
                                        // Dates are written as formatted text, not as Excel date
                                        // values; the pattern is the text after the first dot, and
                                        // a "3" type without a dot throws on [1] and falls to the
                                        // catch.
                                        cell.SetCellValue(DateTime.Parse(dt.Rows[j][k].ToString()).ToString(treeData[j1].CellType.Split('.')[1]));
                                        break;
                                    default:
                                        cell.SetCellValue(dt.Rows[j][k].ToString());
                                        break;
                                }
                            }
                            catch
                            {
                                cell.SetCellValue(dt.Rows[j][k].ToString());
                            }
                        }
                        else
                        {
                            cell.SetCellValue(dt.Rows[j][k].ToString());
                        }

                        // AutoMerged columns compare this cell's text with the same column one
                        // sheet row up (sheet row i; for i = 0 that is the header). A run opens on
                        // the first equal pair at firstRow = i and closes on the next differing
                        // value with a merge of rows firstRow..i. Example: values A, A, B in sheet
                        // rows 1-3: row 2 equals row 1, so firstRow = 1; row 3 differs, so rows
                        // 1..2 merge and the marker resets.
                        if (treeData[j1].AutoMerged == "1")
                        {
                            if (cell.StringCellValue == sheet.GetRow(i).Cells[j1].StringCellValue)
                            {
                                // Set on the column's shared style, so once any run appears every
                                // cell of that column is centred.
                                columnStyle[j1].Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                                columnStyle[j1].VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                                if (firstRow[j1] == 0)
                                {
                                    firstRow[j1] = i;
                                }
                            }
                            else
                            {
                                if (firstRow[j1] != 0)
                                {
                                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(firstRow[j1], i, j1, j1));
                                    firstRow[j1] = 0;
                                }
                            }
                        }
                        // Assigned after the merge check because that check may have just changed
                        // the style.
                        cell.CellStyle = columnStyle[j1];
                    }
                    // Advances once per written row, keeping the next sheet's first row aligned
                    // with the DataTable.
                    j++;
                }
                // Closes runs still open at the end of the sheet, extending them to the last data
                // row, whose index equals the number of rows on this sheet.
                for (int j1 = 0; j1 < columnA.Count; j1++)
                {
                    if (firstRow[j1] != 0)
                    {
                        sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(firstRow[j1], (q == rowCount / 65524) ? (rowCount - (q * 65524)) : 65524, j1, j1));
                    }
                }

                // Second pass, active only for photo exports: cells of the _Hyperlink column
                // become links to PhotoDir\<sheet row>. This matches the 1-based per-row folders
                // that DownPhotoFiles creates. The cell value stays, but its bordered column style
                // is replaced by a new blue-font style.
                for (int i = 1; i <= ((q == rowCount / 65524) ? (rowCount - (q * 65524)) : 65524); i++)
                {
                    for (int j1 = 0; j1 < columnA.Count; j1++)
                    {
                        if (IsDownPhto)
                        {
                            //写IMG信息 
                            int k = int.Parse(columnA[j1].ToString());
                            if (dt.Columns[k].ColumnName == "_Hyperlink")
                            {
                                NPOI.HSSF.UserModel.HSSFHyperlink link = new NPOI.HSSF.UserModel.HSSFHyperlink(NPOI.SS.UserModel.HyperlinkType.Url);
                                // Backslash separator here; the .xlsx generator uses a forward
                                // slash.
                                link.Address = @"PhotoDir\" + i;
                                sheet.GetRow(i).GetCell(j1).Hyperlink = link;
                                NPOI.SS.UserModel.IFont hlink_font = workbook.CreateFont();
                                hlink_font.Color = NPOI.HSSF.Util.HSSFColor.Blue.Index;
                                NPOI.SS.UserModel.ICellStyle hlink_style = workbook.CreateCellStyle();
                                hlink_style.SetFont(hlink_font);
                                sheet.GetRow(i).GetCell(j1).CellStyle = hlink_style;
                            }
                        }

                    }

                }

            }
        }
        /// <summary>
        /// Applies the same layout rules as GenerateData but puts every row on one sheet named name
        /// with no split; DataTable row i goes to sheet row i+1.
        /// </summary>
        private void GenerateData_07(string name, DataTable dt, string tableXml, ListItemCollection chkDataTableItem, bool IsDownPhto)
        {
            //Sheetの名称 
            if (name == "") name = DateTime.Now.ToString("yyyyMMddHHmmss");

            //ドキュメントを作成する
            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet(name);
            sheet.CreateFreezePane(0, 1);
            NPOI.SS.UserModel.IRow row1 = sheet.CreateRow(0);
            row1.Height = 500;

            //Excelタイトル
            NPOI.SS.UserModel.ICellStyle cellStyleTitile = workbook.CreateCellStyle();
            NPOI.SS.UserModel.IDataFormat format = workbook.CreateDataFormat();
            NPOI.SS.UserModel.IFont fontTitile = workbook.CreateFont();
            fontTitile.Boldweight = 700;
            fontTitile.FontHeight = ExportConfig == "02" ? 15 : 300;
            cellStyleTitile.SetFont(fontTitile);
            cellStyleTitile.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyleTitile.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            cellStyleTitile.BorderTop = cellStyleTitile.BorderBottom =
              cellStyleTitile.BorderLeft = cellStyleTitile.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;


            MyTable[] treeData = new MyTable[dt.Columns.Count];

            ArrayList columnA = new ArrayList();

            //ドキュメントのスタイル設定に基づく表題
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(tableXml);

            XmlNodeList nodeList = xml.DocumentElement.SelectNodes("//Table//Columns/Column");

            string Name = "";

            if (chkDataTableItem != null)
            {
                foreach (ListItem item in chkDataTableItem)
                {
                    if (!item.Selected && dt.Columns.Contains(item.Value))
                        dt.Columns.Remove(item.Value);
                }
            }
            dt.AcceptChanges();

            int m = 0;
            foreach (XmlNode node in nodeList)
            {
                Name = node.Attributes.GetNamedItem("Name").Value;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (Name.ToUpper() == dt.Columns[i].ColumnName.ToUpper())
                    {
                        NPOI.SS.UserModel.ICell cell = row1.CreateCell(m);
                        string Text = node.Attributes.GetNamedItem("HeaderText").Value;
                        cell.SetCellValue(Text);

                        treeData[m] = new MyTable();
                        treeData[m].AutoMerged = node.Attributes.GetNamedItem("AutoMerged").Value;
                        treeData[m].Width = node.Attributes.GetNamedItem("Width").Value;
                        treeData[m].CellType = node.Attributes.GetNamedItem("Type").Value;
                        ////デフォルトの列の幅
                        sheet.SetColumnWidth(m, int.Parse(treeData[m].Width) * 256);

                        columnA.Add(i);
                        if (cell.StringCellValue == "")
                        {
                            cell.SetCellValue(dt.Columns[i].ColumnName);
                        }
                        cell.CellStyle = cellStyleTitile;
                        m += 1;
                        break;
                    }
                }
            }

            //中間データ表示力
            NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
            //中間グリッドの変更線
            cellStyle.BorderTop =
                cellStyle.BorderLeft =
                cellStyle.BorderRight =
                cellStyle.BorderBottom =
                NPOI.SS.UserModel.BorderStyle.Thin;
            //各列的样式(数值格式、合并居中只用于该列)
            NPOI.SS.UserModel.ICellStyle[] columnStyle = new NPOI.SS.UserModel.ICellStyle[columnA.Count];
            for (int j = 0; j < columnA.Count; j++)
            {
                columnStyle[j] = workbook.CreateCellStyle();
                columnStyle[j].CloneStyleFrom(cellStyle);
            }

            int[] firstRow = new int[columnA.Count];//全て０　代表
            // Here the row counter i indexes the DataTable directly; no separate running index is
            // needed.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                row1 = sheet.CreateRow(i + 1);
                for (int j = 0; j < columnA.Count; j++)
                {
                    int k = int.Parse(columnA[j].ToString());
                    NPOI.SS.UserModel.ICell cell = row1.CreateCell(j);

                    if (treeData[j].CellType != "")
                    {
                        try
                        {
                            switch (treeData[j].CellType.Split('.')[0])
                            {
                                case "0"://int型　
                                    // The built-in format lookup uses the HSSF format table even
                                    // for the XSSF style.
                                    columnStyle[j].DataFormat = NPOI.HSSF.UserModel.HSSFDataFormat.GetBuiltinFormat(treeData[j].CellType);

                                    // This parses the text form, unlike the .xls path's
                                    // Convert.ToInt32 on the raw value, so "12.0" throws here and
                                    // is written as text by the catch.
                                    if (treeData[j].CellType == "0")
                                        cell.SetCellValue(int.Parse(dt.Rows[i][k].ToString()));
                                    else
                                        cell.SetCellValue(double.Parse(dt.Rows[i][k].ToString()));
                                    break;
                                case "1"://表示　varchar 
                                    cell.SetCellValue(dt.Rows[i][k].ToString());
                                    break;
                                case "2":
                                    cell.SetCellValue(bool.Parse(dt.Rows[i][k].ToString()));
                                    break;
                                case "3":
                                    cell.SetCellValue(DateTime.Parse(dt.Rows[i][k].ToString()).ToString(treeData[j].CellType.Split('.')[1]));
                                    break;
                                default:
                                    cell.SetCellValue(dt.Rows[i][k].ToString());
                                    break;
                            }
                        }
                        catch
                        {
                            cell.SetCellValue(dt.Rows[i][k].ToString());
                        }
                    }
                    else
                    {
                        cell.SetCellValue(dt.Rows[i][k].ToString());
                    }

                    if (treeData[j].AutoMerged == "1")
                    {
                        // sheet.GetRow(i) is the previous sheet row because the current cell sits
                        // on row i+1; Cells[j] picks by position in that row's cell list, which
                        // equals column j because each row creates its columns in order.
                        if (cell.StringCellValue == sheet.GetRow(i).Cells[j].StringCellValue)
                        {
                            columnStyle[j].Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                            columnStyle[j].VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                            if (firstRow[j] == 0)
                            {
                                firstRow[j] = i;
                            }
                        }
                        else
                        {
                            if (firstRow[j] != 0)
                            {
                                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(firstRow[j], i, j, j));
                                firstRow[j] = 0;
                            }
                        }
                    }
                    cell.CellStyle = columnStyle[j];
                }
            }
            for (int j = 0; j < columnA.Count; j++)
            {
                if (firstRow[j] != 0)
                {
                    // Open runs end at sheet row dt.Rows.Count, the last data row.
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(firstRow[j], dt.Rows.Count, j, j));
                }
            }

            for (int i = 1; i <= dt.Rows.Count; i++)
            {
                for (int j = 0; j < columnA.Count; j++)
                {
                    if (IsDownPhto)
                    {
                        //写IMG信息 
                        int k = int.Parse(columnA[j].ToString());
                        if (dt.Columns[k].ColumnName == "_Hyperlink")
                        {
                            NPOI.XSSF.UserModel.XSSFHyperlink link = new NPOI.XSSF.UserModel.XSSFHyperlink(NPOI.SS.UserModel.HyperlinkType.Url);
                            // Relative link into the PhotoDir folder that is stored next to the
                            // workbook inside the zip.
                            link.Address = "PhotoDir/" + i;
                            sheet.GetRow(i).GetCell(j).Hyperlink = link;
                            NPOI.SS.UserModel.IFont hlink_font = workbook.CreateFont();
                            hlink_font.Color = NPOI.HSSF.Util.HSSFColor.Blue.Index;
                            NPOI.SS.UserModel.ICellStyle hlink_style = workbook.CreateCellStyle();
                            hlink_style.SetFont(hlink_font);
                            sheet.GetRow(i).GetCell(j).CellStyle = hlink_style;
                        }
                    }

                }

            }
        }
        /// <summary>
        /// Produces a zip under E:/PhotoDown holding the workbook as QuoteReport plus a PhotoDir
        /// folder with one subfolder per DataTable row, numbered from 1, containing that row's
        /// photos as 0.ext, 1.ext and so on. The DataTable needs a PhotoList column of
        /// comma-separated file references, and that column must survive the unchecked-column
        /// removal done by the generator.
        /// </summary>
        public void DownPhotoFiles(DataTable dt, string tableXml, ListItemCollection chkDataTableItem, string name = "")
        {
            InitializeWorkbook();
            string fileEx = ".xls";
            if (ExportConfig == "02")
            {
                fileEx = ".xlsx";
                // The workbook is filled with links enabled before any photo is copied, and it is
                // only written out after the copying.
                GenerateData_07(name, dt, tableXml, chkDataTableItem, true);
            }
            else
            {
                GenerateData(name, dt, tableXml, chkDataTableItem, true);
            }
            // Defaulted again here, separately from the sheet-name default inside the generator,
            // to name the zip file.
            if (name == "") name = DateTime.Now.ToString("yyyyMMddHHmmss");


            //创建图片信息
            //命名
            string PhotoDirName = "PhotoDir";
            //路径
            string PhotoDirPath = "E:/";
            //本次导出的文件夹(各次导出互不影响, 压缩后删除)
            string PhotoWorkDir = PhotoDirPath + PhotoDirName + "/" + Guid.NewGuid().ToString("N");
            //文件夹创建文件夹
            System.IO.Directory.CreateDirectory(PhotoWorkDir);
            // The working folder gets a random GUID name so concurrent exports never share files;
            // photos go into its PhotoDir subfolder, which the links reference.
            System.IO.Directory.CreateDirectory(PhotoWorkDir + "/" + PhotoDirName);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                //1复制图片
                string[] arrayPhoto = dt.Rows[i]["PhotoList"].ToString().Split(',');
                // Folder i+1 matches sheet row i+1, where this DataTable row was written, so the
                // _Hyperlink on that row opens it.
                for (int j = 0; j < arrayPhoto.Length; j++)
                {
                    string filepath = FileStorage.GetFilePath(this.CurrentUserInfo, arrayPhoto[j].ToString());
                    string newPhotoFilePath = PhotoWorkDir + "/" + PhotoDirName + "/" + (i + 1);
                    //原路径文件夹下文件拷贝
                    if (!System.IO.Directory.Exists(newPhotoFilePath))
                    {
                        System.IO.Directory.CreateDirectory(newPhotoFilePath);
                    }
                    // Copy failures, such as a missing source file, are ignored, so a folder may
                    // lack some photos; overwrite is on, and the target name is the photo's
                    // position in the list plus the source extension.
                    try
                    {
                        System.IO.File.Copy
                          (filepath,
                          newPhotoFilePath + "/" + j + Path.GetExtension(filepath)
                          , true);
                    }
                    catch
                    {
                    }
                }
            }
            // Written at the working folder root, beside PhotoDir, so the relative links resolve
            // once the zip is extracted.
            System.IO.File.WriteAllBytes(PhotoWorkDir + "/" + "QuoteReport" + fileEx, WriteToStream().ToArray());
            FileFolder.SetDirAttrNormal(PhotoWorkDir);
            //压缩下载

            //2文件夹创建文件夹
            if (!System.IO.Directory.Exists(PhotoDirPath + "PhotoDown"))
            {
                System.IO.Directory.CreateDirectory(PhotoDirPath + "PhotoDown");
            }

            // Zips the whole working folder into E:/PhotoDown/ExcelAndPhoto<name>.zip; the working
            // folder and its contents are then deleted recursively.
            FileFolder.CompressDirectory(PhotoWorkDir, PhotoDirPath + "PhotoDown/ExcelAndPhoto" + name + ".zip", 9, 4);
            System.IO.Directory.Delete(PhotoWorkDir, true);
        }
        /// <summary>
        /// Must run before any generator; a fresh workbook per call keeps sheets from an earlier
        /// export out of the new file.
        /// </summary>
        private void InitializeWorkbook()
        {
            if (ExportConfig == "02")//Excle2007版本
                workbook = new XSSFWorkbook();
            else//Excle2003版本
                workbook = new HSSFWorkbook();
        }
#endregion

#region excel创建Excel导出

        /// <summary>
        /// DataTableByExcel数据Excel文件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dt"></param>
        /// <param name="tableXml">对应的模版XML</param>
        /// <param name="chkDataTableItem">修改后的列头</param>
        /// <param name="IsDownPhto">是否导出图片</param>
        public void DownExcelFiles(string name, DataTable dt, string tableXml, ListItemCollection chkDataTableItem, bool IsDownPhto = false)
        {
            InitializeWorkbook();
            if (name == "") name = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (ExportConfig == "02")
            {
                GenerateData_07(name, dt, tableXml, chkDataTableItem, IsDownPhto);
                // Everything after the first dot is replaced: "Report.old" becomes "Report.xlsx".
                // The sheet was already created under the unchanged name.
                name = name.Split('.')[0] + ".xlsx";
            }
            else
            {
                GenerateData(name, dt, tableXml, chkDataTableItem, IsDownPhto);
                name = name.Split('.')[0] + ".xls";
            }
            MemoryStream ms = WriteToStream();
            byte[] bytes = ms.ToArray();
            // The file always goes to the root of drive E; FileMode.Create overwrites an existing
            // file of that name.
            name = @"E:\" + name;
            using (FileStream fs = new FileStream(name, FileMode.Create, FileAccess.Write))
            {
                // Write errors are caught and not rethrown; both streams are released in finally.
                try
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();

                }
                catch
                {
                }
                finally
                {
                    fs.Dispose();
                    ms.Dispose();
                }
            }

        }

#endregion

        //测试用文档
        private void GenerateData1(string name, DataTable dt, string tableXml)
        {
            //Sheetの名称 
            if (name == "") name = DateTime.Now.ToString("yyyyMMddHHmmss");

            //ドキュメントを作成する
            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet(name);
            // Freezes the first column as well as the header row.
            sheet.CreateFreezePane(1, 1);
            NPOI.SS.UserModel.IRow row1 = sheet.CreateRow(0);
            row1.Height = 500;

            //Excelタイトル
            HSSFCellStyle cellStyleTitile = (HSSFCellStyle)workbook.CreateCellStyle();
            // These casts need an HSSFWorkbook; with the XSSF workbook that InitializeWorkbook
            // creates under the default config they throw InvalidCastException.
            HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();
            HSSFFont fontTitile = (HSSFFont)workbook.CreateFont();
            fontTitile.Boldweight = 4;
            fontTitile.FontHeight = 300;
            cellStyleTitile.SetFont(fontTitile);
            cellStyleTitile.BorderLeft = cellStyleTitile.BorderRight = cellStyleTitile.BorderBottom = cellStyleTitile.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;

            //ドキュメントのスタイル設定に基づく表題情報
            ArrayList columnA = new ArrayList();
            XmlDocument xml = new XmlDocument();
            // Load treats tableXml as a file path or URL, unlike the LoadXml calls in the other
            // generators.
            xml.Load(tableXml);

            XmlNodeList nodeList = xml.DocumentElement.SelectNodes("//Table//Columns/Column");

            dt.AcceptChanges();
            // Columns follow DataTable order, not XML order; every DataTable column is exported,
            // and the XML only supplies header text and width.
            for (int i = 0; i < dt.Columns.Count; i++)
            {

                NPOI.SS.UserModel.ICell cell = row1.CreateCell(i);
                foreach (XmlNode xn in nodeList)
                {
                    if (xn.Attributes.GetNamedItem("Name").Value.ToUpper() == dt.Columns[i].ColumnName.ToUpper())
                    {
                        string Text = xn.Attributes.GetNamedItem("HeaderText").Value;

                        sheet.SetColumnWidth(i, int.Parse(xn.Attributes.GetNamedItem("Width").Value) * 256);

                        cell.SetCellValue(Text);
                        break;
                    }
                }
                // Columns without a matching XML entry keep an empty cell, so they show the
                // DataTable column name.
                if (cell.StringCellValue == "")
                {
                    cell.SetCellValue(dt.Columns[i].ColumnName);
                }
                cell.CellStyle = cellStyleTitile;
            }

            //中間データ表示力
            HSSFCellStyle cellStyle = (HSSFCellStyle)workbook.CreateCellStyle();

            //中間グリッドの変更線
            cellStyle.BorderLeft = cellStyle.BorderRight = cellStyle.BorderBottom = cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                row1 = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    NPOI.SS.UserModel.ICell cell = row1.CreateCell(j);
                    // Every value is written as text with one shared bordered style, with no type
                    // formatting or merging.
                    cell.SetCellValue(dt.Rows[i][j].ToString());
                    cell.CellStyle = cellStyle;
                }
            }
        }
    }
}
