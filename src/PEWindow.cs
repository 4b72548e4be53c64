/*
 * Main window of a text-to-speech front end: text typed, dropped from a file or written into a
 * watched folder is turned into WAV audio through PECore. The Play button and tts.txt trigger
 * share one temporary WAV and one SoundPlayer, so each run deletes that file, synthesizes into it
 * and reloads the player. Save writes straight to a file the user picks, and query.txt only writes
 * queryOutput.wav without playing it. The core must exist before the controls are built, and the
 * temporary folders must exist before the watcher starts.
 */
using System;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BriteNia.BabTTSNet;
using BriteNia.Utilities;

namespace BriteNia.PronunciationEditor
{
	public partial class PEWindow : Form
	{
		// object to manage logic
		PECore m_core;
		
		// lib for text resource part
		TextResourceManager m_resourceManager;
		
		/// <summary>
		/// Constructor: load the ressources, set the names that depend on the ressource
		/// set the icon and text ...
		/// </summary>
		public PEWindow()
		{
			m_resourceManager=new TextResourceManager();
			// set the ressource filename  (case of multilingual app)
			m_resourceManager.Init("", "");
			
			
			// set up the core module that abstract the application logic
			PEError initError;
			// If the core cannot start, the process exits before any control is created.
			m_core=new PECore(out initError);
			if (initError.isError())
				System.Environment.Exit(-1);
			InitializeComponent();
			FormClosed += new FormClosedEventHandler(PEWindow_FormClosed);

            speechtext.DragDrop += new DragEventHandler(Speechtext_DragDrop);
            speechtext.DragOver += new DragEventHandler(Speechtext_DragOver);

		// The language is fixed here; a failure only shows a message and construction goes on.
		string lang = "USEnglish";
            initError =m_core.ChangeLanguage(lang);
            if (initError.isError()) {
                GUIUtils.ShowError(m_resourceManager.GetString(initError.Code.ToString()) + lang, m_resourceManager.GetString("Error"));
            }

            Voices.Items.Clear();

            int indexToSelect=0;
            // Combo items are added in the same order as the voice list, because
            // Voices_SelectedIndexChanged looks a voice up by the combo index.
            for (int i = 0; i < m_core.GetCurrentVoices().Count; i++)
            {
                Voices.Items.Add(m_core.GetCurrentVoices()[i]);
                if (m_core.GetCurrentVoices()[i].ToString() == "WillFromAfar22k_HQ") {
                    indexToSelect=i;
                }
            }
            // Setting the index raises SelectedIndexChanged, which selects the voice in the core;
            // index 0 is used when the preferred voice is absent.
            Voices.SelectedIndex = indexToSelect;

			Directory.CreateDirectory (_tempDirectory);
			Directory.CreateDirectory (Path.GetDirectoryName (tempPlayFile));

			// Only LastWrite changes raise events, so the handler runs when a file in the folder
			// is written to.
			_watcher = new FileSystemWatcher
			{
				Path = _tempDirectory,
				Filter = "*.*",
				NotifyFilter = NotifyFilters.LastWrite
			};

			// when changed, play
			_watcher.Changed += (sender, e) =>
			{
				// Watcher events arrive on another thread; Invoke runs the work on the UI thread,
				// where the core and player are used.
				this.Invoke (new MethodInvoker(() =>
				{
					try
					{
						// This pause runs on the UI thread, so the window is blocked for 50 ms on
						// each change.
						Thread.Sleep (50);

						// Changes to any other file, such as queryOutput.wav written by Query,
						// match neither path and are ignored.
						if (e.FullPath.Equals (_triggerFile, StringComparison.OrdinalIgnoreCase))
						{
							string text = File.ReadAllText (_triggerFile);

							Automated_Speech (text);
						}
						else if (e.FullPath.Equals (_queryFile, StringComparison.OrdinalIgnoreCase))
						{
							string text = File.ReadAllText (_queryFile);

							Query (text);
						}
					}
					catch (Exception ex)
					{
						// Read or speech errors are only written to the console.
						Console.WriteLine ("Error reading trigger:\t" + ex.Message);
					}
				}));
			};

			// make it start monitoring
			_watcher.EnableRaisingEvents = true;
		}

