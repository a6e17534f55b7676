// Stand-in for the ArabicSupport library (ArabicSupport.ArabicFixer): only imported by the game; the languages in use
// are left to right, so text passes through unchanged.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str)
        {
            return str;
        }
    }
}
