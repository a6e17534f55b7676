/*
 * Shows the player's credit total and animates each change to it in response to economy events. A
 * change can bring an optional raining-coins particle burst with sound, then a fading "+ n" or "-
 * n" label, then a per-frame count from the old value to the new one. A failed purchase instead
 * makes the total flash. m_NumCreditsOnLastUpdate holds the value currently on screen and is where
 * every count starts; Initialise and SetCreditValueDirectly set it without animating. Only one
 * count runs at a time: a new update stops the running coroutine, its particles and its sounds,
 * then restarts from whatever value was showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreditsDisplay : UIGroup
{
    [SerializeField]
    private Text m_TextNumCredits;

    [SerializeField]
    private Text m_TextCreditsBeingProcessed;

    [SerializeField]
    private Text m_TextInsufficientFundsWarning;

    [SerializeField]
    private ParticleSystem m_ParticlesRainingCoins;

    /// <summary>
    /// Base step for the count; CR_UpdateCreditsAnimated raises its local copy for large
    /// differences or for low frame rate mode.
    /// </summary>
    [SerializeField]
    private int m_NumCreditsToChangeByPerFrame = 1;

    [SerializeField]
    private float m_CreditsBeingProcessedTimeFadeIn = 0.15f;

    [SerializeField]
    private float m_CreditsBeingProcessedTimeFadeOut = 1.3f;

    /// <summary>
    /// Upper bound on frames for the count, enforced by enlarging the step.
    /// </summary>
    [SerializeField]
    private int m_MaxNumFramesToTakeForAnim = 150;

    /// <summary>
    /// Emission rate used to size the rain so that, unclamped, roughly one particle falls per
    /// credit gained.
    /// </summary>
    [SerializeField]
    private int m_NumParticlesToRainPerSecondNormal = 50;

    [SerializeField]
    private float m_MaxTimeToRainParticlesFor = 3.0f;

    /// <summary>
    /// Ceiling on the emission rate once the rain duration has been clamped to
    /// m_MaxTimeToRainParticlesFor.
    /// </summary>
    [SerializeField]
    private int m_NumParticlesToRainPerSecondMax = 200;

    [SerializeField]
    private float m_DelayBeforeUpdatingCreditsAfterFinishEmittingRainingCoins = 0.8f;

	private FMOD.Studio.EventInstance m_SoundEventRainingCoins; 
    private FMOD.Studio.EventInstance m_SoundEventAwardingCoins;

	private string m_UpdateCreditsSoundSpending = "event:/FX/UI/SpendCoins"; 
    private string m_UpdateCreditsSoundAwarding = "event:/FX/UI/AwardCoins";

    /// <summary>
    /// Handle of the running count; it is kept after the coroutine ends, so later updates also pass
    /// through the stop-and-clear branch.
    /// </summary>
    private Coroutine m_CR_UpdateCreditsAnimated;

    /// <summary>
    /// Updated every frame during a count, so an interrupted animation leaves it at the partial
    /// value and the next one continues from there.
    /// </summary>
    private int m_NumCreditsOnLastUpdate;

    // Use this for initialisation
    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_TextNumCredits);
        Util.WarnIfObjectNull(() => m_TextCreditsBeingProcessed);
        Util.WarnIfObjectNull(() => m_TextInsufficientFundsWarning);
    }

    // First frame update
    protected override void Start()
    {
        base.Start();

        P_EconomyManager.OnSuccessfulPurchase += HandleEventSuccessfulPurchase;
        P_EconomyManager.OnCreditsAwarded += HandleEventCreditsAwarded;
        P_EconomyManager.OnFailedPurchase += HandleEventFailedPurchase;
    }

    void OnDestroy()
    {
        P_EconomyManager.OnSuccessfulPurchase -= HandleEventSuccessfulPurchase;
        P_EconomyManager.OnCreditsAwarded -= HandleEventCreditsAwarded;
        P_EconomyManager.OnFailedPurchase -= HandleEventFailedPurchase;
    }

    /// <summary>
    /// Sets the shown total with no animation and hides both helper texts; call before any animated
    /// update.
    /// </summary>
    public void Initialise(int numCredits)
    {
        m_TextNumCredits.text = numCredits.ToString();
        m_NumCreditsOnLastUpdate = numCredits;

        m_TextCreditsBeingProcessed.enabled = false;
        m_TextInsufficientFundsWarning.enabled = false;
    }

    public void SetCreditValueDirectly(int newCreditsValue)
    {
        m_TextNumCredits.text = newCreditsValue.ToString();
        m_NumCreditsOnLastUpdate = newCreditsValue;
    }

    public void UpdateCreditsValue(int newCreditsValue)
    {
        UpdateCreditsValue(newCreditsValue, true, false);
    }

    public void UpdateCreditsValue(int newCreditsValue, bool showCreditsProcessedText)
    {
        UpdateCreditsValue(newCreditsValue, showCreditsProcessedText, false);
    }

    public void UpdateCreditsValue(int newCreditsValue, bool showCreditsProcessedText, bool showParticleAnimRainingCoins)
    {
        // Compared with the value on screen, which during a count is an intermediate number, not
        // the last target.
        if (newCreditsValue == m_NumCreditsOnLastUpdate)
        {
            Debug.LogWarning("Trying to update credits display to " + newCreditsValue + " but that's it's current value anyway. Doing nothing.");

            return;
        }

        if (newCreditsValue < 0)
        {
            Debug.LogError("Trying to update credits to negative value: " + newCreditsValue + ". Doing nothing.");

            return;
        }

        // A stopped coroutine never reaches its own sound-stopping steps, so the particles, both
        // sounds and the processed label are shut off here before the new count starts.
        if (m_CR_UpdateCreditsAnimated != null)
        {
            StopCoroutine(m_CR_UpdateCreditsAnimated);

            m_ParticlesRainingCoins.Stop();
            m_ParticlesRainingCoins.Clear();

			if(m_SoundEventRainingCoins != null && SoundManager.Instance.IsPlaying(m_SoundEventRainingCoins))
			{
				SoundManagerParameter paramStopWinCoins = new SoundManagerParameter("stop", 1f); 
				SoundManager.Instance.UpdateEventParameter(m_SoundEventRainingCoins, paramStopWinCoins);
			}

            if (m_SoundEventAwardingCoins != null && SoundManager.Instance.IsPlaying(m_SoundEventAwardingCoins))
            {
                SoundManagerParameter paramStopAwardingCoins = new SoundManagerParameter("stop", 1f);
                SoundManager.Instance.UpdateEventParameter(m_SoundEventAwardingCoins, paramStopAwardingCoins);
            }

            m_TextCreditsBeingProcessed.enabled = false;
        }

        m_CR_UpdateCreditsAnimated = StartCoroutine(CR_UpdateCreditsAnimated(newCreditsValue, showCreditsProcessedText, showParticleAnimRainingCoins));
    }

    private IEnumerator CR_UpdateCreditsAnimated(int newCreditsValue, bool showCreditsProcessedText, bool showParticleAnimRainingCoins)
    {
        // Copied so per-update adjustments never change the serialized base step.
        int numCreditsToChangePerFrame = m_NumCreditsToChangeByPerFrame;

        float rainingCoinsParticleEmitDuration = 0.0f;
        float rainingCoinsRate = m_NumParticlesToRainPerSecondNormal;

        yield return new WaitForEndOfFrame();

        {
            string preCreditString;
            int creditDifference;
            string updateCreditsSound;

            if (m_NumCreditsOnLastUpdate > newCreditsValue)
            {
                preCreditString = "- ";
                creditDifference = m_NumCreditsOnLastUpdate - newCreditsValue;
                updateCreditsSound = m_UpdateCreditsSoundSpending;
            }
            else
            {
                preCreditString = "+ ";
                creditDifference = newCreditsValue - m_NumCreditsOnLastUpdate;
                updateCreditsSound = m_UpdateCreditsSoundAwarding;

                // Raining coins only ever play for increases; a decrease skips this block even
                // when the flag is set.
                if (showParticleAnimRainingCoins)
                {
                    // Checking for runaway values where if there is a huge number of credits the emit phase would
                    // go for way too long.
                    rainingCoinsParticleEmitDuration = ((float)creditDifference / (float)m_NumParticlesToRainPerSecondNormal);

                    // Example: 600 credits at 50 per second would take 12 s, so the duration is
                    // clamped to 3 s and the rate becomes 200; 900 credits would give 300, capped
                    // at 200. With 100 credits, 2 s at 50 per second is used unchanged.
                    if (rainingCoinsParticleEmitDuration > m_MaxTimeToRainParticlesFor)
                    {
                        rainingCoinsParticleEmitDuration = m_MaxTimeToRainParticlesFor;

                        rainingCoinsRate = creditDifference / rainingCoinsParticleEmitDuration;

                        if (rainingCoinsRate > m_NumParticlesToRainPerSecondMax)
                        {
                            rainingCoinsRate = m_NumParticlesToRainPerSecondMax;
                        }
                    }

                    ParticleSystem.MainModule mainModule = m_ParticlesRainingCoins.main;
                    mainModule.duration = rainingCoinsParticleEmitDuration;

                    ParticleSystem.EmissionModule emissionModule = m_ParticlesRainingCoins.emission;
                    ParticleSystem.MinMaxCurve emissionRateCurve = emissionModule.rateOverTime;
                    emissionRateCurve.constant = rainingCoinsRate;
                    emissionModule.rateOverTime = emissionRateCurve;

                    m_ParticlesRainingCoins.Play();

					m_SoundEventRainingCoins = SoundManager.Instance.PlayEvent("event:/FX/UI/WinCoins", transform);

                    // The rain sound is only told to stop after the whole emit duration has
                    // passed.
                    yield return new WaitForSeconds(rainingCoinsParticleEmitDuration);

					SoundManagerParameter paramStopWinCoins = new SoundManagerParameter("stop", 1f);
				    SoundManager.Instance.UpdateEventParameter(m_SoundEventRainingCoins, paramStopWinCoins);
                }
            }

            // This pause depends only on the flag, so it also applies to a decrease, where no rain
            // played.
            if (showParticleAnimRainingCoins)
            {
                yield return new WaitForSeconds(m_DelayBeforeUpdatingCreditsAfterFinishEmittingRainingCoins);
            }

            if (showCreditsProcessedText)
            {
                m_TextCreditsBeingProcessed.enabled = true;

                // Gives text such as "+ 25" or "- 10".
                m_TextCreditsBeingProcessed.text = preCreditString + creditDifference;

                m_TextCreditsBeingProcessed.CrossFadeAlpha(1.0f, m_CreditsBeingProcessedTimeFadeIn, false);

                yield return new WaitForSeconds(m_CreditsBeingProcessedTimeFadeIn);

                // The fade-out is not awaited, so the count starts while the label is still
                // fading.
                m_TextCreditsBeingProcessed.CrossFadeAlpha(0.0f, m_CreditsBeingProcessedTimeFadeOut, false);
            }

            m_SoundEventAwardingCoins = SoundManager.Instance.PlayEvent(updateCreditsSound, transform);

            // Example: a difference of 1000 at step 1 would need 1000 frames, more than 150, so
            // the step becomes 1000 / 150 = 6 by integer division, about 167 frames.
            if (Mathf.Abs(creditDifference) / numCreditsToChangePerFrame > m_MaxNumFramesToTakeForAnim)
            {
                numCreditsToChangePerFrame = Mathf.Abs(creditDifference) / m_MaxNumFramesToTakeForAnim;
            }
        }

        if (P_GameManager.instance.m_HighFrameRateMode == false)
        {
            // Scales the step by the ratio of the high and low frame rates, e.g. 60 over 30
            // doubles it, so that fewer frames still cover the difference.
            numCreditsToChangePerFrame *= (P_GameManager.instance.m_FrameRateHighMode / P_GameManager.instance.m_FrameRateLowMode);
        }

        bool creditValuesAreTheSame = false;
        
        // Each frame moves one step toward the target and clamps any overshoot to the exact
        // target, which also ends the loop.
        while (!creditValuesAreTheSame)
        {
            // Falling credit
            if(m_NumCreditsOnLastUpdate > newCreditsValue)
            {
                m_NumCreditsOnLastUpdate = m_NumCreditsOnLastUpdate - numCreditsToChangePerFrame;

                if (m_NumCreditsOnLastUpdate < newCreditsValue)
                {
                    m_NumCreditsOnLastUpdate = newCreditsValue;

                    creditValuesAreTheSame = true;
                }
            }
            // Rising credits
            else if(m_NumCreditsOnLastUpdate < newCreditsValue)
            {
                m_NumCreditsOnLastUpdate = m_NumCreditsOnLastUpdate + numCreditsToChangePerFrame;

                if (m_NumCreditsOnLastUpdate > newCreditsValue)
                {
                    m_NumCreditsOnLastUpdate = newCreditsValue;

                    creditValuesAreTheSame = true;
                }
            }
            // Got to the value
            else
            {
                creditValuesAreTheSame = true;
            }

            m_TextNumCredits.text = m_NumCreditsOnLastUpdate.ToString();

            yield return new WaitForEndOfFrame();
        }

		// The awarding sound is first told to stop through its parameter, and it is stopped
		// outright only after the wait below.
		SoundManagerParameter paramStop = new SoundManagerParameter("stop", 1f);
		SoundManager.Instance.UpdateEventParameter(m_SoundEventAwardingCoins, paramStop);

		// We have to be sure to release the sound so it does not lag the screen.
        yield return new WaitForSeconds(2);

        SoundManager.Instance.StopEvent(m_SoundEventAwardingCoins, false);
    }

    /// <summary>
    /// Flashes the total out and back in three times at 0.15 s per fade, about 0.9 s in all, ending
    /// fully visible.
    /// </summary>
    private IEnumerator CR_FailedPurchaseNotifier(int creditsTriedToSpend)
    {
        float flashRate = 0.15f;

        // Flash three times to indicate purchase failed. 
        m_TextNumCredits.CrossFadeAlpha(0.0f, flashRate, false);

        yield return new WaitForSeconds(flashRate);

        m_TextNumCredits.CrossFadeAlpha(1.0f, flashRate, false);

        yield return new WaitForSeconds(flashRate);

        m_TextNumCredits.CrossFadeAlpha(0.0f, flashRate, false);

        yield return new WaitForSeconds(flashRate);

        m_TextNumCredits.CrossFadeAlpha(1.0f, flashRate, false);

        yield return new WaitForSeconds(flashRate);

        m_TextNumCredits.CrossFadeAlpha(0.0f, flashRate, false);

        yield return new WaitForSeconds(flashRate);

        m_TextNumCredits.CrossFadeAlpha(1.0f, flashRate, false);
    }

    /// <summary>
    /// A purchase shows the processed label but never the raining coins.
    /// </summary>
    private void HandleEventSuccessfulPurchase(int newCreditsValue)
    {
        UpdateCreditsValue(newCreditsValue);
    }

    private void HandleEventCreditsAwarded(int newCreditsValue, bool showCoinParticleAnim)
    {
        // Only awards pass the event's flag through, so only they can trigger raining coins.
        UpdateCreditsValue(newCreditsValue, true, showCoinParticleAnim);
    }

    private void HandleEventFailedPurchase(int creditsCost)
    {
        // Each failed purchase starts its own flash sequence; nothing here stops one that is still
        // running.
        StartCoroutine("CR_FailedPurchaseNotifier", creditsCost);
    }
}
