namespace BriteNia.PronunciationEditor
{
    /// <summary>
    /// One clash between a word's current transcription and an imported one.
    /// </summary>
    internal class PEConflict
    {
		string m_word;
		string m_existingTranscription;
		string m_importedTranscription;
		PEConflictAction m_whatToDo;

		public string Word
		{
			get { return m_word; }
		}

		public string ExistingTranscription
		{
			get { return m_existingTranscription; }
		}

		public string ImportedTranscription
		{
			get { return m_importedTranscription; }
		}


		/// <summary>
		/// This is the only settable member; the word and both transcriptions are fixed at
		/// construction.
		/// </summary>
		public PEConflictAction WhatToDo
		{
			get { return m_whatToDo; }
			set { m_whatToDo = value; }
		}

		#region Constructor/Destructor

		/// <summary>
		/// Creates a new instance of the PEConflict class
		/// </summary>
		/// <param name="word">conflicting word</param>
		/// <param name="existingTranscription">transcription already present</param>
		/// <param name="importedTranscription">transcription being imported</param>
		public PEConflict(string word, string existingTranscription, string importedTranscription)
		{
			m_word = word;
			m_existingTranscription = existingTranscription;
			m_importedTranscription = importedTranscription;
			// The existing transcription is kept unless a caller changes WhatToDo.
			m_whatToDo = PEConflictAction.KEEPEXISTING;
		}
		#endregion
		
    }
}
