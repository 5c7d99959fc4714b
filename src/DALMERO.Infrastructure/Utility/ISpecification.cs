namespace DALMERO.Infrastructure.Utility
{
    /// <summary>
    /// 规约: 判断对象是否满足条件
    /// </summary>
    public interface ISpecification<T>
    {
        bool IsSatisfiedBy(T pCandidate);
    }
}
