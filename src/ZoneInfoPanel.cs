/*
 * An info panel bound to one map zone. InitialisePanel must run first, since it stores the zone,
 * wires the unlock button and installs the zone's click handler. A click shows the panel with
 * content chosen by the zone's saved status. The unlock button tries to spend credits, then
 * unlocks the zone and saves on success, or raises a can't-afford event otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneInfoPanel : UIFoldOut 
{
	/// <summary>
	/// Stays null until InitialisePanel runs; the getters and handlers below all dereference it.
	/// </summary>
	private MapZone m_MapZone = null;

	[SerializeField]
	private UIGroup m_GroupInaccessible;
	[SerializeField]
	private UIGroup m_UIGroupLocked;
	[SerializeField]
	private Text m_TextUnlockCentre;

	[SerializeField]
	private Text m_TextCreditsUnlockCostTopLeft;
	
	[SerializeField]
	private UIGroup m_UIGroupUnlockWithCreditsToGo;
	[SerializeField]
	private Text m_TextCreditsValueLeftToGo;
	
	[SerializeField]
	private Button m_ButtonUnlock;

	public delegate void ZoneInfoAction(ZoneInfoPanel zoneInfoPanel);
	public static event ZoneInfoAction OnTryingToUnlockZoneCantAfford;

	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_TextCreditsValueLeftToGo);
		Util.WarnIfObjectNull(() => m_UIGroupLocked);
		Util.WarnIfObjectNull(() => m_TextUnlockCentre);
		Util.WarnIfObjectNull(() => m_TextCreditsUnlockCostTopLeft);
		Util.WarnIfObjectNull(() => m_UIGroupUnlockWithCreditsToGo);
		Util.WarnIfObjectNull(() => m_ButtonUnlock);
	}

	public void InitialisePanel(MapZone mapZone)
	{
		m_MapZone = mapZone;
		name = "ZoneInfoPanel_" + mapZone.m_ZoneName;

		m_TextCreditsUnlockCostTopLeft.text = mapZone.m_UnlockCost.ToString();

		m_ButtonUnlock.onClick.AddListener( delegate {AttemptUnlockZone();} );

		// Assigned rather than added with +=, so this panel takes the place of any previous
		// handler for the zone.
		mapZone.Handler_OnZoneClicked = DelegateZoneClicked;
	}

	public Button GetZoneUnlockButton()
	{
		return m_ButtonUnlock;
	}

	public int GetZoneUnlockCost()
	{
		return m_MapZone.m_UnlockCost;
	}

	public string GetZoneName()
	{
		return m_MapZone.m_ZoneName;
	}

	public void DelegateZoneClicked()
	{
		SetActiveState (true);

		// Status is read from game data by the zone's index on each click, so it reflects unlocks
		// made since the last click.
		switch(P_GameManager.instance.m_GameData.m_Zones[m_MapZone.m_ZoneIndex].m_Status)
		{
		case ZoneStatus.Inaccessible:
		{
			m_GroupInaccessible.SetActiveState(true);
			m_UIGroupLocked.SetActiveState(false);
		}break;
			
		case ZoneStatus.Locked:
		{
			m_GroupInaccessible.SetActiveState(false);
			m_UIGroupLocked.SetActiveState(true);

			// With enough credits the plain unlock prompt shows; otherwise the shortfall shows,
			// e.g. cost 300 with 120 credits shows 180.
			if (m_MapZone.m_UnlockCost <= P_GameManager.instance.m_GameData.m_NumCredits)
			{
				m_TextUnlockCentre.enabled = true;
				m_UIGroupUnlockWithCreditsToGo.SetActiveState(false);
			}
			else 
			{
				m_TextUnlockCentre.enabled = false;
				m_UIGroupUnlockWithCreditsToGo.SetActiveState(true);
				m_TextCreditsValueLeftToGo.text = (m_MapZone.m_UnlockCost - P_GameManager.instance.m_GameData.m_NumCredits).ToString();
			}
			
		}break;
			
		case ZoneStatus.Playable:
		{

		}break;
			
		case ZoneStatus.Completed:
		{

		}break;
		}
	}

	public void AttemptUnlockZone()
	{
		// The button is disabled during the purchase attempt and re-enabled afterwards on both
		// outcomes.
		m_ButtonUnlock.enabled = false;

		if (P_EconomyManager.instance.AttemptPurchaseWithCredits(m_MapZone.m_UnlockCost))
		{
			// On success the zone unlocks, both status overlays and the panel hide, and all data
			// is saved so the purchase persists.
			m_MapZone.Unlock();
			m_UIGroupLocked.SetActiveState(false);
			m_GroupInaccessible.SetActiveState(false);

			SetActiveState(false);

			P_GameManager.instance.SaveAllDataToFile();
		}
		else
		{
			SendEventTryingToUnlockZoneCantAfford(this);
		}

		m_ButtonUnlock.enabled = true;
	}

	public void SendEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
	{
		if (OnTryingToUnlockZoneCantAfford != null)
		{
			OnTryingToUnlockZoneCantAfford(zoneInfoPanel);
		}
	}
}
