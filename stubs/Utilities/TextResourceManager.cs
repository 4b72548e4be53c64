// Stand-in for the maker's BriteNia.Utilities library, which can't be had.
using System.Collections.Generic;
using System.IO;

namespace BriteNia.Utilities
{
    /// <summary>
    /// The program's message texts, read from "key=text" lines of a data file beside this library.
    /// </summary>
    public class TextResourceManager
    {
        private const string DEFAULT_FILE = "TextResources.txt";
        private Dictionary<string, string> m_texts = new Dictionary<string, string>();

        /// <summary>
        /// An empty fileName takes the default file; a language, when given, picks its own file,
        /// such as TextResources.fr-FR.txt.
        /// </summary>
        public void Init(string fileName, string language)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(TextResourceManager).Assembly.Location), fileName == "" ? DEFAULT_FILE : fileName);
            if (language != "")
            {
                file = Path.ChangeExtension(file, language + Path.GetExtension(file));
            }
            m_texts.Clear();
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    m_texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1);
                }
            }
        }

        /// <summary>
        /// The text for key, or the key itself when the file has none.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            return m_texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
