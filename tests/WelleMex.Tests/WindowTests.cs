using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
        static readonly string Work = Path.Combine(Path.GetTempPath(), "WelleMex.Tests." + Guid.NewGuid().ToString("N"));
        static readonly string ConfFile = Path.Combine(Work, "WelleMex.ini");

        static WindowTests()
        {
            Directory.CreateDirectory(Work);
            Environment.CurrentDirectory = Work;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Work);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Work, "data"));
        }

        [Fact]
        public void StartListsTheUSEnglishVoicesAndSelectsWillFromAfar()
        {
            File.Delete(ConfFile);
            WithWindow(w =>
            {
                ComboBox voices = Get<ComboBox>(w, "Voices");
                Assert.True(w.Visible);
                Assert.Equal(new object[] { "Clara22k_HQ", "WillFromAfar22k_HQ" }, voices.Items.Cast<object>());
                Assert.Equal("WillFromAfar22k_HQ", voices.SelectedItem);
                Assert.Contains("DefaultLanguage=en-US", File.ReadAllLines(ConfFile));
                Assert.Contains("en-US.DefaultVoice=WillFromAfar22k_HQ", File.ReadAllLines(ConfFile));
            });
        }

        [Fact]
        public void ToolsDirOfTheEngineIniHoldsTheConfFile()
        {
            File.WriteAllText(Path.Combine(Work, "AcaTts.ini"), "[Kernel]\nToolsDir=tools\n");
            try
            {
                WithWindow(w => Assert.Contains("DefaultLanguage=en-US", File.ReadAllLines(Path.Combine(Work, "tools", "WelleMex.ini"))));
            }
            finally
            {
                File.Delete(Path.Combine(Work, "AcaTts.ini"));
            }
        }

        /// <summary>
        /// Opens the window as Program does, runs the test on it, then closes it and stops its
        /// relay folder watcher, which would otherwise go on calling into the closed window.
        /// </summary>
        static void WithWindow(Action<PEWindow> test)
        {
            PEWindow window = new PEWindow();
            window.Show();
            Application.DoEvents();
            try
            {
                test(window);
            }
            finally
            {
                Field<FileSystemWatcher>(window, "_watcher").Dispose();
                window.Close();
            }
        }

        static T Get<T>(PEWindow window, string name) where T : Control
        {
            return (T)window.Controls[name];
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }
    }
}
