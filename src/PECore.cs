/*
 * Wraps a text-to-speech engine for a pronunciation editor. The constructor locates the engine,
 * sets up logging and indexes installed voices by language ISO code. ChangeLanguage or SelectVoice
 * then rebuild the engine, open a voice and bind the matching user dictionary and phoneme set.
 * UpdateDictionary and DeleteWord change that dictionary in memory and record each step in a
 * PEHistory for undo and redo, while SaveDictionary and the export methods write it out. Imports
 * run in two stages: a Scan method reports entries and conflicts with existing words, the caller
 * settles each conflict, and a Finish method applies them. The dictman8 variant hands both stages
 * to the engine's own importer and steers it through the TTS_OnDictImport handlers via the shared
 * ImportContext, while settings such as the default language and per-language default voice live
 * in an ini-style file in the tools directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BriteNia.BabTTSNet;
using BriteNia.Utilities;

namespace BriteNia.PronunciationEditor
{
    /// <summary>
    /// Holds one live engine instance in m_tts. Methods that touch the dictionary, the phonemes or
    /// the current language assume ChangeLanguage has succeeded, so that m_currentDictionary,
    /// m_phonemes and m_currentLanguage are set.
    /// </summary>
    internal class PECore
    {
        /// <summary>
        /// Flags value passed to PhonetizeWordInExtSampaSet in GetPhoneticTranscription.
        /// </summary>
        private const int TTSNLP_PHONETIZE_SAMPASET_INPUTTEXT_ENCODING_UTF8 = 4096;
        internal const string schtroumpfette = "\n{%%%$@@!@@#/20ab1b1acf98f8864aeafe9759744855/6b816ad341f359962faf9b4fd7d9f1c9/8e1d73f7c8a4d0288ac5dc1a5e1b85e6#@@!@@$%%%}";

        internal bool m_bFORCE_OLD_IMPORTEXPORT;
        /// <summary>
        /// Shared state for the engine-driven text import: created by ScanImportTxtDictman8, read
        /// and updated by the TTS_OnDictImport handlers while the engine imports, and set back to
        /// null by FinishImportDictman8.
        /// </summary>
        private ImportContext m_importCtx;
        /// <summary>
        /// Replaced by a new instance each time InitTTS runs, so the handlers subscribed there are
        /// attached again to each new engine object.
        /// </summary>
        private BabTTS m_tts;
        private string m_installDir;
        private string m_workingDir;
        private Logging m_logger;
        /// <summary>
        /// Ini-style settings file inside m_toolsDir; InitDirectories sets it, and the constructor
        /// runs that before anything reads the file.
        /// </summary>
        private string m_confFile;
        /// <summary>
        /// Maps a language ISO code to its entry, one per code, taken from the first voice seen
        /// with that code.
        /// </summary>
        private Dictionary<string, PELanguageEntry> m_languages;
        private string[] m_allVoices;
        /// <summary>
        /// Set from the open voice's instance info at the end of ChangeLanguage and null until
        /// then, which is why the CurrentLanguage properties check it.
        /// </summary>
        private PELanguageEntry m_currentLanguage;
        /// <summary>
        /// Names of the voices whose engine name matched the language chosen in ChangeLanguage, in
        /// VoiceList order.
        /// </summary>
        private ArrayList m_currentVoiceList;
        private string m_currentVoice;
        private BabDictionary m_currentDictionary;
        /// <summary>
        /// Path the dictionary is saved back to; null when LoadDictionaryData found no matching
        /// file and loaded a new path, in which case SaveDictionary saves to the dictionary's own
        /// file.
        /// </summary>
        private string m_defaultFileName;
        private BabPhonemes m_phonemes;
        private PEHistory m_history;
        /// <summary>
        /// True when the empty check word sent in LoadDictionaryData came back as a warning.
        /// </summary>
        private bool m_bNLPUtf8;
        private string m_toolsDir;

        internal string m_allowedSamiCharacters = "-._' 0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZÁČÐŊŠŦŽabcdefghijklmnopqrstuvwxyzáčđŋšŧžÂÄÁÀäáàÊËÉÈêëéèÎÏÍÌîïíìÔÖÓÒôöóòÛÜÚÙûüúùÿýÝÃãæÆõÕØø";

        /// <summary>
        /// Builds a fresh engine object: it locates the engine library, derives the install
        /// directory from that path, creates the BabTTS instance and subscribes each
        /// TTS_OnDictImport handler of this class. An exception from engine construction is
        /// returned as PE_BABTTSERROR with its message instead of being thrown.
        /// </summary>
        private PEError InitTTS()
        {
            string foundPath = BabTTSNet.Helpers.FindAcaTTS();
            // An empty search result falls back to a fixed default install path.
            if (foundPath.Length > 0)
            {
                BabTTSNet.Helpers.AcaTTSPath = foundPath;
            }
            else
            {
                BabTTSNet.Helpers.AcaTTSPath = "C:\\Program Files (x86)\\BriteNia\\Welderia TTS for Windows\\AcaTts.dll";
            }
            // Keeps everything before the last backslash, e.g. C:\x\y\engine.dll gives C:\x\y.
            m_installDir = BabTTSNet.Helpers.AcaTTSPath.Substring(0, BabTTSNet.Helpers.AcaTTSPath.LastIndexOf("\\"));
            try
            {
                m_tts = new BabTTS();
            }
            catch (Exception ex)
            {
                return new PEError(PEErrorEnum.PE_BABTTSERROR, ex.Message);
            }
            m_tts.UseDictExFunctions = true;
            // Each handler returns an action that tells the engine whether to accept, ignore or
            // abort at that point of an import.
            m_tts.OnDictImportBadLineFormat += TTS_OnDictImportBadLineFormat;
            m_tts.OnDictImportDuplicateWord += TTS_OnDictImportDuplicateWord;
            m_tts.OnDictImportEmptyNature += TTS_OnDictImportEmptyNature;
            m_tts.OnDictImportEmptyTranscription += TTS_OnDictImportEmptyTranscription;
            m_tts.OnDictImportEmptyWord += TTS_OnDictImportEmptyWord;
            m_tts.OnDictImportInvalidNature += TTS_OnDictImportInvalidNature;
            m_tts.OnDictImportInvalidNatureName += TTS_OnDictImportInvalidNatureName;
            m_tts.OnDictImportInvalidPhoneme += TTS_OnDictImportInvalidPhoneme;
            m_tts.OnDictImportOverWriteWord += TTS_OnDictImportOverWriteWord;
            m_tts.OnDictImportProgress += TTS_OnDictImportProgress;
            m_tts.OnDictImportOverWriteWordInfo += TTS_OnDictImportOverWriteWordInfo;
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Failures are reported through constructorError rather than thrown. On an early return
        /// the object is only partly set up (m_languages stays unset when the engine fails or no
        /// voice exists), so the caller must check the error before using the instance.
        /// </summary>
        internal PECore(out PEError constructorError)
        {
            constructorError = new PEError(PEErrorEnum.PE_NOERROR, "");
            m_history = new PEHistory();
            InitDirectories();
            m_logger = Logging.Instance;
            // LogDir may hold environment references and the %THIS%, %THIS_DIR% and %PE_DIR%
            // tokens, expanded to the settings file path, its directory and this assembly's
            // directory; an empty value leaves file logging off.
            string logDir = PEUtils.GetValueFromConfFile(m_confFile, "LogDir");
            if (logDir != "")
            {
                string confDir = Path.GetDirectoryName(m_confFile);
                logDir = FileUtils.ReplaceEnvironment(logDir, confDir);
                logDir = logDir.Replace("%THIS%", m_confFile);
                logDir = logDir.Replace("%THIS_DIR%", confDir);
                logDir = logDir.Replace("%PE_DIR%", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                // Forward slashes become backslashes, so a value written with either separator
                // yields a Windows path.
                logDir = logDir.Replace('/', '\\');
            }
            if (logDir != "")
            {
                // The log file is always named PronunciationEditor.log inside the expanded
                // directory, and it is added as a second target of the shared Logging instance.
                m_logger.AddTarget(new FileLogTarget(Path.Combine(logDir, "PronunciationEditor.log"), true));
            }
            m_logger.AddLogMessage("PECore::PECore: Init application.");
            BabTTSNet.Helpers.Bundle("#LICENSE_BUNDLE_PLACEHOLDER#");
            // InitTTS must run before any voice query because m_tts is created there.
            PEError initError = InitTTS();
            if (initError.isError())
            {
                constructorError = initError;
                return;
            }
            m_allVoices = m_tts.VoiceList;
            // With no installed voice nothing can be edited, so construction stops with
            // PE_NOVOICESFOUND.
            if (m_allVoices.Length == 0)
            {
                constructorError = new PEError(PEErrorEnum.PE_NOVOICESFOUND, "");
                return;
            }
            m_languages = new Dictionary<string, PELanguageEntry>();
            // Builds the language table; when several voices share a code, the first voice in
            // VoiceList supplies the entry.
            foreach (string voice in m_allVoices)
            {
                BABTTSINFO2 info;
                BabTtsError infoError = BabTTS.GetVoiceInfoEx(voice, out info);
                // Voices whose engine is Japanese or MandarinChinese are left out of the table.
                if (info.NlpEngine != "Japanese" && info.NlpEngine != "MandarinChinese")
                {
                    if (PEError.isTtsError(infoError))
                    {
                        Logging.Instance.AddErrorMessage("PECore: Error trying to get info about voice " + voice + ": " + infoError.ToString());
                    }
                    else if (info.LanguageISOCode != "" && !m_languages.ContainsKey(info.LanguageISOCode))
                    {
                        m_languages.Add(info.LanguageISOCode, new PELanguageEntry(info));
                    }
                }
            }
            // Voices existed but none yielded a usable language, for example all were excluded or
            // their info failed, so the same no-voices error is reported.
            if (m_languages.Count == 0)
            {
                constructorError = new PEError(PEErrorEnum.PE_NOVOICESFOUND, "");
            }
        }

        /// <summary>
        /// Resolves the tools directory from the engine ini key ToolsDir, falling back to the
        /// user's application data folder, creates it if needed and places the settings file there.
        /// </summary>
        private void InitDirectories()
        {
            m_workingDir = Path.GetFullPath(Environment.CurrentDirectory);
            // Slashes are normalized before the empty check, so an empty key value stays empty and
            // selects the fallback folder.
            m_toolsDir = IniFileManager.GetAcaTTSIniKernelKey(m_workingDir, Assembly.GetExecutingAssembly(), "ToolsDir").Replace('/', '\\');
            if (m_toolsDir == "")
            {
                m_toolsDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            if (!Directory.Exists(m_toolsDir))
            {
                Directory.CreateDirectory(m_toolsDir);
            }
            m_confFile = Path.Combine(m_toolsDir, "WelleMex.ini");
        }

        /// <summary>
        /// In the check-only pass each reported problem line is shown to the user: OK lets the scan
        /// go on and Cancel aborts the engine import. In the real pass the line is accepted without
        /// a prompt.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportBadLineFormat(BabDictionary dico, uint lineno, string line)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Invalid format line {0}:{1}", lineno, line), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Same prompt-or-accept pattern as the bad-line handler; both numbers are line numbers of
        /// the duplicated word.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportDuplicateWord(BabDictionary dico, uint lineno, uint lineno2)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Duplicate word lines: {0}:{1}", lineno, lineno2), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Same prompt-or-accept pattern, for a line whose nature field is empty.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportEmptyNature(BabDictionary dico, uint lineno, string line)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Empty Nature line {0}:{1}", lineno, line), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Same prompt-or-accept pattern, for a line with no transcription.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportEmptyTranscription(BabDictionary dico, uint lineno, string line)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Empty Transcription line {0}:{1}", lineno, line), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Same prompt-or-accept pattern, for a line with no word.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportEmptyWord(BabDictionary dico, uint lineno, string line)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Empty Word line {0}:{1}", lineno, line), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// An invalid nature number never prompts or stops an import, in either pass.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportInvalidNature(BabDictionary dico, uint line, uint nature)
        {
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// An invalid nature name never prompts or stops an import, in either pass.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportInvalidNatureName(BabDictionary dico, uint line, string nature)
        {
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Prompts with the phoneme and its line during the check pass; Cancel aborts the import.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportInvalidPhoneme(BabDictionary dico, uint line, string phoneme)
        {
            if (m_importCtx.checkonly && DialogResult.Cancel == MessageBox.Show(string.Format("Invalid phoneme {0} on line {1}", phoneme, line), "Import TXT Dictionary", MessageBoxButtons.OKCancel))
            {
                return BabTtsDictProcActions.BabTtsDictProcAbort;
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// During the check pass every overwrite is accepted so the scan continues, while the info
        /// handler gathers the conflicts. In the real pass it returns nextaction, which the info
        /// handler last set from the user's choice: Ignore for KEEPEXISTING, Accept otherwise.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportOverWriteWord(BabDictionary dico, uint line, uint line2)
        {
            if (m_importCtx.checkonly)
            {
                return BabTtsDictProcActions.BabTtsDictProcAccept;
            }
            return m_importCtx.nextaction;
        }

        /// <summary>
        /// In the check-only pass this records every overwrite as a conflict for the user to
        /// resolve; a word reported twice keeps its last conflict. In the real
        /// pass it only turns the user's choice into nextaction (KEEPEXISTING gives Ignore,
        /// anything else gives Accept) and always accepts the info event itself.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportOverWriteWordInfo(BabDictionary dico, string word, OverwriteInfo oinfo)
        {
            if (m_importCtx.checkonly)
            {
                m_importCtx.conflicts[word] = new PEConflict(word, oinfo.existing, oinfo.replace);
                return BabTtsDictProcActions.BabTtsDictProcAccept;
            }
            // A word with no recorded conflict leaves nextaction as it was.
            if (m_importCtx.conflicts.ContainsKey(word))
            {
                if (m_importCtx.conflicts[word].WhatToDo == PEConflictAction.KEEPEXISTING)
                {
                    m_importCtx.nextaction = BabTtsDictProcActions.BabTtsDictProcIgnore;
                }
                else
                {
                    m_importCtx.nextaction = BabTtsDictProcActions.BabTtsDictProcAccept;
                }
            }
            return BabTtsDictProcActions.BabTtsDictProcAccept;
        }

        /// <summary>
        /// Reports progress as a whole percentage after truncation, e.g. entry 37 of 200 gives
        /// 18.5, cast to 18. A total of 0 skips the report so nothing is divided by zero.
        /// m_importCtx.updateProgressDelegate must be set before the engine import starts.
        /// </summary>
        internal BabTtsDictProcActions TTS_OnDictImportProgress(BabDictionary dico, uint entry, uint total)
        {
            Console.WriteLine("Progress {0}/{1}", entry, total);
            if (total > 0u)
            {
                int percent = (int)((double)entry / total * 100d);
                m_importCtx.updateProgressDelegate(percent, entry.ToString() + "/" + total.ToString());
            }
            return BabTtsDictProcActions.BabTtsDictProcIgnore;
        }

        /// <summary>
        /// Binds m_currentDictionary to the user dictionary among those the engine has loaded whose
        /// file name ends with language + ".dic". If none matches, it loads that name in the folder
        /// of the last loaded dictionary, saves it at once and leaves m_defaultFileName null.
        /// Finally it probes the dictionary with an empty check word to set m_bNLPUtf8.
        /// </summary>
        private PEError LoadDictionaryData(string language)
        {
            _ = m_tts.DictDefList;
            BabDictionaries dictionaries = m_tts.Dictionaries;
            bool found = false;
            foreach (BabDictionary dictionary in dictionaries)
            {
                // Matches on the file name suffix, e.g. language xx matches D:\dicts\xx.dic; the
                // first match wins.
                if (dictionary.Info.Filename.EndsWith(language + ".dic"))
                {
                    found = true;
                    m_currentDictionary = dictionary;
                    m_defaultFileName = dictionary.Info.Filename;
                    break;
                }
            }
            if (!found)
            {
                m_defaultFileName = null;
                // Without any loaded dictionary there is no folder to place a new one in, so the
                // user is told and loading fails.
                if (dictionaries.Count < 1)
                {
                    MessageBox.Show("No dictionary loaded for " + m_currentVoice + ", probably invalid dictionaries ?");
                    return new PEError(PEErrorEnum.PE_DICT_NOTLOADED, "");
                }
                // Same folder as the last loaded dictionary, e.g. D:\dicts\a.dic with language xx
                // gives D:\dicts\xx.dic.
                string dictionaryPath = Path.GetDirectoryName(dictionaries[dictionaries.Count - 1].Info.Filename) + "\\" + language + ".dic";
                m_currentDictionary = m_tts.DictionaryLoad(dictionaryPath);
                // Failure is read from LastError on the returned dictionary object.
                if (PEError.isTtsError(m_currentDictionary.LastError))
                {
                    m_logger.AddErrorMessage("PECore::LoadDictionaryData: Error calling DictionaryLoad: " + m_currentDictionary.LastError.ToString());
                    return new PEError(PEErrorEnum.PE_DICT_NOTLOADED, "");
                }
                // Saved straight away; a failure here returns PE_DICT_SAVEERROR even though the
                // load itself succeeded.
                BabTtsError saveError = m_currentDictionary.Save();
                if (PEError.isTtsError(saveError))
                {
                    m_logger.AddErrorMessage("PECore::LoadDictionaryData: Error calling DictionarySave: " + saveError.ToString());
                    return new PEError(PEErrorEnum.PE_DICT_SAVEERROR, "");
                }
            }
            // A Warning result sets m_bNLPUtf8, exposed as NLPUtf8; any other result, errors
            // included, clears it.
            BabTtsError checkError = m_currentDictionary.AddWordEx("", "", BabTtsWordType.BabTtsWordCheck);
            m_bNLPUtf8 = checkError == BabTtsError.BabTts_Warning;
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Switches to a language given as an engine name. It collects the voices of that engine,
        /// rebuilds and opens the engine with the first of them, and loads its phonemes and the
        /// dictionary named after selectedLanguage. It then sets m_currentLanguage from the open
        /// instance and stores its ISO code as DefaultLanguage. History is cleared first, so undo
        /// never reaches entries of the previous dictionary.
        /// </summary>
        internal PEError ChangeLanguage(string selectedLanguage)
        {
            m_history.Empty();
            m_currentVoiceList = new ArrayList();
            foreach (string voice in m_allVoices)
            {
                BABTTSINFO2 voiceInfo;
                BabTtsError infoError = BabTTS.GetVoiceInfoEx(voice, out voiceInfo);
                if (PEError.isTtsError(infoError))
                {
                    Logging.Instance.AddErrorMessage("PECore::ChangeLanguage: Error trying to get information about the voice " + voice + ": " + infoError.ToString());
                }
                else
                {
                    string nlpEngine = voiceInfo.NlpEngine;
                    // This one voice is counted under a different engine name than the one it
                    // reports, so it is listed only when that name is selected.
                    if (voice.Equals("Ingmar22k"))
                    {
                        nlpEngine = "Swedish-ivx";
                    }
                    if (nlpEngine.Equals(selectedLanguage))
                    {
                        m_currentVoiceList.Add(voice);
                    }
                }
            }
            // Returns before touching the engine, so the previously open voice stays open when no
            // voice matches.
            if (m_currentVoiceList.Count == 0)
            {
                return new PEError(PEErrorEnum.PE_NOVOICESFORLANGUAGE, selectedLanguage);
            }
            m_currentVoice = (string)m_currentVoiceList[0];
            // The engine is closed and rebuilt through InitTTS before the new voice is opened.
            BabTtsError closeError = m_tts.Close();
            if (PEError.isTtsError(closeError))
            {
                return new PEError(PEErrorEnum.PE_BABTTSERROR, closeError.ToString() + "(Close)");
            }
            PEError initError = InitTTS();
            if (initError.isError())
            {
                return initError;
            }
            BabTtsError openError = m_tts.Open(m_currentVoice, BabTtsOpenModes.BabTtsUseDefDict);
            if (PEError.isTtsError(openError))
            {
                return new PEError(PEErrorEnum.PE_BABTTSERROR, openError.ToString() + "(Open)");
            }
            openError = m_tts.Open(m_currentVoice, BabTtsOpenModes.BabTtsUseDefDict);
            // Phonemes are loaded for the new m_currentVoice before the dictionary is bound.
            LoadAllPhonemes();
            PEError loadError = LoadDictionaryData(selectedLanguage);
            if (loadError.isError())
            {
                return loadError;
            }
            BABTTSINFO2 instanceInfo;
            // Language details come from the opened instance rather than from m_languages.
            if (PEError.isTtsError(m_tts.GetInstanceInfoEx(out instanceInfo)))
            {
                return new PEError(PEErrorEnum.PE_VOICEOPENERROR, "");
            }
            m_currentLanguage = new PELanguageEntry(instanceInfo);
            // Stored only after every earlier step succeeded, so a failed switch leaves the saved
            // default unchanged.
            PEUtils.AddLineToConfFile(m_confFile, "DefaultLanguage", m_currentLanguage.IsoCode);
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Fetches the engine's phoneme set and fills it for m_currentVoice, so it must run after
        /// m_currentVoice is set.
        /// </summary>
        private void LoadAllPhonemes()
        {
            m_phonemes = m_tts.Phonemes;
            m_phonemes.LoadPhonemes(m_currentVoice);
        }

        /// <summary>
        /// Speaks asynchronously. Literal text goes to the engine unchanged, while a '#'
        /// transcription loses its '#' and is wrapped in a pronunciation tag, e.g. "#abc" becomes
        /// \Prn=abc\. Empty input does nothing.
        /// </summary>
        internal void SpeakText(string textToSpeak)
        {
            if (textToSpeak.Length == 0)
            {
                return;
            }
            string text;
            if (IsLiteralTranscription(textToSpeak))
            {
                text = textToSpeak;
            }
            else
            {
                text = "\\Prn=" + textToSpeak.Substring(1) + "\\";
            }
            m_tts.Speak(text, BabTtsSpeakFlags.BabTtsTxtUtf8 | BabTtsSpeakFlags.BabTtsTagAll | BabTtsSpeakFlags.BabTtsAsync);
        }

        /// <summary>
        /// Writes what SpeakText would speak to a WAV file, with the same '#' handling. An engine
        /// error shows a message box instead of returning a value.
        /// </summary>
        internal void SaveToFile(string textToSpeak, string filename)
        {
            if (textToSpeak.Length == 0)
            {
                return;
            }
            string text;
            if (IsLiteralTranscription(textToSpeak))
            {
                text = textToSpeak;
            }
            else
            {
                text = "\\Prn=" + textToSpeak.Substring(1) + "\\";
            }
            if (PEError.isTtsError(m_tts.Write(text, filename, BabTtsWriteFlags.BabTtsWriteWav | BabTtsWriteFlags.BabTtsTagAll | BabTtsWriteFlags.BabTtsAsync)))
            {
                GUIUtils.ShowError("Failed to save!", "Error");
            }
        }

        /// <summary>
        /// Closes and rebuilds the engine, opens the named voice in the current language, then saves
        /// it as that language's default voice. m_currentLanguage must already be set by ChangeLanguage.
        /// </summary>
        internal PEError SelectVoice(string voiceName)
        {
            PEError closeError = CloseEngine();
            if (closeError.isError())
            {
                return closeError;
            }
            PEError initError = InitTTS();
            if (initError.isError())
            {
                return initError;
            }
            BabTtsError openError = m_tts.Open(voiceName, BabTtsOpenModes.BabTtsUseDefDict);
            if (PEError.isTtsError(openError))
            {
                return new PEError(PEErrorEnum.PE_VOICEOPENERROR, openError.ToString() + "(" + voiceName + ")");
            }
            m_currentVoice = voiceName;
            // The dictionary is chosen by the language's DirectoryName, which has to match the
            // dictionary file stem.
            PEError loadError = LoadDictionaryData(m_currentLanguage.DirectoryName);
            if (loadError.isError())
            {
                return loadError;
            }
            // The key is the ISO code plus .DefaultVoice, e.g. xx-YY.DefaultVoice, and
            // GetDefaultVoice reads it back.
            PEUtils.AddLineToConfFile(m_confFile, m_currentLanguage.IsoCode + ".DefaultVoice", voiceName);
            // Unlike ChangeLanguage, this reloads phonemes after the dictionary is bound.
            LoadAllPhonemes();
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Closes m_tts and logs the outcome. The instance is not replaced here; SelectVoice
        /// follows this with InitTTS.
        /// </summary>
        internal PEError CloseEngine()
        {
            BabTtsError closeError = m_tts.Close();
            if (PEError.isTtsError(closeError))
            {
                m_logger.AddErrorMessage("Error closing the engine");
                return new PEError(PEErrorEnum.PE_BABTTSERROR, closeError.ToString() + "(Close)");
            }
            m_logger.AddLogMessage("Engine closed successfully");
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Both returned collections are live views over m_languages rather than copies.
        /// </summary>
        internal Dictionary<string, PELanguageEntry>.ValueCollection GetLanguageNames()
        {
            return m_languages.Values;
        }

        internal Dictionary<string, PELanguageEntry>.KeyCollection GetLanguageCodes()
        {
            return m_languages.Keys;
        }

        /// <summary>
        /// Linear search by display name that returns the first matching ISO code, or "" when none
        /// matches.
        /// </summary>
        internal string GetLanguageCodeFromDisplayed(string languageName)
        {
            foreach (KeyValuePair<string, PELanguageEntry> language in m_languages)
            {
                if (language.Value.DisplayName == languageName)
                {
                    return language.Key;
                }
            }
            return "";
        }

        /// <summary>
        /// Linear search by directory name that returns the first matching ISO code, or "" when
        /// none matches.
        /// </summary>
        internal string GetLanguageCodeFromDirectory(string languageName)
        {
            foreach (KeyValuePair<string, PELanguageEntry> language in m_languages)
            {
                if (language.Value.DirectoryName == languageName)
                {
                    return language.Key;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the list itself, which is null until ChangeLanguage has run.
        /// </summary>
        internal ArrayList GetCurrentVoices()
        {
            return m_currentVoiceList;
        }

        internal string[] GetAllVoices()
        {
            return m_allVoices;
        }

        /// <summary>
        /// Builds a word-to-transcription map of the current dictionary and skips words whose
        /// lookup fails. A word met twice makes Dictionary.Add throw; the exception is caught and
        /// logged, so the map keeps the first transcription.
        /// </summary>
        internal Dictionary<string, string> GetDictionaryContents()
        {
            Dictionary<string, string> contents = new Dictionary<string, string>();
            foreach (string word in m_currentDictionary.Entries)
            {
                BabTtsWordType wordType;
                string transcription;
                if (!PEError.isTtsError(m_currentDictionary.GetWordTrans(word, out transcription, out wordType)))
                {
                    try
                    {
                        contents.Add(word, transcription);
                    }
                    catch (Exception ex)
                    {
                        m_logger.AddErrorMessage("Error adding: " + word + ". Error: " + ex.ToString());
                    }
                }
            }
            return contents;
        }

        /// <summary>
        /// Maps each phoneme's engine symbol to its example text; Dictionary.Add throws if two
        /// phonemes share a symbol.
        /// </summary>
        internal Dictionary<string, string> GetPhonemes()
        {
            Dictionary<string, string> phonemes = new Dictionary<string, string>();
            foreach (BabPhoneme phoneme in m_phonemes)
            {
                phonemes.Add(phoneme.szEngine, phoneme.szExample);
            }
            return phonemes;
        }

        internal int GetDictionaryLength()
        {
            return m_currentDictionary.NumEntries;
        }

        /// <summary>
        /// Removes each word one by one from a snapshot taken first, not while enumerating the live
        /// entries. Progress goes out on every tenth word, e.g. word 30 of 120 gives 25 percent.
        /// Failures are logged, the loop goes on, and the result is PE_DICT_ERROREMPTYING if any
        /// occurred. Nothing is added to the undo history.
        /// </summary>
        internal PEError EmptyDictionary(UpdateProgressDelegate updateProgressDelegate)
        {
            BabDictionaryEntries entries = m_currentDictionary.Entries;
            ArrayList words = new ArrayList();
            foreach (string word in entries)
            {
                words.Add(word);
            }
            bool hadErrors = false;
            int current = 0;
            int total = words.Count;
            foreach (string word in words)
            {
                current++;
                if (current % 10 == 0)
                {
                    int percent = (int)((double)current / total * 100d);
                    updateProgressDelegate(percent, current.ToString() + "/" + total.ToString());
                }
                BabTtsError removeError = m_currentDictionary.RemoveWord(word);
                if (PEError.isTtsError(removeError))
                {
                    m_logger.AddErrorMessage("Error removing word. Word: " + word + ". Error: " + removeError.ToString());
                    hadErrors = true;
                }
            }
            if (hadErrors)
            {
                return new PEError(PEErrorEnum.PE_DICT_ERROREMPTYING, "");
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        internal PEError UpdateDictionary(string word, string transcription)
        {
            string oldTranscription;
            BabTtsWordType wordType;
            BabTtsError transError = m_currentDictionary.GetWordTrans(word, out oldTranscription, out wordType);
            // A new word gets the default word type and a NEW history item with an empty old
            // transcription.
            if (transError == BabTtsError.BabTts_WordNotFound)
            {
                BabTtsError addError = m_currentDictionary.AddWord(word, transcription, BabTtsWordType.BabTtsWordDefault);
                if (PEError.isTtsError(addError))
                {
                    return new PEError(PEErrorEnum.PE_DICT_UPDATEERROR, addError.ToString() + "(AddWord)");
                }
                m_history.AddOperation(new PEHistoryItem(this, PEHistoryItemType.NEW, word, "", transcription));
            }
            else
            {
                // Any lookup result other than NoError or WordNotFound is returned as an engine
                // error, and nothing is changed.
                if (transError != BabTtsError.BabTts_NoError)
                {
                    return new PEError(PEErrorEnum.PE_BABTTSERROR, transError.ToString() + "(GetWordTrans)");
                }
                // An existing word keeps its current word type, and the UPDATE history item stores
                // both the old and the new transcription.
                BabTtsError addError = m_currentDictionary.AddWord(word, transcription, wordType);
                if (PEError.isTtsError(addError))
                {
                    return new PEError(PEErrorEnum.PE_DICT_UPDATEERROR, addError.ToString() + "(AddWord)");
                }
                m_history.AddOperation(new PEHistoryItem(this, PEHistoryItemType.UPDATE, word, oldTranscription, transcription));
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Writes to m_defaultFileName when LoadDictionaryData found an existing file, otherwise to
        /// the dictionary's own file; the error detail is the path that failed.
        /// </summary>
        internal PEError SaveDictionary()
        {
            if (m_defaultFileName == null)
            {
                if (PEError.isTtsError(m_currentDictionary.Save()))
                {
                    return new PEError(PEErrorEnum.PE_DICT_SAVEERROR, m_currentDictionary.Info.Filename);
                }
            }
            else if (PEError.isTtsError(m_currentDictionary.Save(m_defaultFileName)))
            {
                return new PEError(PEErrorEnum.PE_DICT_SAVEERROR, m_defaultFileName);
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// The history item records the transcription the caller passes, not one read from the
        /// dictionary, so callers should pass the word's current transcription.
        /// </summary>
        internal PEError DeleteWord(string wordToDelete, string transcriptionToDelete)
        {
            BabTtsError removeError = m_currentDictionary.RemoveWord(wordToDelete);
            if (PEError.isTtsError(removeError))
            {
                return new PEError(PEErrorEnum.PE_REMOVEERROR, removeError.ToString() + " (RemoveWord)");
            }
            m_history.AddOperation(new PEHistoryItem(this, PEHistoryItemType.DEL, wordToDelete, transcriptionToDelete, ""));
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Returns a '#'-prefixed phonetic form. Blank input gives "", and input already starting
        /// with '#' is returned unchanged. Literal text is trimmed and phonetized by the engine,
        /// and '#' is prepended when the result lacks it, e.g. "a b" becomes "#a b". On failure,
        /// transcription is "" and PE_BABTTSERROR is returned.
        /// </summary>
        internal PEError GetPhoneticTranscription(string word, out string transcription)
        {
            if (word.Trim().Length == 0)
            {
                transcription = "";
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }
            if (!IsLiteralTranscription(word))
            {
                transcription = word;
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }
            uint phoneticLength = 0u;
            string phonetic = null;
            BabTtsError phonetizeError = m_tts.PhonetizeWordInExtSampaSet(word.Trim(), ref phonetic, ref phoneticLength, TTSNLP_PHONETIZE_SAMPASET_INPUTTEXT_ENCODING_UTF8);
            if (PEError.isTtsError(phonetizeError))
            {
                transcription = "";
                return new PEError(PEErrorEnum.PE_BABTTSERROR, phonetizeError.ToString());
            }
            // An engine success that yields no text is still treated as a failure, and the detail
            // adds the reported length.
            if (word.Length > 0 && phonetic.Length == 0)
            {
                transcription = "";
                return new PEError(PEErrorEnum.PE_BABTTSERROR, phonetizeError.ToString() + " - " + phoneticLength.ToString());
            }
            if (phonetic.StartsWith("#"))
            {
                transcription = phonetic;
            }
            else
            {
                transcription = "#" + phonetic;
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Asks the dictionary to check a one-character word. A Warning result marks the character
        /// invalid; any other result, errors included, counts as valid.
        /// </summary>
        internal bool CheckValidCharacter(char c)
        {
            return m_currentDictionary.AddWordEx(c.ToString(), "", BabTtsWordType.BabTtsWordCheck) != BabTtsError.BabTts_Warning;
        }

        /// <summary>
        /// Returns the index of the first character failing CheckValidCharacter, or -1 when all
        /// pass or the string is empty; it makes one engine call per character.
        /// </summary>
        internal int FirstInvalidCharacter(string stringToCheck)
        {
            for (int i = 0; i < stringToCheck.Length; i++)
            {
                if (!CheckValidCharacter(stringToCheck[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits the transcription on single spaces and checks each token against the current
        /// phoneme set. A token is legal if it equals a phoneme's engine symbol or is such a symbol
        /// followed by exactly one digit, e.g. with phoneme "a" both "a" and "a1" pass but "a12"
        /// does not. It returns the position of the first illegal token, or -1; empty tokens from
        /// repeated spaces are skipped.
        /// </summary>
        internal int FirstIllegalPosition(string transcriptionToCheck)
        {
            AddDebugMessage("FirstIllegalPosition: Starting. Transcription to check is " + transcriptionToCheck);
            string[] tokens = transcriptionToCheck.Split(' ');
            AddDebugMessage("FirstIllegalPosition: Iterating through every token");
            foreach (string token in tokens)
            {
                AddDebugMessage("FirstIllegalPosition: Processing token '" + token + "'");
                if (token != "")
                {
                    bool found = false;
                    AddDebugMessage("FirstIllegalPosition: Looking for the token in the phonemes list. Length: " + m_phonemes.Count.ToString());
                    foreach (BabPhoneme phoneme in m_phonemes)
                    {
                        string engineName = phoneme.szEngine;
                        if (engineName == token)
                        {
                            AddDebugMessage("FirstIllegalPosition: Token found");
                            found = true;
                            break;
                        }
                        // IndexOf returning 0 means the token starts with this phoneme's symbol.
                        if (token.IndexOf(engineName) == 0)
                        {
                            AddDebugMessage("FirstIllegalPosition: Token has a prefix in phoneme " + engineName);
                            string rest = token.Substring(engineName.Length);
                            AddDebugMessage("FirstIllegalPosition: Rest of the token is " + rest);
                            // char.IsNumber accepts any Unicode numeric character, not only ASCII
                            // digits.
                            if (rest.Length == 1 && char.IsNumber(rest[0]))
                            {
                                AddDebugMessage("FirstIllegalPosition: The rest of the token is a single number");
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        AddDebugMessage("FirstIllegalPosition: Token not found in the list of phonemes");
                        // The position comes from IndexOf, the first place the token's text occurs
                        // anywhere in the whole transcription.
                        int index = transcriptionToCheck.IndexOf(token);
                        AddDebugMessage("FirstIllegalPosition: Returning index " + index.ToString());
                        return index;
                    }
                }
            }
            AddDebugMessage("FirstIllegalPosition: Returning -1");
            return -1;
        }

        /// <summary>
        /// The string CurrentLanguage properties return "" before ChangeLanguage has set
        /// m_currentLanguage, or when the requested field is null or empty.
        /// </summary>
        internal string CurrentLanguageDirectory
        {
            get
            {
                if (m_currentLanguage != null && m_currentLanguage.DirectoryName != null && m_currentLanguage.DirectoryName.Length > 0)
                {
                    return m_currentLanguage.DirectoryName;
                }
                return "";
            }
        }

        internal string CurrentLanguageISOCode
        {
            get
            {
                if (m_currentLanguage != null && m_currentLanguage.IsoCode != null && m_currentLanguage.IsoCode.Length > 0)
                {
                    return m_currentLanguage.IsoCode;
                }
                return "";
            }
        }

        internal string CurrentLanguageDisplay
        {
            get
            {
                if (m_currentLanguage != null && m_currentLanguage.DisplayName != null && m_currentLanguage.DisplayName.Length > 0)
                {
                    return m_currentLanguage.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Falls back to the code page of Encoding.Default when no language is set.
        /// </summary>
        internal int CurrentLanguageCodepage
        {
            get
            {
                if (m_currentLanguage != null)
                {
                    return m_currentLanguage.CodePage;
                }
                return Encoding.Default.CodePage;
            }
        }

        /// <summary>
        /// Unlike the string properties above, this returns the stored value even when it is null
        /// or empty.
        /// </summary>
        internal string CurrentLanguageManualPath
        {
            get
            {
                if (m_currentLanguage != null)
                {
                    return m_currentLanguage.LanguageManualPath;
                }
                return "";
            }
        }

        /// <summary>
        /// First stage of importing a .dic file. It loads the file through the engine, reads each
        /// word and transcription, and turns literal transcriptions into phonetic ones. It reports
        /// a conflict for each word already present with a different transcription. Nothing is
        /// written to the current dictionary here; FinishImport applies the entries afterwards.
        /// </summary>
        internal PEError ScanImportDic(string pathToDictionary, out List<PEEntry> entries, out Dictionary<string, PEConflict> conflicts, out List<string> literalTranscriptions, UpdateProgressDelegate updateProgressDelegate)
        {
            entries = new List<PEEntry>();
            conflicts = new Dictionary<string, PEConflict>();
            literalTranscriptions = new List<string>();
            BabDictionary importedDictionary = m_tts.DictionaryLoad(pathToDictionary);
            if (PEError.isTtsError(importedDictionary.LastError))
            {
                return new PEError(PEErrorEnum.PE_DICT_NOTLOADED, importedDictionary.LastError.ToString());
            }
            int total = importedDictionary.Entries.Count;
            // A dictionary with no entries is reported as PE_DICT_NOENTRY.
            if (total <= 0)
            {
                return new PEError(PEErrorEnum.PE_DICT_NOENTRY, "");
            }
            int current = 0;
            foreach (string word in importedDictionary.Entries)
            {
                current++;
                string importedTranscription;
                BabTtsWordType wordType;
                if (!PEError.isTtsError(importedDictionary.GetWordTrans(word, out importedTranscription, out wordType)))
                {
                    string transcription = importedTranscription;
                    if (IsLiteralTranscription(importedTranscription))
                    {
                        literalTranscriptions.Add(importedTranscription);
                        // The original literal text is listed in literalTranscriptions, and the
                        // entry carries the phonetized form.
                        GetPhoneticTranscription(importedTranscription, out transcription);
                    }
                    string existingTranscription;
                    BabTtsWordType existingType;
                    if (!PEError.isTtsError(m_currentDictionary.GetWordTrans(word, out existingTranscription, out existingType)) && transcription != existingTranscription)
                    {
                        // A word listed twice keeps the conflict of its last listing.
                        conflicts[word] = new PEConflict(word, existingTranscription, transcription);
                    }
                    // Every readable word becomes an entry, conflicting or not, and FinishImport
                    // decides which transcription wins.
                    entries.Add(new PEEntry(word, transcription, wordType));
                    if (current % 10 == 0)
                    {
                        // Rounded rather than truncated, e.g. entry 30 of 80 gives 37.5, rounded
                        // to 38; the count runs over all entries of the imported dictionary.
                        updateProgressDelegate((int)Math.Round((double)current / total * 100d), current.ToString() + "/" + total.ToString());
                    }
                }
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        internal int BabDictionary_OnBadFormat(ulong line)
        {
            return 0;
        }

        /// <summary>
        /// Check pass of the engine-driven text import. It resets m_importCtx and runs the engine's
        /// importer in check-only mode, so the handlers collect conflicts and prompt about bad
        /// lines, then returns the context's lists. The file name and mode stay in m_importCtx for
        /// FinishImportDictman8, which should be the next call.
        /// </summary>
        internal PEError ScanImportTxtDictman8(string fileName, out List<PEEntry> entries, out Dictionary<string, PEConflict> conflicts, out List<string> literalTranscriptions, UpdateProgressDelegate updateProgressDelegate)
        {
            if (m_importCtx == null)
            {
                m_importCtx = new ImportContext();
            }
            m_importCtx.conflicts = new Dictionary<string, PEConflict>();
            m_importCtx.entries = new List<PEEntry>();
            m_importCtx.literalTranscriptions = new List<string>();
            m_importCtx.updateProgressDelegate = updateProgressDelegate;
            m_importCtx.checkonly = true;
            m_importCtx.filename = fileName;
            m_importCtx.oldimport = false;
            // A probe import with a null file. Any result other than NoError makes the scan fall
            // back to ScanImportTxt, and oldimport tells FinishImportDictman8 to take the matching
            // fallback path.
            if (m_currentDictionary.Import(null, BabTtsImportFlags.BabTtsImportCheckOnly | BabTtsImportFlags.BabTtsImportTxtFormat) != BabTtsError.BabTts_NoError)
            {
                m_importCtx.oldimport = true;
                return ScanImportTxt(fileName, out entries, out conflicts, out literalTranscriptions, updateProgressDelegate);
            }
            BabTtsError importError = m_currentDictionary.Import(fileName, BabTtsImportFlags.BabTtsImportCheckOnly | BabTtsImportFlags.BabTtsImportTxtFormat);
            // The lists are handed out by reference, so the caller works on the same conflict
            // objects the handlers read in the real pass.
            entries = m_importCtx.entries;
            conflicts = m_importCtx.conflicts;
            literalTranscriptions = m_importCtx.literalTranscriptions;
            // Results ordered at or above NoError count as success.
            if (importError >= BabTtsError.BabTts_NoError)
            {
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }
            return new PEError(PEErrorEnum.PE_IMPORTINGERROR, "");
        }

        /// <summary>
        /// Line-by-line reader for tab-separated text in the current language's code page. The
        /// first field is the word (trimmed), the second its transcription, and further fields are
        /// ignored. A literal transcription that fails to phonetize is logged, its line is skipped,
        /// and the result becomes PE_WARNINGS. Blank lines are skipped, and lines without a tab are
        /// only logged.
        /// </summary>
        internal PEError ScanImportTxt(string fileName, out List<PEEntry> entries, out Dictionary<string, PEConflict> conflicts, out List<string> literalTranscriptions, UpdateProgressDelegate updateProgressDelegate)
        {
            bool hadWarnings = false;
            entries = new List<PEEntry>();
            conflicts = new Dictionary<string, PEConflict>();
            literalTranscriptions = new List<string>();
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            int lineCount = 0;
            // The code page comes from m_currentLanguage, so ChangeLanguage must have run first.
            Encoding encoding = Encoding.GetEncoding(m_currentLanguage.CodePage);
            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lineCount++;
                    if (line.Trim() != "")
                    {
                        string[] fields = line.Split('\t');
                        if (fields.Length >= 2)
                        {
                            string word = fields[0].Trim();
                            // The transcription is taken untrimmed, so surrounding spaces stay
                            // part of it.
                            string importedTranscription = fields[1];
                            string transcription = importedTranscription;
                            BabTtsWordType wordType;
                            string existingTranscription;
                            if (IsLiteralTranscription(importedTranscription))
                            {
                                literalTranscriptions.Add(importedTranscription);
                                PEError phonetizeError = GetPhoneticTranscription(importedTranscription, out transcription);
                                if (phonetizeError.isError())
                                {
                                    Logging.Instance.AddErrorMessage("ScanImportText: Error trying to phonetize transcription \"" + importedTranscription + "\": " + phonetizeError.Details);
                                    hadWarnings = true;
                                    continue;
                                }
                            }
                            // wordType is filled by this lookup of the word in the current
                            // dictionary.
                            if (!PEError.isTtsError(m_currentDictionary.GetWordTrans(word, out existingTranscription, out wordType)) && transcription != existingTranscription)
                            {
                                conflicts[word] = new PEConflict(word, existingTranscription, transcription);
                            }
                            entries.Add(new PEEntry(word, transcription, wordType));
                            if (lineCount % 10 == 0)
                            {
                                // The total line count is not known while reading, so progress
                                // sends 0 percent with the number of lines read so far.
                                updateProgressDelegate(0, lineCount.ToString());
                            }
                        }
                        else
                        {
                            Logging.Instance.AddErrorMessage("ScanImportText: Could not parse the line " + line);
                        }
                    }
                }
            }
            if (hadWarnings)
            {
                return new PEError(PEErrorEnum.PE_WARNINGS, "");
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Second stage matching ScanImportTxtDictman8. With no context, or after a fallback scan,
        /// it applies the caller's entries through FinishImport. Otherwise it reruns the engine
        /// import on the saved file, and the handlers turn each settled conflict into the action
        /// for that word. The arguments are not read on that path. The context is cleared in both
        /// cases, so a new scan is needed before another finish.
        /// </summary>
        internal PEError FinishImportDictman8(List<PEEntry> entries, Dictionary<string, PEConflict> conflicts, UpdateProgressDelegate updateProgressDelegate)
        {
            if (m_importCtx == null || m_importCtx.oldimport)
            {
                m_importCtx = null;
                return FinishImport(entries, conflicts, updateProgressDelegate);
            }
            m_importCtx.updateProgressDelegate = updateProgressDelegate;
            // Turning checkonly off makes the handlers stop prompting and start applying the
            // conflict choices.
            m_importCtx.checkonly = false;
            string fileName = m_importCtx.filename;
            BabTtsError importError = m_currentDictionary.Import(fileName, BabTtsImportFlags.BabTtsImportTxtFormat);
            m_importCtx = null;
            // As in the check pass, a result not below NoError counts as success.
            if (importError < BabTtsError.BabTts_NoError)
            {
                return new PEError(PEErrorEnum.PE_IMPORTINGERROR, importError.ToString());
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Adds each scanned entry to the current dictionary, using the transcription chosen for
        /// each conflict: KEEPEXISTING writes back the existing one, any other choice the imported
        /// one. Failed adds are logged and the loop goes on. The adds are not recorded in the undo
        /// history, which is then cleared before the dictionary is saved; a save error is returned
        /// ahead of any add errors.
        /// </summary>
        internal PEError FinishImport(List<PEEntry> entries, Dictionary<string, PEConflict> conflicts, UpdateProgressDelegate updateProgressDelegate)
        {
            bool hadErrors = false;
            int current = 0;
            int total = entries.Count;
            foreach (PEEntry entry in entries)
            {
                current++;
                if (current % 10 == 0)
                {
                    // The percentage truncates, e.g. entry 250 of 1000 gives 25.
                    int percent = (int)((double)current / total * 100d);
                    updateProgressDelegate(percent, current.ToString() + "/" + total.ToString());
                }
                string word = entry.Word;
                string transcription = entry.Transcription;
                BabTtsWordType wordType = entry.Type;
                if (conflicts.ContainsKey(entry.Word))
                {
                    PEConflict conflict = conflicts[word];
                    if (conflict.WhatToDo == PEConflictAction.KEEPEXISTING)
                    {
                        transcription = conflict.ExistingTranscription;
                    }
                    else
                    {
                        transcription = conflict.ImportedTranscription;
                    }
                }
                BabTtsError addError = m_currentDictionary.AddWord(word, transcription, wordType);
                if (PEError.isTtsError(addError))
                {
                    // The logged transcription is the scanned one, even when a conflict choice
                    // replaced it.
                    m_logger.AddErrorMessage("Error adding word. Word: " + entry.Word + ". Transcription: " + entry.Transcription + ". Error: " + addError.ToString());
                    hadErrors = true;
                }
            }
            m_history.Empty();
            BabTtsError saveError = m_currentDictionary.Save();
            if (PEError.isTtsError(saveError))
            {
                return new PEError(PEErrorEnum.PE_BABTTSERROR, saveError.ToString());
            }
            if (hadErrors)
            {
                return new PEError(PEErrorEnum.PE_IMPORTINGERROR, "");
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Saves the dictionary under fileName; m_defaultFileName is not changed here.
        /// </summary>
        internal PEError ExportDictionary(string fileName)
        {
            if (PEError.isTtsError(m_currentDictionary.Save(fileName)))
            {
                return new PEError(PEErrorEnum.PE_DICT_SAVEERROR, fileName);
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// Uses the engine's text exporter; only a NotSupported result is reported as an error, and
        /// any other result counts as success.
        /// </summary>
        internal PEError ExportTxtDictionaryDictman8(string fileName)
        {
            if (m_currentDictionary.Export(fileName, BabTtsExportFlags.BabTtsExportTxtFormat) != BabTtsError.BabTts_NotSupported)
            {
                return new PEError(PEErrorEnum.PE_NOERROR, "");
            }
            return new PEError(PEErrorEnum.PE_BABTTSERROR, "Format not supported");
        }

        /// <summary>
        /// Writes one word TAB transcription line per entry in the current language's code page,
        /// overwriting any existing file and leaving out entries whose lookup fails. This is the
        /// two-column layout ScanImportTxt reads back.
        /// </summary>
        internal PEError ExportTxtDictionary(string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            Encoding encoding = Encoding.GetEncoding(m_currentLanguage.CodePage);
            using (StreamWriter writer = new StreamWriter(stream, encoding))
            {
                foreach (string word in m_currentDictionary.Entries)
                {
                    string transcription;
                    BabTtsWordType wordType;
                    if (!PEError.isTtsError(m_currentDictionary.GetWordTrans(word, out transcription, out wordType)))
                    {
                        writer.WriteLine(word + "\t" + transcription);
                    }
                }
            }
            return new PEError(PEErrorEnum.PE_NOERROR, "");
        }

        /// <summary>
        /// False when no dictionary is bound yet; otherwise any non-zero IsModified counts as
        /// modified.
        /// </summary>
        internal bool IsDictModified()
        {
            return m_currentDictionary != null && m_currentDictionary.IsModified != 0;
        }

        /// <summary>
        /// Undo, redo and their checks go straight to m_history, which ChangeLanguage and
        /// FinishImport clear.
        /// </summary>
        internal PEError Undo()
        {
            return m_history.Undo();
        }

        internal PEError Redo()
        {
            return m_history.Redo();
        }

        internal bool CanUndo()
        {
            return m_history.CanUndo();
        }

        internal bool CanRedo()
        {
            return m_history.CanRedo();
        }

        /// <summary>
        /// Same lookup as GetLanguageCodeFromDisplayed, but returns the directory name instead of
        /// the code.
        /// </summary>
        internal string FindDirectoryLanguageName(string displayedLanguageName)
        {
            foreach (PELanguageEntry language in m_languages.Values)
            {
                if (language.DisplayName == displayedLanguageName)
                {
                    return language.DirectoryName;
                }
            }
            return "";
        }

        /// <summary>
        /// The threshold is strict: 1000 entries is not many, 1001 is.
        /// </summary>
        internal bool ManyEntries(int entries)
        {
            return entries > 1000;
        }

        /// <summary>
        /// A five-character first argument wins, and an underscore at position 2 turns it into
        /// hyphen form with an upper-cased region, e.g. en_us becomes en-US; other five-character
        /// values such as en-us pass unchanged. Otherwise the stored DefaultLanguage is used, then
        /// the UI culture name. The result is always written back as DefaultLanguage.
        /// </summary>
        internal string FindDefaultLanguage(string[] args)
        {
            string language;
            if (args != null && args.Length != 0 && args[0] != null && args[0].Length == 5)
            {
                language = args[0];
                if ('_' == language[2])
                {
                    language = language.Substring(0, 2) + "-" + language.Substring(3, 2).ToUpperInvariant();
                }
            }
            else
            {
                language = PEUtils.GetValueFromConfFile(m_confFile, "DefaultLanguage");
                if (language == "")
                {
                    language = Thread.CurrentThread.CurrentUICulture.Name;
                }
            }
            PEUtils.AddLineToConfFile(m_confFile, "DefaultLanguage", language);
            return language;
        }

        /// <summary>
        /// Reads the key SelectVoice writes, so m_currentLanguage must already be set.
        /// </summary>
        internal string GetDefaultVoice()
        {
            return PEUtils.GetValueFromConfFile(m_confFile, m_currentLanguage.IsoCode + ".DefaultVoice");
        }

        /// <summary>
        /// A leading '#' marks a phonetic transcription; anything else, including an empty string,
        /// counts as literal text.
        /// </summary>
        internal bool IsLiteralTranscription(string transcription)
        {
            return !transcription.StartsWith("#");
        }

        /// <summary>
        /// These properties share the settings file with DefaultLanguage and the per-language voice
        /// keys.
        /// </summary>
        internal void SetProperty(string name, string value)
        {
            PEUtils.AddLineToConfFile(m_confFile, name, value);
        }

        internal string GetProperty(string name)
        {
            return PEUtils.GetValueFromConfFile(m_confFile, name);
        }

        internal void AddDebugMessage(string message)
        {
        }

        internal bool NLPUtf8
        {
            get
            {
                return m_bNLPUtf8;
            }
        }

        /// <summary>
        /// Mutable state shared by the two engine import passes and the callback handlers. filename
        /// and oldimport carry the check pass's outcome into FinishImportDictman8, and nextaction
        /// carries a conflict choice from the info callback to the overwrite callback.
        /// </summary>
        private class ImportContext
        {
            public string filename;
            public List<PEEntry> entries;
            public Dictionary<string, PEConflict> conflicts;
            public List<string> literalTranscriptions;
            /// <summary>
            /// Read by TTS_OnDictImportProgress, so it must be set before any engine import starts.
            /// </summary>
            public UpdateProgressDelegate updateProgressDelegate;
            public bool checkonly;
            public BabTtsDictProcActions nextaction;
            public bool oldimport;

            public ImportContext()
            {
            }
        }
    }
}
