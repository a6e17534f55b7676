using UnityEngine;
using UnityEngine.UI;

public class InjuryRatingWidget : UIGroup {

    // "disabled" / "one" / "two" / "three" / "four"
    // There will be no "five" as the player gets killed when they reach 5
    // They have to have a least one injury to win the level challenge
    [SerializeField]
    private Image[] m_Image_InjuryIcons;

    protected override void Awake() {
        base.Awake();

        Util.WarnIfObjectNull(() => m_Image_InjuryIcons);

        for (int i = 0; i < m_Image_InjuryIcons.Length; i++) {
            Util.WarnIfObjectNull(() => m_Image_InjuryIcons[i]);
        }
    }

    /// <summary>
    /// Values above 4 are clamped to 4. A negative id matches no index, so every icon is hidden.
    /// </summary>
    public void SetInjuryIcon(int injuryIconId) {
        if (injuryIconId > 4) {
            injuryIconId = 4;
        }

        // Only logs an error. The loop below still runs and simply shows none, because no index
        // matches.
        if (injuryIconId >= m_Image_InjuryIcons.Length) {
            Debug.LogError("Injury icon id " + injuryIconId + " is greater than or equal to the num of injury icons " + m_Image_InjuryIcons.Length);
        }

        for (int i = 0; i < m_Image_InjuryIcons.Length; i++) {
            if (i == injuryIconId) {
                m_Image_InjuryIcons[i].enabled = true;
            }
            else {
                m_Image_InjuryIcons[i].enabled = false;
            }
        }
    }
}
