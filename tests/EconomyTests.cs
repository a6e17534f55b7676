/*
 * Tests build a fresh P_EconomyManager with its default field values and check its star, credit
 * and injury methods at their boundaries.
 */
using UnityEngine;
using Xunit;

// P_EconomyManager's star and credit rules with its scene defaults.
public class EconomyTests
{
    /// <summary>
    /// Resetting first means each test adds a new component that holds only its default values.
    /// </summary>
    static P_EconomyManager MakeEconomy()
    {
        EngineLoop.Reset();
        return new GameObject("Economy").AddComponent<P_EconomyManager>();
    }

    [Fact]
    public void StarsFromTimeUseStrictLimits()
    {
        P_EconomyManager economy = MakeEconomy();
        // The limits are strict: 19.9 s gives 3 stars, exactly 20 s gives 2, and exactly 40 s
        // gives none.
        Assert.Equal(3, economy.GetStarRatingBasedOnTime(19.9f));
        Assert.Equal(2, economy.GetStarRatingBasedOnTime(20f));
        Assert.Equal(1, economy.GetStarRatingBasedOnTime(39f));
        Assert.Equal(0, economy.GetStarRatingBasedOnTime(40f));
    }

    [Fact]
    public void TimeBonusRoundsSecondsUpAndStopsPastTheLimit()
    {
        P_EconomyManager economy = MakeEconomy();
        // 17.2 s rounds up to 18, and 40 minus 18 gives 22 credits; at or past the 40 s limit the
        // bonus is 0.
        Assert.Equal(22, economy.GetNumCreditsBonusForTimeCompletedLevel(17.2f));
        Assert.Equal(0, economy.GetNumCreditsBonusForTimeCompletedLevel(40f));
        Assert.Equal(0, economy.GetNumCreditsBonusForTimeCompletedLevel(41f));
    }

    [Fact]
    public void InjuryRatingAndMedalBonus()
    {
        P_EconomyManager economy = MakeEconomy();
        Assert.Equal(InjuryRating.Hospitalised, economy.GetInjuryRating(7));
        Assert.Equal((InjuryRating)1, economy.GetInjuryRating(1));
        // Only the order 3 then 1 pays, giving 20; the reverse order gives 0.
        Assert.Equal(20, economy.GetNumCreditsForInjuries((InjuryRating)3, (InjuryRating)1));
        Assert.Equal(0, economy.GetNumCreditsForInjuries((InjuryRating)1, (InjuryRating)3));
        Assert.Equal(30, economy.GetNumCreditsForPickupsCollected(3));
    }
}
