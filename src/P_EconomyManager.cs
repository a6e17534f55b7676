/*
 * Holds the game's credit rules as a persistent singleton: it turns level results such as finish
 * time, pickups and injuries into star ratings and credit amounts, and changes the shared credit
 * balance kept in P_GameManager's game data. Purchases and awards change that balance first and
 * then raise static events carrying the new balance, so UI listeners can refresh. When
 * P_GameManager signals that the main menu is being left, it scans the menu's map zones for the
 * cheapest still-locked zone and stores that cost. The zone scans read MapZoneManager and only
 * work while its zone array exists.
 */
using UnityEngine;

public class P_EconomyManager:MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy their own GameObject instead of
    /// replacing it.
    /// </summary>
    private static P_EconomyManager _instance = null;
    public static P_EconomyManager instance{
        get{
            return _instance; 
        }
    }

    /// <summary>
    /// Filled in only when leaving the main menu; it stays 0 if no locked zone was found.
    /// </summary>
    public int m_CostOfNextCheapestZoneUnlock = 0;
    #region Start Game Values
    [Header("Start Game Values")]
    public int m_StartingFunds = 80;
    #endregion

    #region Gameplay Information
    [Header("Gameplay Information")]
    public int m_NumPickupsInEachLevelTotal = 3;
    [SerializeField]
    private float m_TimeToCompleteLevelUnderToGetStarRating1 = 40.0f;
    [SerializeField]
    private float m_TimeToCompleteLevelUnderToGetStarRating2 = 30.0f;
    [SerializeField]
    private float m_TimeToCompleteLevelUnderToGetStarRating3 = 20.0f;
    #endregion

    #region Credits Information
    [Header("Credits Information")]
    //If you complete  on the 17 second mark, you get 40-17 = 23 extra(30 is the time limit for 2 star) 
    [SerializeField]
    private int m_CreditsBonusForTimeCompleted = 40;
    [SerializeField]
    private int m_CreditsForCompletingLevelMin = 10;
    [SerializeField]
    private int m_CreditsForReachingCertainHeightEndless = 10;
    [SerializeField]
    private int m_NewStarRatingBonus = 10;
    [SerializeField]
    private int m_StarBonus = 10;
    [SerializeField]
    private int m_PickupCollectionBonus = 10;
    [SerializeField]
    private int m_NewInjuryMedalBonus = 10;
    #endregion

    #region Monetisation Information 
    public int m_MinNumCreditsToAvoidAdMultiplierOption  = 20;
    public int m_WatchAdCoinAdditional = 50;
    public int m_WatchAdCoinMultiplierFactor = 2;
    public float m_ChanceOfMultiplier = 0.6f;
    public int m_NumLevelsToUnlockForImpossibleMoutainToAppear = 5;
    #endregion

    /// <summary>
    /// Subscribers to OnFailedPurchase receive the purchase cost through this delegate, not a
    /// balance.
    /// </summary>
    public delegate void EconomyManagerAction(int newCreditsValue);
    public static event EconomyManagerAction OnSuccessfulPurchase;

    public delegate void EconomyManagerActionCredits(int newCreditsValue, bool showCoinParticleAnim);
    public static event EconomyManagerActionCredits OnCreditsAwarded;

    public static event EconomyManagerAction OnFailedPurchase;

    void Awake(){
        if(_instance == null){
            _instance = this;
        }else if(_instance != this){
            Destroy(gameObject);
        }   
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start () {
        P_GameManager.OnLeavingMainMenu +=  HandleEventLeavingMainMenu;
    }

    /// <summary>
    /// The handler is added to a static event, so it must be removed here or the event would keep
    /// calling a destroyed object.
    /// </summary>
    void OnDestroy(){
        P_GameManager.OnLeavingMainMenu -=  HandleEventLeavingMainMenu;
    }
    //Star Ratings
    public int GetStarRatingBasedOnPickups(int numPickupsCollectedTotalForLevel){
        // The pickup count is used directly as the star rating, so three pickups give three stars.
        return numPickupsCollectedTotalForLevel;
    }

    public int GetStarRatingBasedOnTime(float timeTookToCompleteLevel){
        // Thresholds are checked from strictest to loosest with strict less-than, so with the
        // defaults 25 seconds gives 2 stars and exactly 20 seconds also gives 2.
        if( timeTookToCompleteLevel < m_TimeToCompleteLevelUnderToGetStarRating3){
            return 3;
        }else if(timeTookToCompleteLevel < m_TimeToCompleteLevelUnderToGetStarRating2){
            return 2;
        }else if(timeTookToCompleteLevel < m_TimeToCompleteLevelUnderToGetStarRating1){
            return 1;
        }else {
            return 0;
        }
    }

    public int GetStarRatingFirstTimeBonus(int starRating){
        // Returns the same bonus whatever rating is passed in.
        return m_NewStarRatingBonus;
    }

    public int GetStarBonus(){
        return m_StarBonus;
    }

    //Credits 
    public int GetNumCreditsForCompletingLevel(){
        return m_CreditsForCompletingLevelMin;
    }

    public int GetNumCreditsForReachingCertainHeightEndless(){
        return m_CreditsForReachingCertainHeightEndless;
    }
   
    public int GetNumCreditsBonusForTimeCompletedLevel(float timeCompletedIn){
        int bonus = 0;
        // Times above the 1-star limit earn nothing; otherwise the bonus is the bonus value minus
        // the time rounded up, e.g. 17.2 seconds becomes 18 and gives 40 - 18 = 22 with the
        // defaults.
        if(timeCompletedIn > m_TimeToCompleteLevelUnderToGetStarRating1){
            bonus = 0;
        }else{
            bonus = m_CreditsBonusForTimeCompleted - ((int)Mathf.Ceil(timeCompletedIn));
        }
        return bonus;
    }

    public InjuryRating GetInjuryRating(int numInjuriesSustained){
        InjuryRating injuryRating = InjuryRating.Hospitalised;
        // Counts 0 to 3 map straight onto the enum's numeric values; four or more injuries always
        // give Hospitalised.
        if(numInjuriesSustained < 4){
           injuryRating = (InjuryRating)  numInjuriesSustained;
        }
        return injuryRating;
    }

    public int GetNumCreditsForInjuries(InjuryRating previousInjuryRating, InjuryRating  injuryRating){
        int bonus = 0;
        
        int injuryRatingInt = (int)injuryRating;
        int prevousInjuryRatingInt = (int)previousInjuryRating;

        // Adds one medal bonus for each rating step improved, e.g. going from 3 to 1 adds two
        // bonuses, 20 credits with the defaults; an equal or worse rating gives 0.
        if(injuryRatingInt < prevousInjuryRatingInt){
            for (int i = prevousInjuryRatingInt; i > injuryRatingInt; i--)
            {
                bonus += m_NewInjuryMedalBonus;
            }
        }

        return bonus;
    }

    public int GetNumCreditsForPickupsCollected (int numPickupsCollected){
        // Grows linearly: three pickups at 10 each give 30 credits.
        return numPickupsCollected * m_PickupCollectionBonus;
    }

    //Purchasing Items 
    public bool AttemptPurchaseWithCredits(int creditsCostOfPurchase){
        // A cost equal to the balance is allowed and leaves 0; on failure the balance is left
        // untouched.
        if(creditsCostOfPurchase <= P_GameManager.instance.m_GameData.m_NumCredits){
            P_GameManager.instance.m_GameData.m_NumCredits -= creditsCostOfPurchase;
            SendEventPuchaseMade(P_GameManager.instance.m_GameData.m_NumCredits);
            return true;
        }else{
            SendEventFailedPurchase(creditsCostOfPurchase);
            return false;
        }
    }

    //Awarding Credits 
    public void AwardCredits(int  numCreditsAwarded){
        AwardCredits(numCreditsAwarded,false);
    }

    public void AwardCredits(int  numCreditsAwarded, bool showCoinParticleAnim){
        // Adds to the shared balance and then raises OnCreditsAwarded with the updated total.
        P_GameManager.instance.m_GameData.m_NumCredits += numCreditsAwarded;
        SendEventCreditsAwarded(P_GameManager.instance.m_GameData.m_NumCredits,showCoinParticleAnim);
    }

    public void AwardCreditsNoDisplayUpdate(int  numCreditsAwarded){
        // Unlike AwardCredits, this raises no event, so displays showing the balance are not told
        // of the change.
        P_GameManager.instance.m_GameData.m_NumCredits += numCreditsAwarded;
    }

    //Main Menu For Zone/Iceberg Cost Calaculation 
    private void MainMenuCalculateCostToNextUnlock(){
        // The zone array only exists in the menu scene, so elsewhere this logs an error and keeps
        // the old cost.
        if (MapZoneManager.instance.m_MapZones == null){
            
            Debug.LogError("MapZone array in main scene is null on trying to calculate cost to next unlock, must be calling this from the wrong place. Can only be called in menu scene.");
                
            return;
        }
        //first find the next value in the array 
        int nonValidVal = 999999;
        int currentMinCost = nonValidVal;
        for (int i = 0; i < MapZoneManager.instance.m_MapZones.Length; i++)
        {
            // Map zones carry an index into the saved zone list, which is where their locked
            // status is kept.
            int currentZoneIndex = MapZoneManager.instance.m_MapZones[i].m_ZoneIndex;
            if (P_GameManager.instance.m_GameData.m_Zones[currentZoneIndex].m_Status == ZoneStatus.Locked){
                // Strict less-than keeps the first zone found when several share the lowest cost.
                if (MapZoneManager.instance.m_MapZones[i].m_UnlockCost < currentMinCost){ 
                
                    currentMinCost = MapZoneManager.instance.m_MapZones[i].m_UnlockCost;
                }
               
            }
            
        }
        if (currentMinCost == nonValidVal){
            Debug.LogWarning("Could not find a viable locked zone to get the cheapest next unlockable zone cost from. Making the value 0.");
            currentMinCost = 0;
        }
        m_CostOfNextCheapestZoneUnlock = currentMinCost;   
    }

    public string MainMenuGetNextCheapestPeakName(){
         // Returns the term "NoPeak" without localising it when the menu's zone array is missing.
         if (MapZoneManager.instance.m_MapZones == null){
            
            Debug.LogError("MapZone array in main scene is null on trying to get next cheapest, must be calling this from the wrong place. Can only be called in menu scene.");
                
            return "NoPeak";
        }
        //first find the next value in the array 
        int nonValidVal = 999999;
        int currentMinCost = nonValidVal;
        string minCostPeakName = "NoPeak";
        string minCostTermName = "NoPeak";
        for (int i = 0; i < MapZoneManager.instance.m_MapZones.Length; i++)
        {
            int currentZoneIndex = MapZoneManager.instance.m_MapZones[i].m_ZoneIndex;
            if (P_GameManager.instance.m_GameData.m_Zones[currentZoneIndex].m_Status == ZoneStatus.Locked){
                // Runs the same cheapest-locked-zone scan as MainMenuCalculateCostToNextUnlock but
                // keeps the zone's name rather than its cost.
                if (MapZoneManager.instance.m_MapZones[i].m_UnlockCost < currentMinCost){ 
                
                    currentMinCost = MapZoneManager.instance.m_MapZones[i].m_UnlockCost;
                    minCostPeakName = MapZoneManager.instance.m_MapZones[i].m_ZoneName;
                }
               
            }
            
        }

        if (currentMinCost == nonValidVal){
            Debug.LogWarning("Could not find a viable locked zone to get the cheapest next cheapest peak.");
        }

        // The zone name is used as the localisation term; if no locked zone was found, "NoPeak" is
        // returned as it is.
        if (minCostPeakName != "NoPeak"){
            minCostTermName = I2.Loc.ScriptLocalization.Get(minCostPeakName);
        }
        
        return minCostTermName;
    }

    private void HandleEventLeavingMainMenu(){
        // Runs as the menu closes, while MapZoneManager's zones still exist, so the stored cost is
        // ready for later scenes.
        MainMenuCalculateCostToNextUnlock();
    }

    #region internal events for economy changes 
    public void SendEventPuchaseMade(int newCreditsValue){
        // The null check skips raising the event when nothing has subscribed.
        if (OnSuccessfulPurchase != null){
            OnSuccessfulPurchase(newCreditsValue);
        }
    }

     public void SendEventCreditsAwarded(int newCreditsValue, bool showCoinParticleAnim){
        if (OnCreditsAwarded != null){
            OnCreditsAwarded(newCreditsValue, showCoinParticleAnim);
        }
    }

     public void SendEventFailedPurchase(int creditsCost){
        if (OnFailedPurchase != null){
            OnFailedPurchase(creditsCost);
        }
    }
    #endregion 
   
}
