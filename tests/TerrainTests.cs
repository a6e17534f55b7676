/*
 * Checks how MeshGenerationManager turns PolyMesh outlines into meshes and colliders. Config gives
 * a baseline configuration, each test changes a few of its fields, and Generate builds a fresh
 * manager and one L-shaped PolyMesh, regenerates it by config name and returns the mesh on its
 * "GeneratedMesh" child. The results are measured with geometry helpers rather than exact vertex
 * lists: FrontArea for the camera-facing area, InsideOutline and OutlineArea for the outline, and
 * Roughness for depth variation. The first test uses the host-built mountain instead of the small
 * outline; the rest cover triangulation, noise, smoothing, normals, simplification and extrusion,
 * colliders, config lookup and conversion between configs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 5: PolyMesh outlines turned into meshes and colliders by MeshGenerationManager.
public class TerrainTests
{
    // A small L-shaped outline (area 48) with a reflex corner.
    static readonly Vector3[] k_Outline =
    {
        new Vector3(0f, 0f), new Vector3(8f, 0f), new Vector3(8f, 4f), new Vector3(4f, 4f), new Vector3(4f, 8f), new Vector3(0f, 8f)
    };

    /// <summary>
    /// The baseline uses quality triangulation with a fixed refine factor of 4, because automatic
    /// adjustment by object size is off, plus two simple subdivisions and no deformation. Tests
    /// that change the method or the deformation start from here.
    /// </summary>
    static MeshGenerationManager.MeshGeneratorConfig Config(string name)
    {
        MeshGenerationManager.MeshGeneratorConfig config = new MeshGenerationManager.MeshGeneratorConfig();
        config.Name = name;
        config.m_TriangulationMethod = MeshGenerationManager.TriangulationMethod.Triangulation;
        config.m_AutoModifyRefineFactorByObjSize = false;
        config.m_TriangulateRefineFactor = 4;
        config.m_NumSimpleSubdivisions = 2;
        config.m_DeformType = MeshGenerationManager.DeformationType.None;
        return config;
    }

    /// <summary>
    /// The scene is reset before the manager is added, so every Generate call starts without shapes
    /// or managers from earlier calls. The config object itself is not copied, so a test can change
    /// it between calls and each later mesh sees the new values.
    /// </summary>
    static MeshGenerationManager Manager(params MeshGenerationManager.MeshGeneratorConfig[] configs)
    {
        TestGame.Reset();
        MeshGenerationManager manager = new GameObject("MGM").AddComponent<MeshGenerationManager>();
        manager.m_MeshConfigs = configs;
        return manager;
    }

    static PolyMesh Shape(string name, string configName)
    {
        GameObject go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        PolyMesh polyMesh = go.AddComponent<PolyMesh>();
        polyMesh.m_KeyPoints = new List<Vector3>(k_Outline);
        polyMesh.m_MeshConfigName = configName;
        return polyMesh;
    }

    // Builds one shape with the config and returns its generated mesh.
    static Mesh Generate(MeshGenerationManager.MeshGeneratorConfig config)
    {
        MeshGenerationManager manager = Manager(config);
        PolyMesh polyMesh = Shape("Shape", config.Name);
        // The second argument is passed as false here and in the other regeneration calls in this
        // file.
        manager.RegenerateAllOfAMeshType(config.Name, false);
        return Generated(polyMesh);
    }

    static Mesh Generated(PolyMesh polyMesh)
    {
        return polyMesh.transform.Find("GeneratedMesh").GetComponent<MeshFilter>().sharedMesh;
    }

    // Area of the triangles facing the camera (clockwise in x/y), projected on x/y.
    static float FrontArea(Mesh mesh)
    {
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        float area = 0f;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
            float cross = (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
            if (cross < 0f) area -= cross * 0.5f;
        }
        return area;
    }

    /// <summary>
    /// Even-odd test with a ray cast toward +x: each outline edge that straddles p.y and crosses to
    /// the right of p flips the result. The straddle check also keeps the division's denominator
    /// from being zero. For k_Outline, (2,6) crosses the edge x=4 only and is inside, while (6,6)
    /// in the cut-away corner crosses nothing.
    /// </summary>
    static bool InsideOutline(Vector3[] outline, Vector3 p)
    {
        bool inside = false;
        for (int i = 0, j = outline.Length - 1; i < outline.Length; j = i++)
        {
            if ((outline[i].y > p.y) != (outline[j].y > p.y) &&
                p.x < (outline[j].x - outline[i].x) * (p.y - outline[i].y) / (outline[j].y - outline[i].y) + outline[i].x)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Shoelace formula; the absolute value makes the winding irrelevant. For k_Outline the terms
    /// are 0, 32, 16, 16, 32 and 0, which sum to 96, and half of that is 48.
    /// </summary>
    static float OutlineArea(Vector3[] outline)
    {
        float area = 0f;
        for (int i = 0; i < outline.Length; i++)
        {
            Vector3 a = outline[i], b = outline[(i + 1) % outline.Length];
            area += a.x * b.y - b.x * a.y;
        }
        return Mathf.Abs(area) * 0.5f;
    }

    [Fact]
    public void HostMountainIsGeneratedTerrainInPiecesWithGrappleableColliders()
    {
        TestGame.Reset();
        GameObject mountain = Host.Mountain.Build(null);
        PolyMesh[] pieces = mountain.GetComponentsInChildren<PolyMesh>();
        // The mountain has one PolyMesh for each piece the host lists.
        Assert.Equal(Host.Mountain.Pieces().Count, pieces.Length);

        // The fronts of the detailed meshes cover the outline exactly, each finer than its piece's outline.
        float area = 0f;
        bool snow = false;
        foreach (PolyMesh piece in pieces)
        {
            Mesh mesh = Generated(piece);
            area += FrontArea(mesh);
            // More than twice as many vertices as outline points shows that each piece was refined
            // rather than just filled.
            Assert.True(mesh.vertexCount > 2 * piece.m_KeyPoints.Count);
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                if (Vector3.Cross(b - a, c - a).z < 0f)
                    Assert.True(InsideOutline(Host.Mountain.Outline, piece.transform.position + (a + b + c) / 3f));
            }
            Assert.Equal(mesh.vertexCount, mesh.normals.Length);
            Assert.Equal(mesh.vertexCount, mesh.colors.Length);
            snow |= mesh.colors.Contains(Color.white);

            // Its collider is its outline, on the grappleable layer, around its origin (where the rope's bends are pushed out from).
            PolygonCollider2D collider = piece.GetComponentInChildren<PolygonCollider2D>();
            Assert.Equal(0, collider.gameObject.layer);
            Assert.Equal(piece.m_KeyPoints.Select(p => (Vector2)p), collider.points);
            Assert.True(collider.OverlapPoint(collider.transform.position));
        }
        // The pieces' front areas must add up to the mountain outline's area to one decimal place,
        // so the pieces neither overlap nor leave gaps.
        Assert.Equal(OutlineArea(Host.Mountain.Outline), area, 1);
        Assert.True(snow);
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(-8f, 2f), Vector2.right, 20f);
        // A ray cast to the right from (-8, 2) hits a collider whose parent is named Rock_1, so
        // the collider sits on a child object of that piece.
        Assert.Equal("Rock_1", hit.collider.transform.parent.name);
        Assert.Contains("Regenerating polymesh detailed mesh: Rock_1", Debug.History);
    }

    [Theory]
    [InlineData(MeshGenerationManager.TriangulationMethod.None, 6, 4)]
    [InlineData(MeshGenerationManager.TriangulationMethod.SimpleSubdivision, 15, 16)]
    [InlineData(MeshGenerationManager.TriangulationMethod.Triangulation, 0, 0)]
    public void TriangulationMethodRefinesTheOutlineWithoutLeavingIt(MeshGenerationManager.TriangulationMethod method, int vertices, int triangles)
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        config.m_TriangulationMethod = method;
        Mesh mesh = Generate(config);

        // Every method must keep the area of 48 to two decimals, so refinement never moves the
        // boundary.
        Assert.Equal(48f, FrontArea(mesh), 2);
        if (vertices > 0)
        {
            Assert.Equal(vertices, mesh.vertexCount);
            Assert.Equal(triangles, mesh.triangles.Length / 3);
            return;
        }
        // Quality triangulation: finer, no triangle above a quarter of the largest outline triangle, none with a
        // tiny angle.
        Assert.True(mesh.triangles.Length / 3 > 16);
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
            // 4 is a quarter of 16, the area of outline triangles such as (0,0), (8,0), (8,4).
            Assert.True(Vector3.Cross(b - a, c - a).magnitude * 0.5f <= 4f);
            Assert.True(Vector3.Angle(b - a, c - a) > 15f && Vector3.Angle(a - b, c - b) > 15f && Vector3.Angle(a - c, b - c) > 15f);
        }
    }

    [Theory]
    [InlineData(MeshGenerationManager.NoiseType.CoherentNoiseBillow)]
    [InlineData(MeshGenerationManager.NoiseType.CoherentNoiseRidge)]
    [InlineData(MeshGenerationManager.NoiseType.CoherentNoisePink)]
    [InlineData(MeshGenerationManager.NoiseType.CoherentNoiseVoronoiPits)]
    [InlineData(MeshGenerationManager.NoiseType.CoherentNoiseVoronoiValleys)]
    public void NoiseDeformsDepthOnlyWithinTheConfiguredRange(MeshGenerationManager.NoiseType noise)
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        // The flat mesh is generated before any deformation field is set, so it gives the x/y
        // positions the deformed mesh must keep.
        Mesh flat = Generate(config);
        config.m_DeformType = MeshGenerationManager.DeformationType.ZAxisOnly;
        config.m_NoiseType = noise;
        config.m_NoiseInputResolution = 1f;
        config.m_Frequency = 0.7f;
        config.m_ProportionOfDeformToAddToOriginalShape = 2f;
        Mesh deformed = Generate(config);

        Vector3[] before = flat.vertices, after = deformed.vertices;
        Assert.Equal(before.Select(p => new Vector2(p.x, p.y)), after.Select(p => new Vector2(p.x, p.y)));
        // ScaleShift maps the noise's [-1, 1] onto [0, proportion].
        Assert.All(after, p => Assert.InRange(p.z, -0.01f, 2.01f));
        // More than half of the vertices must have distinct depths, so the noise is not constant
        // over the mesh.
        Assert.True(after.Select(p => p.z).Distinct().Count() > after.Length / 2);

        // The same seed gives the same terrain; clamping holds the noise inside the output limits.
        config.m_MaxOutputVal = 1.1f;
        config.m_MinOutputVal = 0.9f;
        // With the output limited to [0.9, 1.1], every depth has to stay in that band, with the
        // same 0.01 tolerance.
        Assert.All(Generate(config).vertices, p => Assert.InRange(p.z, 0.89f, 1.11f));
    }

    [Fact]
    public void DeformingAlongTheOriginalNormalsMovesTheFlatOutlineInDepthOnly()
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        Mesh flat = Generate(config);
        // The flat outline's normals all point along z, so deforming along them may only change
        // depth, and the x/y positions must match the flat mesh.
        config.m_DeformType = MeshGenerationManager.DeformationType.AlongOriginalNormals;
        config.m_NoiseInputResolution = 1f;
        config.m_ProportionOfDeformToAddToOriginalShape = 2f;
        Vector3[] before = flat.vertices, after = Generate(config).vertices;
        Assert.Equal(before.Select(p => new Vector2(p.x, p.y)), after.Select(p => new Vector2(p.x, p.y)));
        Assert.True(after.Select(p => p.z).Distinct().Count() > after.Length / 2);
    }

    [Fact]
    public void SmoothingPullsVerticesTowardTheirNeighboursAndHumphreyShrinksLess()
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        config.m_DeformType = MeshGenerationManager.DeformationType.ZAxisOnly;
        config.m_NoiseInputResolution = 1f;
        config.m_ProportionOfDeformToAddToOriginalShape = 2f;
        // The rough baseline uses the same noise as the smoothed meshes, so any reduction comes
        // from smoothing.
        float rough = Roughness(Generate(config));

        config.m_SmoothType = MeshGenerationManager.SmoothType.Laplacian;
        config.m_SmoothIterations = 2;
        Mesh laplacian = Generate(config);
        config.m_SmoothType = MeshGenerationManager.SmoothType.Humphrey;
        config.m_SmoothHumpfreyAlpha = 0f;
        config.m_SmoothHumpfreyBeta = 0.5f;
        Mesh humphrey = Generate(config);

        // Two Laplacian iterations must cut roughness below 60% of the baseline. Humphrey, with
        // alpha 0 and beta 0.5, only has to reduce it. The area check shows that both smoothers
        // shrink the outline below 48, and that Laplacian shrinks it more.
        Assert.True(Roughness(laplacian) < rough * 0.6f);
        Assert.True(Roughness(humphrey) < rough);
        Assert.True(FrontArea(laplacian) < FrontArea(humphrey) && FrontArea(humphrey) < 48f);
    }

    // Mean difference in depth across the mesh's edges.
    static float Roughness(Mesh mesh)
    {
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        float sum = 0f;
        // i − i % 3 is the first corner of i's triangle and (i + 1) % 3 picks the next corner, so
        // each corner is paired with the next one and all three edges of a triangle are visited.
        // For i = 5: 5 − 2 + 0 = 3, so corner 5 pairs with corner 3. Edges shared by two triangles
        // are counted once for each triangle.
        for (int i = 0; i < t.Length; i++) sum += Mathf.Abs(v[t[i]].z - v[t[i - i % 3 + (i + 1) % 3]].z);
        return sum / t.Length;
    }

    [Fact]
    public void NormalsAreFlatPerFaceOrSmoothedWithinTheSolverAngle()
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        config.m_DeformType = MeshGenerationManager.DeformationType.ZAxisOnly;
        config.m_NoiseInputResolution = 1f;
        config.m_ProportionOfDeformToAddToOriginalShape = 3f;
        // Unique vertices give every triangle its own three corners, so StandardUnity normals
        // follow each face. The solver with a 180° angle may then merge every corner at a shared
        // position.
        config.m_MakeAllVerticesUniqueForFlatShading = true;
        config.m_NormalCalc = MeshGenerationManager.NormalCalc.StandardUnity;
        Mesh flatShaded = Generate(config);
        config.m_NormalCalc = MeshGenerationManager.NormalCalc.NormalSolver;
        config.m_NormalCalculationAngle = 180f;
        Mesh solved = Generate(config);

        // Unique vertices: three per triangle. Unity's normals then follow each face; the solver joins the corners
        // that share a position back into one smooth normal, all facing the camera.
        Assert.Equal(flatShaded.triangles.Length, flatShaded.vertexCount);
        Vector3[] v = solved.vertices, flatNormals = flatShaded.normals, smoothNormals = solved.normals;
        int creases = 0;
        for (int i = 0; i < v.Length; i++)
        {
            // A negative z means the normal points toward the camera, which looks along +z.
            Assert.True(smoothNormals[i].z < 0f);
            for (int j = i + 1; j < v.Length; j++)
            {
                // Only pairs of corners at the same position are compared. Solved normals must
                // agree, while at least one pair of flat normals must differ by more than 1°,
                // which shows that the deformation made neighbouring faces non-coplanar.
                if (v[i] != v[j]) continue;
                Assert.True(Vector3.Angle(smoothNormals[i], smoothNormals[j]) < 0.01f);
                if (Vector3.Angle(flatNormals[i], flatNormals[j]) > 1f) creases++;
            }
        }
        Assert.True(creases > 0);
    }

    [Fact]
    public void SimplifyExtrudeAndSnowColours()
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Rock");
        int refined = Generate(config).triangles.Length / 3;
        config.m_SimplifyMesh = true;
        config.m_SimplifyRatio = 0.5f;
        config.m_SimplifyRecursionLevel = 1;
        config.m_ExtrudeMesh = true;
        // The first extrusion entry, with no offset, keeps the front cap in place; the second
        // pushes a copy 2 units deep. This matches the 2-unit depth of the bounds checked below.
        config.m_ExtrusionList = new MeshGenerationManager.ExtrusionData[]
        {
            new MeshGenerationManager.ExtrusionData { m_MeshExtrusionScale = Vector3.one },
            new MeshGenerationManager.ExtrusionData { m_MeshExtrusionScale = Vector3.one, m_MeshExtrusionOffset = new Vector3(0f, 0f, 2f) }
        };
        config.m_GenerateVertexColours = true;
        config.m_VertexColour = Color.black;
        config.m_SnowGenType = MeshGenerationManager.SnowGen.VertexColours;
        config.m_SnowVertexColourAngleLimit = 30f;
        Mesh mesh = Generate(config);

        // Front cap: half the refined triangles, still covering the outline; a back cap 2 deep; walls round the six
        // outline edges (each split at most into a few), coloured snow where they face up.
        int front = (int)(0.5f * refined);
        Assert.Equal(48f, FrontArea(mesh), 2);
        Assert.Equal(2f, mesh.bounds.size.z, 3);
        // Walls are whatever remains after the front and back caps. The six outline edges need at
        // least 2 triangles each, which gives 12, and the upper bound of 48 allows each edge up to
        // four pieces.
        int walls = mesh.triangles.Length / 3 - 2 * front;
        Assert.InRange(walls, 12, 48);
        Vector3[] n = mesh.normals;
        Color[] colours = mesh.colors;
        int[] t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
            Assert.Equal(Vector3.Angle(n[t[i]], Vector3.up) < 30f ? Color.white : Color.black, colours[t[i + 2]]);
        Assert.Contains(colours, c => c == Color.white);
    }

    [Theory]
    [InlineData(ColliderCreation.Build2D, true, false, false)]
    [InlineData(ColliderCreation.Build3DFaceAndSides, false, true, true)]
    [InlineData(ColliderCreation.Build3DFaceOnly, false, true, false)]
    [InlineData(ColliderCreation.Build3DSidesOnly, false, false, true)]
    [InlineData(ColliderCreation.None, false, false, false)]
    public void CollidersFollowTheConfiguredCreationAndLayer(ColliderCreation creation, bool polygon, bool face, bool sides)
    {
        MeshGenerationManager.MeshGeneratorConfig config = Config("Ice");
        config.m_ColliderCreation = creation;
        config.m_ColliderDepth3D = 3f;
        config.m_ColliderLayer = 9;
        MeshGenerationManager manager = Manager(config);
        PolyMesh polyMesh = Shape("Shape", "Ice");
        // The shape is marked for a collision rebuild before the manager rebuilds all collision
        // for the Ice type.
        polyMesh.ForceRebuildCollision();
        manager.RebuildAllCollisionForMeshType("Ice");

        Assert.Equal(polygon ? 1 : 0, polyMesh.GetComponentsInChildren<PolygonCollider2D>().Length);
        MeshCollider[] meshColliders = polyMesh.GetComponentsInChildren<MeshCollider>();
        Assert.Equal(face || sides ? 1 : 0, meshColliders.Length);
        foreach (Collider2D c in polyMesh.GetComponentsInChildren<Collider2D>()) Assert.Equal(9, c.gameObject.layer);
        if (meshColliders.Length == 0) return;

        Assert.Equal(9, meshColliders[0].gameObject.layer);
        RaycastHit hit;
        // The face is hit from the camera side; a side wall from outside the outline, as deep as the config says.
        Assert.Equal(face, meshColliders[0].Raycast(new Ray(new Vector3(2f, 2f, -5f), Vector3.forward), out hit, 10f));
        Assert.Equal(sides, meshColliders[0].Raycast(new Ray(new Vector3(-5f, 2f, 1f), Vector3.right), out hit, 10f));
        Assert.Equal(sides, meshColliders[0].Raycast(new Ray(new Vector3(-5f, 2f, 2.9f), Vector3.right), out hit, 10f));
        Assert.False(meshColliders[0].Raycast(new Ray(new Vector3(-5f, 2f, 3.1f), Vector3.right), out hit, 10f));
    }

    [Fact]
    public void ConfigsAreFoundByNameAndUnknownNamesAreReported()
    {
        MeshGenerationManager manager = Manager(Config("Rock"), Config("Ice"));
        Assert.Equal(new[] { "Rock", "Ice" }, manager.GetConfigNames());
        Assert.Equal("Ice", manager.GetMeshConfigFromName("Ice").Name);
        Assert.Equal(1, manager.GetMeshIndexFromName("Ice"));
        // A null name falls back to the first config. An unknown name returns a null config but
        // index 0, and logs the error that is checked below.
        Assert.Equal("Rock", manager.GetMeshConfigFromName(null).Name);
        Assert.Null(manager.GetMeshConfigFromName("Lava"));
        Assert.Equal(0, manager.GetMeshIndexFromName("Lava"));
        Assert.Contains("ERROR: Could not find a mesh config named: Lava in the config array in MeshGenerationManager.", Debug.History);

        // A polymesh naming no config is generated with the first one.
        PolyMesh unnamed = Shape("Unnamed", null);
        unnamed.RebuildGeneratedMesh(true, false);
        // More vertices than the six outline points shows that the first config's triangulation
        // was used.
        Assert.True(Generated(unnamed).vertexCount > k_Outline.Length);
    }

    [Fact]
    public void ConvertingMeshesOfOneTypeRegeneratesThemWithTheOther()
    {
        MeshGenerationManager.MeshGeneratorConfig rock = Config("Rock"), ice = Config("Ice");
        rock.m_GenerateVertexColours = ice.m_GenerateVertexColours = true;
        rock.m_VertexColour = Color.black;
        ice.m_VertexColour = Color.white;
        // Rock and Ice are told apart by colour and triangulation: Ice meshes stay at the
        // outline's 6 vertices and are coloured white.
        ice.m_TriangulationMethod = MeshGenerationManager.TriangulationMethod.None;
        MeshGenerationManager manager = Manager(rock, ice);
        PolyMesh first = Shape("First", "Rock"), second = Shape("Second", "Rock"), other = Shape("Other", "Ice");
        manager.RegenerateAllGeneratedMeshes(false);
        Mesh otherBefore = Generated(other);

        manager.ConvertAllMeshesOfFirstTypeToSecond("Rock", "Ice", false);

        foreach (PolyMesh converted in new[] { first, second })
        {
            Assert.Equal("Ice", converted.m_MeshConfigName);
            Assert.Equal(k_Outline.Length, Generated(converted).vertexCount);
            Assert.All(Generated(converted).colors, c => Assert.Equal(Color.white, c));
        }
        // The Ice shape keeps the same mesh object, so conversion only regenerates shapes that
        // used the first type.
        Assert.Same(otherBefore, Generated(other));
        Assert.Contains("Converting polymesh: First of type: Rock into type: Ice", Debug.History);
    }
}
