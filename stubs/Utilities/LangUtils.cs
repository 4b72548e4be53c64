// Stand-in for the maker's BriteNia.Utilities library, which can't be had.
namespace BriteNia.Utilities
{
    public static class LangUtils
    {
        private const int SUBLANG_DEFAULT = 1;

        /// <summary>
        /// A full language id: a bare primary language id (no sublanguage bits) gets the default
        /// sublanguage, so 0x09 gives 0x0409; a full one comes back as it is.
        /// </summary>
        public static ushort GetRightLangId(ushort langId)
        {
            if ((langId >> 10) == 0)
            {
                return (ushort)((SUBLANG_DEFAULT << 10) | langId);
            }
            return langId;
        }
    }
}
