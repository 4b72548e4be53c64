// Stand-in for the maker's BriteNia.Utilities library, which can't be had.
using System;
using System.Text.RegularExpressions;

namespace BriteNia.Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Expands each %NAME% that names an environment variable. Names that are not set, such as
        /// the caller's own %THIS_DIR%, stay as written.
        /// </summary>
        public static string ReplaceEnvironment(string text, string dir)
        {
            return Regex.Replace(text, "%([^%]+)%", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
        }
    }
}
