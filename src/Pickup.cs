using UnityEngine;

/// <summary>
/// A star the player collects by touching it. Collected stars are hidden. At the start of each
/// attempt a star goes back to how the save file has it; a revive keeps what this attempt collected.
/// </summary>
public class Pickup : SceneObject
{
    public PickupState m_PickupState { get; private set; }

    [SerializeField] private ParticleSystem m_ParticlesCollected;

    public delegate void PickupAction(Pickup pickup);
    public static event PickupAction PickupCollected;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (m_PickupState == PickupState.Collected)
        {
            return;
        }

        // Only the player's main collider collects, and the player sits on its parent.
        if (other.name == MechanicsController.PhysicalObjectPrimaryColliderName && other.transform.parent != null)
        {
            PlayerController player = other.transform.parent.GetComponent<PlayerController>();
            if (player != null && player.m_Alive)
            {
                Collect();
            }
        }
    }

    private void Collect()
    {
        SetPickupState(PickupState.Collected);
        Debug.Log("Pickup collected: " + name);

        if (m_ParticlesCollected != null)
        {
            m_ParticlesCollected.Play();
        }

        SendEventPickupCollected(this);
    }

    private void SetPickupState(PickupState newState)
    {
        m_PickupState = newState;

        // Collected stars are hidden and can no longer be touched.
        bool available = (newState != PickupState.Collected);
        Util.SetVisible(gameObject, available);
        Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D pickupCollider in colliders)
        {
            pickupCollider.enabled = available;
        }
    }

    protected override void Reset()
    {
        // A revive carries on the same attempt, so what was collected stays collected.
        if (LevelManager.instance != null && LevelManager.instance.m_RecoveryUsedLastTimePlayerReset)
        {
            return;
        }

        if (m_ParticlesCollected != null)
        {
            m_ParticlesCollected.Stop();
            m_ParticlesCollected.Clear();
        }

        bool collectedInEarlierRun = (PickupManager.instance != null && PickupManager.instance.WasCollectedInEarlierRun(this));
        SetPickupState(collectedInEarlierRun ? PickupState.Collected : PickupState.NotCollected);
    }

    public void SendEventPickupCollected(Pickup pickup)
    {
        if (PickupCollected != null)
        {
            PickupCollected(pickup);
        }
    }
}
