/*
 * Serializable data holders for a level challenge and for per-difficulty limits and rewards,
 * editable in the Unity inspector.
 */
using UnityEngine;
using System;

[Serializable]
public class Challenge
{
	public ChallengeType m_ChallengeType;
	public int m_MaxInjuries;
	public float m_MaxTime;
	public int m_Reward;
	public int m_Difficulty;

	public void SetDefaults()
	{
		m_ChallengeType = ChallengeType.None;
		m_MaxInjuries = -1;
		m_MaxTime = 0f;
		m_Reward = 0;
		m_Difficulty = 0;
	}

	/// <summary>
	/// Copies this challenge's fields into the argument, overwriting them; a null argument throws.
	/// </summary>
	public void CopyData(Challenge challengeToCopyTo)
	{
		challengeToCopyTo.m_ChallengeType = m_ChallengeType;
		challengeToCopyTo.m_MaxInjuries = m_MaxInjuries;
		challengeToCopyTo.m_MaxTime = m_MaxTime;
		challengeToCopyTo.m_Reward = m_Reward;
		challengeToCopyTo.m_Difficulty = m_Difficulty;
	}
}

[Serializable]
public class ChallengeDifficultyConfig
{
	public float m_TimeLimit;
	public int m_InjuryLimit;
	public int m_Reward;
}
