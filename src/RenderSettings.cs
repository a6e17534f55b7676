using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// Per-scene render settings: holds the post processing profile the camera rig uses in this scene.
/// This class takes the place of Unity's RenderSettings for the game's code, so it also carries
/// the scene fog switch.
/// </summary>
public class RenderSettings : MonoBehaviour
{
    /// <summary>
    /// Shared profile asset. CameraManager copies it before changing it.
    /// </summary>
    public PostProcessingProfile m_PostProcessingProfileRef;

    /// <summary>
    /// Whether scene fog is drawn. Kept for the whole run, like the engine's own setting.
    /// </summary>
    public static bool fog { get; set; }
}
