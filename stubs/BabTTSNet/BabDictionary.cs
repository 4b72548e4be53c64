// Stands in for the speech engine's .NET wrapper, which can't be had: its user dictionaries.
using System.Collections.Generic;
using System.IO;

namespace BriteNia.BabTTSNet
{
    public class BabDictionaryInfo
    {
        public string Filename;
    }

    public class BabDictionaries : List<BabDictionary>
    {
    }

    public class BabDictionaryEntries : List<string>
    {
        internal BabDictionaryEntries(IEnumerable<string> words) : base(words)
        {
        }
    }

    /// <summary>
    /// A word list held in memory, read from and saved to its file as word&lt;TAB&gt;transcription
    /// lines. A file that is not there yet is an empty dictionary.
    /// </summary>
    public class BabDictionary
    {
        private const string ALLOWED_SIGNS = "-'. ";
        private Dictionary<string, string> m_transcriptions = new Dictionary<string, string>();
        private Dictionary<string, BabTtsWordType> m_types = new Dictionary<string, BabTtsWordType>();

        public BabDictionaryInfo Info { get; private set; }

        public BabTtsError LastError { get; private set; }

        public int IsModified { get; private set; }

        internal BabDictionary(string path)
        {
            Info = new BabDictionaryInfo { Filename = path };
            try
            {
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] fields = line.Split('\t');
                        if (fields.Length >= 2)
                        {
                            m_transcriptions[fields[0]] = fields[1];
                            m_types[fields[0]] = BabTtsWordType.BabTtsWordDefault;
                        }
                    }
                }
            }
            catch (IOException)
            {
                LastError = BabTtsError.BabTts_FileError;
            }
        }

        public BabDictionaryEntries Entries
        {
            get { return new BabDictionaryEntries(m_transcriptions.Keys); }
        }

        public int NumEntries
        {
            get { return m_transcriptions.Count; }
        }

        public BabTtsError AddWord(string word, string transcription, BabTtsWordType type)
        {
            m_transcriptions[word] = transcription;
            m_types[word] = type;
            IsModified = 1;
            return BabTtsError.BabTts_NoError;
        }

        /// <summary>
        /// With BabTtsWordCheck the word is only checked: a Warning tells of a character other than
        /// a letter, a digit or one of ALLOWED_SIGNS.
        /// </summary>
        public BabTtsError AddWordEx(string word, string transcription, BabTtsWordType type)
        {
            if (type != BabTtsWordType.BabTtsWordCheck)
            {
                return AddWord(word, transcription, type);
            }
            foreach (char c in word)
            {
                if (!char.IsLetterOrDigit(c) && ALLOWED_SIGNS.IndexOf(c) < 0)
                {
                    return BabTtsError.BabTts_Warning;
                }
            }
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType type)
        {
            if (!m_transcriptions.TryGetValue(word, out transcription))
            {
                transcription = "";
                type = BabTtsWordType.BabTtsWordDefault;
                return BabTtsError.BabTts_WordNotFound;
            }
            type = m_types[word];
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError RemoveWord(string word)
        {
            if (!m_transcriptions.Remove(word))
            {
                return BabTtsError.BabTts_WordNotFound;
            }
            m_types.Remove(word);
            IsModified = 1;
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError Save()
        {
            return Save(Info.Filename);
        }

        public BabTtsError Save(string path)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> entry in m_transcriptions)
            {
                lines.Add(entry.Key + "\t" + entry.Value);
            }
            try
            {
                File.WriteAllLines(path, lines.ToArray());
            }
            catch (IOException)
            {
                return BabTtsError.BabTts_FileError;
            }
            IsModified = 0;
            return BabTtsError.BabTts_NoError;
        }

        /// <summary>
        /// The engine's own import is not offered; the program then reads the file itself.
        /// </summary>
        public BabTtsError Import(string path, BabTtsImportFlags flags)
        {
            return BabTtsError.BabTts_NotSupported;
        }

        public BabTtsError Export(string path, BabTtsExportFlags flags)
        {
            return BabTtsError.BabTts_NotSupported;
        }
    }
}
