namespace UpdaterUI.Utilities
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class AppUtils
    {
        public static string GetAssemblyTitle()
        {
            // Get all Title attributes
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

            // If at least one Title attribute exists
            if (attributes.Length > 0)
            {
                // Select the first one
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];

                // If it is not an empty string, return it
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }

            // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name.
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().GetName().Name);
        }

        public static string GetAssemblyProduct()
        {
            // Get all Product attributes
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyProductAttribute)attributes[0]).Product;
        }

        public static Version GetAssemblyVersion()
        {
            // Use the calling assembly to retrieve the version number
            return Assembly.GetCallingAssembly().GetName().Version;
        }

        public static string GetAssemblyCompany()
        {
            // Get all Company attributes
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        public static string GetAssemblyDescription()
        {
            // Get all Description attributes
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyDescriptionAttribute)attributes[0]).Description;
        }

        // Get the directory of the executing assembly
        public static string GetAssemblyPath()
        {
            return GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static DateTime GetAssemblyBuildDate()
        {
            // Retrieve a list of modules loaded in this assembly
            Module[] modules = Assembly.GetExecutingAssembly().GetModules();
            if (modules.Length == 0)
            {
                return default(DateTime);
            }

            return File.GetLastWriteTime(modules[0].FullyQualifiedName);
        }

        public static string GetDirectoryName(string fileNameAndPath)
        {
            try
            {
                return Path.GetDirectoryName(fileNameAndPath);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    public class AppUtilsException : Exception
    {
        public AppUtilsException(System.Exception e) : base("AppUtilsException", e) { }

        public string ErrorMessage
        {
            get { return Message; }
        }
    }
}
