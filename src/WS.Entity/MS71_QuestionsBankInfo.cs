/*
 * Property bag for one MS71_QuestionsBank row; its flags are int? and the *_type fields are free
 * strings.
 */
using System;

namespace WS.Entity
{
    /// <summary>
    /// 题库 (表 MS71_QuestionsBank)
    /// </summary>
    public class MS71_QuestionsBankInfo
    {
        public Guid? TID { get; set; }
        public string ele_Mode { get; set; }
        public string Qs_Mode { get; set; }
        /// <summary>
        /// IsShowAudio, IsShowImg, IsShowTitle and IsEnabled are int? flags, so null means unset
        /// and is distinct from 0.
        /// </summary>
        public int? IsShowAudio { get; set; }
        public int? IsShowImg { get; set; }
        public int? IsShowTitle { get; set; }
        public int? IsEnabled { get; set; }
        public string EN_Title { get; set; }
        public string CN_Title { get; set; }
        /// <summary>
        /// None of the *_type strings is checked against a fixed set here.
        /// </summary>
        public string word_type { get; set; }
        public string name_type { get; set; }
        public string vowel_type { get; set; }
        public string consonant_type { get; set; }
        public string edition_type { get; set; }
        public string tense_type { get; set; }
        public string voice_type { get; set; }
        public string sentence_type { get; set; }
        public string theme_type { get; set; }
        public string scene_type { get; set; }
    }
}
