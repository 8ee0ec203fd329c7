using System.Reflection;

namespace Yandex.App
{
    /// <summary>
    /// The identity of the running app, read from its entry point assembly.
    /// </summary>
    public class EntryPointAssemblyIdentity : ApplicationIdentity
    {
        public EntryPointAssemblyIdentity()
            : base(Assembly.GetEntryAssembly())
        {
        }

        public override string Platform { get { return "wp"; } }
    }
}
