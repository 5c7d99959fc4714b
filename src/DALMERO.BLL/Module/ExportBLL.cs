/*
 * Writes Excel workbooks with NPOI. ExportToExcel builds an .xlsx in memory from a list of header
 * rows and a DataTable. Header cells and merges come from Head and HeadColumns, body cells are
 * matched to the last header row by HeadID, and column widths are set from text byte length. It
 * saves the file under a fixed folder after purging old files there, then returns a path string.
 * AddImportRole adds a rules sheet and a blank import template sheet, driven by two configuration
 * DataSets, to a workbook the caller supplies and saves it to the given file.
 */
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DALMERO.BLL.Base;
using WS.DAL.Module;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    /// <summary>
    /// 导出业务类
    /// </summary>
    public class ExportBLL : BaseBLL
    {
        /// <summary>
        /// 导出业务类构造函数
        /// </summary>
        public ExportBLL(WSUserInfo pUserInfo)
           : base(pUserInfo)
        {

        }

        /// <summary>
        /// 导出数据到Excel(无样式导出/支持多表头)
        /// </summary>
        /// <param name="SheetName">导出表名</param>
        /// <param name="ListHead">多表头</param>
        /// <param name="dtBody">表体数据</param>
        /// <returns></returns>
        public string ExportToExcel(string SheetName, List<Head> ListHead, DataTable dtBody)
        {
            // XSSFWorkbook writes the .xlsx format, matching the extension given to the file name
            // below.
            IWorkbook workbook = new XSSFWorkbook();//创建Excel工作薄
            ISheet sheet = workbook.CreateSheet(SheetName);//创建Excel工作表
            ICellStyle style = workbook.CreateCellStyle();//设置单元格样式
            style.VerticalAlignment = VerticalAlignment.Bottom;//文字竖向靠下
            style.Alignment = HorizontalAlignment.Center;//文字横向居中

            #region 绘制表头
            sheet.CreateRow(0);//创建表头区域首行
            int row = 0;//表头当前行
            int RScount = 0;//表头当前列
            // Each Head is one header row, written top-down from row 0; after the loop, row equals
            // the number of header rows.
            foreach (Head row_row in ListHead)
            {
                IRow rowHead = sheet.CreateRow(row);//创建表头新行
                // Every header row lays out its cells from column 0 and does not skip cells
                // covered by merges from rows above, so each Rows list must account for those
                // positions itself.
                RScount = 0;
                foreach (HeadColumns RScol in row_row.Rows)
                {
                    ICell celHead = rowHead.CreateCell(RScount);//创建当前行列
                    celHead.SetCellValue(RScol.HeadText);
                    celHead.CellStyle = style;
                    #region 合并单元格
                    // In this code rowspan counts columns and colspan counts rows. For example,
                    // rowspan 3 and colspan 2 at row 0, column 1 merges rows 0 to 1 and columns 1
                    // to 3, and the next cell starts at column 4.
                    if (RScol.rowspan > 1 && RScol.colspan > 1)//需要判断是否还嵌套
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(row, row + RScol.colspan - 1, RScount, RScount + RScol.rowspan - 1));
                        RScount += RScol.rowspan;
                    }
                    else if (RScol.rowspan > 1 && RScol.colspan <= 1)
                    {
                        // This is a horizontal merge only: rowspan 2 at column 0 covers columns 0
                        // and 1 in this row.
                        sheet.AddMergedRegion(new CellRangeAddress(row, row, RScount, RScount + RScol.rowspan - 1));
                        RScount += RScol.rowspan;
                    }
                    else if (RScol.rowspan <= 1 && RScol.colspan > 1)
                    {
                        // This is a vertical merge only: colspan 2 at row 0 covers rows 0 and 1 in
                        // one column, and the column pointer advances by one.
                        sheet.AddMergedRegion(new CellRangeAddress(row, row + RScol.colspan - 1, RScount, RScount));
                        RScount++;
                    }
                    else
                    {
                        // A span of 0 or 1 either way gives a plain single cell.
                        RScount++;
                    }
                    #endregion
                }
                row++;
            }
            #endregion

            #region 填充表体数据
            // Body rows start right under the header, at sheet row RC; an empty ListHead makes
            // ListHead[RC - 1] throw.
            int RC = ListHead.Count;
            for (int iRows = 0; iRows < dtBody.Rows.Count; iRows++)
            {
                RScount = 0;
                IRow rowBody = sheet.CreateRow(row + iRows);//创建表体新行

                // Only the last header row decides the body columns, one cell per entry in list
                // order; with two header rows, body row 0 lands on sheet row 2.
                foreach (HeadColumns RScol in ListHead[RC - 1].Rows)
                {
                    ICell celBody = rowBody.CreateCell(RScount);
                    #region 表险判断
                    // An empty HeadID, or a name not among dtBody's columns, gives a blank cell
                    // instead of an exception.
                    if (RScol.HeadID == "" || !dtBody.Columns.Contains(RScol.HeadID))//如果表头没有绑定数据库列
                    {
                        celBody.SetCellValue("");
                    }
                    else if (!string.IsNullOrEmpty(dtBody.Rows[iRows][RScol.HeadID].ToString()))//如果数据不为空
                    {
                        // DBNull turns into an empty string, so null data also ends up blank;
                        // every value is written as text, numbers included.
                        celBody.SetCellValue(dtBody.Rows[iRows][RScol.HeadID].ToString());
                    }
                    else
                    {
                        celBody.SetCellValue("");
                    }
                    #endregion
                    RScount++;
                }
            }
            #endregion

            #region 优化表格列宽

            //表头遍历
            int colIndex = 0, rowIndex = 0, maxBytes = 0, cellBytes = 0;
            colIndex = 0;
            for (; colIndex <= ListHead[RC - 1].Rows.Count; colIndex++)
            {
                //获得本列的最大的列宽
                maxBytes = sheet.GetColumnWidth(colIndex) / 256;

                //遍历此列的行
                for (rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    #region 遍历

                    IRow row11;
                    // Any missing row index is created so GetCell can be called on it.
                    if (sheet.GetRow(rowIndex) == null)
                    {
                        row11 = sheet.CreateRow(rowIndex);
                    }
                    else
                    {
                        row11 = sheet.GetRow(rowIndex);
                    }
                    if (row11.GetCell(colIndex) != null)
                    {

                        ICell cell = row11.GetCell(colIndex);
                        #region 判断字节长度

                        // Width is measured in bytes of the cell text under Encoding.Default. With
                        // a double-byte code page, a CJK character counts twice, so such columns
                        // come out wider per character.
                        cellBytes = System.Text.Encoding.Default.GetBytes(cell + "").Length;


                        if (maxBytes < cellBytes)
                        {
                            maxBytes = cellBytes;
                        }
                        #endregion
                    }
                    #endregion
                }
                // Width is capped at 50 and then padded by 3, in units of 1/256 of a character. A
                // 10-byte longest cell gives 13 characters, and an 80-byte one gives 53.
                maxBytes = maxBytes > 50 ? 50 : maxBytes;
                maxBytes = maxBytes + 3;
                sheet.SetColumnWidth(colIndex, maxBytes * 256);

            }
            #endregion

            MemoryStream ms = new MemoryStream();//创建文件流
            workbook.Write(ms);//将工作薄写入文件流
            byte[] bytes = ms.ToArray();//将文件流转换成二进制流

            string reportName = System.DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".xlsx";//导出文件名
            string folderPath = "E://WebSiteFiles//selvevo//ExportToExcel//";//导出文件物理路径(绝对路径)
            string tempUrl = folderPath + reportName;//导出文件物理路径(绝对路径)
            // The returned string joins a fixed prefix with the file name and is not the physical
            // path.
            string results = "www.selvevo.net//ExportToExcel//" + reportName;//导出文件相对路径和文件名(相对路径)

            //文件夹不存在，则创建之
            if (!Directory.Exists(folderPath))
            {
                // Old files are purged only when the folder already existed; a freshly created
                // folder is empty anyway.
                Directory.CreateDirectory(folderPath);
            }
            else
            {
                //加载物理路径中所有的自动导出的Excel表格
                var list = Directory.GetFiles(folderPath).Select(filePath => new FileInfo(filePath));

                //循环判断是否有超过3天的数据文件（删除超过3天的数据文件）
                foreach (var f in list)
                    if ((System.DateTime.Now - f.CreationTime).Days >= 3)
                    {
                        // Any file in the folder is deleted once Days of its age reaches 3,
                        // whatever its type. An age of 2 days 23 hours gives Days 2, so that file
                        // is kept.
                        f.Delete();
                    }
            }

            //创建导出文件输出流
            using (FileStream fst = new FileStream(tempUrl, FileMode.Create, FileAccess.Write))
            {
                fst.Write(bytes, 0, bytes.Length);
                fst.Flush();
            }

            //将下载的相对路径（相对路径）返回给前台JS
            return results;
        }

        /// <summary>
        /// 导表头类
        /// </summary>
        public class Head
        {
            public List<HeadColumns> Rows { get; set; }
        }

        /// <summary>
        /// 表头列
        /// </summary>
        public class HeadColumns
        {
            public string HeadText { get; set; }//表头数据
            /// <summary>
            /// ExportToExcel reads this as the number of columns the header cell spans.
            /// </summary>
            public int rowspan { get; set; }//跨列
            /// <summary>
            /// ExportToExcel reads this as the number of rows the header cell spans.
            /// </summary>
            public int colspan { get; set; }//跨行
            public int rn { get; set; }//行编号
            /// <summary>
            /// This must equal a dtBody column name for the last header row to pick up data.
            /// </summary>
            public string HeadID { get; set; }//绑定表体列编号
        }








        /// <summary>
        /// 填写导入规则
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="dsConfig">表设置</param>
        /// <param name="dsRole">导入规则</param>
        /// <param name="TableID"></param>
        /// <param name="file"></param>
        public void AddImportRole(IWorkbook workbook, DataSet dsConfig, DataSet dsRole, string TableID, string file)
        {
            #region 填充基础信息
            // The rules sheet is always created, even when TableID matches nothing and the sheet
            // stays empty.
            ISheet sheet = workbook.CreateSheet("导入规则");//创建基础信息sheet
            DataTable dtTable = dsRole.Tables[0];
            DataTable dtColumn = dsRole.Tables[1];

            // Only the first row whose id equals TableID is used.
            DataRow[] DRTable = dtTable.Select(" id='" + TableID + "'");//查询

            if (DRTable.Length > 0)
            {

                ICellStyle style1 = workbook.CreateCellStyle();
                //红色背景
                style1.FillForegroundColor = HSSFColor.Coral.Index;
                style1.FillPattern = FillPattern.SolidForeground;
                ICellStyle style2 = workbook.CreateCellStyle();
                //灰色背景
                style2.FillForegroundColor = HSSFColor.Grey40Percent.Index;
                style2.FillPattern = FillPattern.SolidForeground;

                //颜色说明
                IRow colorrow = sheet.CreateRow(0);
                // Rows 0 and 1 hold the legend, grey for optional and coral for required. Row 2
                // stays blank, and the field list header sits on row 3, all starting at column 1.
                colorrow.CreateCell(1).SetCellValue("灰色为可填项");
                ICell cell3 = colorrow.CreateCell(2);
                cell3.SetCellValue("");
                cell3.CellStyle = style2;
                IRow colorrow2 = sheet.CreateRow(1);
                colorrow2.CreateCell(1).SetCellValue("红色为必填项");
                ICell cell4 = colorrow2.CreateCell(2);
                cell4.SetCellValue("");
                cell4.CellStyle = style1;
                ICellStyle HeadStyle = workbook.CreateCellStyle();
                HeadStyle.FillForegroundColor = HSSFColor.PaleBlue.Index;
                HeadStyle.FillPattern = FillPattern.SolidForeground;
                IRow formHeader = sheet.CreateRow(3);
                ICell cell = formHeader.CreateCell(1);
                cell.SetCellValue("EXCEL名称");
                cell.CellStyle = HeadStyle;
                ICell cell1 = formHeader.CreateCell(2);
                cell1.SetCellValue("字段名称");
                cell1.CellStyle = HeadStyle;
                ICell cell2 = formHeader.CreateCell(3);
                cell2.SetCellValue("字段说明");
                cell2.CellStyle = HeadStyle;
                ICell cell5 = formHeader.CreateCell(4);
                cell5.SetCellValue("示例");
                cell5.CellStyle = HeadStyle;
                // Field rows are linked through the matched row's table_Id, not through TableID
                // itself.
                DataRow[] DRColumn = dtColumn.Select(" table_Id='" + DRTable[0]["table_Id"] + "'");
                int rowIndex = 4;
                for (int i = 0; i < DRColumn.Length; i++)
                {
                    IRow row0 = sheet.CreateRow(rowIndex + i);
                    // Column 1, under the Excel-name heading, is left blank for every field.
                    row0.CreateCell(1).SetCellValue("");
                    row0.CreateCell(2).SetCellValue(DRColumn[i]["text"].ToString());
                    row0.CreateCell(3).SetCellValue(DRColumn[i]["role"].ToString());
                    row0.CreateCell(4).SetCellValue(DRColumn[i]["demo"].ToString());
                }
                // Autosizing runs after all rows exist because it measures the content present at
                // call time.
                sheet.AutoSizeColumn(0);
                sheet.AutoSizeColumn(1);
                sheet.AutoSizeColumn(2);
                sheet.AutoSizeColumn(3);
                sheet.AutoSizeColumn(4);
                sheet.AutoSizeColumn(5);
            }
            #endregion /* 填充基础信息 */

            #region 填充数据区
            DataTable dtSheet = dsConfig.Tables[0];
            DataTable dt_column = dsConfig.Tables[1];
            // The template sheet is looked up in dsConfig by the same TableID and named after that
            // row's text column.
            DataRow[] DRSheet = dtSheet.Select(" id='" + TableID + "'");
            if (DRSheet.Length > 0)//绘制表格
            {
                ISheet sheet_data = workbook.CreateSheet(DRSheet[0]["text"].ToString());
                #region 定义单元格样式
                ICellStyle style1 = workbook.CreateCellStyle();
                //红色背景
                style1.FillForegroundColor = HSSFColor.Coral.Index;
                style1.FillPattern = FillPattern.SolidForeground;
                style1.Alignment = HorizontalAlignment.Center;
                style1.VerticalAlignment = VerticalAlignment.Bottom;
                ICellStyle style2 = workbook.CreateCellStyle();
                //灰色背景
                style2.FillForegroundColor = HSSFColor.Grey40Percent.Index;
                style2.FillPattern = FillPattern.SolidForeground;
                style2.Alignment = HorizontalAlignment.Center;
                style2.VerticalAlignment = VerticalAlignment.Bottom;
                #endregion
                //创建第一行（表头行）
                IRow column_First = sheet_data.CreateRow(0);
                // Height is in twentieths of a point, so 600 makes the header row 30 points tall.
                column_First.Height = 600;
                DataRow[] DRImportColumn = dt_column.Select(" table_Id='" + DRSheet[0]["table_Id"] + "'");
                //循环添加列
                for (int i = 0; i < DRImportColumn.Length; i++)
                {
                    ICell cell0 = column_First.CreateCell(i);
                    cell0.SetCellValue(DRImportColumn[i]["text"].ToString());
                    // Only a notnull value of '1' marks a required field in coral; any other
                    // value, empty included, gets grey.
                    if (DRImportColumn[i]["notnull"].ToString() == "1")
                    {
                        cell0.CellStyle = style1;
                    }
                    else
                    {
                        cell0.CellStyle = style2;
                    }
                    // At this point the sheet has only the header row, so each column fits its
                    // header text.
                    sheet_data.AutoSizeColumn(i);
                }
            }
            #endregion /* 填充数据区 */
            // Everything in the workbook is saved, including any sheets the caller added before
            // this call.
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            //将文件流转换成二进制流
            byte[] bytes = ms.ToArray();
            using (FileStream fst = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                fst.Write(bytes, 0, bytes.Length);
                fst.Flush();
            }


        }
    }
}
