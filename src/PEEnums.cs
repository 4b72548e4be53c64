namespace BriteNia.PronunciationEditor
{
	/// <summary>
	/// What to do when an imported entry conflicts with an existing one
	/// </summary>
	enum PEConflictAction
	{
		/// <summary>
		/// Tells the import which transcription to keep for a word that is already in the
		/// dictionary.
		/// </summary>
		USEIMPORTED,
		KEEPEXISTING
	}

	/// <summary>
	/// The long running tasks that may report progress
	/// </summary>
	enum PELongTaskEnum
	{
		PE_EMPTYDICTIONARY,
		PE_SCANIMPORT,
		PE_DOIMPORT
	}

	/// <summary>
	/// Used to report the progress of a long running task
	/// </summary>
	/// <param name="valueToUpdate">the progress value</param>
	/// <param name="details">additional details about the progress</param>
	delegate void UpdateProgressDelegate(int valueToUpdate, object details);
}
