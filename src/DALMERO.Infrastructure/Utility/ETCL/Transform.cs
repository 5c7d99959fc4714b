/*
 * Reads a cell by column title and trims its surrounding whitespace. It gives an empty string when
 * the title is empty or the row's table lacks that column.
 */
using System.Data;

namespace DALMERO.Infrastructure.Utility.ETCL
{
    /// <summary>
    /// 去掉首尾空白的转换器
    /// </summary>
    public class TrimTransferor
    {
        public string Transfer(string pValue)
        {
            return pValue == null ? null : pValue.Trim();
        }
    }

    /// <summary>
    /// 源数据行的取值转换
    /// </summary>
    public static class Transform
    {
        /// <summary>
        /// 取行中某列(列标题)的值并转换; 表中没有该列时为空字符串
        /// </summary>
        public static string ToString(this DataRow pRow, string pColumnTitle, TrimTransferor pTransferor)
        {
            if (string.IsNullOrEmpty(pColumnTitle) || !pRow.Table.Columns.Contains(pColumnTitle))
            {
                return string.Empty;
            }
            // A DBNull cell becomes an empty string through ToString, so callers cannot tell an
            // empty cell from a missing column.
            return pTransferor.Transfer(pRow[pColumnTitle].ToString());
        }
    }
}
