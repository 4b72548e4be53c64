// Stand-in for the maker's BriteNia.Utilities library, which can't be had: a managed ini file
// reader and writer (there is no kernel32 under Mono).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BriteNia.Utilities
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers. Section and key names are
    /// matched without regard to case, as Windows does.
    /// </summary>
    public class IniFileManager
    {
        private string m_fileName;

        public IniFileManager(string fileName)
        {
            m_fileName = fileName;
        }

        /// <summary>
        /// The key's value in the section, or "" when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(m_fileName))
            {
                return "";
            }
            List<string> lines = new List<string>(File.ReadAllLines(m_fileName));
            int index = FindKey(lines, section, key);
            if (index < 0)
            {
                return "";
            }
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Writes or replaces the key in the section, which is added at the end when missing. The
        /// rest of the file is kept. Returns false when the file cannot be written.
        /// </summary>
        public bool IniWriteValue(string section, string key, string value)
        {
            try
            {
                List<string> lines = File.Exists(m_fileName) ? new List<string>(File.ReadAllLines(m_fileName)) : new List<string>();
                string entry = key + "=" + value;
                int index = FindKey(lines, section, key);
                if (index >= 0)
                {
                    lines[index] = entry;
                }
                else
                {
                    int sectionIndex = FindSection(lines, section);
                    if (sectionIndex < 0)
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(entry);
                    }
                    else
                    {
                        int end = sectionIndex + 1;
                        while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                        {
                            end++;
                        }
                        lines.Insert(end, entry);
                    }
                }
                File.WriteAllLines(m_fileName, lines.ToArray());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The key from the [Kernel] section of the engine's AcaTts.ini, looked for in workingDir,
        /// then beside the assembly; "" when there is none.
        /// </summary>
        public static string GetAcaTTSIniKernelKey(string workingDir, Assembly assembly, string key)
        {
            foreach (string dir in new string[] { workingDir, Path.GetDirectoryName(assembly.Location) })
            {
                string iniFile = Path.Combine(dir, "AcaTts.ini");
                if (File.Exists(iniFile))
                {
                    return new IniFileManager(iniFile).IniReadValue("Kernel", key);
                }
            }
            return "";
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int sectionIndex = FindSection(lines, section);
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals > 0 && lines[i].Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
