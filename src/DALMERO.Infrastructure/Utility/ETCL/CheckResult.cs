namespace DALMERO.Infrastructure.Utility.ETCL
{
    /// <summary>
    /// 检查类型
    /// </summary>
    public enum CheckType
    {
        /// <summary>
        /// 数据检查
        /// </summary>
        DataTypeCheck,

        /// <summary>
        /// 结构检查
        /// </summary>
        SchemaCheck
    }

    /// <summary>
    /// 严重级别
    /// </summary>
    public enum ServerityLevel
    {
        Error,
        ErrorAndIgnoreOtherCheck
    }

    /// <summary>
    /// 检查结果
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// 被检查的数据项(结构检查时为null)
        /// </summary>
        public IETLDataItem CheckedDataItem { get; set; }

        public CheckType CheckType { get; set; }

        public ServerityLevel ServerityLevel { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// 非空检查
    /// </summary>
    public class NotNullChecker : ISpecification<IETLDataItem>
    {
        public bool IsSatisfiedBy(IETLDataItem pCandidate)
        {
            return pCandidate != null;
        }
    }
}
