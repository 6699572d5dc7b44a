/*
 * Lazily creates one shared instance of T for each closed generic type and exposes it through the
 * static Instance property.
 */
using System.Threading;


namespace WebSave.Core.Service.Utility.Singleton
{
    /// <summary>
    /// 单例对象容器
    /// </summary>
    public sealed class SingletonContainer<T> where T : class,new()
    {
        public SingletonContainer() 
        { 
        }

        /// <summary>
        /// 单例实例
        /// </summary>
        static T instance = default(T);
        /// <summary>
        /// 实例访问器
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // CompareExchange stores the new object only while the field is still null.
                    // Racing first callers therefore all return the one stored instance, and any
                    // surplus objects are discarded.
                    Interlocked.CompareExchange(ref instance, new T(), null);
                }
                return instance;
            }
        }
    }
}
