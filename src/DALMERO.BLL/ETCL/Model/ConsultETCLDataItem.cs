using System.Collections.Generic;
using DALMERO.Infrastructure.Utility.ETCL;

namespace DALMERO.BLL.ETCL.Model
{
    /// <summary>
    /// One imported spreadsheet row. Every field is a string, so nothing is parsed or validated in
    /// this type.
    /// </summary>
    public class ConsultETCLDataItem : IExcelETLDataItem
    {
        /// <summary>
        /// 学生姓名
        /// </summary>
        public string StudentName { get; set; }

        /// <summary>
        /// 学生性别
        /// </summary>
        public string Sex { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        public string Birthday { get; set; }

        /// <summary>
        /// 家长姓名
        /// </summary>
        public string ParentName { get; set; }
        
        /// <summary>
        /// 手机号
        /// </summary>
        public string PhoneNo { get; set; }

        /// <summary>
        /// 座机号
        /// </summary>
        public string MobileNo { get; set; }

        /// <summary>
        /// 渠道来源
        /// </summary>
        public string ChannelName { get; set; }
        /// <summary>
        /// Each ...ID property pairs with the name property above it. This type never fills it or
        /// keeps the two in step.
        /// </summary>
        public string ChannelID { get; set; }

        /// <summary>
        /// 名单来源
        /// </summary>
        public string ConsultTypeName { get; set; }
        public string ConsultTypeID { get; set; }
        /// <summary>
        /// 咨询课程
        /// </summary>
        public string CourseName { get; set; }
        public string CourseID { get; set; }

        /// <summary>
        /// 意向度
        /// </summary>
        public string IntentionLevel { get; set; }
        public string IntentionLevelID { get; set; }

        /// <summary>
        /// 跟进人
        /// </summary>
        public string FollowMan { get; set; }
        public string FollowManID { get; set; }

        /// <summary>
        /// 跟进方式
        /// </summary>
        public string FollowTypeName { get; set; }
        public string FollowTypeID { get; set; }
        /// <summary>
        /// 沟通内容/备注
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 阶段
        /// </summary>
        public string Stage { get; set; }
        /// <summary>
        /// 学校/小区
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 邀约人
        /// </summary>
        public string YaoPerson { get; set; }

        #region IETLDataItem 成员

        public string SheetName { get; set; }

        /// <summary>
        /// Together with SheetName this locates the source row. It is a plain int with no range
        /// check.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// This stays null until assigned, because no constructor creates the dictionary.
        /// </summary>
        public Dictionary<string, string> OriginalRow { get; set; }

        #endregion
    }
}
