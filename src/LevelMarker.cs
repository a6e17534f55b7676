using UnityEngine;

/// <summary>
/// Awake fetches the LineRenderer from this object, so the component is required on it.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LevelMarker : MonoBehaviour
{
    /// <summary>
    /// The UI side assigns these handlers; each call site invokes them directly, so an unassigned
    /// handler throws.
    /// </summary>
    public delegate void Del_SetUIActiveState(LevelData levelData);
    public Del_SetUIActiveState Handler_SetUIActiveState;

    public delegate void Del_PlayUnlockAnim(LevelData levelData);
    public Del_PlayUnlockAnim Handler_PlayUiUnlockAnim;

    public delegate float Del_PlayCompletedAnim(LevelData levelData);
    public Del_PlayCompletedAnim Handler_PlayUiCompletedLevelAnim;

    public delegate void Del_PlayDrawAttentionAnim();
    public Del_PlayDrawAttentionAnim Handler_PlayUiDrawAttentionAnimation;

	[HideInInspector]
	public string m_LevelName { get; private set; }

	[HideInInspector]
	public bool m_LastInZone { get; private set; } // true if this is the last level marker in the zone

	[HideInInspector]
	public bool m_LastInGame { get; private set; } // true if this is the last level marker in the game

	private LineRenderer m_LineToNextMarker;
	private LevelMarker m_ConnectedLevelMarker;

    [SerializeField]
    private Color m_ColourAvailable;
    [SerializeField]
    private Color m_ColourLocked;
    [SerializeField]
	private Renderer m_LevelMakerMesh;
    
	void Awake()
	{
		Util.WarnIfObjectNull(() => m_LevelMakerMesh);

		if (m_LineToNextMarker == null)
		{
			m_LineToNextMarker = GetComponent<LineRenderer>();
		}

		// The connection line stays hidden until FormConnection or a visible status turns it on.
		m_LineToNextMarker.enabled = false;
	}

	public void InitialiseMarker(string levelName)
	{
		m_LevelName = levelName;
	}

	public void FormConnection (LevelMarker nextLevelMarker, bool nextLevelAvailable)
	{
		// A marker whose Awake has not run yet fetches its renderer here.
		if (m_LineToNextMarker == null)
		{
			m_LineToNextMarker = GetComponent<LineRenderer>();
		}

		m_LineToNextMarker.enabled = true;

		m_LineToNextMarker.positionCount = 2;
		m_LineToNextMarker.SetPosition(0, Vector3.zero);
		// Position 0 is this marker's own origin; position 1 is the next marker converted into
		// this marker's local space.
		m_LineToNextMarker.SetPosition(1, transform.InverseTransformPoint(nextLevelMarker.transform.position));

        if (nextLevelAvailable)
        {
            m_LineToNextMarker.startColor = m_ColourAvailable;
            m_LineToNextMarker.endColor = m_ColourAvailable;
        }
        else
        {
            m_LineToNextMarker.startColor = m_ColourLocked;
            m_LineToNextMarker.endColor = m_ColourLocked;
        }

		// Forming a connection clears both end flags; SetAsLastInZone or SetAsLastInGame must be
		// called after it to set them.
		m_LastInZone = false;
		m_LastInGame = false;
	}

	public void SetAsLastInZone()
	{
		m_LastInZone = true;
	}

	public void SetAsLastInGame()
	{
		m_LastInGame = true;
	}

	public void SetInitialVisibleState(LevelData levelData)
	{
		// Hidden hides mesh and line; every other status shows both. A status outside these cases
		// leaves visibility unchanged.
		switch (levelData.m_Status)
		{
		case LevelStatus.Hidden:
			m_LevelMakerMesh.enabled = false;
			m_LineToNextMarker.enabled = false;
			break;
		case LevelStatus.Locked:
		case LevelStatus.Playable:
		case LevelStatus.Completed:
			m_LevelMakerMesh.enabled = true;
			m_LineToNextMarker.enabled = true;
			break;
		}

		// invoke the delegate so the UI can update depending on the level data's status
		Handler_SetUIActiveState(levelData);
	}

	public void UpdateStateWithAnim (LevelData levelData)
	{
		// The unlock animation is started before visibility is set, so hidden UI is enabled in the
		// same call.
		Handler_PlayUiUnlockAnim(levelData);

        // continue with the visual update after so we can enable any hidden UI to allow the anims to be seen
		SetInitialVisibleState (levelData);
	}

	public float PlayLevelCompletedAnim (LevelData levelData)
	{
		// The handler's return value is passed straight back so the caller can wait for the
		// animation to finish.
		return Handler_PlayUiCompletedLevelAnim(levelData);
	}

	public void PlayDrawAttentionAnim()
	{
		Handler_PlayUiDrawAttentionAnimation();
	}
}