        void Speechtext_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        void Speechtext_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            // Only the first dropped file is read, and its text replaces the whole box.
            string dropped = File.ReadAllText(files[0]);

            TextBox box = sender as TextBox;
            if (box != null)
                box.Text = dropped;
        }

		
        /// <summary>
        /// This will be called when exiting to clean resources ...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PEWindow_FormClosed(object sender, EventArgs e)
        {
			// On close, the temporary WAV is removed, the engine is closed and the watcher and
			// player are disposed.
			if (File.Exists(tempPlayFile)) {
            	File.Delete(tempPlayFile);	
			}

            m_core.CloseEngine();
            _watcher.Dispose();
            player.Dispose();
        }

        /// <summary>
        /// Used to create the speech generation with no words matching
        /// in the dictionary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void button1_Click(object sender, EventArgs e)
        {
            try
            {
            	// Any exception during synthesis or playback is swallowed, so a failure simply
            	// plays nothing.
            	if (File.Exists(tempPlayFile)) {
            		File.Delete(tempPlayFile);	
            	}
 
                m_core.SaveToFile(speechtext.Text, tempPlayFile);
                player.SoundLocation = tempPlayFile; // has Load read the file again, not the sound it kept
                player.Load();
                player.Play();
            }
            catch
            {
            	
            }
        }


        /// <summary>
        /// a form ot select filename and directory for the output wav file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void button2_Click(object sender, EventArgs e)
        {
            SaveFileDialog f = new SaveFileDialog();
            f.Filter = "WAV files (*.wav)|*.wav";
            f.FilterIndex = 1;
            f.RestoreDirectory = true;
            // Cancelling the dialog writes nothing.
            if (f.ShowDialog() == DialogResult.OK)
            {
                m_core.SaveToFile(speechtext.Text, f.FileName);
            }
        }

        void button3_Click(object sender, EventArgs e)
        {
            player.Stop();
        }


        private string tempPlayFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\temp\WelderiaPlay.wav";
        /// <summary>
        /// The player starts with the same path as tempPlayFile.
        /// </summary>
        private System.Media.SoundPlayer player = new System.Media.SoundPlayer(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\temp\WelderiaPlay.wav");


        private void Voices_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_core.SelectVoice(m_core.GetCurrentVoices()[Voices.SelectedIndex].ToString());
        }

		FileSystemWatcher _watcher;
		static string _triggerFile = Path.GetFullPath(@"Z:\VoiceRelay\temp\tts.txt");
		static string _queryFile = Path.GetFullPath (@"Z:\VoiceRelay\temp\query.txt");
		static string _tempDirectory = Path.GetFullPath(@"Z:\VoiceRelay\temp");
		
		
		string _queryOutputFile = Path.Combine(_tempDirectory, "queryOutput.wav");

		private void Automated_Speech(string text)
		{
			try
			{
				if (File.Exists(tempPlayFile)) {
					File.Delete(tempPlayFile);	
				}

				m_core.SaveToFile(text, tempPlayFile);

				player.SoundLocation = tempPlayFile;
				player.Load();
				player.Play();

				// The trigger file is removed only when synthesis and the start of playback did
				// not throw; otherwise it stays in place.
				File.Delete (_triggerFile);
			}
			catch
			{
				
			}
		}

		/// <summary>
		/// The static constructor runs after the field initializers, so these paths replace the
		/// ones set above and are built from _tempDirectory.
		/// </summary>
		static PEWindow ()
		{
			_triggerFile = Path.Combine (_tempDirectory, "tts.txt");
			_queryFile = Path.Combine (_tempDirectory, "query.txt");
		}

		private void Query(string text)
		{
			try
			{
				if (File.Exists(_queryOutputFile)) {
					File.Delete(_queryOutputFile);	
				}

				// The WAV is left in the watched folder and is not played.
				m_core.SaveToFile(text, _queryOutputFile);
			}
			catch
			{
				
			}
		}
	}
}
