/*
 * Property bag for one TS72_04_ExamDetail_WordAudio row.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 试卷题目语音 (表 TS72_04_ExamDetail_WordAudio)
    /// </summary>
    public class TS72_04_ExamDetail_WordAudioInfo
    {
        public Guid? TID { get; set; }
        public string DetailID { get; set; }
        public string AudioUrl { get; set; }
        /// <summary>
        /// sort is int?, so an unset order stays null.
        /// </summary>
        public int? sort { get; set; }
    }
}
