namespace Yandex.Ioc
{
    /// <summary>
    /// Fills a new container with the registrations of Initialize.
    /// </summary>
    public abstract class IocInitializer
    {
        protected IocInitializer()
        {
            Container = new IocContainer();
            Initialize();
        }

        protected IocContainer Container { get; private set; }

        protected abstract void Initialize();

        internal T Resolve<T>()
        {
            return Container.Resolve<T>();
        }
    }

    /// <summary>
    /// One container per initializer type, made on first use.
    /// </summary>
    public class IocSingleton<TInitializer> where TInitializer : IocInitializer, new()
    {
        private static readonly System.Lazy<TInitializer> Initializer = new System.Lazy<TInitializer>(() => new TInitializer());

        public static T Resolve<T>()
        {
            return Initializer.Value.Resolve<T>();
        }
    }
}
