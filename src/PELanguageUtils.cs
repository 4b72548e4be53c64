/*
 * Declares an empty class whose constructor does nothing.
 */
using BriteNia.BabTTSNet;
using BriteNia.Utilities;

namespace BriteNia.PronunciationEditor
{
    class PELanguageUtils
    {
        public PELanguageUtils()
        {
        }
    }
}
