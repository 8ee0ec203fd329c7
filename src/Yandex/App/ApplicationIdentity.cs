/*
 * Base for application identities. The constructor reads the assembly's full name once, takes the
 * version through GetVersion, and keeps the simple name as the user-agent application name.
 * Subclasses supply only Platform.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Yandex.App.Interfaces;

namespace Yandex.App
{
    public abstract class ApplicationIdentity : IApplicationIdentity
    {
        [NotNull]
        private readonly string _assemblyName;
        public Version ApplicationVersion { get; private set; }

        private readonly Regex _simpleNameRegex = new Regex(@"^[^,]*");
        protected ApplicationIdentity([NotNull] Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");

            ApplicationVersion = assembly.GetVersion();
            var fullName = assembly.FullName;
            var m = _simpleNameRegex.Match(fullName);
            _assemblyName = m.Success ? m.Groups[0].Value : fullName;
        }

        public abstract string Platform { get; }
        public virtual string UserAgentApplicationName { get { return _assemblyName; } }
    }

}
