/*
 * Holds an application's version and name in two mutable fields, read and written through plain
 * getter and setter methods; both stay null until set.
 */
using System;

namespace App.Lifecycle
{
    internal class AppInfo
    {
        private Version version;
        private string name;

        public Version GetVersion()
        {
            return version;
        }

        public void SetVersion(Version value)
        {
            version = value;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }
    }
}
