/*
 * Maps data-item property names to spreadsheet column titles and records which titles must be
 * present. Mappings keep insertion order, so if one name is added twice, lookup returns the first
 * title.
 */
using System.Collections.Generic;
using System.Linq;

namespace DALMERO.Infrastructure.Utility.ETCL
{
    /// <summary>
    /// 列映射: 数据项属性名 - Excel列标题
    /// </summary>
    public class ColumnMapping
    {
        private readonly List<KeyValuePair<string, string>> _columns = new List<KeyValuePair<string, string>>();
        private readonly List<string> _mustExists = new List<string>();

        /// <summary>
        /// 添加映射
        /// </summary>
        /// <param name="pName">属性名</param>
        /// <param name="pColumnTitle">Excel列标题</param>
        /// <param name="pMustExist">该列是否必须存在</param>
        public void Add(string pName, string pColumnTitle, bool pMustExist)
        {
            _columns.Add(new KeyValuePair<string, string>(pName, pColumnTitle));
            if (pMustExist)
            {
                // Stores the column title, not the property name; a title added as required twice
                // appears twice in the returned array.
                _mustExists.Add(pColumnTitle);
            }
        }

        /// <summary>
        /// 取属性名对应的列标题, 未映射时为null
        /// </summary>
        public string GetTargetColumnNameBy(string pName)
        {
            // Scans the mappings in insertion order, so the cost grows with the number of
            // mappings.
            return _columns.Where(c => c.Key == pName).Select(c => c.Value).FirstOrDefault();
        }

        /// <summary>
        /// 必须存在的列标题
        /// </summary>
        public string[] GetMustExistsTargetColumnNames()
        {
            return _mustExists.ToArray();
        }
    }
}
