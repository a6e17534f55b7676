using UnityEngine;
using System.Collections;

/// <summary>
/// Level flag: raises the flag, plays fireworks, may request an interstitial ad, then shows the end
/// screen after delays.
/// </summary>
public class LevelEnd : SceneObject, ITriggerable
{
	private FMOD.Studio.EventInstance m_SoundEventFireworks;

	[SerializeField]
	private GameObject m_AutoSuckToLocation;
	public Vector3 m_AutoSuckLocationPos {get; private set;}

	[SerializeField]
	private ParticleSystem m_WinParticles;

	[SerializeField]
	private Animator m_AnimRaiseFlag;

	private bool m_ConnectedGrappleToFlag;

	[SerializeField]
	private float m_DelayBeforeStartingFireworksSounds = 0.5f;

	[SerializeField]
	private float m_DelayBeforeLoadingEndScreen = 2.0f;

	[SerializeField]
	private float m_FireworksDuration = 6.0f;

	public delegate void LevelEndLocationAction (Vector3 target);
	public static event LevelEndLocationAction OnConnectedToEndMarker;

	public delegate void LevelEndAction ();
	public static event LevelEndAction OnReachedEndOfLevelScreen, OnReachingEndMarker, OnInterAdRequested;

	private void Awake()
	{
		Util.WarnIfObjectNull(() => m_WinParticles);

		Util.WarnIfObjectNull(() => m_AutoSuckToLocation);

		Util.WarnIfObjectNull(() => m_AnimRaiseFlag );
		m_AutoSuckLocationPos = m_AutoSuckToLocation.transform.position;
	}

	#region ITriggerable implementation

	public void PerformTriggeredAction ()
	{
		// A failed challenge pollutes the level
		if( ChallengeManager.instance.m_FailedChallenge )
		{
			return;
		}
		
		// Only really to be used if the flare goes off before the sucking process has worked
		// to give good feedback that the flare was triggered
		SoundManager.Instance.PlayOneShotSound("event:/FX/Level/LevelFinished", transform);
		
		// The connect event is sent only once, whether it came from a tap or the trigger.
		if( !m_ConnectedGrappleToFlag )
		{
			SendEventConnectedToEndMarker(m_AutoSuckLocationPos);
		}
		m_ConnectedGrappleToFlag = true;
		
		m_WinParticles.Play();
		
		m_AnimRaiseFlag.Play("FlagRising");
		
		// The next ad is prepared right after the request event, so listeners show the current one
		// first.
		if( P_AdManager.instance.NeedToShowInterstitialAd() )
		{
			SendEventInterAdRequested();
			
			// Prepare after showing it
			P_AdManager.instance.PrepareInterstitialAd();
		}

		SendEventReachedEndMarker ();
		StartCoroutine("CR_ShowEndScreenAfterDelay");
		
		Debug.Log("Starting end sequence...");
	}

	#endregion

	// The climber reaching the flag triggers it; nothing else in the level calls the flag's Triggerable.
	private void OnTriggerEnter2D (Collider2D other)
	{
		if( other.name == MechanicsController.PhysicalObjectPrimaryColliderName && other.transform.parent != null && other.transform.parent.CompareTag("Player") )
		{
			GetComponent<Triggerable>().AttemptToTrigger();
		}
	}

	private void OnMouseDown ()
	{
		if( !m_ConnectedGrappleToFlag )
		{
			SendEventConnectedToEndMarker( m_AutoSuckLocationPos );
		}
	}

	private IEnumerator CR_ShowEndScreenAfterDelay()
	{
		yield return new WaitForSeconds( m_DelayBeforeStartingFireworksSounds );
		m_SoundEventFireworks = SoundManager.Instance.PlayEvent("event:/FX/Level/Fireworks", transform);
		SoundManagerParameter paramIntensity = new SoundManagerParameter("volume", 1f);
		SoundManager.Instance.UpdateEventParameter(m_SoundEventFireworks, paramIntensity);
		
		yield return new WaitForSeconds(m_DelayBeforeLoadingEndScreen);

		// Waits out a pause so the end screen does not appear over the pause menu.
		while(LevelManager.instance.IsGamePaused())
		{
			yield return new WaitForEndOfFrame();
		}

		// This has to lower the volume already or the screenshot they take is too loud
		// check the UIEndLevelScreen for the more clean solution
		SoundManagerParameter paramIntensityLowered = new SoundManagerParameter("volume", 0f);
		SoundManager.Instance.UpdateEventParameter(m_SoundEventFireworks, paramIntensityLowered);

		SendEventReachedEndOfLevelScreen();

		yield return new WaitForSeconds(m_FireworksDuration);
		SoundManager.Instance.StopEvent(m_SoundEventFireworks, true);
		m_WinParticles.Stop();
	}

	protected override void Reset()
	{
		// Stops immediately rather than fading, since a reset must silence fireworks still
		// playing.
		SoundManager.Instance.StopEvent(m_SoundEventFireworks, false);// It can cut short or resume forever, because it's being killed no matter what...
		m_WinParticles.Stop();
		m_WinParticles.Clear();
		m_ConnectedGrappleToFlag = false;
		StopCoroutine("CR_ShowEndScreenAfterDelay");
	}

	public void SendEventConnectedToEndMarker(Vector3 target)
	{
		if(OnConnectedToEndMarker != null)
		{
			OnConnectedToEndMarker(target);
		}
	}

	public void SendEventReachedEndOfLevelScreen()
	{
		if(OnReachedEndOfLevelScreen != null)
		{
			OnReachedEndOfLevelScreen();
		}
	}
	
	public void SendEventReachedEndMarker()
	{
		if(OnReachingEndMarker != null)
		{
			OnReachingEndMarker();
		}
	}

	public void SendEventInterAdRequested()
	{
		if(OnInterAdRequested != null)
		{
			OnInterAdRequested();
		}
	}
}
