// Stand-in for I2 Localization (I2.Loc, shipped with the game; it can't be had here): translation
// returns the term itself.
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true) => Term;
    }

    public class Localize : MonoBehaviour
    {
        public string Term { get; set; }

        public void SetTerm(string primary) => Term = primary;
    }
}
