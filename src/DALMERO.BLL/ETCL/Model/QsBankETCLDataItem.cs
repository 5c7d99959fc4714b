/*
 * Holds one spreadsheet row for a question-bank import as plain settable properties with no logic.
 * Most category values appear twice: the text read from the sheet and a companion ID string beside
 * it. This follows the same name-plus-ID layout ConsultETCLDataItem uses for channel, list source,
 * course and intention level. EnTitle and CnTitle have no ID partner. SheetName, RowIndex and
 * OriginalRow belong to the IExcelETLDataItem contract.
 */
using System.Collections.Generic;
using DALMERO.Infrastructure.Utility.ETCL;

namespace DALMERO.BLL.ETCL.Model
{
    public class QsBankETCLDataItem : IExcelETLDataItem
    {
        /// <summary>
        /// 关卡模式
        /// </summary>
        public string QsMode { get; set; }
        /// <summary>
        /// Every ID property here is a string, so any numeric conversion happens where it is
        /// consumed, as ConsultETCL.Load does with Convert.ToInt32.
        /// </summary>
        public string QsModeID { get; set; }

        /// <summary>
        /// 英文内容
        /// </summary>
        public string EnTitle { get; set; }

        /// <summary>
        /// 中文内容
        /// </summary>
        public string CnTitle { get; set; }
        
        /// <summary>
        /// 单词类别
        /// </summary>
        public string WordType { get; set; }
        public string WordTypeID { get; set; }
        /// <summary>
        /// 词性类别
        /// </summary>
        public string NameType { get; set; }
        public string NameTypeID { get; set; }

        /// <summary>
        /// 元音类别
        /// </summary>
        public string VowelType { get; set; }
        public string VowelTypeID { get; set; }

        /// <summary>
        /// 辅音类别
        /// </summary>
        public string ConsonantType { get; set; }
        public string ConsonantTypeID { get; set; }

        /// <summary>
        /// 版本类别
        /// </summary>
        public string EditionType { get; set; }
        public string EditionTypeID { get; set; }

        /// <summary>
        /// 时态类别
        /// </summary>
        public string TenseType { get; set; }
        public string TenseTypeID { get; set; }

        /// <summary>
        /// 语态类别
        /// </summary>
        public string VoiceType { get; set; }
        public string VoiceTypeID { get; set; }

        /// <summary>
        /// 语法类别(造句专用)
        /// </summary>
        public string SentenceType { get; set; }
        public string SentenceTypeID { get; set; }

        /// <summary>
        /// 主题类别(造句专用)
        /// </summary>
        public string ThemeType { get; set; }
        public string ThemeTypeID { get; set; }

        /// <summary>
        /// 场景类别(场景会话)
        /// </summary>
        public string SceneType { get; set; }
        public string SceneTypeID { get; set; }

        #region IETLDataItem 成员

        /// <summary>
        /// SheetName and RowIndex let a check result name the worksheet and row of a bad item.
        /// ConsultETCL fills RowIndex one-based.
        /// </summary>
        public string SheetName { get; set; }

        public int RowIndex { get; set; }

        public Dictionary<string, string> OriginalRow { get; set; }

        #endregion

    }
}
