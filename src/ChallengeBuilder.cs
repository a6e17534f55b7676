/*
 * Assigns bonus challenges to completed levels whenever LevelMenu raises its ready-to-setup event.
 * A curve turns the count of completed levels into how many challenges to create, and that count
 * also sets the highest difficulty allowed. Generation first clears every level's challenge type,
 * then shuffles level indices and walks the game data's level dictionary, giving the chosen levels
 * a timed or injury challenge built from the config for a random difficulty. When the curve first
 * yields a non-zero count, a one-time event is raised and a flag is set in game data.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeBuilder : MonoBehaviour
{
	public delegate void ChallengeBuilderAction();
	/// <summary>
	/// Raised only from GenerateLevelChallenges, when m_BonusChallengeModeUnlocked in game data
	/// goes from false to true.
	/// </summary>
	public static event ChallengeBuilderAction OnGeneratingChallengesForFirstTime;
	
	static ChallengeBuilder _instance = null;

	[SerializeField]
	private AnimationCurve m_NumCompletedLevelsToMakeIntoChallenges;
	
	/// <summary>
	/// Indexed by difficulty in SetupChallenge, so it needs an entry for every difficulty up to the
	/// highest one chosen in GenerateLevelChallenges.
	/// </summary>
	public ChallengeDifficultyConfig[] m_ChallengeConfigs;

	[SerializeField] 
	private float m_ChanceOfTimeChallenge = 0.5f;
	
	[SerializeField]
	private int m_LevelToUnlockChallengeLevelNormal = 15;
	
	[SerializeField]
	private int m_LevelToUnlockChallengeLevelHard = 25;
	
	public static ChallengeBuilder instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// A duplicate destroys its own GameObject, but the rest of Awake still runs on it before
		// it is gone.
		if (_instance == null)
		{
			_instance = this;
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}

		Util.WarnIfObjectNull(() => m_ChallengeConfigs);

		if (m_ChallengeConfigs.Length < 1)
		{
			Debug.LogError("Not enough challenge configs setup");
		}

		if (m_ChallengeConfigs.Length > 3)
		{
			Debug.LogError("Too many challenge configs setup, only using first 2 for easy/medium/hard");
		}
	}

	// Use this for initialization
	void Start ()
    {
		// Generation happens only through this event, and the handler is removed again in
		// OnDestroy.
		LevelMenu.OnReadyToSetupBonusChallenges += HandleEventReadyToSetupBonusChallenges;
	}

	void OnDestroy()
	{
		LevelMenu.OnReadyToSetupBonusChallenges -= HandleEventReadyToSetupBonusChallenges;
	}
	
	/// <summary>
	/// Timed challenges turn off the injury limit with -1 and injury challenges set the time to 0;
	/// each reads its limit and reward from the config at index difficulty.
	/// </summary>
	void SetupChallenge(Challenge challenge, ChallengeType challengeType, int difficulty)
	{
		switch (challengeType)
		{
			case ChallengeType.None:
				challenge.SetDefaults();
				break;
			
			case ChallengeType.Timed:
				challenge.m_ChallengeType = ChallengeType.Timed;
				challenge.m_MaxInjuries = -1;
				challenge.m_MaxTime = m_ChallengeConfigs[difficulty].m_TimeLimit;
				challenge.m_Reward = m_ChallengeConfigs[difficulty].m_Reward;
				break;
			
			case ChallengeType.Injury:
				challenge.m_ChallengeType = ChallengeType.Injury;
				challenge.m_MaxInjuries = m_ChallengeConfigs[difficulty].m_InjuryLimit;
				challenge.m_MaxTime = 0;
				challenge.m_Reward = m_ChallengeConfigs[difficulty].m_Reward;
				break;
			
			default:
				Debug.LogError("Invalid challenge type");
				challenge.SetDefaults();
				break;
		}

		// Stored for every type, including None and the default case.
		challenge.m_Difficulty = difficulty;
	}
	
	/// <summary>
	/// For example, a curve value of 2.6 gives 3, and -1.2 rounds to -1 and is raised to 0.
	/// </summary>
	int CalculateNumChallengesToGenerate(int numUnlockedLevels)
	{
		float numChallenges = m_NumCompletedLevelsToMakeIntoChallenges.Evaluate(numUnlockedLevels);
		int retVal = Mathf.RoundToInt(numChallenges);

		if (retVal <= 0)
		{
			retVal = 0;
		}

		return retVal;
	}
	
	void GenerateLevelChallenges()
	{
		GameData gameData = P_GameManager.instance.m_GameData;
		
		int numUnlockedLevels = 0;

		foreach (KeyValuePair<string, LevelData> entry in gameData.m_LevelDataDict)
		{
			LevelData data = entry.Value;
			
			// Only the type is reset, so levels that aren't picked again lose their challenge
			// while keeping their other challenge fields.
			data.m_CurrentChallenge.m_ChallengeType = ChallengeType.None;

			if (data.m_Status == LevelStatus.Completed)
			{
				numUnlockedLevels++;
			}
		}

		int numChallengesToGenerate = CalculateNumChallengesToGenerate(numUnlockedLevels);
		// Evaluating at one fewer completed level tells whether the most recent completion is what
		// first made the count non-zero.
		int previousNumChallengesToGenerate = CalculateNumChallengesToGenerate(numUnlockedLevels - 1); //previous means we have just completed this level

		// The flag stops the unlock event from firing again on later generations, and it fires
		// before any challenge is assigned.
		if (previousNumChallengesToGenerate == 0 && numChallengesToGenerate > 0 && !gameData.m_BonusChallengeModeUnlocked)
		{
			gameData.m_BonusChallengeModeUnlocked = true;
			SendEventGeneratingChallengesForFirstTime();
		}

		if (numChallengesToGenerate <= 0)
		{
			Debug.Log("Not generating any challenge levels, not enough levels unlocked");
		}
		else
		{
			//generate A list increasing from 0 to numUnlockedLevels -1 and pick random ones from it
			
			List<int> unlockedLevelList = new List<int>();

			// Indices are positions in the dictionary's enumeration order, so 0 to
			// numUnlockedLevels - 1 select the first that many entries.
			for (int i = 0; i < numUnlockedLevels; i++)
			{
				unlockedLevelList.Add(i);
			}

			Util.Shuffle<int>(unlockedLevelList);

			if (unlockedLevelList.Count != numUnlockedLevels)
			{
				Debug.LogError("Number entries in unlocked level list: " + unlockedLevelList.Count + " is not the same as actual number of unlocked levels: " + numUnlockedLevels);
			}

			if (numChallengesToGenerate > numUnlockedLevels)
			{
				Debug.LogError("Number of levels to generate challenges for: " + numChallengesToGenerate + " is greater than numUnlockedLevels: " + numUnlockedLevels);
			}

			// One more index than needed is kept because the last played level is skipped below;
			// with 10 completed and 3 wanted, 6 are removed and 4 remain.
			int numToDelete = numUnlockedLevels - (numChallengesToGenerate + 1);
			
			if (numToDelete > 0)
			{
				unlockedLevelList.RemoveRange(numChallengesToGenerate + 1, numToDelete);
			}

			//get the difficulty
			
			int maxDifficulty = 0;

			// With the defaults 15 and 25, 20 completed levels give a maximum difficulty of 1.
			if (numUnlockedLevels >= m_LevelToUnlockChallengeLevelHard)
			{
				maxDifficulty = 2;
			}
			else
			if (numUnlockedLevels >= m_LevelToUnlockChallengeLevelNormal)
			{
				maxDifficulty = 1;
			}

			//now create the challenges
			int levelIndex = 0; 

			int numGenerated = 0;
			
			// levelIndex counts every entry, picked or not, so it stays in step with the shuffled
			// indices.
			foreach (KeyValuePair<string, LevelData> entry in gameData.m_LevelDataDict)
			{
				LevelData data = entry.Value;
				
				if (numGenerated >= numChallengesToGenerate)
				{
					break;
				}
				
				// The level just played never gets a new challenge, even when its index was
				// picked.
				if (data.m_LevelName != gameData.m_LastPlayedLevelName && unlockedLevelList.Contains(levelIndex))
				{
					float chance = Util.Random(0.0f, 1.0f);

					ChallengeType type;
					
					if (chance <= m_ChanceOfTimeChallenge)
					{
						type = ChallengeType.Timed;
					}
					else
					{
						type = ChallengeType.Injury;
					}

					//pick a difficulty
					int difficulty = Util.Random(0, maxDifficulty + 1);
					
					SetupChallenge(data.m_CurrentChallenge, type, difficulty);
					
					Debug.Log("Assigning challenge to level id: " + levelIndex + ", type: " + type + ", difficulty: " + difficulty + ", assigned this num so far: " + numGenerated);
					
					numGenerated++;
				}

				levelIndex++;
			}
		}
	}

	private void HandleEventReadyToSetupBonusChallenges ()
	{
		GenerateLevelChallenges();
	}

	public void SendEventGeneratingChallengesForFirstTime()
	{
		if (OnGeneratingChallengesForFirstTime != null)
		{
			OnGeneratingChallengesForFirstTime();
		}
	}
}
