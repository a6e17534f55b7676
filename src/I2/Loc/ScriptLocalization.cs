/*
 * Gives scripts typed access to translated text. Four Get overloads forward to
 * LocalizationManager.GetTermTranslation, each giving more control over the right-to-left fix, its
 * line length or number handling, and each static property fetches one fixed term key through the
 * one-argument Get. Nothing is stored in this class, so every property read performs a new lookup
 * in whichever language is current at that moment.
 */
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		/// <summary>
		/// The default lookup, used by every property below: the right-to-left fix follows
		/// LocalizationManager.IsRight2Left, the line length is 0 and numbers are not ignored. With
		/// a right-to-left language active the fix is applied; after a switch to a left-to-right
		/// language, the same call returns the text without it.
		/// </summary>
		public static string Get(string Term){
			return LocalizationManager.GetTermTranslation(Term, LocalizationManager.IsRight2Left, 0, false);
		}

		/// <summary>
		/// Lets the caller force the right-to-left fix on or off whatever the current language is;
		/// line length and number handling stay at 0 and false.
		/// </summary>
		public static string Get( string Term, bool FixForRTL ){
			return LocalizationManager.GetTermTranslation (Term, FixForRTL, 0, false);
		}

		/// <summary>
		/// The two-argument form plus an explicit line length for the right-to-left fix; numbers
		/// are still not ignored.
		/// </summary>
		public static string Get( string Term, bool FixForRTL, int maxLineLengthForRTL ){
			return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, false);
		}

		/// <summary>
		/// The full form: each of the other three overloads is this call with some arguments fixed,
		/// so a change to how lookups are forwarded has to be made in all four.
		/// </summary>
		public static string Get( string Term, bool FixForRTL,  int maxLineLengthForRTL, bool ignoreNumbers ){
			return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
		}

		/// <summary>
		/// Every property passes a string literal equal to its own name, and that literal, not the
		/// property name, is the key looked up. Renaming a property leaves the key unchanged, and a
		/// mistyped literal still compiles and only shows up at runtime when the lookup fails. No
		/// ApplyLocalizationParams call happens here, unlike in LocalizedString.ToString.
		/// </summary>
		public static string Button_Continue{ get{ return Get("Button_Continue"); } }
		/// <summary>
		/// Credits entries. A caller that keeps one of these strings in a field holds text in the
		/// language current when it was read, so the property has to be read again after a language
		/// change.
		/// </summary>
		public static string Credits_CougarSounds{ get{ return Get("Credits_CougarSounds"); } }
		public static string Credits_CougarSoundsLicenseInfo{ get{ return Get("Credits_CougarSoundsLicenseInfo"); } }
		public static string Credits_EdsRoleOnProject{ get{ return Get("Credits_EdsRoleOnProject"); } }
		public static string Credits_QuatetraRoleSoundDesign{ get{ return Get("Credits_QuatetraRoleSoundDesign"); } }
		public static string Credits_MusiciansRole{ get{ return Get("Credits_MusiciansRole"); } }
		public static string Credits_SpecialThanks{ get{ return Get("Credits_SpecialThanks"); } }
		/// <summary>
		/// Endless mode texts. Other endless-mode terms sit under the LevelIntro, LevelEndScreen,
		/// LevelLauncher, LevelMenu and MainMenu prefixes, so a change to that mode's wording spans
		/// several groups.
		/// </summary>
		public static string EndlessMode_BeatPreviousBestHeight{ get{ return Get("EndlessMode_BeatPreviousBestHeight"); } }
		public static string EndlessMode_StageReached{ get{ return Get("EndlessMode_StageReached"); } }
		/// <summary>
		/// Fail menu texts. Each read goes through LocalizationManager, so reading these in a
		/// per-frame update repeats the lookup every frame.
		/// </summary>
		public static string FailMenu_BestHeightClimbed{ get{ return Get("FailMenu_BestHeightClimbed"); } }
		public static string FailMenu_ChallengeFailed{ get{ return Get("FailMenu_ChallengeFailed"); } }
		public static string FailMenu_HeightClimbed{ get{ return Get("FailMenu_HeightClimbed"); } }
		public static string FailMenu_OutOfTime{ get{ return Get("FailMenu_OutOfTime"); } }
		public static string FailMenu_Recover_AlmostAtTheTop{ get{ return Get("FailMenu_Recover_AlmostAtTheTop"); } }
		public static string FailMenu_TooManyInjuries{ get{ return Get("FailMenu_TooManyInjuries"); } }
		/// <summary>
		/// The in-game recovery prompt has its own InGameMenu prefix, separate from
		/// FailMenu_Recover_AlmostAtTheTop above.
		/// </summary>
		public static string InGameMenu_RecoverAfterFail{ get{ return Get("InGameMenu_RecoverAfterFail"); } }
		/// <summary>
		/// Level end screen texts, with three completion messages split by mode (challenge,
		/// endless, normal); the getters take no mode argument, so the caller picks the matching
		/// property.
		/// </summary>
		public static string LevelEndScreen_LevelCompleteChallenge{ get{ return Get("LevelEndScreen_LevelCompleteChallenge"); } }
		public static string LevelEndScreen_LevelCompleteEndless{ get{ return Get("LevelEndScreen_LevelCompleteEndless"); } }
		public static string LevelEndScreen_LevelCompleteNormal{ get{ return Get("LevelEndScreen_LevelCompleteNormal"); } }
		public static string LevelEndScreen_NextPeakAvailable{ get{ return Get("LevelEndScreen_NextPeakAvailable"); } }
		public static string LevelEndScreen_NumCreditsUntilNextPeak{ get{ return Get("LevelEndScreen_NumCreditsUntilNextPeak"); } }
		public static string LevelEndScreen_StarsCollected{ get{ return Get("LevelEndScreen_StarsCollected"); } }
		/// <summary>
		/// Level intro objective texts; each objective kind is its own term, so a new kind needs
		/// both a term in the sources and a new property here.
		/// </summary>
		public static string LevelIntro_ObjectiveCompleteLevelInTimeLimit{ get{ return Get("LevelIntro_ObjectiveCompleteLevelInTimeLimit"); } }
		public static string LevelIntro_ObjectiveEndlessMode{ get{ return Get("LevelIntro_ObjectiveEndlessMode"); } }
		public static string LevelIntro_ObjectiveEndlessMode_BeatPreviousScore{ get{ return Get("LevelIntro_ObjectiveEndlessMode_BeatPreviousScore"); } }
		public static string LevelIntro_ObjectiveReachTop{ get{ return Get("LevelIntro_ObjectiveReachTop"); } }
		public static string LevelIntro_ObjectiveReachTopUnderInjuryLimit{ get{ return Get("LevelIntro_ObjectiveReachTopUnderInjuryLimit"); } }
		/// <summary>
		/// Level launcher labels; like the rest, they return whatever GetTermTranslation gives for
		/// a key it cannot find.
		/// </summary>
		public static string LevelLauncher_BonusChallenge{ get{ return Get("LevelLauncher_BonusChallenge"); } }
		public static string LevelLauncher_EndlessMountainLevelDescription{ get{ return Get("LevelLauncher_EndlessMountainLevelDescription"); } }
		public static string LevelLauncher_InjuryLimit{ get{ return Get("LevelLauncher_InjuryLimit"); } }
		public static string LevelLauncher_TimeLimit{ get{ return Get("LevelLauncher_TimeLimit"); } }
		public static string LevelMenu_EndlessModeLevelName{ get{ return Get("LevelMenu_EndlessModeLevelName"); } }
		/// <summary>
		/// Forty-three level name properties follow, in alphabetical order by key; a new level
		/// needs its term in the sources and a line here whose literal is spelled exactly like that
		/// term.
		/// </summary>
		public static string LevelName_BabyOctopus{ get{ return Get("LevelName_BabyOctopus"); } }
		public static string LevelName_BeginnerPass{ get{ return Get("LevelName_BeginnerPass"); } }
		public static string LevelName_BeyondAbsolution{ get{ return Get("LevelName_BeyondAbsolution"); } }
		public static string LevelName_BrokenElevator{ get{ return Get("LevelName_BrokenElevator"); } }
		public static string LevelName_BurningSummit{ get{ return Get("LevelName_BurningSummit"); } }
		public static string LevelName_CellShock{ get{ return Get("LevelName_CellShock"); } }
		public static string LevelName_CircleOfTemptation{ get{ return Get("LevelName_CircleOfTemptation"); } }
		public static string LevelName_ClenchedFist{ get{ return Get("LevelName_ClenchedFist"); } }
		public static string LevelName_CollapsingCrevice{ get{ return Get("LevelName_CollapsingCrevice"); } }
		public static string LevelName_CrackBetweenTheFalls{ get{ return Get("LevelName_CrackBetweenTheFalls"); } }
		public static string LevelName_DemolitionRock{ get{ return Get("LevelName_DemolitionRock"); } }
		public static string LevelName_DroppingSpots{ get{ return Get("LevelName_DroppingSpots"); } }
		public static string LevelName_EyeOfTheNeedle{ get{ return Get("LevelName_EyeOfTheNeedle"); } }
		public static string LevelName_FieryCrack{ get{ return Get("LevelName_FieryCrack"); } }
		public static string LevelName_FlakingSlug{ get{ return Get("LevelName_FlakingSlug"); } }
		public static string LevelName_ForbiddenTower{ get{ return Get("LevelName_ForbiddenTower"); } }
		public static string LevelName_FreezingFalls{ get{ return Get("LevelName_FreezingFalls"); } }
		public static string LevelName_FrozenFoundations{ get{ return Get("LevelName_FrozenFoundations"); } }
		public static string LevelName_GiantsCauseway{ get{ return Get("LevelName_GiantsCauseway"); } }
		public static string LevelName_GrabbingArms{ get{ return Get("LevelName_GrabbingArms"); } }
		public static string LevelName_HangingPrecipice{ get{ return Get("LevelName_HangingPrecipice"); } }
		public static string LevelName_HellsGate{ get{ return Get("LevelName_HellsGate"); } }
		public static string LevelName_HomersMouth{ get{ return Get("LevelName_HomersMouth"); } }
		public static string LevelName_KickingCanyon{ get{ return Get("LevelName_KickingCanyon"); } }
		public static string LevelName_LeapOfFaith{ get{ return Get("LevelName_LeapOfFaith"); } }
		public static string LevelName_MeltingOverhang{ get{ return Get("LevelName_MeltingOverhang"); } }
		public static string LevelName_OnTheEdge{ get{ return Get("LevelName_OnTheEdge"); } }
		public static string LevelName_PathToTheIdol{ get{ return Get("LevelName_PathToTheIdol"); } }
		public static string LevelName_PeacocksHead{ get{ return Get("LevelName_PeacocksHead"); } }
		public static string LevelName_RagingInferno{ get{ return Get("LevelName_RagingInferno"); } }
		public static string LevelName_RidingTheBoulder{ get{ return Get("LevelName_RidingTheBoulder"); } }
		public static string LevelName_RockyStaircase{ get{ return Get("LevelName_RockyStaircase"); } }
		public static string LevelName_SceptresHead{ get{ return Get("LevelName_SceptresHead"); } }
		public static string LevelName_SkiersPass{ get{ return Get("LevelName_SkiersPass"); } }
		public static string LevelName_SpiralPoint{ get{ return Get("LevelName_SpiralPoint"); } }
		public static string LevelName_StairwayToHell{ get{ return Get("LevelName_StairwayToHell"); } }
		public static string LevelName_TheMask{ get{ return Get("LevelName_TheMask"); } }
		public static string LevelName_TheStick{ get{ return Get("LevelName_TheStick"); } }
		public static string LevelName_TheThreeSpikes{ get{ return Get("LevelName_TheThreeSpikes"); } }
		public static string LevelName_TheZigZag{ get{ return Get("LevelName_TheZigZag"); } }
		public static string LevelName_TowerOfBoulders{ get{ return Get("LevelName_TowerOfBoulders"); } }
		public static string LevelName_VipersHead{ get{ return Get("LevelName_VipersHead"); } }
		public static string LevelName_WaterPark{ get{ return Get("LevelName_WaterPark"); } }
		/// <summary>
		/// Main menu unlock texts. The properties only supply text; with no arguments to go on, the
		/// choice between the locked, unavailable and unlock captions is made by the calling code.
		/// </summary>
		public static string MainMenu_ButtonInfo_EarnMoreCoinsToUnlock{ get{ return Get("MainMenu_ButtonInfo_EarnMoreCoinsToUnlock"); } }
		public static string MainMenu_ButtonInfo_UnlockNearbyPeakFirst{ get{ return Get("MainMenu_ButtonInfo_UnlockNearbyPeakFirst"); } }
		public static string MainMenu_Button_EarnCoinsFaster{ get{ return Get("MainMenu_Button_EarnCoinsFaster"); } }
		public static string MainMenu_Button_Locked{ get{ return Get("MainMenu_Button_Locked"); } }
		public static string MainMenu_Button_PeakUnavailable{ get{ return Get("MainMenu_Button_PeakUnavailable"); } }
		public static string MainMenu_Button_Unlock{ get{ return Get("MainMenu_Button_Unlock"); } }
		/// <summary>
		/// Currency shop captions; the percent text is returned as stored in the term, and no
		/// number is inserted here.
		/// </summary>
		public static string MainMenu_CurrencyShop_PercentFree{ get{ return Get("MainMenu_CurrencyShop_PercentFree"); } }
		public static string MainMenu_CurrencyShop_PurchasesStopAds{ get{ return Get("MainMenu_CurrencyShop_PurchasesStopAds"); } }
		public static string MainMenu_Dialogue_NeedMoreCoins{ get{ return Get("MainMenu_Dialogue_NeedMoreCoins"); } }
		/// <summary>
		/// Intro hints: one heading and three numbered messages. The digit is part of the key, so a
		/// fourth message would need its own term and property.
		/// </summary>
		public static string MainMenu_HintMessage_IntroHeading1{ get{ return Get("MainMenu_HintMessage_IntroHeading1"); } }
		public static string MainMenu_HintMessage_IntroMessage1{ get{ return Get("MainMenu_HintMessage_IntroMessage1"); } }
		public static string MainMenu_HintMessage_IntroMessage2{ get{ return Get("MainMenu_HintMessage_IntroMessage2"); } }
		public static string MainMenu_HintMessage_IntroMessage3{ get{ return Get("MainMenu_HintMessage_IntroMessage3"); } }
		/// <summary>
		/// Info popup texts. MainMenu_NotEnoughFunds and MainMenu_Dialogue_NeedMoreCoins are
		/// separate terms, so changing one wording leaves the other as it is.
		/// </summary>
		public static string MainMenu_InfoPopup_BonusChallengesDescription{ get{ return Get("MainMenu_InfoPopup_BonusChallengesDescription"); } }
		public static string MainMenu_InfoPopup_BonusChallengesUnlocked{ get{ return Get("MainMenu_InfoPopup_BonusChallengesUnlocked"); } }
		public static string MainMenu_InfoPopup_EndlessModeUnlocked{ get{ return Get("MainMenu_InfoPopup_EndlessModeUnlocked"); } }
		public static string MainMenu_InfoPopup_FirstPeakAvailableDescription{ get{ return Get("MainMenu_InfoPopup_FirstPeakAvailableDescription"); } }
		public static string MainMenu_InfoPopup_FirstPeakAvailableToUnlock{ get{ return Get("MainMenu_InfoPopup_FirstPeakAvailableToUnlock"); } }
		public static string MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak{ get{ return Get("MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak"); } }
		public static string MainMenu_NotEnoughFunds{ get{ return Get("MainMenu_NotEnoughFunds"); } }
		public static string MainMenu_ZoneInfo_CoinsLeftToGo{ get{ return Get("MainMenu_ZoneInfo_CoinsLeftToGo"); } }
		/// <summary>
		/// Peak names 1 to 10, with a _Desc description term for 1 to 9 only. PeakName_10 sits
		/// right after PeakName_1 and has no description property, so showing a description for
		/// peak 10 needs that term and property added first.
		/// </summary>
		public static string PeakName_1{ get{ return Get("PeakName_1"); } }
		public static string PeakName_10{ get{ return Get("PeakName_10"); } }
		public static string PeakName_1_Desc{ get{ return Get("PeakName_1_Desc"); } }
		public static string PeakName_2{ get{ return Get("PeakName_2"); } }
		public static string PeakName_2_Desc{ get{ return Get("PeakName_2_Desc"); } }
		public static string PeakName_3{ get{ return Get("PeakName_3"); } }
		public static string PeakName_3_Desc{ get{ return Get("PeakName_3_Desc"); } }
		public static string PeakName_4{ get{ return Get("PeakName_4"); } }
		public static string PeakName_4_Desc{ get{ return Get("PeakName_4_Desc"); } }
		public static string PeakName_5{ get{ return Get("PeakName_5"); } }
		public static string PeakName_5_Desc{ get{ return Get("PeakName_5_Desc"); } }
		public static string PeakName_6{ get{ return Get("PeakName_6"); } }
		public static string PeakName_6_Desc{ get{ return Get("PeakName_6_Desc"); } }
		public static string PeakName_7{ get{ return Get("PeakName_7"); } }
		public static string PeakName_7_Desc{ get{ return Get("PeakName_7_Desc"); } }
		public static string PeakName_8{ get{ return Get("PeakName_8"); } }
		public static string PeakName_8_Desc{ get{ return Get("PeakName_8_Desc"); } }
		public static string PeakName_9{ get{ return Get("PeakName_9"); } }
		public static string PeakName_9_Desc{ get{ return Get("PeakName_9_Desc"); } }
		/// <summary>
		/// Settings button captions. Settings_Button_Language is returned in the current language,
		/// so after a switch made through SetLanguage or SetLanguageDropdown it must be read again
		/// to show the new wording.
		/// </summary>
		public static string Settings_Button_AboutTheCompanyWhoMadeGame{ get{ return Get("Settings_Button_AboutTheCompanyWhoMadeGame"); } }
		public static string Settings_Button_CreditsListOfPeopleWorkedOnGame{ get{ return Get("Settings_Button_CreditsListOfPeopleWorkedOnGame"); } }
		public static string Settings_Button_Language{ get{ return Get("Settings_Button_Language"); } }
		public static string Settings_Button_RestorePurchases{ get{ return Get("Settings_Button_RestorePurchases"); } }
		public static string Settings_Button_SaveBattery{ get{ return Get("Settings_Button_SaveBattery"); } }
		/// <summary>
		/// Title screen prompt.
		/// </summary>
		public static string TitleScreen_TapToContinue{ get{ return Get("TitleScreen_TapToContinue"); } }
		/// <summary>
		/// Four advert failure messages, one per reason in the key. Nothing here takes a reason, so
		/// choosing which one to show is left to the calling code.
		/// </summary>
		public static string WarningMessage_AdFail_FailedToShowAdvert{ get{ return Get("WarningMessage_AdFail_FailedToShowAdvert"); } }
		public static string WarningMessage_AdFail_NoAdsAvailable{ get{ return Get("WarningMessage_AdFail_NoAdsAvailable"); } }
		public static string WarningMessage_AdFail_NoInternet{ get{ return Get("WarningMessage_AdFail_NoInternet"); } }
		public static string WarningMessage_AdFail_UnknownReason{ get{ return Get("WarningMessage_AdFail_UnknownReason"); } }
	}
}
