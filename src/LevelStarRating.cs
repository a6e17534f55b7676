/*
 * Builds one star icon per configured anchor when the group wakes, then shows a level's star
 * rating either at once or as a timed sequence. Ratings count from one, so a rating of 2 on three
 * stars marks icons 0 and 1 earned and leaves icon 2 grey. Both coroutines split one total
 * animation time evenly across the stars. The newly-earned path first snaps to the previous rating
 * without animation, then reveals only the stars above it. Every public method indexes into the
 * icon array that Awake builds.
 */
using UnityEngine;
using System.Collections;

public class LevelStarRating : UIGroup
{
    [SerializeField] private StarIcon m_Prefab_StarIcon;
    /// <summary>
    /// Filled in Awake with one icon per anchor, in anchor order, so icon i sits under
    /// m_StarPositionAnchors[i].
    /// </summary>
    private StarIcon[] m_StarIcons;

    [SerializeField] private Transform[] m_StarPositionAnchors;

    /// <summary>
    /// Total time for a full reveal, split evenly between stars; with 3 stars the default gives 0.3
    /// seconds per star.
    /// </summary>
    [SerializeField] private float m_AnimTimeForBringingInStarsOneByOne = 0.9f;

    protected override void Awake()
    {
        base.Awake();

        int numStarsToCreate = m_StarPositionAnchors.Length;

        if (numStarsToCreate == 0)
        {
            Debug.LogWarning("Star positions have not been set, array is zero. Can't make any stars");
            return;
        }

        m_StarIcons = new StarIcon[numStarsToCreate];

        for (int i = 0; i < numStarsToCreate; i++)
        {
            m_StarIcons[i] = Instantiate(m_Prefab_StarIcon);
            // Passing false keeps the prefab's local layout, so each star lands on its anchor
            // instead of keeping its spawned world position.
            m_StarIcons[i].gameObject.transform.SetParent(m_StarPositionAnchors[i], false);
        }
    }

    public void SetInitialStarRating(int rating)
    {
        // An oversized rating only logs a warning; the loop below then marks every star earned.
        if (rating > m_StarIcons.Length)
        {
            Debug.LogWarning("Trying to set a star rating of " + rating + " when the num of stars is only " + m_StarIcons.Length);
        }

        for (int i = 0; i < m_StarIcons.Length; i++)
        {
            // i is zero-based, so i + 1 is the star's number; a rating of zero or below leaves
            // every star grey.
            if (i + 1 <= rating)
            {
                m_StarIcons[i].SetStarState(true);
            }
            else
            {
                m_StarIcons[i].SetStarState(false);
            }
        }
    }
    public void MakeStarsAppearOneByOne(int rating)
    {
        if (rating > m_StarIcons.Length)
        {
            Debug.LogWarning("Trying to set a star rating of " + rating + " when the num of stars is only " + m_StarIcons.Length);
        }

        StartCoroutine("CR_BringInStarsOneByOne", rating);
    }
    IEnumerator CR_BringInStarsOneByOne(int rating)
    {
        for (int i = 0; i < m_StarIcons.Length; i++)
        {
            // Hides both the earned and grey versions of every star first, so each one pops in
            // from nothing in turn.
            m_StarIcons[i].SetActiveState(false);
        }

        float fadeTimePerStar = (m_AnimTimeForBringingInStarsOneByOne / (float)m_StarIcons.Length);

        for (int i = 0; i < m_StarIcons.Length; i++)
        {
            if (i + 1 <= rating)
            {
                m_StarIcons[i].MakeEarnedStarAppear(true, true);
            }
            else
            {
                m_StarIcons[i].MakeGreyStarAppear(true, true);
            }

            // Waits after every star, including the last, so the whole sequence takes the full
            // configured time.
            yield return new WaitForSeconds(fadeTimePerStar);
        }
    }
    public void MakeNewlyEarnedStarsAppearOneByOne(int previousStarRating, int newStarRating)
    {
        if (newStarRating > m_StarIcons.Length)
        {
            Debug.LogWarning("Trying to set a star rating of " + newStarRating + " when the num of stars is only " + m_StarIcons.Length);
        }

        StartCoroutine(CR_BringInNewlyEarnedStarsOneByOne(previousStarRating, newStarRating));
    }
    IEnumerator CR_BringInNewlyEarnedStarsOneByOne(int previousStarRating, int newStarRating)
    {
        // Snaps stars up to the old rating without animation, so only the difference is animated.
        SetInitialStarRating(previousStarRating);

        float fadeTimePerStar = (m_AnimTimeForBringingInStarsOneByOne / (float)m_StarIcons.Length);

        for (int i = 1; i <= newStarRating; i++) // we want to start at one because our star numbering is as the player sees it, 1,2,3. not 0,1,2
        {
            // Example: previous 1 and new 3 reveals stars 2 and 3 with a wait after each; if new
            // is not above previous, nothing animates and no wait happens.
            if (previousStarRating < i)
            {
                // playSound is false, so newly earned stars appear silently but with particles and
                // the scale-in.
                MakeStarAppear(i, true, false);
                yield return new WaitForSeconds(fadeTimePerStar);
            }
        }
    }

    public void MakeStarAppear(int starNum, bool playAnimation, bool playSound)
    {
        // This overload always uses the scale-in animation.
        MakeStarAppear(starNum, playAnimation, playSound, true);
    }
    public void MakeStarAppear(int starNum, bool playAnimation, bool playSound, bool playScaleAnim)
    {
        // starNum is one-based; values below 1 or above the icon count are rejected with a warning
        // before any indexing.
        if (starNum <= 0)
        {
            Debug.LogWarning("starNum " + starNum + " is invalid as it's less than 1. Num of stars is " + m_StarIcons.Length);
            return;
        }

        if (starNum > m_StarIcons.Length)
        {
            Debug.LogWarning("Trying to make star " + starNum + " appear but the num of stars is only " + m_StarIcons.Length);
            return;
        }

        // The one-based number is passed on so the icon can choose its sound when playSound is
        // set.
        m_StarIcons[starNum - 1].MakeEarnedStarAppear(playAnimation, playSound, playScaleAnim, starNum);
    }
}
