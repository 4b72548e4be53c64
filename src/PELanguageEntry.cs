using System;
using System.Drawing;
using BriteNia.Utilities; // LangUtils
using BriteNia.BabTTSNet;

namespace BriteNia.PronunciationEditor
{
    /// <summary>
    /// An object that carries all the specifications for a particular language and
    /// which can also be used to carry a specific voice description.
    /// </summary>
    internal class PELanguageEntry: IComparable<PELanguageEntry>
    {
        // this language win32 lcid
        private ushort wLCID;

        // this language ISO code
        private string isoCode;
        
        // the language NLP module directory
        private string directoryName;
        
        // the diplay name for this language
        private string displayName;
        
        // the associated code page for this language
        private int codePage;
        
        // the language manual location for this language
        private string languageManualPath;
        
        // the language location for this language
        private string languagePath;
        
        // a reference to a bitmap image which contains a flag for this language or voice if
        // found
        private Bitmap m_flagImage;

        /// <summary>
        /// implementation of the <code>CompareTo()</code> method required for a System.IComparable instance.
        /// </summary>
        /// <param name="other">The second <code>PELanguageEntry</code> object to be compared to this.
        /// </param>
        public int CompareTo(PELanguageEntry other)
        {
            // Entries sort by display name, ignoring case, using the current culture's
            // lower-casing. A null display name on either side, or a null other, throws
            // NullReferenceException.
            return DisplayName.ToLower().CompareTo(other.DisplayName.ToLower());
        }

        public ushort WLCID
        {
            get { return wLCID; }
        }
        
        /// <value>
        /// The ISO language code
        /// </value>
        public string IsoCode
        {
            get { return isoCode; }
        }

        
        /// <value>
        /// The directory name
        /// </value>
        public string DirectoryName
        {
            get { return directoryName; }
        }
        
        /// <value>
        /// The display name
        /// </value>
        public string DisplayName
        {
            get { return displayName; }
        }
        
        /// <value>
        /// The code page
        /// </value>
        public int CodePage
        {
            get { return codePage; }
        }
        
        /// <summary>
        /// check for non standard langage, and change the display name accordingly
        /// </summary>
        /// <param name="language">The language to consider</param>
        private void SetNonStandardDisplay(string language) {
            // This is an exact, case-sensitive match. Every other language keeps the display name
            // supplied by the engine.
            if (language.Equals("Swedish-ivx")) {
                displayName = "svenska (Sverige) - HD";
            }
        }
        
        /// <value>
        /// The language manual path, empty string if not found
        /// </value>
      public string LanguageManualPath {
        get { return languageManualPath; }
      }

      public string LanguagePath
      {
        get { return languagePath; }
      }

        /// <value>
        /// The language flag image 
        /// </value>
        public Bitmap FlagImage
        {
            get { return m_flagImage; }
            set { m_flagImage = value; }
        }


        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="voiceInfo">The BabTTSNet.BABTTSINFO2 object to be used.</param>
        public PELanguageEntry(BABTTSINFO2 voiceInfo)
        {
            wLCID = LangUtils.GetRightLangId(voiceInfo.wLangID);
            directoryName = voiceInfo.NlpEngine;
            // dwCodePage is uint so cast is required, no test done (from doc, min is 0)
            codePage = (int) voiceInfo.dwCodePage;
            isoCode = voiceInfo.LanguageISOCode;
            displayName = voiceInfo.LanguageDisplay;
            languagePath = voiceInfo.LanguagePath;

            // Look for corresponding flag image. If found, store it.
            try
            {
                // Nothing is inserted between the parts of this path, so LanguagePath must already
                // end with a directory separator for the file to be found.
                m_flagImage = new Bitmap(voiceInfo.LanguagePath + 
                                         voiceInfo.LanguageCode + ".16.png");
            }
            catch (Exception)
            {
                m_flagImage = null;
            }
            if (m_flagImage == null)
            {
                // A blank 16 by 16 bitmap stands in, so FlagImage is never null after
                // construction.
                m_flagImage = new Bitmap(16, 16);
            }

            //set the manual path if any, if not, "" is set
            try {
                string moduleName = voiceInfo.NlpEngine;
                // The BelgianFrench module shares the French manual, so the lookup uses that name
                // instead.
                if (moduleName == "BelgianFrench") {
                    moduleName = "French";
                }
                string manualToCheck = voiceInfo.LanguagePath + "Manual_" + moduleName + ".pdf";
                if (System.IO.File.Exists(manualToCheck)) {
                    languageManualPath = manualToCheck;
                } else {
                    // An empty string, not null, means no manual was found. If an exception is
                    // thrown before either assignment, the path stays null.
                    languageManualPath="";
                }
            } catch (Exception) {
            }
            
        }
    }
}
