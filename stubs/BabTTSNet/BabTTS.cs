// Stands in for the speech engine and its .NET wrapper, which can't be had. It reads its voices
// from voices.txt beside it and, in place of speech, renders a tone a letter or digit at the open
// voice's pitch and a silence for anything else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Text.RegularExpressions;

namespace BriteNia.BabTTSNet
{
    public delegate BabTtsDictProcActions BabDictLineEventHandler(BabDictionary dico, uint lineno, string line);
    public delegate BabTtsDictProcActions BabDictNumbersEventHandler(BabDictionary dico, uint first, uint second);
    public delegate BabTtsDictProcActions BabDictOverwriteInfoEventHandler(BabDictionary dico, string word, OverwriteInfo oinfo);

    /// <summary>
    /// What a voice tells of itself and of its language.
    /// </summary>
    public struct BABTTSINFO2
    {
        public string NlpEngine;
        public string LanguageISOCode;
        public string LanguageDisplay;
        public string LanguagePath;
        public string LanguageCode;
        public ushort wLangID;
        public uint dwCodePage;
    }

    /// <summary>
    /// The two transcriptions of a word that an import would overwrite.
    /// </summary>
    public class OverwriteInfo
    {
        public string existing;
        public string replace;
    }

    public static class Helpers
    {
        private static string m_bundle;

        public static string AcaTTSPath { get; set; }

        /// <summary>
        /// There is no installed engine to find.
        /// </summary>
        public static string FindAcaTTS()
        {
            return "";
        }

        public static void Bundle(string bundle)
        {
            m_bundle = bundle;
        }
    }

    /// <summary>
    /// One engine instance, with at most one voice open.
    /// </summary>
    public class BabTTS
    {
        private const int SAMPLE_RATE = 22050;
        private const int SAMPLES_A_CHARACTER = SAMPLE_RATE * 6 / 100;

        private static readonly string m_dir = Path.GetDirectoryName(typeof(BabTTS).Assembly.Location);
        private static readonly Dictionary<string, Voice> m_voices = LoadVoices();

        private Voice m_voice;
        private BabDictionaries m_dictionaries = new BabDictionaries();

        public event BabDictLineEventHandler OnDictImportBadLineFormat;
        public event BabDictNumbersEventHandler OnDictImportDuplicateWord;
        public event BabDictLineEventHandler OnDictImportEmptyNature;
        public event BabDictLineEventHandler OnDictImportEmptyTranscription;
        public event BabDictLineEventHandler OnDictImportEmptyWord;
        public event BabDictNumbersEventHandler OnDictImportInvalidNature;
        public event BabDictLineEventHandler OnDictImportInvalidNatureName;
        public event BabDictLineEventHandler OnDictImportInvalidPhoneme;
        public event BabDictNumbersEventHandler OnDictImportOverWriteWord;
        public event BabDictNumbersEventHandler OnDictImportProgress;
        public event BabDictOverwriteInfoEventHandler OnDictImportOverWriteWordInfo;

        public bool UseDictExFunctions { get; set; }

        public string[] VoiceList
        {
            get { return new List<string>(m_voices.Keys).ToArray(); }
        }

