/// <summary>
/// Which colliders the mesh generator builds for a PolyMesh. Stored in configs, so new values go at
/// the end.
/// </summary>
public enum ColliderCreation
{
    Build2D,
    Build3DFaceAndSides,
    Build3DFaceOnly,
    Build3DSidesOnly,
    None
}
