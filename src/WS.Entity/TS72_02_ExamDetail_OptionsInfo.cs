/*
 * Property bag for one TS72_02_ExamDetail_Options row.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 试卷题目选项 (表 TS72_02_ExamDetail_Options)
    /// </summary>
    public class TS72_02_ExamDetail_OptionsInfo
    {
        public Guid? TID { get; set; }
        /// <summary>
        /// DetailID is held as a string, though the TID keys are Guid?.
        /// </summary>
        public string DetailID { get; set; }
        public string OriginalOptionID { get; set; }
        public string OptionText { get; set; }
        public string OptionImg { get; set; }
        public string OptionAudio { get; set; }
        public string Code { get; set; }
        public int? sort { get; set; }
    }
}
