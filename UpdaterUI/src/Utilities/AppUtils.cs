/*
 * Reads descriptive metadata of the running assembly through reflection and the file system. It
 * falls back to an empty string, the assembly name or a default date when an attribute or module
 * is missing. It also declares AppUtilsException, which has a fixed message and carries the real
 * cause as its inner exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace UpdaterUI.Utilities
{
    public static class AppUtils
    {
        public static string GetAssemblyTitle()
        {
            // Only the first AssemblyTitleAttribute is used, and inherited attributes are not
            // searched.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                // An empty title falls through to the name fallback, the same as a missing
                // attribute.
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }

            // GetFileNameWithoutExtension removes everything after the last dot, so an assembly
            // named A.B gives A.
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().GetName().Name);
        }

        public static string GetAssemblyProduct()
        {
            // A missing attribute gives an empty string, but a present attribute's value is
            // returned as it is.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyProductAttribute)attributes[0]).Product;
        }

        public static Version GetAssemblyVersion()
        {
            // Unlike the other getters, this one reports the version of the assembly whose code
            // called it, not the version of this utility's assembly.
            return Assembly.GetCallingAssembly().GetName().Version;
        }

        public static string GetAssemblyCompany()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        public static string GetAssemblyDescription()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyDescriptionAttribute)attributes[0]).Description;
        }

        public static string GetAssemblyPath()
        {
            return GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static DateTime GetAssemblyBuildDate()
        {
            // The last write time of the first module's file stands in for a build date, so
            // copying or touching the file changes the result; with no modules the result is
            // DateTime.MinValue.
            object[] attributes = Assembly.GetExecutingAssembly().GetModules();
            return attributes.Length == 0
                       ? new DateTime()
                       : File.GetLastWriteTime(((Module)attributes[0]).FullyQualifiedName);
        }

        public static string GetDirectoryName(string fileNameAndPath)
        {
            try
            {
                // Any exception, such as one for invalid path characters, becomes String.Empty.
                // For a root path or null input, Path.GetDirectoryName returns null, which is
                // passed through.
                return Path.GetDirectoryName(fileNameAndPath);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }

    public class AppUtilsException : Exception
    {
        /// <summary>
        /// This always returns the fixed text "AppUtilsException"; the details are in
        /// InnerException.
        /// </summary>
        public string ErrorMessage { get { return Message; } }

        public AppUtilsException(Exception e)
            : base("AppUtilsException", e)
        {
        }
    }
}
