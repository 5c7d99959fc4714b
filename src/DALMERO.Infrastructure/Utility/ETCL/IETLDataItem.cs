using System.Collections.Generic;

namespace DALMERO.Infrastructure.Utility.ETCL
{
    /// <summary>
    /// ETL数据项
    /// </summary>
    public interface IETLDataItem
    {
        /// <summary>
        /// 所在工作表名
        /// </summary>
        string SheetName { get; set; }

        /// <summary>
        /// 行号(数据行, 从1开始)
        /// </summary>
        int RowIndex { get; set; }

        /// <summary>
        /// 原始行: 列标题-值
        /// </summary>
        Dictionary<string, string> OriginalRow { get; set; }
    }

    /// <summary>
    /// Excel的ETL数据项
    /// </summary>
    public interface IExcelETLDataItem : IETLDataItem
    {
    }
}
