// Stand-in for I2 Localization (I2.Loc.Localize): shows its term's translation, with parameters applied, in
// the UnityEngine.UI.Text on the same GameObject; refreshes on enable and on each language change.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    [AddComponentMenu("I2/Localization/I2 Localize")]
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        private string m_LastLocalizedLanguage;

        void OnEnable()
        {
            if (!LocalizationManager.s_Localizers.Contains(this)) LocalizationManager.s_Localizers.Add(this);
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.s_Localizers.Remove(this);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || gameObject == null || !gameObject.activeInHierarchy)) return;
            string language = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(mTerm)) return;
            if (!Force && m_LastLocalizedLanguage == language) return;

            // Only a UnityEngine.UI.Text on the same GameObject is updated here; without one
            // nothing is shown, whereas I2 Localize also drives other targets such as TextMeshPro.
            Text target = GetComponent<Text>();
            if (target == null) return;
            string translation = LocalizationManager.GetTermTranslation(mTerm, LocalizationManager.IsRight2Left, 0, true);
            LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
            target.text = translation;
            m_LastLocalizedLanguage = language;
        }
    }
}
