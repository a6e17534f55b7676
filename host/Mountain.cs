// The level's mountain as a scene holds it: a wide floor with a tall peak on it (corners and overhangs for the rope to
// bend round), built of rock pieces whose origins lie inside them, as a scene's are (the rope's bends are pushed out
// from a hit piece's origin): the floor and the peak cut into bands at the heights of its corners. Each piece is a
// PolyMesh outline using the "Rock" config of a MeshGenerationManager, whose detailed mesh and colliders are generated
// from the outlines when the scene is built, as the editor tool bakes them into a scene.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Mountain
    {
        /// <summary>The whole outline, anticlockwise: floor at y=0 from x=-40 to 40 (the climber starts at about (-8, 2)),
        /// the right face, the peak at (0, 60), then the left face with overhangs.</summary>
        public static readonly Vector3[] Outline =
        {
            new Vector3(-40f, -10f), new Vector3(40f, -10f), new Vector3(40f, 0f), new Vector3(8f, 0f),
            new Vector3(10f, 8f), new Vector3(6f, 12f), new Vector3(12f, 20f), new Vector3(8f, 26f),
            new Vector3(13f, 34f), new Vector3(6f, 40f), new Vector3(8f, 48f), new Vector3(3f, 54f),
            new Vector3(0f, 60f),
            new Vector3(-3f, 55f), new Vector3(-7f, 50f), new Vector3(-4f, 46f), new Vector3(-10f, 40f),
            new Vector3(-6f, 34f), new Vector3(-9f, 26f), new Vector3(-5f, 20f), new Vector3(-7f, 12f),
            new Vector3(-3f, 6f), new Vector3(-4f, 0f), new Vector3(-40f, 0f),
        };

        /// <summary>The mesh config the level uses: quality triangulation, billow noise pushed into Z only (so the
        /// outline, and with it the 2D collider, keeps its shape), extruded 4 units back, smoothing-angle normals,
        /// rock vertex colours with snow on the upward faces, and a 2D collider on the grappleable Default layer.</summary>
        public static MeshGenerationManager.MeshGeneratorConfig RockConfig()
        {
            MeshGenerationManager.MeshGeneratorConfig config = new MeshGenerationManager.MeshGeneratorConfig();
            config.Name = "Rock";
            config.m_TriangulationMethod = MeshGenerationManager.TriangulationMethod.Triangulation;
            config.m_TriangulateMinAngle = 20.0;
            config.m_TriangulateRefineFactor = 2;
            config.m_DeformType = MeshGenerationManager.DeformationType.ZAxisOnly;
            config.m_NoiseType = MeshGenerationManager.NoiseType.CoherentNoiseBillow;
            config.m_NoiseInputResolution = 1f;
            config.m_Octaves = 3;
            config.m_ProportionOfDeformToAddToOriginalShape = -2f;
            config.m_ExtrudeMesh = true;
            config.m_ExtrusionList = new MeshGenerationManager.ExtrusionData[2];
            config.m_ExtrusionList[0].m_MeshExtrusionScale = Vector3.one;
            config.m_ExtrusionList[1].m_MeshExtrusionScale = Vector3.one;
            config.m_ExtrusionList[1].m_MeshExtrusionOffset = new Vector3(0f, 0f, 4f);
            config.m_NormalCalc = MeshGenerationManager.NormalCalc.NormalSolver;
            config.m_GenerateVertexColours = true;
            config.m_VertexColour = new Color(0.45f, 0.4f, 0.35f);
            config.m_SnowGenType = MeshGenerationManager.SnowGen.VertexColours;
            config.m_SnowVertexColourAngleLimit = 45f;
            config.m_ColliderCreation = ColliderCreation.Build2D;
            config.m_ColliderLayer = 0;
            return config;
        }

        /// <summary>The pieces in world space, anticlockwise: the floor, then the peak's bands from the bottom up.</summary>
        public static List<Vector3[]> Pieces()
        {
            List<Vector3[]> pieces = new List<Vector3[]> { new[] { Outline[0], Outline[1], Outline[2], Outline[23] } };
            List<Vector3> right = new List<Vector3>(Outline).GetRange(3, 10), left = new List<Vector3>(Outline).GetRange(12, 11);
            left.Reverse();
            SortedSet<float> heights = new SortedSet<float>();
            foreach (Vector3 p in right) heights.Add(p.y);
            foreach (Vector3 p in left) heights.Add(p.y);
            float below = -1f;
            foreach (float y in heights)
            {
                if (below >= 0f)
                {
                    Vector3 topLeft = At(left, y), topRight = At(right, y);
                    pieces.Add(topLeft == topRight ? new[] { At(left, below), At(right, below), topRight }
                        : new[] { At(left, below), At(right, below), topRight, topLeft });
                }
                below = y;
            }
            return pieces;
        }

        static Vector3 At(List<Vector3> face, float y)
        {
            for (int i = 1; i < face.Count; i++)
                if (face[i].y >= y)
                    return Vector3.Lerp(face[i - 1], face[i], (y - face[i - 1].y) / (face[i].y - face[i - 1].y));
            return face[face.Count - 1];
        }

        /// <summary>Builds the manager and the mountain's pieces under levelRoot (null: scene root), each placed at its
        /// centre, generates their detailed meshes and colliders, and returns the mountain's GameObject.</summary>
        public static GameObject Build(Transform levelRoot)
        {
            GameObject managerObject = new GameObject("MeshGenerationManager");
            managerObject.transform.SetParent(levelRoot, false);
            MeshGenerationManager manager = managerObject.AddComponent<MeshGenerationManager>();
            manager.m_MeshConfigs = new MeshGenerationManager.MeshGeneratorConfig[] { RockConfig() };

            GameObject mountain = new GameObject("Mountain");
            mountain.transform.SetParent(levelRoot, false);
            List<Vector3[]> pieces = Pieces();
            for (int i = 0; i < pieces.Count; i++)
            {
                Vector3 centre = Vector3.zero;
                foreach (Vector3 p in pieces[i])
                    centre += p / pieces[i].Length;
                GameObject rock = new GameObject("Rock_" + i, typeof(MeshFilter), typeof(MeshRenderer));
                rock.transform.SetParent(mountain.transform, false);
                rock.transform.localPosition = centre;
                PolyMesh polyMesh = rock.AddComponent<PolyMesh>();
                foreach (Vector3 p in pieces[i])
                    polyMesh.m_KeyPoints.Add(p - centre);
                polyMesh.m_MeshConfigName = "Rock";
                SceneFields.Set(polyMesh, "m_Seed", 7);
            }

            manager.RegenerateAllGeneratedMeshes(false);
            manager.RebuildAllCollisionForMeshType("Rock");
            return mountain;
        }
    }
}