        public static BabTtsError GetVoiceInfoEx(string voice, out BABTTSINFO2 info)
        {
            Voice found;
            if (!m_voices.TryGetValue(voice, out found))
            {
                info = new BABTTSINFO2();
                return BabTtsError.BabTts_InvalidVoice;
            }
            info = found.Info;
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError Open(string voice, BabTtsOpenModes mode)
        {
            if (!m_voices.TryGetValue(voice, out m_voice))
            {
                return BabTtsError.BabTts_InvalidVoice;
            }
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError Close()
        {
            m_voice = null;
            m_dictionaries.Clear();
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError GetInstanceInfoEx(out BABTTSINFO2 info)
        {
            if (m_voice == null)
            {
                info = new BABTTSINFO2();
                return BabTtsError.BabTts_NoVoiceOpen;
            }
            info = m_voice.Info;
            return BabTtsError.BabTts_NoError;
        }

        /// <summary>
        /// The open voice's default dictionary, "&lt;NLP engine&gt;.dic" beside the stand-in. Reading
        /// this loads it into Dictionaries.
        /// </summary>
        public string[] DictDefList
        {
            get
            {
                if (m_voice == null)
                {
                    return new string[0];
                }
                string path = Path.Combine(m_dir, m_voice.Info.NlpEngine + ".dic");
                if (!m_dictionaries.Exists(d => d.Info.Filename == path))
                {
                    m_dictionaries.Add(new BabDictionary(path));
                }
                return new string[] { path };
            }
        }

        public BabDictionaries Dictionaries
        {
            get { return m_dictionaries; }
        }

        public BabDictionary DictionaryLoad(string path)
        {
            return new BabDictionary(path);
        }

        public BabPhonemes Phonemes
        {
            get { return new BabPhonemes(); }
        }

        /// <summary>
        /// The word's letters, lower-case and separated by blanks.
        /// </summary>
        public BabTtsError PhonetizeWordInExtSampaSet(string word, ref string phonetic, ref uint length, int flags)
        {
            List<string> letters = new List<string>();
            foreach (char c in word.ToLowerInvariant())
            {
                if (char.IsLetter(c))
                {
                    letters.Add(c.ToString());
                }
            }
            phonetic = string.Join(" ", letters.ToArray());
            length = (uint)phonetic.Length;
            return BabTtsError.BabTts_NoError;
        }

        /// <summary>
        /// Renders the text to a WAV file at once, whatever the flags say of waiting.
        /// </summary>
        public BabTtsError Write(string text, string file, BabTtsWriteFlags flags)
        {
            if (m_voice == null)
            {
                return BabTtsError.BabTts_NoVoiceOpen;
            }
            try
            {
                File.WriteAllBytes(file, Render(text, (flags & BabTtsWriteFlags.BabTtsTagAll) != 0));
            }
            catch (IOException)
            {
                return BabTtsError.BabTts_FileError;
            }
            catch (UnauthorizedAccessException)
            {
                return BabTtsError.BabTts_FileError;
            }
            return BabTtsError.BabTts_NoError;
        }

        public BabTtsError Speak(string text, BabTtsSpeakFlags flags)
        {
            if (m_voice == null)
            {
                return BabTtsError.BabTts_NoVoiceOpen;
            }
            SoundPlayer player = new SoundPlayer(new MemoryStream(Render(text, (flags & BabTtsSpeakFlags.BabTtsTagAll) != 0)));
            if ((flags & BabTtsSpeakFlags.BabTtsAsync) != 0)
            {
                player.Play();
            }
            else
            {
                player.PlaySync();
            }
            return BabTtsError.BabTts_NoError;
        }

        /// <summary>
        /// A 16-bit mono PCM WAV. With tags read, a \Prn=...\ tag is spoken as its phonemes, the
        /// letters between its blanks, and any other tag is dropped.
        /// </summary>
        private byte[] Render(string text, bool readTags)
        {
            if (readTags)
            {
                text = Regex.Replace(text, @"\\(\w+)=([^\\]*)\\", m => m.Groups[1].Value == "Prn" ? m.Groups[2].Value.Replace(" ", "") : "");
            }
            MemoryStream wav = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(wav);
            int dataLength = text.Length * SAMPLES_A_CHARACTER * 2;
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + dataLength);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(SAMPLE_RATE);
            writer.Write(SAMPLE_RATE * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(dataLength);
            foreach (char c in text)
            {
                double frequency = char.IsLetterOrDigit(c) ? m_voice.Pitch * Math.Pow(2, char.ToLowerInvariant(c) % 12 / 12.0) : 0;
                for (int i = 0; i < SAMPLES_A_CHARACTER; i++)
                {
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * frequency * i / SAMPLE_RATE)));
                }
            }
            writer.Flush();
            return wav.ToArray();
        }

        private static Dictionary<string, Voice> LoadVoices()
        {
            Dictionary<string, Voice> voices = new Dictionary<string, Voice>();
            foreach (string line in File.ReadAllLines(Path.Combine(m_dir, "voices.txt")))
            {
                if (line.StartsWith("#") || line.Trim() == "")
                {
                    continue;
                }
                string[] fields = line.Split(';');
                Voice voice = new Voice();
                voice.Info.NlpEngine = fields[1];
                voice.Info.LanguageISOCode = fields[2];
                voice.Info.LanguageDisplay = fields[3];
                voice.Info.wLangID = ushort.Parse(fields[4]);
                voice.Info.dwCodePage = uint.Parse(fields[5]);
                voice.Info.LanguageCode = fields[6];
                voice.Info.LanguagePath = m_dir + Path.DirectorySeparatorChar;
                voice.Pitch = int.Parse(fields[7]);
                voices.Add(fields[0], voice);
            }
            return voices;
        }

        private class Voice
        {
            public BABTTSINFO2 Info;
            public int Pitch;
        }
    }
}
