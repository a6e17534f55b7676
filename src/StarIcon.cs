/*
 * One star slot holding an earned UI group and a greyed-out UI group, showing one, the other, or
 * neither. The reveal methods can play a sound, a particle burst and a scale-in animation, and the
 * shorter overloads fill in defaults. The m_MiniStar flag picks the pop-in sounds instead of the
 * award sounds.
 */
using UnityEngine;

public class StarIcon : MonoBehaviour
{
    [SerializeField] private UIGroup m_UIGroupStarEarned;
    [SerializeField] private UIGroup m_UIGroupStarGreyedOut;

    [SerializeField] private ParticleSystem m_StarExplosionParticles;

    /// <summary>
    /// When true, earned and grey reveals use pop-in sounds; when false, earned stars use the award
    /// sounds and grey reveals play no sound.
    /// </summary>
    [SerializeField] private bool m_MiniStar;

    private void Awake()
    {
        Util.WarnIfObjectNull(() => m_UIGroupStarEarned);
        Util.WarnIfObjectNull(() => m_UIGroupStarGreyedOut);
    }
    /// <summary>
    /// Applies the same state to both groups, so false hides the star entirely, as done before a
    /// staged reveal.
    /// </summary>
    public void SetActiveState(bool active)
    {
        m_UIGroupStarEarned.SetActiveState(active);
        m_UIGroupStarGreyedOut.SetActiveState(active);
    }
    public void SetStarState(bool earned)
    {
        m_UIGroupStarEarned.SetActiveState(earned);
        m_UIGroupStarGreyedOut.SetActiveState(!earned);
    }

    public void MakeEarnedStarAppear(bool playParticleAnim, bool playSound)
    {
        // starNum 0 means the all-three sound never plays from the shorter overloads.
        MakeEarnedStarAppear(playParticleAnim, playSound, true, 0);
    }
    public void MakeEarnedStarAppear(bool playParticleAnim, bool playSound, bool playScaleAnim)
    {
        MakeEarnedStarAppear(playParticleAnim, playSound, playScaleAnim, 0);
    }
    public void MakeEarnedStarAppear(bool playParticleAnim, bool playSound, bool playScaleAnim, int starNum)
    {
        if(playSound)
        {
            if (m_MiniStar)
            {
                SoundManager.Instance.PlayOneShotSound("event:/FX/UI/PopInStar", transform);
            }
            else
            {
                // Only star number 3 gets the all-three sound; LevelStarRating passes one-based
                // numbers, so this is the third star.
                if (starNum == 3)
                {
                    SoundManager.Instance.PlayOneShotSound("event:/FX/UI/AwardStarGotAllThree", transform);
                }
                else
                {
                    SoundManager.Instance.PlayOneShotSound("event:/FX/UI/AwardStarBonus", transform);
                }
            }
        }

        // The particle system is optional on the prefab, so a missing one is skipped.
        if (playParticleAnim && m_StarExplosionParticles != null)
        {
            m_StarExplosionParticles.Play();
        }

        if(playScaleAnim)
        {
            // The scale-in applies only to the earned group; the grey group is simply hidden.
            m_UIGroupStarEarned.SetActiveStateWithScale(true);
            m_UIGroupStarGreyedOut.SetActiveState(false);
        }
        else
        {
            SetStarState(true);
        }
    }
    public void MakeGreyStarAppear(bool playAnimation, bool playSound)
    {
        if(playSound && m_MiniStar)
        {
            SoundManager.Instance.PlayOneShotSound("event:/FX/UI/PopInStarGrey", transform);
        }

        if (playAnimation)
        {
            m_UIGroupStarEarned.SetActiveState(false);
            m_UIGroupStarGreyedOut.SetActiveStateWithScale(true);
        }
        else
        {
            SetStarState(false);
        }
    }

}
