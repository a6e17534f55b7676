using UnityEngine;

/// <summary>
/// Makes a piece of scenery follow the main camera while switched on, keeping the x/y offset it had
/// from the camera when following started. When stopped it stays where it is, and a level reset
/// puts it back at its start position.
/// </summary>
public class CameraFollower : SceneObject
{
    private Vector3 m_InitialPosition;
    private Vector2 m_OffsetFromCamera;
    private Transform m_CameraTransform;

    public bool m_Following { get; private set; }

    private void Awake()
    {
        m_InitialPosition = transform.position;
    }

    public void StartFollowing()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogWarning("CameraFollower: " + name + " cannot follow the camera as there is no main camera");
            return;
        }

        // A repeat call while following keeps the original offset.
        if (m_Following)
        {
            return;
        }

        m_CameraTransform = mainCamera.transform;
        m_OffsetFromCamera = transform.position - m_CameraTransform.position;
        m_Following = true;
    }

    public void StopFollowing()
    {
        m_Following = false;
    }

    private void LateUpdate()
    {
        // Runs after the camera has moved this frame, so the scenery never lags a frame behind.
        if (m_Following && m_CameraTransform != null)
        {
            transform.position = new Vector3(m_CameraTransform.position.x + m_OffsetFromCamera.x,
                                             m_CameraTransform.position.y + m_OffsetFromCamera.y,
                                             transform.position.z);
        }
    }

    protected override void ResetOnceOnFirstTimeSubSceneLoad()
    {
        // The sub-scene has been moved into place since Awake, so the start position is taken again.
        m_InitialPosition = transform.position;
        base.ResetOnceOnFirstTimeSubSceneLoad();
    }

    protected override void Reset()
    {
        m_Following = false;
        transform.position = m_InitialPosition;
    }
}
