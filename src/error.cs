using BriteNia.BabTTSNet;

namespace BriteNia.PronunciationEditor
{
	/// <summary>
	/// The list of possible return codes for PE plugin
	/// </summary>
	enum PEErrorEnum
	{
		PE_NOERROR,
		PE_NODEFAULTDICT,
		PE_DICT_NOENTRY,
		PE_DICT_NOTLOADED,
		PE_DICT_SAVEERROR,
		PE_DICT_ERROREMPTYING,
		PE_DICT_UPDATEERROR,
		PE_REMOVEERROR,
		PE_BABTTSERROR,
		PE_VOICEOPENERROR,
        PE_IMPORTINGERROR,
        PE_NOVOICESFORLANGUAGE,
		PE_NOVOICESFOUND,
		PE_WARNINGS
	}

	/// <summary>
	/// This class is used to carry an error or warning code and text
	/// </summary>
	class PEError
	{
		private PEErrorEnum code;		// the code of the error if any
		private string details;			// a text more dealing with the error
		
		/// <summary>
		/// Constructor of this class, will initialize the attributes
		/// </summary>
		/// <param name="c">the error code</param>
		/// <param name="d">the description</param>
		public PEError(PEErrorEnum c, string d)
		{
			// Details may be empty. The history classes pass "" together with PE_NOERROR.
			code = c;
			details = d;
		}
		
		/// <value>
		/// The error code
		/// </value>
		public PEErrorEnum Code
		{
			get { return code; }
		}
		
		// a text more dealing with the error
		/// <value>
		/// The error description
		/// </value>
		public string Details
		{
			get { return details; }
		}
		
		
		/// <summary>
		/// Answers the question "does this PEError object holds an actual error" solely checking
		/// its code value.
		/// </summary>
		/// <returns> true iff this PEError object code is not NOERROR.</returns>
		public bool isError()
		{
			// PE_WARNINGS is not PE_NOERROR, so a warning also counts as an error here. Callers
			// that want to let warnings through must test isWarning first.
			return code != PEErrorEnum.PE_NOERROR;
		}
		
		/// <summary>
		/// Asnwers the question "does this PEError object holds a warning" solely checking
		/// its code value.
		/// </summary>
		/// <returns> <value> true</value> iff this PEError object code is PE_WARNINGS </returns>
		public bool isWarning()
		{
			return code == PEErrorEnum.PE_WARNINGS;
		}
		
		
		/// <summary>
		/// checks if a BabTtsError object returned by ... has an error code not set to BABTTS_NOERROR
		/// </summary>
		/// <param name="ttsError">The BabTtsError object to consider</param>
		/// <returns><value> true</value> iff <code>ttsError != BabTtsError.BABTTS_NOERROR</code></returns>
		internal static bool isTtsError(BabTtsError ttsError)
		{
			// Only BABTTS_NOERROR counts as success. Every other engine code is reported as an
			// error, whatever it means.
			return ttsError != BabTtsError.BABTTS_NOERROR;
		}
	}
}
