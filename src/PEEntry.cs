using System;

namespace BriteNia.PronunciationEditor
{
	/// <summary>
	/// An object that carries a word with its phonemic transcription
	/// </summary>
	class PEEntry
	{
		//holds the word
		private string m_word;
		
		// holds the corresponding phonemic transcription
		private string m_transcription;
		
		// the word type
		private BabTTSNet.BabTtsWordType m_type;
		
		/// <summary>
		/// get the word
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/> object containing the word
		/// </value>
		public string Word {
			// Nothing is checked on construction, so the word and transcription may be null or
			// empty exactly as they were passed in.
			get { return m_word; }
		}
		
		
		/// <summary>
		/// get the transcription
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/> object containing the transcription
		/// </value>
		public string Transcription {
			get { return m_transcription; }
		}
		
		
		/// <summary>
		/// get the type of the word
		/// </summary>
		/// <value>
		/// A <see cref="BabTTSNet.BabTtsWordType"/>, the type of the word
		/// </value>
		public BabTTSNet.BabTtsWordType Type {
			get { return m_type; }
		}
		
		
		/// <summary>
		/// Default Constructor, will set up the attributes
		/// </summary>
		/// <param name="word">The word</param>
		/// <param name="transcription">The corresponding phonemic transcription</param>
		/// <param name="type">The word type</param>
		public PEEntry(string word, string transcription, BabTTSNet.BabTtsWordType type)
		{
			// The entry cannot change after construction, because every property has only a
			// getter. A new transcription needs a new PEEntry.
			m_word=word;
			m_transcription=transcription;
			m_type=type;
		}
	}
}
