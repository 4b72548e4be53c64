// Stand-in for the maker's BriteNia.Utilities library, which can't be had.
using System.Windows.Forms;

namespace BriteNia.Utilities
{
    public static class GUIUtils
    {
        public static void ShowError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
