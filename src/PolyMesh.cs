using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An editable 2D outline (key points) that builds its
/// own flat mesh, hands it to MeshGenerationManager to generate the detailed mesh from, and builds
/// the colliders for it. Runs in edit mode like the manager, which it is driven through.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PolyMesh : MonoBehaviour
{
    /// <summary>
    /// Name of the child object holding the colliders built by ForceRebuildCollision.
    /// </summary>
    private const string m_CollisionObjectName = "PolyMeshCollision";

    // Outline, in local space and in order round the shape. Edge i runs from key point i to the next.
    public List<Vector3> m_KeyPoints = new List<Vector3>();

    public string m_MeshConfigName;

    // Collider settings, written by MeshGenerationManager from the mesh config.
    public bool m_BuildCollider2D = true;
    public bool m_BuildCollider3D = false;
    public bool m_Collider3DBuildFront = true;
    public bool m_Collider3DBuildEdges = true;
    public float m_Collider3DDepth = 1.0f;
    public int m_ColliderLayer = 0;

    [SerializeField] private int m_Seed = 0;

    // Processing state, used by MeshGenerationManager while it generates the mesh.
    [HideInInspector] public bool m_DebugLogging = false;
    [NonSerialized] public bool m_ProcessingMesh = false;
    [NonSerialized] public bool m_RunningSubCoroutine = false;
    [NonSerialized] public float m_TimeStartedProcessingMesh = 0.0f;
    [NonSerialized] public IEnumerator m_CoroutineMainMeshProcessing;
    [NonSerialized] public IEnumerator m_CoroutineSubProcessing;

    #region Outline

    /// <summary>
    /// The closed outline in order (a copy of the key points). The last point does not repeat the first.
    /// </summary>
    public List<Vector3> GetOutlinePoints()
    {
        return new List<Vector3>(m_KeyPoints);
    }

    /// <summary>
    /// Rebuilds this object's own mesh from the outline: the outline points in order, flat, with
    /// the outline triangulated as the front face. Returns null when there is no shape to build.
    /// </summary>
    public Mesh BuildMesh()
    {
        List<Vector3> outline = GetOutlinePoints();
        if (outline.Count < 3)
        {
            Debug.LogWarning("PolyMesh: " + name + " needs at least 3 outline points to build a mesh, it has " + outline.Count);
            return null;
        }

        for (int i = 0; i < outline.Count; i++)
        {
            outline[i] = new Vector3(outline[i].x, outline[i].y, 0.0f);
        }

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        Mesh mesh = meshFilter.sharedMesh;
        // A copied object would share its original's mesh, so each polymesh makes one of its own.
        string meshName = "PolyMesh_" + GetInstanceID();
        if (mesh == null || mesh.name != meshName)
        {
            mesh = new Mesh();
            mesh.name = meshName;
            meshFilter.sharedMesh = mesh;
        }

        mesh.Clear();
        mesh.vertices = outline.ToArray();
        mesh.triangles = Triangulate.Points(outline);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    #endregion

    #region Generation

    /// <summary>
    /// A stable seed for this object's noise, picked once and then kept with the object.
    /// </summary>
    public int GetSeed()
    {
        if (m_Seed == 0)
        {
            m_Seed = Util.GetNextSeed();
        }
        return m_Seed;
    }

    /// <summary>
    /// Refreshes the outline mesh, then has MeshGenerationManager generate the detailed mesh from it
    /// with this object's mesh config. Colliders are left as they are.
    /// </summary>
    public void RebuildGeneratedMesh(bool fullMeshRegen, bool printDebugInfo)
    {
        m_DebugLogging = printDebugInfo;

        if (BuildMesh() == null)
        {
            return;
        }

        // No name picks the manager's first config.
        string configName = string.IsNullOrEmpty(m_MeshConfigName) ? null : m_MeshConfigName;
        MeshGenerationManager.MeshGeneratorConfig meshConfig = MeshGenerationManager.instance.GetMeshConfigFromName(configName);
        if (meshConfig == null)
        {
            Debug.LogError("PolyMesh: " + name + " cannot generate its mesh, no mesh config named: " + m_MeshConfigName);
            return;
        }

        MeshGenerationManager.instance.GenerateMesh(GetComponent<MeshFilter>(), meshConfig, GetSeed(), fullMeshRegen, printDebugInfo);
    }

    /// <summary>
    /// Replaces the colliders with new ones from the outline: a 2D polygon collider, and/or a 3D
    /// mesh collider of the front face and/or the sides pushed back by m_Collider3DDepth. They sit
    /// on a child object on layer m_ColliderLayer.
    /// </summary>
    public void ForceRebuildCollision()
    {
        Transform oldCollisionObject = transform.Find(m_CollisionObjectName);
        if (oldCollisionObject != null)
        {
            DestroyImmediate(oldCollisionObject.gameObject);
        }

        if (!m_BuildCollider2D && !m_BuildCollider3D)
        {
            Debug.Log("PolyMesh: " + name + " has no colliders to build");
            return;
        }

        List<Vector3> outline = GetOutlinePoints();
        if (outline.Count < 3)
        {
            Debug.LogWarning("PolyMesh: " + name + " needs at least 3 outline points to build colliders, it has " + outline.Count);
            return;
        }

        GameObject collisionObject = new GameObject(m_CollisionObjectName);
        collisionObject.transform.SetParent(transform, false);
        collisionObject.layer = m_ColliderLayer;
        collisionObject.isStatic = gameObject.isStatic;

        if (m_BuildCollider2D)
        {
            Vector2[] points = new Vector2[outline.Count];
            for (int i = 0; i < outline.Count; i++)
            {
                points[i] = new Vector2(outline[i].x, outline[i].y);
            }
            PolygonCollider2D polygonCollider = collisionObject.AddComponent<PolygonCollider2D>();
            polygonCollider.points = points;
        }

        if (m_BuildCollider3D)
        {
            MeshCollider meshCollider = collisionObject.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = BuildCollisionMesh3D(outline);
        }

        Debug.Log("PolyMesh: " + name + " rebuilt collision (2D: " + m_BuildCollider2D + ", 3D: " + m_BuildCollider3D + ") on layer " + m_ColliderLayer);
    }

    private Mesh BuildCollisionMesh3D(List<Vector3> outline)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        int numPoints = outline.Count;

        if (m_Collider3DBuildFront)
        {
            for (int i = 0; i < numPoints; i++)
            {
                vertices.Add(new Vector3(outline[i].x, outline[i].y, 0.0f));
            }
            triangles.AddRange(Triangulate.Points(vertices));
        }

        if (m_Collider3DBuildEdges)
        {
            // Side walls face outwards, so their winding depends on which way round the outline goes.
            float doubleSignedArea = 0.0f;
            for (int i = 0; i < numPoints; i++)
            {
                Vector3 a = outline[i];
                Vector3 b = outline[(i + 1) % numPoints];
                doubleSignedArea += a.x * b.y - b.x * a.y;
            }
            bool anticlockwise = doubleSignedArea > 0.0f;

            for (int i = 0; i < numPoints; i++)
            {
                Vector3 a = outline[i];
                Vector3 b = outline[(i + 1) % numPoints];
                int first = vertices.Count;
                vertices.Add(new Vector3(a.x, a.y, 0.0f));
                vertices.Add(new Vector3(b.x, b.y, 0.0f));
                vertices.Add(new Vector3(b.x, b.y, m_Collider3DDepth));
                vertices.Add(new Vector3(a.x, a.y, m_Collider3DDepth));

                if (anticlockwise)
                {
                    triangles.AddRange(new int[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
                else
                {
                    triangles.AddRange(new int[] { first, first + 2, first + 1, first, first + 3, first + 2 });
                }
            }
        }

        Mesh collisionMesh = new Mesh();
        collisionMesh.name = "PolyMeshCollision_" + name;
        collisionMesh.vertices = vertices.ToArray();
        collisionMesh.triangles = triangles.ToArray();
        collisionMesh.RecalculateNormals();
        collisionMesh.RecalculateBounds();
        return collisionMesh;
    }

    /// <summary>
    /// Logs a generation step with the time since this mesh's processing started.
    /// </summary>
    public void DebugOutput(string message)
    {
        float timeTaken = Time.realtimeSinceStartup - m_TimeStartedProcessingMesh;
        Debug.Log("PolyMesh: " + name + " (" + timeTaken.ToString("F3") + "s): " + message);
    }

    #endregion
}
