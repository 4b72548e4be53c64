// Stand-in for the maker's BriteNia.Utilities library, which can't be had: the program's log.
using System;
using System.Collections.Generic;
using System.IO;

namespace BriteNia.Utilities
{
    /// <summary>
    /// The one log of the process. Each message goes, as a timestamped line, to every target
    /// added.
    /// </summary>
    public class Logging
    {
        private static readonly Logging m_instance = new Logging();
        private List<FileLogTarget> m_targets = new List<FileLogTarget>();

        public static Logging Instance
        {
            get { return m_instance; }
        }

        public void AddTarget(FileLogTarget target)
        {
            m_targets.Add(target);
        }

        public void AddLogMessage(string message)
        {
            Add("INFO", message);
        }

        public void AddErrorMessage(string message)
        {
            Add("ERROR", message);
        }

        private void Add(string level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            foreach (FileLogTarget target in m_targets)
            {
                target.Write(line);
            }
        }
    }

    /// <summary>
    /// Appends the log's lines to a file, which is emptied first unless append is set.
    /// </summary>
    public class FileLogTarget
    {
        private string m_path;

        public FileLogTarget(string path, bool append)
        {
            m_path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (!append)
            {
                File.WriteAllText(path, "");
            }
        }

        internal void Write(string line)
        {
            File.AppendAllText(m_path, line + Environment.NewLine);
        }
    }
}
