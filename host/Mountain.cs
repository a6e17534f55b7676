// The level's mountain as a scene holds it: a PolyMesh outline (a wide floor with a tall peak on it, corners and
// overhangs for the rope to bend round) using the "Rock" config of a MeshGenerationManager, whose detailed mesh and
// colliders are generated from the outline when the scene is built, as the editor tool bakes them into a scene.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Mountain
    {
        /// <summary>Top of the peak, where issue 4's flag stands.</summary>
        public static readonly Vector3 Peak = new Vector3(0f, 60f, 0f);

        /// <summary>The outline, anticlockwise: floor at y=0 from x=-40 to 40 (the climber starts at about (-8, 2)),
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

        /// <summary>Builds the manager and the mountain under levelRoot (null: scene root), generates the detailed
        /// mesh and the colliders from the outline, and returns the mountain's GameObject.</summary>
        public static GameObject Build(Transform levelRoot)
        {
            GameObject managerObject = new GameObject("MeshGenerationManager");
            managerObject.transform.SetParent(levelRoot, false);
            MeshGenerationManager manager = managerObject.AddComponent<MeshGenerationManager>();
            manager.m_MeshConfigs = new MeshGenerationManager.MeshGeneratorConfig[] { RockConfig() };

            GameObject mountain = new GameObject("Mountain", typeof(MeshFilter), typeof(MeshRenderer));
            mountain.transform.SetParent(levelRoot, false);
            mountain.layer = 0;
            PolyMesh polyMesh = mountain.AddComponent<PolyMesh>();
            polyMesh.m_KeyPoints = new List<Vector3>(Outline);
            polyMesh.m_MeshConfigName = "Rock";
            SceneFields.Set(polyMesh, "m_Seed", 7);

            manager.RegenerateAllGeneratedMeshes(false);
            manager.RebuildAllCollisionForMeshType("Rock");
            return mountain;
        }
    }
}
