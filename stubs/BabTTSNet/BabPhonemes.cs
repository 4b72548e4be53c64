// Stands in for the speech engine's .NET wrapper, which can't be had: its phoneme set.
using System.Collections.Generic;

namespace BriteNia.BabTTSNet
{
    public class BabPhoneme
    {
        public string szEngine;
        public string szExample;
    }

    /// <summary>
    /// The stand-in's phoneme set, the same for every voice: the letters a to z.
    /// </summary>
    public class BabPhonemes : List<BabPhoneme>
    {
        public void LoadPhonemes(string voice)
        {
            Clear();
            for (char c = 'a'; c <= 'z'; c++)
            {
                Add(new BabPhoneme { szEngine = c.ToString(), szExample = c.ToString() });
            }
        }
    }
}
