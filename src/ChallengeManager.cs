/*
 * Tracks the bonus challenge for the level being played and raises events when it is set up or
 * failed. When a level loads, it makes its own Challenge from the entry in game data that matches
 * the scene name and counts loads that carry a challenge. Each frame it checks the time limit, and
 * each injury collision it checks the injury count. A shared failed flag makes each attempt fail
 * only once and is cleared when the player starts the level again. Endless mode skips all of this.
 */
using UnityEngine;

public class ChallengeManager : MonoBehaviour
{
	public delegate void ChallengeAction();
	public delegate void ChallengeDistanceAction(float maxDistClimbed);
	public static event ChallengeAction OnChallengesInitialised;
	/// <summary>
	/// The payload is the grapple's furthest climb so far, read when the challenge fails.
	/// </summary>
	public static event ChallengeDistanceAction OnChallengeFailed;
	
	static ChallengeManager _instance = null;
	
	private PlayerController m_PlayerController;
	
	public Challenge m_CurrentChallenge { get; private set; } //this is a copy made of the challenge set previously
	
	public bool m_FailedChallenge { get; private set; }
	
	public static ChallengeManager instance
	{
		get
		{
			return _instance;
		}
	}
	
	void Awake()
	{
		// A duplicate destroys its own GameObject, though the rest of Awake still runs on it.
		if (_instance == null)
		{
			_instance = this;
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}

		m_FailedChallenge = false;
		
		m_PlayerController = FindObjectOfType<PlayerController>();
		Util.WarnIfObjectNull(() => m_PlayerController);
	}
	
	// Use this for initialization
	void Start ()
    {
		// In endless mode no handlers are added, so Initialise and the failure checks never run
		// from these events.
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			return;
		}
		
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
		LevelManager.OnPlayerInjuryCollision += HandleEventPlayerInjuryCollision;
		
		LevelManager.OnLevelLoaded += HandleEventGameLevelLoaded;

	}
	
	void OnDestroy()
	{
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			return;
		}
		
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
		LevelManager.OnPlayerInjuryCollision -= HandleEventPlayerInjuryCollision;
		
		LevelManager.OnLevelLoaded -= HandleEventGameLevelLoaded;
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			return;
		}
		
		// Stays null until the first level load calls Initialise.
		if (m_CurrentChallenge != null)
		{
			if (m_CurrentChallenge.m_ChallengeType == ChallengeType.Timed)
			{
				// The flag stops FailChallenge from firing every frame once the time limit has
				// passed.
				if (LevelManager.instance.GetTimeBeenPlayingLevel() >= m_CurrentChallenge.m_MaxTime && !m_FailedChallenge)
				{
					Debug.Log("Challenge failed - player exceeded max time limit of: " + m_CurrentChallenge.m_MaxTime);
					FailChallenge();
				}
			}
		}
	}
	
	void HandleEventGameLevelLoaded()
	{
		Initialise();
	}
	
	void Initialise()
	{
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			m_CurrentChallenge = new Challenge();
			m_CurrentChallenge.SetDefaults();
			return;
		}
		
		GameData data = P_GameManager.instance.m_GameData;
		
		//lets get the challenge for the current level, its name will match the scene name
		
		string currentLevelName = Util.GetCurrentSceneNameKey();

		LevelData levelData;
		
		// The dictionary key comes from the current scene's name, so each scene must have a
		// matching entry in game data.
		bool found = data.m_LevelDataDict.TryGetValue(currentLevelName, out levelData);
		
		if (found)
		{
			// A new instance keeps m_CurrentChallenge a separate object from the one stored in the
			// level data.
			m_CurrentChallenge = new Challenge();

			levelData.m_CurrentChallenge.CopyData(m_CurrentChallenge);

			if (levelData.m_CurrentChallenge.m_ChallengeType != ChallengeType.None && LevelManager.instance.m_GameMode == GameMode.Endless)
			{
				Debug.LogError("Trying to have a challenge on endless mode, something has gone wrong");
			}
		}
		else
		{
			// Falls back to a default challenge so the checks in Update and the collision handler
			// still have an object to read.
			Debug.LogWarning("Cannot setup challenge data as level " + currentLevelName + " doesn't exist in the level list. Not in editor so this is very bad!!");
			m_CurrentChallenge = new Challenge();
			m_CurrentChallenge.SetDefaults();
		}
		
		// When the scene's level wasn't found this is the default, no challenge, and nothing is
		// counted. Only loads that carry a challenge are counted.
		if (m_CurrentChallenge != null && m_CurrentChallenge.m_ChallengeType != ChallengeType.None)
		{
			data.m_NumTimesLoadedAnyChallengeLevel++;
		}

		SendEventChallengesInitialised();
	}
	
	/// <summary>
	/// Clearing the flag lets a restarted attempt fail again.
	/// </summary>
	void HandleEventPlayerStartingLevel()
	{
		m_FailedChallenge = false;
	}
	
	void HandleEventPlayerInjuryCollision(float collisionEnergy)
	{
		// This expects Initialise to have set m_CurrentChallenge before the first collision event
		// arrives.
		if (m_CurrentChallenge.m_ChallengeType == ChallengeType.Injury)
		{
			// Reaching the limit fails the challenge, not only going past it, and only once.
			if (LevelManager.instance.m_PlayerNumCollisionImpacts >= m_CurrentChallenge.m_MaxInjuries && !m_FailedChallenge)
			{
				Debug.Log("Challenge failed - player exceeded max injury limit of: " + m_CurrentChallenge.m_MaxInjuries);
				FailChallenge();
			}
		}
	}
	
	void FailChallenge()
	{
		// The flag is set before the event is raised, so handlers already see the challenge as
		// failed.
		m_FailedChallenge = true;
		SendEventChallengeFailed(m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar);
	}
	
	public void SendEventChallengesInitialised()
	{
		// The null check lets the events be raised when there are no subscribers.
		if (OnChallengesInitialised != null)
		{
			OnChallengesInitialised();
		}
	}
	
	public void SendEventChallengeFailed(float maxDistClimbed)
	{
		if (OnChallengeFailed != null)
		{
			OnChallengeFailed(maxDistClimbed);
		}
	}
}
