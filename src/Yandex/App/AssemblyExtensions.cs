using System;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Yandex.App
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Reads the four-part version that follows ", Version=" in an assembly full name.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@", Version=(?<Version>\d+.\d+.\d+.\d+)", RegexOptions.Singleline);

        /// <summary>
        /// Never returns null. When no version can be read it returns 0.0.0.0.
        /// </summary>
        [NotNull]
        public static Version GetVersion([NotNull] this Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            Version version;
            return !TryParseVersionFromAssemblyFullName(assembly.FullName, out version)
                ? new Version(0, 0, 0, 0)
                : version;
        }

        internal static bool TryParseVersionFromAssemblyFullName([NotNull] string assemblyFullName, out Version version)
        {
            var match = VersionRegex.Match(assemblyFullName);
            if (match.Success)
            {
                var versionString = match.Groups["Version"].Value;
                if (Version.TryParse(versionString, out version))
                    return true;
            }

            version = new Version(0, 0, 0, 0);
            return false;
        }
    }
}
