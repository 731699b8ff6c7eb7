using System;
using System.Reflection;

namespace ZALDETIX.LyncFEService.Common
{
    public class AssemblyInfo
    {
        public static string Title
        {
            get { return GetCustomAttributes<AssemblyTitleAttribute>().Title; }
        }

        public static string Description
        {
            get { return GetCustomAttributes<AssemblyDescriptionAttribute>().Description; }
        }

        public static string Company
        {
            get { return GetCustomAttributes<AssemblyCompanyAttribute>().Company; }
        }

        public static string Product
        {
            get { return GetCustomAttributes<AssemblyProductAttribute>().Product; }
        }

        public static string Copyright
        {
            get { return GetCustomAttributes<AssemblyCopyrightAttribute>().Copyright; }
        }

        public static Version Version
        {
            get { return Assembly.GetEntryAssembly().GetName().Version; }
        }

        public static string SemanticVersion
        {
            get
            {
                return $"{Version.Major}.{Version.Minor}.{Version.Build}";
            }
        }

        public static string RevisionNumber
        {
            get
            {
                return Version.Revision > 0 ? $"Build {Version.Revision}" : string.Empty;
            }
        }

        public static string SemanticVersionAndRevisionNumber
        {
            get
            {
                return $"{SemanticVersion} ({RevisionNumber})".Replace("()", string.Empty).TrimEnd(' ');
            }
        }

        private static T GetCustomAttributes<T>() where T : class
        {
            return Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(T), false) as T;
        }
    }
}
