/*
 * Drives the PEWindow the way a user or the relay folder would, then checks the files, sounds and
 * settings that result. Each test runs inside WithWindow, which shows the window, pumps its
 * messages and closes it again even when an assertion throws. The tests reach controls by name and
 * private state by reflection through Get, Field and Raise, so renaming speechtext, button1,
 * tempPlayFile, m_core, m_tts or similar members breaks them. All tests share one temporary
 * working folder, which the static constructor makes the current directory and the XDG homes.
 * Sounds are compared byte for byte, which works because the engine renders the same text in the
 * same voice to the same bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BriteNia.BabTTSNet;
using BriteNia.PronunciationEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelleMex.Tests
{
    /// <summary>
    /// Each test opens the window as Program does, in a working folder of the tests' own that
    /// holds the relay folder, WelleMex.ini and the temporary play file.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// A new GUID gives each test run its own folder, so files left by an earlier run are never
        /// seen.
        /// </summary>
        static readonly string Work = Path.Combine(Path.GetTempPath(), "WelleMex.Tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The tests expect the conf file here when AcaTts.ini sets no ToolsDir.
        /// ToolsDirOfTheEngineIniHoldsTheConfFile checks the case where ToolsDir moves it.
        /// </summary>
        static readonly string ConfFile = Path.Combine(Work, "WelleMex.ini");

        /// <summary>
        /// Runs before any test, so that the first window already reads and writes its settings
        /// inside Work.
        /// </summary>
        static WindowTests()
        {
            Directory.CreateDirectory(Work);
            Environment.CurrentDirectory = Work;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Work);
            // A home without .local, where the play file's folder is not there yet.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Work, ".local", "share"));
        }

        [Fact]
        public void StartListsTheUSEnglishVoicesAndSelectsWillFromAfar()
        {
            // With no conf file the window starts from scratch, so it has to choose the language
            // and voice itself and write both back.
            File.Delete(ConfFile);
            WithWindow(w =>
            {
                ComboBox voices = Get<ComboBox>(w, "Voices");
                Assert.True(w.Visible);
                // The items are compared as a sequence, so the list's order counts as well as its
                // members.
                Assert.Equal(new object[] { "Clara22k_HQ", "WillFromAfar22k_HQ" }, voices.Items.Cast<object>());
                Assert.Equal("WillFromAfar22k_HQ", voices.SelectedItem);
                Assert.Contains("DefaultLanguage=en-US", File.ReadAllLines(ConfFile));
                Assert.Contains("en-US.DefaultVoice=WillFromAfar22k_HQ", File.ReadAllLines(ConfFile));
            });
        }

        [Fact]
        public void ToolsDirOfTheEngineIniHoldsTheConfFile()
        {
            // GetAcaTTSIniKernelKey finds this AcaTts.ini in the working folder first, so the
            // relative "tools" is expected to resolve under Work.
            File.WriteAllText(Path.Combine(Work, "AcaTts.ini"), "[Kernel]\nToolsDir=tools\n");
            try
            {
                WithWindow(w => Assert.Contains("DefaultLanguage=en-US", File.ReadAllLines(Path.Combine(Work, "tools", "WelleMex.ini"))));
            }
            finally
            {
                // Removing the ini makes later tests use Work/WelleMex.ini again.
                File.Delete(Path.Combine(Work, "AcaTts.ini"));
            }
        }

        [Fact]
        public void PlayRendersTheTextAndLoadsIt_HashTextIsPronounced()
        {
            WithWindow(w =>
            {
                byte[] letters = Play(w, "helo");
                Assert.Equal(letters, Loaded(w));
                // Render writes a 44-byte header, so any longer file holds at least one sample.
                // "helo" gives 4 × 1323 samples × 2 bytes = 10584 data bytes.
                Assert.True(letters.Length > 44);
                Assert.Equal(Play(w, "a longer text"), Loaded(w));
                // Equal bytes mean the hashed phonemes have to reach the engine as the same four
                // characters h, e, l, o. Render does this when it drops the blanks of a \Prn=...\
                // tag.
                Assert.Equal(letters, Play(w, "#h e l o"));
            });
        }

        [Fact]
        public void EmptyTextRendersNothing()
        {
            WithWindow(w =>
            {
                // Playing first leaves a play file behind, so the assertion shows that an empty
                // text removes it rather than just writing nothing.
                Play(w, "before");
                Get<TextBox>(w, "speechtext").Text = "";
                Get<Button>(w, "button1").PerformClick();
                Assert.False(File.Exists(Field<string>(w, "tempPlayFile")));
            });
        }

        [Fact]
        public void StopKeepsThePlayFile()
        {
            WithWindow(w =>
            {
                byte[] played = Play(w, "stop here");
                // button3 is Stop. The play file must still hold the same bytes afterwards,
                // neither deleted nor rewritten.
                Get<Button>(w, "button3").PerformClick();
                Assert.Equal(played, File.ReadAllBytes(Field<string>(w, "tempPlayFile")));
            });
        }

        [Fact]
        public void SaveWritesTheRenderedTextToTheChosenFile()
        {
            WithWindow(w =>
            {
                byte[] played = Play(w, "save me");
                string chosen = Path.Combine(Work, "chosen.wav");
                // The call that the dialog's OK leads to.
                Field<PECore>(w, "m_core").SaveToFile(Get<TextBox>(w, "speechtext").Text, chosen);
                Assert.Equal(played, File.ReadAllBytes(chosen));
            });
        }

        [Fact]
        public void ChoosingAVoiceOpensItAndStoresItAsDefault()
        {
            WithWindow(w =>
            {
                byte[] will = Play(w, "voice");
                // The engine is taken before the switch so that it can be checked after the
                // switch.
                BabTTS willEngine = Field<BabTTS>(Field<PECore>(w, "m_core"), "m_tts");
                Get<ComboBox>(w, "Voices").SelectedItem = "Clara22k_HQ";
                // Render varies only with the text and the voice's pitch, so this relies on the
                // two voices having different pitches in voices.txt.
                Assert.NotEqual(will, Play(w, "voice"));
                BABTTSINFO2 info;
                // NoVoiceOpen comes only after Close has cleared the voice. So choosing a voice
                // must close the old engine instance, not just open another voice beside it.
                Assert.Equal(BabTtsError.BabTts_NoVoiceOpen, willEngine.GetInstanceInfoEx(out info));
                Assert.Contains("en-US.DefaultVoice=Clara22k_HQ", File.ReadAllLines(ConfFile));
                // The stored default is replaced, not added as a second line.
                Assert.DoesNotContain("en-US.DefaultVoice=WillFromAfar22k_HQ", File.ReadAllLines(ConfFile));
            });
        }

        [Fact]
        public void DroppedFileReplacesTheText_DraggedTextIsRefused()
        {
            WithWindow(w =>
            {
                TextBox box = Get<TextBox>(w, "speechtext");
                string dropped = Path.Combine(Work, "dropped.txt");
                File.WriteAllText(dropped, "dropped text");
                box.Text = "typed text";
                DragEventArgs text = Drag(new DataObject(DataFormats.Text, "dragged"));
                // Raise calls Control's protected OnDragOver, which fires the box's own handlers
                // as a real drag would.
                Raise(box, "OnDragOver", text);
                // Plain dragged text is refused. Only a file drop is accepted, with a copy effect.
                Assert.Equal(DragDropEffects.None, text.Effect);
                DragEventArgs file = Drag(new DataObject(DataFormats.FileDrop, new string[] { dropped }));
                Raise(box, "OnDragOver", file);
                Assert.Equal(DragDropEffects.Copy, file.Effect);
                Raise(box, "OnDragDrop", file);
                // "typed text" is gone: the file's contents replace the box's text instead of
                // being added to it.
                Assert.Equal("dropped text", box.Text);
            });
        }

        [Fact]
        public void RelayFolderSpeaksTtsAndRendersQuery()
        {
            WithWindow(w =>
            {
                string relay = Field<string>(w, "_tempDirectory");
                string playFile = Field<string>(w, "tempPlayFile");
                string tts = Path.Combine(relay, "tts.txt");
                string queryOutput = Path.Combine(relay, "queryOutput.wav");
                Play(w, "played before");
                // Deleting the play file lets a later one prove that a new render took place.
                File.Delete(playFile);
                File.WriteAllText(Path.Combine(relay, "other.txt"), "ignored");
                // With a condition that is never true, PumpUntil just waits 500 ms while still
                // handling events. This gives the window the chance to react to other.txt, which
                // it must not do.
                PumpUntil(() => false, 500);
                Assert.False(File.Exists(playFile));

                File.WriteAllText(tts, "relay");
                // The window deletes tts.txt once it has handled it. Ten seconds bounds the wait.
                Assert.True(PumpUntil(() => !File.Exists(tts), 10000));
                byte[] spoken = File.ReadAllBytes(playFile);
                Assert.Equal(spoken, Loaded(w));
                // What the relay speaks is exactly what the play button renders for the same text.
                Assert.Equal(Play(w, "relay"), spoken);

                File.Delete(playFile);
                File.WriteAllText(Path.Combine(relay, "query.txt"), "query");
                Assert.True(PumpUntil(() => File.Exists(queryOutput), 10000));
                // An extra 300 ms gives a late write to the play file time to show. A query must
                // write only queryOutput.wav.
                PumpUntil(() => false, 300);
                Assert.False(File.Exists(playFile));
                Assert.Equal(Play(w, "query"), File.ReadAllBytes(queryOutput));
            });
        }

        [Fact]
        public void ClosingDeletesThePlayFileAndClosesTheEngine()
        {
            WithWindow(w =>
            {
                Play(w, "close");
                // The engine is read before Close so that it can be checked after the window has
                // shut it.
                BabTTS engine = Field<BabTTS>(Field<PECore>(w, "m_core"), "m_tts");
                w.Close();
                Assert.False(File.Exists(Field<string>(w, "tempPlayFile")));
                BABTTSINFO2 info;
                Assert.Equal(BabTtsError.BabTts_NoVoiceOpen, engine.GetInstanceInfoEx(out info));
            });
        }

        [Fact]
        public void LogDirReceivesTheCoreMessages()
        {
            string log = Path.Combine(Work, "logs", "PronunciationEditor.log");
            // A relative LogDir is expected to resolve against Work.
            PEUtils.AddLineToConfFile(ConfFile, "LogDir", "logs");
            try
            {
                WithWindow(w => w.Close());
            }
            finally
            {
                // Clearing the key again means later tests start with an empty LogDir.
                PEUtils.AddLineToConfFile(ConfFile, "LogDir", "");
            }
            // The log is read only after the window has closed, because the engine's closing
            // message is written while it closes.
            string written = File.ReadAllText(log);
            Assert.Contains("PECore::PECore: Init application.", written);
            Assert.Contains("Engine closed successfully", written);
        }

        [Fact]
        public void EveryUndoneEditCanBeRedone()
        {
            WithWindow(w =>
            {
                PECore core = Field<PECore>(w, "m_core");
                // Each call below counts as its own step, including the second update of the same
                // word. That makes three steps in all: add, change, delete.
                core.UpdateDictionary("again", "#a");
                core.UpdateDictionary("again", "#a g");
                core.DeleteWord("again", "#a g");
                core.Undo();
                core.Undo();
                core.Undo();
                // Three undos go back to before the word was added.
                Assert.False(core.GetDictionaryContents().ContainsKey("again"));
                core.Redo();
                core.Redo();
                core.Redo();
                // Three redos end on the deletion, with no step left to redo.
                Assert.False(core.CanRedo());
                Assert.False(core.GetDictionaryContents().ContainsKey("again"));
                core.Undo();
                // A single undo then brings back the last transcription, not the first.
                Assert.Equal("#a g", core.GetDictionaryContents()["again"]);
            });
        }

        [Fact]
        public void ALanguageWithoutADictionaryOfItsOwnIsSavedToANewFile()
        {
            WithWindow(w =>
            {
                PECore core = Field<PECore>(w, "m_core");
                // The English dictionary's path is taken before the language changes.
                string english = Field<string>(core, "m_defaultFileName");
                core.UpdateDictionary("english", "#e n");
                core.SaveDictionary();
                // "Swedish-ivx" has no dictionary file of its own, so the save that follows has to
                // create one.
                Assert.False(core.ChangeLanguage("Swedish-ivx").isError());
                core.UpdateDictionary("svenska", "#s v");
                Assert.False(core.SaveDictionary().isError());
                // BabDictionary.Save writes word<TAB>transcription lines, so this shows the
                // English file kept its entry after the Swedish save.
                Assert.Contains("english\t#e n", File.ReadAllLines(english));
                Assert.Contains("svenska\t#s v", File.ReadAllLines(Field<BabDictionary>(core, "m_currentDictionary").Info.Filename));
            });
        }

        [Fact]
        public void ATextImportListingAKnownWordTwiceTakesItsLastTranscription()
        {
            WithWindow(w =>
            {
                PECore core = Field<PECore>(w, "m_core");
                string file = Path.Combine(Work, "import.txt");
                // Both import lines name a word that is already in the dictionary.
                File.WriteAllText(file, "twice\t#t w i s\ntwice\t#t w y s\n");
                core.UpdateDictionary("twice", "#t w a i s");
                List<PEEntry> entries;
                Dictionary<string, PEConflict> conflicts;
                List<string> literals;
                Assert.False(core.ScanImportTxtDictman8(file, out entries, out conflicts, out literals, (percent, details) => { }).isError());
                // The scan keeps both lines as entries, while conflicts holds a single entry keyed
                // by the word.
                Assert.Equal(2, entries.Count);
                conflicts["twice"].WhatToDo = PEConflictAction.USEIMPORTED;
                Assert.False(core.FinishImportDictman8(entries, conflicts, (percent, details) => { }).isError());
                // Taking the imported side applies both entries in order, so the last line's
                // transcription wins.
                Assert.Equal("#t w y s", core.GetDictionaryContents()["twice"]);
            });
        }

        /// <summary>
        /// Opens the window as Program does, runs the test on it, then closes it.
        /// </summary>
        static void WithWindow(Action<PEWindow> test)
        {
            PEWindow window = new PEWindow();
            // Pumping once after Show lets the window's start-up events run before the test looks
            // at it.
            window.Show();
            Application.DoEvents();
            try
            {
                test(window);
            }
            finally
            {
                // Closing in finally, even after a failed assertion, releases the engine and the
                // play file before the next test.
                window.Close();
            }
        }

        static byte[] Play(PEWindow window, string text)
        {
            Get<TextBox>(window, "speechtext").Text = text;
            // button1 is Play. The play file's bytes stand for the render, so tests compare
            // renders through them.
            Get<Button>(window, "button1").PerformClick();
            return File.ReadAllBytes(Field<string>(window, "tempPlayFile"));
        }

        /// <summary>
        /// The sound that the player last loaded, which is what Play sends to the sound device.
        /// </summary>
        static byte[] Loaded(PEWindow window)
        {
            // mstream is a non-public field of SoundPlayer. This works only on a runtime whose
            // SoundPlayer keeps the loaded sound in a MemoryStream by that name.
            return Field<MemoryStream>(Field<SoundPlayer>(window, "player"), "mstream").ToArray();
        }

        static bool PumpUntil(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Events are handled every 20 ms until the condition holds or the time runs out.
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more, so one that is met at the deadline still counts
            // as met.
            return done();
        }

        static T Get<T>(PEWindow window, string name) where T : Control
        {
            // Controls[name] searches only the window's direct children and gives null for a name
            // it lacks. A wrong name then fails later, at the first use of the result.
            return (T)window.Controls[name];
        }

        static T Field<T>(object owner, string name)
        {
            // GetField looks only at the owner's runtime type and gives null for a missing name,
            // which then fails as a NullReferenceException. Static is included so that static
            // fields can be read too.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        static DragEventArgs Drag(IDataObject data)
        {
            // The effect starts as None, so only a drag handler that sets it can change the result
            // the tests check.
            return new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }

        static void Raise(Control control, string method, DragEventArgs e)
        {
            // OnDragOver and OnDragDrop are protected on Control, so they can be reached only
            // through reflection.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }
    }
}
