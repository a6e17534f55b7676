/*
 * A serializable term key that converts implicitly from a plain string and, through ToString, into
 * its translation with localization parameters applied.
 */
using UnityEngine;

namespace I2.Loc
{
	[System.Serializable]
	public struct LocalizedString 
	{
		public string mTerm;

		public bool mRTL_IgnoreArabicFix;
		public int	 mRTL_MaxLineLength;
		public bool  mRTL_ConvertNumbers;

		public static implicit operator string (LocalizedString s) { return s.ToString(); }
		public static implicit operator LocalizedString (string term) { return new LocalizedString{ mTerm=term }; }

		public override string ToString ()
		{
		    // The flags are stored negated, so defaults of false mean the Arabic fix is on and
		    // ignoreNumbers is passed false.
		    string translation = LocalizationManager.GetTermTranslation (mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers);
		    LocalizationManager.ApplyLocalizationParams(ref translation, null);
		    return translation;
		}
	}
}
