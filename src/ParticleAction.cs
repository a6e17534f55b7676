using UnityEngine;

//! Used to control the a particle effect, should ideally be turned off until it is needed. Essentially a neater way of calling play and clear straight in the editor which can look messy
[RequireComponent(typeof(ParticleSystem))]
public class ParticleAction : MonoBehaviour, ITriggerable
{
	private ParticleSystem m_ParticleSystem = null;

	private void Awake()
	{
		m_ParticleSystem = GetComponent<ParticleSystem>();
	}

	private void Start()
	{
		// Playback begins when the level's start sequence ends, not on load.
		LevelManager.OnStartSequenceFinished += HandleEventStartSequenceFinished;
	}

	private void OnDestroy()
	{
		LevelManager.OnStartSequenceFinished -= HandleEventStartSequenceFinished;
	}

	private void HandleEventStartSequenceFinished()
	{
		m_ParticleSystem.Play();
	}

	/// <summary>
	/// Clear removes particles already alive, so the effect vanishes at once instead of dying out.
	/// </summary>
	public void PerformTriggeredAction()
	{
		m_ParticleSystem.Stop();
		m_ParticleSystem.Clear();
	}
}
