/*
 * Property bag for one TS72_03_ExamDetail_LineImgs row.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 试卷题目连线图片 (表 TS72_03_ExamDetail_LineImgs)
    /// </summary>
    public class TS72_03_ExamDetail_LineImgsInfo
    {
        public Guid? TID { get; set; }
        public string DetailID { get; set; }
        public string OriginalImgID { get; set; }
        /// <summary>
        /// ImgType is a free string; no values are checked here.
        /// </summary>
        public string ImgType { get; set; }
        public string ImgUrl { get; set; }
        public int? sort { get; set; }
    }
}
