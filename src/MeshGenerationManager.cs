/*
 * Builds a detailed render mesh from each PolyMesh outline using named generation presets, and
 * rebuilds colliders and vertex colours for the scene's PolyMesh objects. GenerateMesh starts
 * CR_GenerateMesh as an editor coroutine. CR_GenerateMesh fills a child mesh from the source
 * vertices, then runs these steps in order when enabled: triangulation, noise deformation,
 * simplification, extrusion, smoothing, vertex splitting, normal recalculation, vertex colouring.
 * The deformation and simplification steps are separate coroutines that report progress through
 * the PolyMesh's m_RunningSubCoroutine flag, and the main coroutine polls that flag. Each PolyMesh
 * names its preset through m_MeshConfigName, and the batch methods look it up in m_MeshConfigs by
 * exact name.
 */
using UnityEngine;
using UnityEngine.Rendering;

using TriangleNet.Tools;
using TriangleNet.Geometry;
using TriangleNet.Data;

using CoherentNoise;
using CoherentNoise.Generation.Fractal;
using CoherentNoise.Generation.Voronoi;
using nobnak.Geometry;

using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Runs in edit mode so scenes can be regenerated without entering play mode; it holds the presets
/// in m_MeshConfigs and is reached through the static instance property.
/// </summary>
[ExecuteInEditMode]
public class MeshGenerationManager : MonoBehaviour 
{
	/// <summary>
	/// Cached result of the instance lookup; it is filled on first access and reused after that.
	/// </summary>
	static private MeshGenerationManager _instance = null;

	/// <summary>
	/// One named preset. A single config object is shared by every PolyMesh whose m_MeshConfigName
	/// matches, so values written during generation (such as m_MeshSize2D) are seen by the next
	/// mesh built with the same preset.
	/// </summary>
	[System.Serializable]
	public class MeshGeneratorConfig
	{
		public string Name;

		[HideInInspector]
		public bool m_SubOperationRunning = false;

		public bool m_GenerateAsStatic = true;

		public Material m_Material;

		public bool m_GenerateVertexColours = false;
		public Color m_VertexColour = Color.white;

		public bool m_ReceiveShadows;

		public ShadowCastingMode m_ShadowCastingMode;
		
		/// <summary>
		/// Zero leaves the parent alone; any other value becomes the parent's world Z, keeping its
		/// X and Y.
		/// </summary>
		public float m_ParentOffsetZ = 0f;

		/// <summary>
		/// When false the generated mesh starts with no vertices, so later steps only act on
		/// whatever extrusion adds.
		/// </summary>
		public bool m_BuildMeshFront = true;
		
		public bool m_ExtrudeMesh = false;
		public ExtrusionData[] m_ExtrusionList;
		/// <summary>
		/// The triangle bevel is passed to the extruder only on a full regeneration and is zero
		/// otherwise; the vertex bevel below is always passed.
		/// </summary>
		public float m_EdgeBevelFactorTris = 0f;
		public float m_EdgeBevelFactorVerts = 0f;

		public bool m_GenerateUVs = false;
		public Vector2 m_UVPosition = new Vector2(0, 0);
		public float m_UVRotation = 0f;
		/// <summary>
		/// Used as a divisor for UV coordinates: a scale of 2 halves them, and a scale of 0 gives a
		/// factor of 0, so every UV becomes minus m_UVPosition.
		/// </summary>
		public float m_UVScale = 1.0f;

		public ColliderCreation m_ColliderCreation = ColliderCreation.Build2D;
		public float m_ColliderDepth3D = 0f;
		public int m_ColliderLayer = 0;

		/// <summary>
		/// When set, a clone of this prefab becomes the parent of the generated mesh object instead
		/// of the PolyMesh itself.
		/// </summary>
		public GameObject m_PrefabToConstructMeshAround = null;


		public TriangulationMethod m_TriangulationMethod;
		public int m_NumSimpleSubdivisions = 6;
		/// <summary>
		/// Minimum triangle angle in degrees for the first TriangleNet refine pass.
		/// </summary>
		public double m_TriangulateMinAngle = 20.0f;
		public int m_TriangulateSampleDegrees = 1;
		/// <summary>
		/// Divides the largest triangle area to give the maximum area for the second refine pass;
		/// see TriangulateMesh for how size scaling changes it.
		/// </summary>
		public int m_TriangulateRefineFactor = 4;
		public bool m_AutoModifyRefineFactorByObjSize = true;

		public DeformationType m_DeformType;
		/// <summary>
		/// Used as both the scale and the base shift of the final noise mapping, so a value of 0
		/// reduces the noise to m_NoiseOffset alone.
		/// </summary>
		public float m_ProportionOfDeformToAddToOriginalShape = 1f;
		public NoiseType m_NoiseType = NoiseType.CoherentNoiseBillow;
		public int m_Octaves = 5;
		public float m_NoiseInputResolution = 370.0f;
		public float m_NoiseOffset = 0f;
		/// <summary>
		/// A limit of exactly zero turns that clamp off in GetNoiseValue, so an upper or lower
		/// limit of zero itself cannot be set.
		/// </summary>
		public float m_MaxOutputVal = 0f;
		public float m_MinOutputVal = 0f;
		public float m_Frequency = 0.3f;
		public float m_Lacunarity = 1.0f;
		public float m_Persistence = 1.0f;
		public int m_SeedOffset = 0;
		public float m_TurbulenceFreqency = 0f;
		public float m_TurbulencePower = 0f;
		public int m_TurbulenceSeed = 1;
		public float m_CoherentNoiseGain = 0.5f;
		public float m_CoherentNoiseBias = 0.5f;
		/// <summary>
		/// Zero skips binarizing; the gain and bias settings above are likewise skipped when zero.
		/// </summary>
		public float m_CoherentBinarizeThreshold = 0f;
		public float m_RidgeExponent = 0.5f;
		public float m_RidgeOffset = 0.5f;
		public bool m_UseCurve = false;
		public AnimationCurve m_CoherentNoiseCurve;

		public SmoothType m_SmoothType = SmoothType.None;
		public int m_SmoothIterations = 1;
		public float m_SmoothHumpfreyAlpha = 0f;
		public float m_SmoothHumpfreyBeta = 0.5f;

		public bool m_SimplifyMesh = false;
		/// <summary>
		/// Applied once per recursion level and compounded against the already-simplified mesh; see
		/// CR_SimplifyMesh for the numbers.
		/// </summary>
		public float m_SimplifyRatio = 0.5f;
		public int m_SimplifyRecursionLevel = 2;

		public SnowGen m_SnowGenType = SnowGen.None;
		/// <summary>
		/// Degrees between a triangle's first-vertex normal and world up; triangles below this
		/// angle are candidates for snow colouring.
		/// </summary>
		public float m_SnowVertexColourAngleLimit;
		/// <summary>
		/// Zero skips the edge-length test, so every triangle under the angle limit gets snow.
		/// </summary>
		public float m_SnowVertexColourTriSizeMin = 0f;
		public Color m_SnowColour = Color.white;
		public Vector3 m_SnowMeshOffset = Vector3.zero;
		public Vector3 m_SnowMeshScale;

		public NormalCalc m_NormalCalc = NormalCalc.StandardUnity;
		public float m_NormalCalculationAngle = 60f;
		public bool m_ForceNormalSolverToUseWholeTriangle = false;
		public bool m_MakeAllVerticesUniqueForFlatShading = false;

		[HideInInspector]
		public float m_MeshSize2D = 0f;
		
	}

	
	public enum DeformationType
	{
		None,
		ZAxisOnly,
		Spherical,
		SphericalAdditive,
		AlongOriginalNormals
	}

	public enum TriangulationMethod
	{
		None,
		SimpleSubdivision,
		Triangulation
	}

	public enum NoiseType
	{
		CoherentNoiseBillow,
		CoherentNoiseRidge,
		CoherentNoisePink,
		CoherentNoiseVoronoiPits,
		CoherentNoiseVoronoiValleys
	}

	public enum SmoothType
	{
		None,
		Laplacian,
		Humphrey
	}

	public enum NormalCalc
	{
		StandardUnity,
		NormalSolver
	}

	public enum SnowGen
	{
		None,
		VertexColours,
		DuplicatedMesh
	}

	/// <summary>
	/// One extrusion slice; ExtrudeMesh turns each entry into a translate-and-scale matrix with no
	/// rotation.
	/// </summary>
	[System.Serializable]
	public struct ExtrusionData
	{
		public Vector3 m_MeshExtrusionScale;
		public Vector3 m_MeshExtrusionOffset;
	}

	/// <summary>
	/// Number of vertices or edge collapses processed between yields in the deformation and
	/// simplification coroutines; it is a modulo divisor and so must be above zero.
	/// </summary>
	[SerializeField]
	private int m_NumIterationsOfCalculationsBeforeWait = 10;

	/// <summary>
	/// Reference area for the size factor in TriangulateMesh: an outline of twice this area doubles
	/// the refine factor.
	/// </summary>
	[SerializeField]
	private float m_SizeOfStandardMeshForTriangulation = 500f;

	/// <summary>
	/// Reference triangle count for TriangulateMesh: a mesh with twice this many triangles halves
	/// the refine factor.
	/// </summary>
	[SerializeField]
	private float m_NumOfTrisInStandardMesh = 10f;
	
	/// <summary>
	/// Reference area for prefab mass scaling: with 4 here, an outline of area 8 doubles the prefab
	/// rigidbody's mass.
	/// </summary>
	[SerializeField]
	private float m_SizeOfStandardMeshForMassCalc = 4f;

	public bool m_ApplyFixToPolyMeshSelection = false;

	public bool m_AllowCurveEditing = false;

	[HideInInspector]
	public int m_LastSelectedMeshConfig = 0;

	public MeshGeneratorConfig[] m_MeshConfigs;

	/// <summary>
	/// Returns the cached manager, otherwise the first one found in the scene, otherwise a new
	/// GameObject named EasySingleton carrying a fresh manager with no presets.
	/// </summary>
	public static MeshGenerationManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MeshGenerationManager)FindObjectOfType(typeof(MeshGenerationManager));
				if (_instance == null)
				{
					_instance = new GameObject("EasySingleton").AddComponent<MeshGenerationManager>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Rebuilds the mesh and then the collider of each scene PolyMesh whose preset name matches
	/// exactly; the config is looked up again for each match.
	/// </summary>
	public void RegenerateAllOfAMeshType(string meshConfigName, bool fullDebugOutput)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			if (polyMesh.m_MeshConfigName == meshConfigName)
			{
				Debug.Log("Regenerating polymesh detailed mesh: " + polyMesh.name + " using meshConfig: " + meshConfigName);
				polyMesh.RebuildGeneratedMesh(true, fullDebugOutput);

				MeshGenerationManager.MeshGeneratorConfig currentMeshGeneratorConfig = MeshGenerationManager.instance.GetMeshConfigFromName(meshConfigName);
				RebuildCollision(polyMesh, currentMeshGeneratorConfig);
			}
		}
	}

	/// <summary>
	/// Rebuilds every PolyMesh's mesh whatever its preset, but unlike the per-type version it does
	/// not rebuild colliders.
	/// </summary>
	public void RegenerateAllGeneratedMeshes(bool fullDebugOutput)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			Debug.Log("Regenerating polymesh detailed mesh: " + polyMesh.name);
			polyMesh.RebuildGeneratedMesh(true, fullDebugOutput);
		}
	}

	/// <summary>
	/// Applies the preset's collider settings to each matching PolyMesh without touching its
	/// generated mesh.
	/// </summary>
	public void RebuildAllCollisionForMeshType(string meshConfigName)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			if (polyMesh.m_MeshConfigName == meshConfigName)
			{
				MeshGenerationManager.MeshGeneratorConfig currentMeshGeneratorConfig = MeshGenerationManager.instance.GetMeshConfigFromName(meshConfigName);
				RebuildCollision(polyMesh, currentMeshGeneratorConfig);
			}
		}
	}

	/// <summary>
	/// Copies the preset's collider mode onto the PolyMesh flags and then forces a rebuild; a null
	/// config throws at the first log line.
	/// </summary>
	private void RebuildCollision(PolyMesh polyMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig)
	{
		Debug.Log("Regenerating polymesh collision: " + polyMesh.name + " using meshConfig: " + meshConfig.Name);
		
		switch (meshConfig.m_ColliderCreation)
		{
			case ColliderCreation.Build2D:
				polyMesh.m_BuildCollider2D = true;
				polyMesh.m_BuildCollider3D = false;
				break;
			case ColliderCreation.Build3DFaceAndSides:
				polyMesh.m_BuildCollider2D = false;
				polyMesh.m_BuildCollider3D = true;
				polyMesh.m_Collider3DBuildFront = true;
				polyMesh.m_Collider3DBuildEdges = true;
				// Depth is copied only in the modes that build side edges; the face-only mode
				// keeps whatever depth the PolyMesh already had.
				polyMesh.m_Collider3DDepth = meshConfig.m_ColliderDepth3D;
				break;
			case ColliderCreation.Build3DFaceOnly:
				polyMesh.m_BuildCollider2D = false;
				polyMesh.m_BuildCollider3D = true;
				polyMesh.m_Collider3DBuildFront = true;
				polyMesh.m_Collider3DBuildEdges = false;
				break;
			case ColliderCreation.Build3DSidesOnly:
				polyMesh.m_BuildCollider2D = false;
				polyMesh.m_BuildCollider3D = true;
				polyMesh.m_Collider3DBuildFront = false;
				polyMesh.m_Collider3DBuildEdges = true;
				polyMesh.m_Collider3DDepth = meshConfig.m_ColliderDepth3D;
				break;
			case ColliderCreation.None:
				polyMesh.m_BuildCollider2D = false;
				polyMesh.m_BuildCollider3D = false;
				break;
		}

        // The layer is copied for every mode, including None, before the rebuild.
        polyMesh.m_ColliderLayer = meshConfig.m_ColliderLayer;
		polyMesh.ForceRebuildCollision();
	}

	/// <summary>
	/// Renames the preset on each matching PolyMesh and rebuilds its mesh; colliders keep their old
	/// settings.
	/// </summary>
	public void ConvertAllMeshesOfFirstTypeToSecond(string meshConfigType1, string meshConfigType2, bool fullDebugOutput)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			if (polyMesh.m_MeshConfigName == meshConfigType1)
			{
				Debug.Log("Converting polymesh: " + polyMesh.name + " of type: " + meshConfigType1 + " into type: " + meshConfigType2);
				polyMesh.m_MeshConfigName = meshConfigType2;
				polyMesh.RebuildGeneratedMesh(true, fullDebugOutput);
			}
		}
	}
	
	/// <summary>
	/// Entry point for one PolyMesh. It needs a PolyMesh on the same object, cancels any generation
	/// already running for it, and starts a new CR_GenerateMesh.
	/// </summary>
	public void GenerateMesh(MeshFilter sourceMeshFilter, MeshGenerationManager.MeshGeneratorConfig meshConfig, int seed, bool fullMeshRegen, bool printDebugInfo)
	{
		PolyMesh sourcePolyMesh = sourceMeshFilter.GetComponent<PolyMesh>();
		if (sourcePolyMesh == null)
		{
			Debug.LogError("Cannot generate a mesh without first having a polymesh component");
			return;
		}

		sourcePolyMesh.m_DebugLogging = printDebugInfo;

		// Stopping both the main and the sub coroutine keeps an earlier run from writing into the
		// same generated mesh while the new run builds it.
		if (sourcePolyMesh.m_ProcessingMesh)
		{
			EditorCoroutine.StopCoroutine(sourcePolyMesh.m_CoroutineMainMeshProcessing, this);
			EditorCoroutine.StopCoroutine(sourcePolyMesh.m_CoroutineSubProcessing, this);
			Debug.Log("Stopping coroutines " + sourcePolyMesh.m_CoroutineMainMeshProcessing + " and " + sourcePolyMesh.m_CoroutineSubProcessing);
		}		

		// The enumerator is stored on the PolyMesh so a later call can find and stop it.
		sourcePolyMesh.m_CoroutineMainMeshProcessing = CR_GenerateMesh(sourceMeshFilter, meshConfig, seed, sourcePolyMesh, fullMeshRegen, printDebugInfo);
		EditorCoroutine.StartCoroutine(sourcePolyMesh.m_CoroutineMainMeshProcessing, this);
	}
	
	/// <summary>
	/// Main pipeline. With fullMeshRegen false it skips triangulation, deformation, simplification,
	/// smoothing and vertex splitting, but it still rebuilds the base mesh, extrudes, recalculates
	/// normals and recolours.
	/// </summary>
	IEnumerator CR_GenerateMesh(MeshFilter sourceMeshFilter, MeshGenerationManager.MeshGeneratorConfig meshConfig, int seed, PolyMesh sourcePolyMesh, bool fullMeshRegen, bool printDebugInfo)
	{
		sourcePolyMesh.m_TimeStartedProcessingMesh = Time.realtimeSinceStartup;
		sourcePolyMesh.m_ProcessingMesh = true;
		sourcePolyMesh.m_RunningSubCoroutine = false;
		
		// Moves the parent in world space: with offset 5 and parent at (2, 3, 0), the parent ends
		// at (2, 3, 5).
		if (meshConfig.m_ParentOffsetZ != 0f)
		{
			if (sourceMeshFilter.gameObject.transform.parent == null)
			{
				Debug.LogWarning("Cannot apply Z offset of " + meshConfig.m_ParentOffsetZ + " because the mesh we are generating from has no parent");
			}
			else
			{
				sourceMeshFilter.gameObject.transform.parent.transform.position = new Vector3(sourceMeshFilter.transform.parent.transform.position.x, sourceMeshFilter.transform.parent.transform.position.y, meshConfig.m_ParentOffsetZ);
			}
		}

		// Reset so the area from a previous run is not reused; the prefab mass step or
		// TriangulateMesh fills it again.
		meshConfig.m_MeshSize2D = 0f;
		Mesh sourceMesh = sourceMeshFilter.sharedMesh; 

		GameObject baseObject;
		if (meshConfig.m_PrefabToConstructMeshAround == null)
		{
			baseObject = sourceMeshFilter.gameObject;
		}
		else
		{
			// Instantiate names clones with the prefab name plus "(Clone)", so this finds and
			// destroys the instance left by a previous run before a new one is made.
			string cloneName = meshConfig.m_PrefabToConstructMeshAround.name + "(Clone)";
			Transform foundTransform = sourceMeshFilter.gameObject.transform.Find(cloneName);
			if (foundTransform != null)
			{
				if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("Found previous prefab instance so destroying it first");
				DestroyImmediate(foundTransform.gameObject);
			}

			// Passing false keeps the prefab's local transform under the PolyMesh instead of its
			// world position.
			GameObject clonedPrefab = Instantiate(meshConfig.m_PrefabToConstructMeshAround, sourceMeshFilter.gameObject.transform, false);

			clonedPrefab.isStatic = meshConfig.m_GenerateAsStatic;

			

			// If it has 2d rigidbody, upkeep volume since 2D rigidbody calculates mass by area rather than volume.
			Rigidbody2D rigidBody2D = clonedPrefab.GetComponent<Rigidbody2D>();
			// Rigidbody2D mass is scaled by outline area: area 8 with a standard of 4 turns a
			// prefab mass of 2 into 4, and the area is cached for triangulation.
			if (rigidBody2D != null)
			{
				meshConfig.m_MeshSize2D = Util.CalculateArea(sourceMesh);
				Debug.Log("Size is " + meshConfig.m_MeshSize2D);
				rigidBody2D.mass = meshConfig.m_MeshSize2D / m_SizeOfStandardMeshForMassCalc * rigidBody2D.mass;
			}

			baseObject = clonedPrefab;
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("Finished instantiating prefab to base generated mesh on: " + clonedPrefab.name);
		}

		if (sourcePolyMesh.m_DebugLogging) {
			sourcePolyMesh.DebugOutput("begin building new mesh. Source mesh original num verts: " + sourceMesh.vertices.Length);
		}
		
		// The outline vertices are triangulated directly, giving an index list into the same point
		// list.
		List<Vector3> points = sourceMesh.vertices.ToList();
		int[] tris = Triangulate.Points(points);
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		
		if (meshConfig.m_BuildMeshFront)
		{
			// Offsets the indices by the vertices already collected, which is zero here, so they
			// stay valid once the points are appended.
			for (int i = 0; i < tris.Length; i++) tris[i] += vertices.Count;
			vertices.AddRange(points);
			triangles.AddRange(tris);
		}
		
		Vector2[] uv = null;
		if (meshConfig.m_GenerateUVs)
		{
			// The matrix scales, then rotates about Z, then subtracts the position: with scale 2,
			// rotation 0 and position (1, 0), vertex (4, 2) gives UV (1, 0).
			float scalingFactor = meshConfig.m_UVScale != 0f ? 1 / meshConfig.m_UVScale : 0f;	
			Matrix4x4 matrix = Matrix4x4.TRS(-meshConfig.m_UVPosition, Quaternion.Euler(0, 0, meshConfig.m_UVRotation), new Vector3(scalingFactor, scalingFactor, 1));

			uv = new Vector2[vertices.Count];
			for (int i=0; i<uv.Length; i++)
			{
				Vector3 newVertex = matrix.MultiplyPoint(vertices[i]);
				uv[i] = new Vector2(newVertex.x, newVertex.y);
			}
		}

		MeshFilter generatedMeshFilter = null;
		// Any MeshFilter under the source other than the source's own counts as the generated one,
		// and the last one found in the search wins.
		MeshFilter [] meshFilterList = sourceMeshFilter.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter foundMeshFilter in meshFilterList)
		{
          if (foundMeshFilter.gameObject.GetInstanceID() != sourceMeshFilter.gameObject.GetInstanceID())
          {
             generatedMeshFilter = foundMeshFilter; 
          }
       	}

       	MeshRenderer generatedMeshRenderer = null;
		// With nothing found, a new GeneratedMesh object is created at the base object's origin;
		// under a prefab clone that is the clone, so it is destroyed with the clone on the next
		// run.
		if (generatedMeshFilter == null)
		{
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("No mesh filter found, creating new one.");

			// actual mesh in generated mesh gameobject isn't accessible until a bit later, so just attaching a meshFilter for now
			GameObject generatedMeshGameObject = new GameObject("GeneratedMesh", typeof(MeshFilter));
			generatedMeshFilter = generatedMeshGameObject.GetComponent<MeshFilter>();
			generatedMeshGameObject.transform.parent = baseObject.transform;
			generatedMeshGameObject.transform.localPosition = Vector3.zero;
			generatedMeshRenderer = generatedMeshGameObject.AddComponent<MeshRenderer>();
		}
		else
		{
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("Found existing generated mesh filter in children, using this one.");
			generatedMeshRenderer = generatedMeshFilter.GetComponent<MeshRenderer>();
		}

		// A found filter without a MeshRenderer skips all renderer setup.
		if (generatedMeshRenderer != null)
		{
			generatedMeshRenderer.gameObject.isStatic = meshConfig.m_GenerateAsStatic;
			// A preset material also fixes shadow and probe settings; without one, the renderer
			// settings are copied from the PolyMesh's own renderer.
			if (meshConfig.m_Material != null)
			{
				generatedMeshRenderer.shadowCastingMode = meshConfig.m_ShadowCastingMode;
				generatedMeshRenderer.receiveShadows = meshConfig.m_ReceiveShadows;

				generatedMeshRenderer.sharedMaterial = meshConfig.m_Material;

				generatedMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
                generatedMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
                generatedMeshRenderer.probeAnchor = null;

				if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("Finished Setting material of generated mesh to: " + meshConfig.m_Material.name);
			}
			else
			{
				// no config material to set so copy from source mesh
				MeshRenderer sourceMeshRenderer = sourceMeshFilter.GetComponent<MeshRenderer>();
	       		if (sourceMeshRenderer != null)
	       		{
		            Util.CopyMeshRendererValues(sourceMeshRenderer, generatedMeshRenderer);
					if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("Finished copying material from polymesh. Name is : " + (generatedMeshRenderer.sharedMaterial != null ? generatedMeshRenderer.sharedMaterial.name : "none"));
				}
				else
				{
	       			Debug.LogError("No material specified in config and no MeshRenderer to get material from on polyMesh");
				}
			}
		}
		else
		{
			if (sourcePolyMesh.m_DebugLogging) Debug.LogError("No mesh renderer exists - something went wrong.");
		}

		

		// A new mesh is created only when the filter has none; otherwise the existing mesh is
		// cleared and refilled in place.
		Mesh generatedMesh = generatedMeshFilter.sharedMesh; 
		if (generatedMesh == null)
		{
			generatedMesh = new Mesh();
			generatedMesh.name = "Generated_Mesh";
			
			generatedMeshFilter.mesh = generatedMesh;
		}
		
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished creating initial mesh directly from polyMesh");

		// Clearing first drops the old triangles, so assigning a vertex array of a different
		// length is accepted.
		generatedMesh.Clear();
		generatedMesh.vertices = vertices.ToArray();

		if (meshConfig.m_GenerateUVs)
		{
			generatedMesh.uv = uv;
		}

		// Unity checks triangle indices against the vertex count already set, so indices into the
		// new vertices would be rejected before those vertices exist.
		generatedMesh.triangles = triangles.ToArray(); // SUPER important this is set after the vertices and normals
		
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished copying vertices to new generated mesh");

		// Vertex counts before and after subdivision are kept only for the debug summary.
		int numVertsOriginally = generatedMesh.vertices.Length;
		int numVertsAfterSubdividing = numVertsOriginally;
		
		if (fullMeshRegen)
		{
			// 1. triangulation/subdivision: can be triangulation, or simple subdivision
			switch (meshConfig.m_TriangulationMethod)
			{
				case TriangulationMethod.None:
					break;
				case TriangulationMethod.SimpleSubdivision:
					// A subdivision count of zero or less leaves the mesh unchanged.
					if (meshConfig.m_NumSimpleSubdivisions > 0)
					{
						MeshHelper.Subdivide(generatedMesh, meshConfig.m_NumSimpleSubdivisions);
						numVertsAfterSubdividing = generatedMesh.vertices.Length;
						if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished subdiving by " + meshConfig.m_NumSimpleSubdivisions + " subdivisions. Verts before: " + numVertsOriginally + ", Verts after: " + numVertsAfterSubdividing);
					}
					else
					{
						numVertsAfterSubdividing = numVertsOriginally;
						if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("simple subdivide is chosen as subdivision method, but numSubdivisions is zero, so not doing anything.");
					}
						
					break;
				case TriangulationMethod.Triangulation:
					// Replaces both vertices and triangles with the refined TriangleNet result.
					TriangulateMesh(generatedMesh, meshConfig, sourcePolyMesh);
					numVertsAfterSubdividing = generatedMesh.vertices.Length;
					if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished triangulating. Verts before: " + numVertsOriginally + ", Verts after: " + numVertsAfterSubdividing);
					
					break;
			}
		}

		// 2. deformation
		if (meshConfig.m_DeformType != DeformationType.None && fullMeshRegen) // don't deform if we don't want a full regen
		{
			// The sub coroutine sets m_RunningSubCoroutine on entry and clears it when done; the
			// loop below waits on that flag before the next step reads the mesh.
			sourcePolyMesh.m_CoroutineSubProcessing = CR_DeformMesh(generatedMesh, meshConfig, seed, sourcePolyMesh);
			EditorCoroutine.StartCoroutine(sourcePolyMesh.m_CoroutineSubProcessing, this);
			// Polls once per fixed-update wait; if the flag is never set the loop exits
			// immediately.
			while(sourcePolyMesh.m_RunningSubCoroutine)
			{
				yield return new WaitForFixedUpdate();
			}
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished deforming mesh");
		}

		// 3. simplify
		if (meshConfig.m_SimplifyMesh && fullMeshRegen) // don't simplify if we don't want a full regen
		{
			// Same flag handshake as deformation, reusing the same sub coroutine slot on the
			// PolyMesh.
			sourcePolyMesh.m_CoroutineSubProcessing = CR_SimplifyMesh(generatedMesh, meshConfig, sourcePolyMesh);
			EditorCoroutine.StartCoroutine(sourcePolyMesh.m_CoroutineSubProcessing, this);
			while(sourcePolyMesh.m_RunningSubCoroutine)
			{
				yield return new WaitForFixedUpdate();
			}
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished simplifying mesh");
		}
		
		// 3.5. extrusion
		if (meshConfig.m_ExtrudeMesh)
		{
			// Extrusion runs even without a full regeneration, which then only drops the triangle
			// bevel.
			ExtrudeMesh(generatedMesh, meshConfig, fullMeshRegen, sourcePolyMesh);
		}
		
		// 4. smoothing
		if (meshConfig.m_SmoothType != SmoothType.None && fullMeshRegen) // don't smooth if don't want a full regen
		{
			// Smoothing runs after extrusion, so extruded vertices are smoothed too.
			SmoothMesh(generatedMesh, meshConfig, sourcePolyMesh);
		}
		
		// 5. unique verts for flat shading
		if (meshConfig.m_MakeAllVerticesUniqueForFlatShading && fullMeshRegen)
		{
			// TriangleNet's mesh generation shares vertices between triangles. Normally you get smooth shading between neighbouring triangles as the normals are averaged out between shared vertices. The exception is here - each vertex is now unique to every triangle it belongs to, so that each triangle has a unique and separate normal, meaning you have visible divisions between every triangle.
			MeshHelper.MakeAllVerticesUnique(generatedMesh, false, meshConfig.m_GenerateUVs);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished making all vertices unique");
		}

		// 6. normal recalculation
		switch (meshConfig.m_NormalCalc)
		{
			case NormalCalc.StandardUnity:
				// Unity's default averages normals over shared vertices, which the vertex
				// splitting step above removes when enabled.
				generatedMesh.RecalculateNormals();
				break;
			case NormalCalc.NormalSolver:
				// The solver is given the angle limit and the whole-triangle option from the
				// preset.
				NormalSolver.RecalculateNormals(generatedMesh, meshConfig.m_NormalCalculationAngle, meshConfig.m_ForceNormalSolverToUseWholeTriangle);
				break;
		}
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished recalculating normals.");

		
		// Counted after normals, so it includes every vertex added by extrusion or splitting.
		int numVertsFinal = generatedMesh.vertices.Length;

		// 7. vertex colouring - do outside of regen so can do at anytime
		if (meshConfig.m_GenerateVertexColours)
		{
			// Vertex colouring reads the normals calculated just above, so it has to come after
			// step 6.
			GenerateVertexColours(generatedMesh, meshConfig, sourcePolyMesh);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished setting vertex colours");
		}

		// 8. snow generation
		if (meshConfig.m_SnowGenType == SnowGen.DuplicatedMesh && fullMeshRegen)  // don't regenerate sub mesh when full regen not wanted
		{
			Debug.LogError("Duplication of mesh for snow not implemented you dummy!");
		}

		// Bounds are recalculated once at the end because the vertex positions have changed.
		generatedMesh.RecalculateBounds();
		sourcePolyMesh.DebugOutput("---------<<< finished everything. Verts before: " + numVertsOriginally + ", Verts after subdividing: " + numVertsAfterSubdividing + ", final num verts: " + numVertsFinal);

		// The processing flag is cleared only on reaching the end; a run stopped by GenerateMesh
		// leaves it set until the new run finishes.
		if (sourcePolyMesh != null)
		{
			sourcePolyMesh.m_ProcessingMesh = false;
		}

		yield break;
	}

	/// <summary>
	/// Recolours the meshes of one preset without changing their geometry.
	/// </summary>
	public void RegenerateVertexColoursForMeshType(string meshConfigName, bool fullDebugOutput)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			if (polyMesh.m_MeshConfigName == meshConfigName)
			{
				Debug.Log("Regenerating vertex colours for polymesh: " + polyMesh.name + " using meshConfig: " + meshConfigName);
				MeshGenerationManager.MeshGeneratorConfig currentMeshGeneratorConfig = GetMeshConfigFromName(meshConfigName);
				RegenerateVertexColoursOnly(polyMesh, currentMeshGeneratorConfig, fullDebugOutput);
			}
		}
	}

	/// <summary>
	/// Recolours every PolyMesh using its own preset name; unknown names give a null config, which
	/// RegenerateVertexColoursOnly skips.
	/// </summary>
	public void RegenerateVertexColoursForAllMeshTypes(bool fullDebugOutput)
	{
		PolyMesh[] polyMeshes = (PolyMesh[])FindObjectsOfType(typeof(PolyMesh));
		foreach (PolyMesh polyMesh in polyMeshes)
		{
			Debug.Log("Regenerating vertex colours for: " + polyMesh.name);
			MeshGenerationManager.MeshGeneratorConfig currentMeshGeneratorConfig = GetMeshConfigFromName(polyMesh.m_MeshConfigName);
			RegenerateVertexColoursOnly(polyMesh, currentMeshGeneratorConfig, fullDebugOutput);
		}
	}

	/// <summary>
	/// Finds the generated child mesh the same way CR_GenerateMesh does and rewrites only its
	/// colours.
	/// </summary>
	public void RegenerateVertexColoursOnly(PolyMesh polyMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, bool printDebugInfo)
	{
		// An unknown preset name gives no config; the lookup has reported it.
		if (meshConfig == null)
		{
			return;
		}

		MeshFilter originalMeshFilter = polyMesh.GetComponent<MeshFilter>();
		if (originalMeshFilter == null)
		{
			Debug.LogError("No mesh filter on polymesh: " + polyMesh.name + ", cannot regen vertex colours");
			return;
		}

		MeshFilter generatedMeshFilter = null;
		// Same rule as the generation path: the last MeshFilter that is not on the PolyMesh's own
		// object is taken as the generated mesh.
		MeshFilter [] meshFilterList = polyMesh.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter foundMeshFilter in meshFilterList)
		{
          if (foundMeshFilter.gameObject.GetInstanceID() != originalMeshFilter.gameObject.GetInstanceID())
          {
             generatedMeshFilter = foundMeshFilter; 
          }
       	}
		if (generatedMeshFilter == null)
		{
			Debug.LogWarning("No generated mesh, cannot change vertex colours");
			return;
		}

		GenerateVertexColours(generatedMeshFilter.sharedMesh, meshConfig, polyMesh);
	}

	/// <summary>
	/// Gives every vertex a Color32, either one flat colour or a per-triangle snow choice. Because
	/// triangles can share vertices, a later triangle's choice overwrites an earlier one's.
	/// </summary>
	private void GenerateVertexColours(Mesh generatedMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, PolyMesh sourcePolyMesh)
	{
		int numVertsFinal = generatedMesh.vertices.Length;

		Color32[] vertexColors = new Color32[numVertsFinal];
		if (meshConfig.m_SnowGenType == SnowGen.VertexColours)
		{
			// Integer division; a triangle index list whose length is not a multiple of three
			// leaves the last indices unvisited.
			int numTris = generatedMesh.triangles.Length / 3;
			for (int triNo = 0; triNo < numTris; triNo++)
			{
				int vertIndex = generatedMesh.triangles[triNo * 3];

				// The snow test uses only the normal of the triangle's first vertex as the normal
				// for the whole triangle.
				Vector3 vertNormal = generatedMesh.normals[vertIndex];
				float angleInDegrees = Vector3.Angle(vertNormal, (Vector3.up));
				bool sizeCheckPassed = false;

				// With a limit of 30, a normal tilted 20 degrees from up passes and one tilted 45
				// degrees fails; an angle equal to the limit fails.
				if (angleInDegrees < meshConfig.m_SnowVertexColourAngleLimit)
				{
					if (meshConfig.m_SnowVertexColourTriSizeMin == 0)
					{
						sizeCheckPassed = true;
					}
					else
					{
						int vert1Index = generatedMesh.triangles[triNo * 3];
						int vert2Index = generatedMesh.triangles[triNo * 3 + 1];
						int vert3Index = generatedMesh.triangles[triNo * 3 + 2];
						sizeCheckPassed = Util.IsAnyEdgeOfTriangleAboveSize(generatedMesh.vertices[vert1Index], generatedMesh.vertices[vert2Index], generatedMesh.vertices[vert3Index], meshConfig.m_SnowVertexColourTriSizeMin);
					}
				}
				
				// sizeCheckPassed is true only when the angle test passed as well, so this one
				// flag covers both tests.
				if (sizeCheckPassed) // angle check passed
				{
					// set all verts to snow
					for (int i = 0; i < 3; i++)
					{
						int vertIndex_i = generatedMesh.triangles[triNo * 3 + i];
						vertexColors[vertIndex_i] = meshConfig.m_SnowColour;
					}
				}
				else
				{
					// set all verts to default colour
					for (int i = 0; i < 3; i++)
					{
						int vertIndex_i = generatedMesh.triangles[triNo * 3 + i];
						vertexColors[vertIndex_i] = meshConfig.m_VertexColour;
					}
				}			
			}
		}
		else // just apply default colour
		{
			// Without snow colouring, every vertex gets the same default colour, including
			// vertices that no triangle uses.
			for (int k = 0; k < numVertsFinal; k++)
			{
				vertexColors[k] = meshConfig.m_VertexColour;
			}
		}
		generatedMesh.colors32 = vertexColors;

		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("finished setting vertex colours - used 32 bit format");
	}

	/// <summary>
	/// Treats the vertex order as a closed outline, triangulates it with TriangleNet using those
	/// edges as constraints, refines twice and writes the result back into the same Mesh.
	/// </summary>
	public void TriangulateMesh(Mesh sourceMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, PolyMesh sourcePolyMesh)
	{		
		int numOfVertsOriginal = sourceMesh.vertices.Length;
		
		float meshSize = 0f;
		if (meshConfig.m_AutoModifyRefineFactorByObjSize)
		{
			// Reuses the area cached by the prefab mass step when it is set; otherwise it measures
			// the mesh and caches the area for the other meshes of this preset.
			if (meshConfig.m_MeshSize2D == 0f)
			{
				meshConfig.m_MeshSize2D = Util.CalculateArea(sourceMesh);
			}
			meshSize = meshConfig.m_MeshSize2D;
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() mesh size is " + meshSize);
		}

		// Only X and Y are passed in, so the result lies in the Z = 0 plane.
		TriangleNet.Geometry.InputGeometry geom = new TriangleNet.Geometry.InputGeometry(numOfVertsOriginal);
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() finished creating new TriangleNet geometry object.");
		
		foreach (Vector3 vertex in sourceMesh.vertices)
		{
			geom.AddPoint(vertex.x, vertex.y);
		}			
		
		// manually declare edges by adding a number of segments equal to the number of verts in the mesh, starting with the first edge linking the first and second verts, and after that just connecting from the newest vert added to the previous.
		for (int i = 0; i < numOfVertsOriginal - 1; i++)
		{
			// With 4 vertices this adds segments (0,1), (1,2) and (2,3), and the line after the
			// loop closes the outline with (3,0).
			geom.AddSegment(i, i + 1);
		}

		// then add the last segment which goes from num verts minus 1 to 0
		geom.AddSegment(numOfVertsOriginal - 1, 0);
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() finished adding " + numOfVertsOriginal + " points to TriangleNet geometry object.");

		TriangleNet.Mesh newMesh = new TriangleNet.Mesh();
		newMesh.Triangulate(geom);
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() finished triangulating geometry object.");

		// refine stage 1
		newMesh.behavior.MinAngle = meshConfig.m_TriangulateMinAngle;
		// The first pass refines for triangle quality using the minimum angle set just above.
		newMesh.Refine(true);

		Statistic stat = new Statistic();
		// The statistics give the largest triangle area after the quality pass, which is the base
		// for the area limit below.
		stat.Update(newMesh, meshConfig.m_TriangulateSampleDegrees);	
		
		float refineFactor;
		
		if (meshConfig.m_AutoModifyRefineFactorByObjSize)
		{
			// based on size
			float sizeFactor = meshSize / m_SizeOfStandardMeshForTriangulation;

			// based on number of tris in mesh
			float numTrisFactor = m_NumOfTrisInStandardMesh / (sourceMesh.triangles.Length / 3);

			// Example: area 1000 over a standard of 500 gives 2, and a standard of 10 triangles
			// over a mesh of 20 triangles gives 0.5, so a refine factor of 4 stays 4 and the area
			// limit becomes the largest area divided by 4.
			refineFactor = meshConfig.m_TriangulateRefineFactor * sizeFactor * numTrisFactor;
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() modified triangle refine factor: " + refineFactor);
		}
		else
		{
			refineFactor = meshConfig.m_TriangulateRefineFactor;
		}		
		
		// The second pass caps every triangle's area at the largest area divided by the factor, so
		// a larger factor gives smaller triangles and more vertices.
		newMesh.Refine(stat.LargestArea / refineFactor);
		// Renumbering makes the vertex IDs consecutive, so they match the indices of the vertices
		// array filled below.
		newMesh.Renumber();

		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("TriangulateMesh() finished refining. Resulting holes: " + newMesh.Holes.Count + ", resulting num vertices: " + newMesh.Vertices.Count);


		
		// Create NEW mesh with values from triangle.net mesh (cannot simply modify vertices of already existing mesh because won't be same topology)
		Vector3[] vertices = new Vector3[newMesh.Vertices.Count];
		int i2 = 0;
		foreach(Vertex v in newMesh.Vertices)
		{
			vertices[i2++] = new Vector3((float)v.X, (float)v.Y, 0);
		}

		// Each TriangleNet triangle (P0, P1, P2) is written as (P1, P0, P2); swapping two corners
		// reverses its winding.
		int[] triangles = new int[newMesh.Triangles.Count * 3];
		i2 = 0;
		foreach(Triangle t in newMesh.Triangles)
		{
			// wind winding order backwards so that front and back faces are correct
			triangles[i2++] = t.P1;
			triangles[i2++] = t.P0;
			triangles[i2++] = t.P2;
		}

		// Vertices are assigned before triangles, so the new indices are checked against the new
		// vertex count.
		sourceMesh.vertices = vertices;
		sourceMesh.triangles = triangles;
	}	

	/// <summary>
	/// Samples the generator and clamps only against limits that are non-zero: with a maximum of
	/// 0.8 a sample of 0.9 becomes 0.8, and with both limits at zero the sample passes through.
	/// </summary>
	float GetNoiseValue(Generator generator, MeshGenerationManager.MeshGeneratorConfig meshConfig, float x, float y, float z)
	{
		float val = generator.GetValue(x, y, z);
		
		if (meshConfig.m_MaxOutputVal != 0f && val > meshConfig.m_MaxOutputVal) val = meshConfig.m_MaxOutputVal;
		if (meshConfig.m_MinOutputVal != 0f && val < meshConfig.m_MinOutputVal) val = meshConfig.m_MinOutputVal;

		return val;
	}

	/// <summary>
	/// Builds a noise generator from the preset, wraps it in the optional modifiers, then moves
	/// each vertex according to the deformation type, yielding in batches. It clears
	/// m_RunningSubCoroutine only after writing the vertices back.
	/// </summary>
	IEnumerator CR_DeformMesh(Mesh sourceMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, int seed, PolyMesh sourcePolyMesh)
	{	
		sourcePolyMesh.m_RunningSubCoroutine = true;

		// 5. Coherent noise
		Generator noiseGenerator = null;
		switch (meshConfig.m_NoiseType)
		{
			case NoiseType.CoherentNoiseBillow:
				// Adding the preset's seed offset to the caller's seed lets presets sharing a seed
				// give different noise.
				noiseGenerator = new BillowNoise(seed + meshConfig.m_SeedOffset)
				{
					Frequency = meshConfig.m_Frequency,
					Persistence = meshConfig.m_Persistence,
					Lacunarity = meshConfig.m_Lacunarity,
					OctaveCount = meshConfig.m_Octaves
				}.Turbulence(meshConfig.m_TurbulenceFreqency, meshConfig.m_TurbulencePower, meshConfig.m_TurbulenceSeed);	
				break;
			case NoiseType.CoherentNoiseRidge:
				noiseGenerator = new RidgeNoise(seed + meshConfig.m_SeedOffset)
				{
					Frequency = meshConfig.m_Frequency,
					Lacunarity = meshConfig.m_Lacunarity,
					OctaveCount = meshConfig.m_Octaves,
					Exponent = meshConfig.m_RidgeExponent,
					Offset = meshConfig.m_RidgeOffset
				}.Turbulence(meshConfig.m_TurbulenceFreqency, meshConfig.m_TurbulencePower, meshConfig.m_TurbulenceSeed);
				break;
			case NoiseType.CoherentNoisePink:
				noiseGenerator = new PinkNoise(seed + meshConfig.m_SeedOffset)
				{
					Frequency = meshConfig.m_Frequency,
					Persistence = meshConfig.m_Persistence,
					Lacunarity = meshConfig.m_Lacunarity,
					OctaveCount = meshConfig.m_Octaves
				}.Turbulence(meshConfig.m_TurbulenceFreqency, meshConfig.m_TurbulencePower, meshConfig.m_TurbulenceSeed);
				break;
			case NoiseType.CoherentNoiseVoronoiPits:
				noiseGenerator = new VoronoiPits(seed + meshConfig.m_SeedOffset)
				{
					Frequency = meshConfig.m_Frequency
				}.Turbulence(meshConfig.m_TurbulenceFreqency, meshConfig.m_TurbulencePower, meshConfig.m_TurbulenceSeed); 
				break;
			case NoiseType.CoherentNoiseVoronoiValleys:
				noiseGenerator = new VoronoiValleys(seed + meshConfig.m_SeedOffset)
				{
					Frequency = meshConfig.m_Frequency
				}.Turbulence(meshConfig.m_TurbulenceFreqency, meshConfig.m_TurbulencePower, meshConfig.m_TurbulenceSeed); 
				break;
			
			// Any other noise type leaves the generator null, and the wrapping steps below are
			// then applied to null.
			default:
				Debug.LogError("Invalid noise type specified: " + meshConfig.m_NoiseType);
				break;
		}
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() start: finished setting up noise function.");
		
		// finished setting up function		
			
		// 6. modify the resulting output from noise function
		// 6.1a gain
		if (meshConfig.m_CoherentNoiseGain != 0.0f)
		{
			// The modifiers wrap the generator in a fixed order (gain, bias, curve, binarize, then
			// the final mapping), so each one acts on the output of the ones before it.
			noiseGenerator = NoiseEx.Gain(noiseGenerator, meshConfig.m_CoherentNoiseGain);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished gain.");
		}

		// 6.1b bias
		if (meshConfig.m_CoherentNoiseBias != 0.0f)
		{
			noiseGenerator = NoiseEx.Bias(noiseGenerator, meshConfig.m_CoherentNoiseBias);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished bias.");
		}

		// 6.3 curve
		if (meshConfig.m_UseCurve)
		{
			noiseGenerator = NoiseEx.Curve(noiseGenerator, meshConfig.m_CoherentNoiseCurve);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished applying curve.");
		}

		// 6.4 binarize
		if (meshConfig.m_CoherentBinarizeThreshold != 0.0f)
		{
			noiseGenerator = NoiseEx.Binarize(noiseGenerator, meshConfig.m_CoherentBinarizeThreshold);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished binarizing.");
		}
			
		// 6.5 mixing - applies to all
		noiseGenerator = NoiseEx.ScaleShift(noiseGenerator, meshConfig.m_ProportionOfDeformToAddToOriginalShape * .5f, meshConfig.m_ProportionOfDeformToAddToOriginalShape * .5f + meshConfig.m_NoiseOffset);
		
		// perform noise function on mesh
		Vector3[] newVertices = sourceMesh.vertices;

		// The final mapping above turns a sample v into v times p/2 plus p/2 plus the noise
		// offset, where p is m_ProportionOfDeformToAddToOriginalShape: with p = 1 and offset 0, -1
		// maps to 0 and 1 maps to 1.
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished making new vert array.");
		int numVerts = sourceMesh.vertices.Length;

		// The mesh was cleared and refilled without normals, so the original normals are calculated here.
		if (meshConfig.m_DeformType == DeformationType.AlongOriginalNormals)
		{
			sourceMesh.RecalculateNormals();
		}
		
		// Positions are read from the mesh and written to newVertices, and the mesh is updated
		// only after the loop, so each vertex is deformed from its original position.
		for(int i = 0; i < numVerts; i++)
		{
			Vector3 tempPos;
			switch (meshConfig.m_DeformType)
			{
				case DeformationType.ZAxisOnly:
					// Noise is sampled at the vertex position times the input resolution; only Z
					// changes, so the XY outline keeps its shape.
					tempPos = sourceMesh.vertices[i] * meshConfig.m_NoiseInputResolution;
					newVertices[i].z = sourceMesh.vertices[i].z + GetNoiseValue(noiseGenerator, meshConfig, tempPos.x, tempPos.y, tempPos.z);
					break;
				case DeformationType.Spherical:
					// Noise is sampled on a sphere of radius equal to the resolution, and the
					// vertex is placed along its own direction at the noise value as radius,
					// replacing its old distance from the origin.
					tempPos = sourceMesh.vertices[i].normalized * meshConfig.m_NoiseInputResolution;
					newVertices[i] = sourceMesh.vertices[i].normalized * GetNoiseValue(noiseGenerator, meshConfig, tempPos.x, tempPos.y, tempPos.z);
					break;
				case DeformationType.SphericalAdditive:
					tempPos = sourceMesh.vertices[i].normalized * meshConfig.m_NoiseInputResolution;
					// Like Spherical, but the noise is added to the current distance from the
					// origin instead of replacing it.
					newVertices[i] = sourceMesh.vertices[i] + sourceMesh.vertices[i].normalized * GetNoiseValue(noiseGenerator, meshConfig, tempPos.x, tempPos.y, tempPos.z);
					break;
				case DeformationType.AlongOriginalNormals: // get input from point on normalized sphere, modify in direction of original normal direction
					tempPos = sourceMesh.vertices[i].normalized * meshConfig.m_NoiseInputResolution;
					// Reads the normals calculated before the loop, one per vertex.
					newVertices[i] = sourceMesh.vertices[i] + sourceMesh.normals[i] * GetNoiseValue(noiseGenerator, meshConfig, tempPos.x, tempPos.y, tempPos.z);
					break;					
			}
			
			// The yield also fires at i = 0: with a batch of 10 and 100 vertices it waits at 0,
			// 10, and so on up to 90, ten waits in all.
			if (i % m_NumIterationsOfCalculationsBeforeWait == 0)
			{
				yield return new WaitForFixedUpdate();
			}
		}

		

		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() finished looping through verts applying deform to each one.");

		// overwrite verts with new array
		sourceMesh.vertices = newVertices;
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("DeformMesh() END: finished putting mesh verts back into mesh.");
		// Clearing the flag releases the waiting loop in CR_GenerateMesh.
		sourcePolyMesh.m_RunningSubCoroutine = false;

		yield break;
	}
		
	/// <summary>
	/// Collapses the cheapest edges until the face count reaches the target, once per recursion
	/// level, rebuilding the mesh from the simplifier's output after each level and yielding in
	/// batches.
	/// </summary>
	IEnumerator CR_SimplifyMesh(Mesh sourceMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, PolyMesh sourcePolyMesh)
	{
		sourcePolyMesh.m_RunningSubCoroutine = true;

		// The ratio compounds across levels: with 0.5 the levels use 0.5 and then 0.25.
		float ratioAtLevel = 1f;
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() Starting mesh simplification");
		
		// 7. simplification
		for (int level = 0; level < meshConfig.m_SimplifyRecursionLevel; level++)
		{
			ratioAtLevel *= meshConfig.m_SimplifyRatio;			
			
			// A new simplifier is built from the current mesh on each level, so each level starts
			// from the previous level's output.
			Simplification simp = new Simplification(sourceMesh.vertices, sourceMesh.triangles, 1000f, 10f);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() finished creating new Simplification");

			// Worked through with 0.5 and two levels: 100 faces give a target of 50 at level 0,
			// then 0.25 of the remaining 50 gives 12 at level 1 after the cast truncates.
			int targetFaceCount = (int)(ratioAtLevel * sourceMesh.triangles.Length / 3f);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() finished calculating targetFaceCount: " + targetFaceCount + ". simp.faceDb.FaceCount is " + simp.faceDb.FaceCount);

			int iterations = 0;
			// A target at or above the current face count collapses nothing on that level.
			while (targetFaceCount < simp.faceDb.FaceCount) 
			{
				// Takes the lowest-cost edge from the front of the simplifier's cost queue and
				// collapses it.
				nobnak.Geometry.Simplification.EdgeCost edge = simp.costs.RemoveFront();
				simp.CollapseEdge(edge);
				iterations++;
				
				if (iterations % m_NumIterationsOfCalculationsBeforeWait == 0)
				{
					yield return new WaitForFixedUpdate();
				}
			}
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() finished collapsing edge loop, iterations: " + iterations + ", target face count was " + targetFaceCount + ". simp.faceDb.FaceCount is " + simp.faceDb.FaceCount);

			Vector3[] outVertices;
			int[] outTriangles;
			// The simplifier writes out a new vertex array and index list, which replace the mesh
			// contents below.
			simp.ToMesh(out outVertices, out outTriangles);
			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput(
				string.Format("SimplifyMesh() Simplification face {0}/{1}", outTriangles.Length/3, sourceMesh.triangles.Length/3));

			// overwrite verts with new array
			sourceMesh.Clear();
			// The mesh is cleared first so the shorter vertex array can be assigned even while the
			// old triangles still point past its end.
			sourceMesh.vertices = outVertices;
			sourceMesh.triangles = outTriangles;

			if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() finished recursion level " + level);
		}		
		
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SimplifyMesh() finished simplifying");
		// Clearing the flag lets CR_GenerateMesh continue to extrusion.
		sourcePolyMesh.m_RunningSubCoroutine = false;

		yield break;
	}

	/// <summary>
	/// Extrudes the mesh into itself through the slices listed in the preset, which must contain at
	/// least two entries.
	/// </summary>
	public void ExtrudeMesh(Mesh sourceMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, bool fullMeshRegen, PolyMesh sourcePolyMesh)
	{
		if (meshConfig.m_ExtrusionList.Length < 2)
		{
			Debug.LogError("ExtrudeMesh(): Cannot extrude mesh without specifying a list of at least 2 extrusions");
			return;
		}
		
		Matrix4x4[] extrusions = new Matrix4x4[meshConfig.m_ExtrusionList.Length];
		for (int i = 0; i < meshConfig.m_ExtrusionList.Length; i++)
		{
			// Each slice is a translate-and-scale matrix with no rotation, kept in list order.
			extrusions[i] = Matrix4x4.TRS(meshConfig.m_ExtrusionList[i].m_MeshExtrusionOffset, Quaternion.identity, meshConfig.m_ExtrusionList[i].m_MeshExtrusionScale);
		}		

		float edgeBevelFactorTris = 0f;
		// The triangle bevel factor stays zero unless this is a full regeneration.
		if (fullMeshRegen)
		{
			edgeBevelFactorTris = meshConfig.m_EdgeBevelFactorTris;
		}
		
		// The same mesh is passed as both input and output, so its vertices and triangles are
		// replaced by the extruded result.
		MeshExtrusion.ExtrudeMesh(sourceMesh, sourceMesh, extrusions, edgeBevelFactorTris, meshConfig.m_EdgeBevelFactorVerts, false, false, meshConfig.m_GenerateUVs);
		
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("ExtrudeMesh() finished extrusion. New num verts: " + sourceMesh.vertices.Length);
	}

	/// <summary>
	/// Smooths vertex positions on a clone and copies only the vertices back; the triangles of the
	/// original mesh are kept as they are.
	/// </summary>
	public void SmoothMesh(Mesh sourceMesh, MeshGenerationManager.MeshGeneratorConfig meshConfig, PolyMesh sourcePolyMesh)
	{
		Mesh smoothMesh;
		// Working on a clone keeps the source mesh unchanged until the final vertex copy.
		smoothMesh = MeshSmoothFilter.CloneMesh(sourceMesh);
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SmoothMesh() finished cloning mesh.");
		
		// Each iteration smooths the previous iteration's result, so more iterations give a
		// stronger smoothing.
		for (int i=0; i<meshConfig.m_SmoothIterations; i++)
		{
			switch (meshConfig.m_SmoothType)
			{
				// Only reached when called directly with type None; CR_GenerateMesh calls this
				// only for the other types.
				case SmoothType.None:
					Debug.LogWarning("Trying to smooth mesh but smoothType is none");
					break;			
				case SmoothType.Laplacian:
					smoothMesh.vertices = MeshSmoothFilter.laplacianFilter(smoothMesh.vertices, smoothMesh.triangles);
					break;
				case SmoothType.Humphrey:
					smoothMesh.vertices = MeshSmoothFilter.hcFilter(smoothMesh.vertices, smoothMesh.triangles, meshConfig.m_SmoothHumpfreyAlpha, meshConfig.m_SmoothHumpfreyBeta);
					break;
			}
		}
		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SmoothMesh() finished smoothing mesh.");

		// Only positions are written back, which requires the filters to return one position per
		// vertex so the triangle indices stay valid.
		sourceMesh.vertices = smoothMesh.vertices;

		if (sourcePolyMesh.m_DebugLogging) sourcePolyMesh.DebugOutput("SmoothMesh() finished copying verts array.");
	}

	/// <summary>
	/// Finds a preset by exact name. A null name falls back to the first preset, and an unknown
	/// name logs an error and returns null, which callers must handle.
	/// </summary>
	public MeshGeneratorConfig GetMeshConfigFromName(string meshConfigName)
	{
		if (m_MeshConfigs == null)
		{
			Debug.LogError("Mesh configs is null, something has gone horribly wrong.");
			return null;
		}

		// Only null counts as blank; an empty string is compared like any other name and will
		// usually not match.
		if (meshConfigName == null)
		{
			Debug.LogWarning("mesh config name string is blank, choosing default mesh config named: " + m_MeshConfigs[0].Name);
			return m_MeshConfigs[0];
		}
		
		for (int i = 0; i < m_MeshConfigs.Length; i++)
		{
			if (m_MeshConfigs[i].Name == meshConfigName)
			{
				return m_MeshConfigs[i];
			}
		}
		
		Debug.LogError("Could not find a mesh config named: " + meshConfigName + " in the config array in MeshGenerationManager.");
		return null;
	}

	/// <summary>
	/// Index form of the lookup, returning 0 for a null array, a null name or an unknown name, so
	/// callers cannot tell a failed lookup from a match on the first preset.
	/// </summary>
	public int GetMeshIndexFromName(string meshConfigName)
	{
		if (m_MeshConfigs == null)
		{
			Debug.LogError("Mesh configs is null, something has gone horribly wrong.");
			return 0;
		}

		if (meshConfigName == null)
		{
			Debug.LogWarning("mesh config name string is blank, choosing default mesh config named: " + m_MeshConfigs[0].Name);
			return 0;
		}
		
		for (int i = 0; i < m_MeshConfigs.Length; i++)
		{
			if (m_MeshConfigs[i].Name == meshConfigName)
			{
				return i;
			}
		}
		
		Debug.LogError("Could not find a mesh config named: " + meshConfigName + " in the config array in MeshGenerationManager.");
		return 0;
	}


	/// <summary>
	/// Lists preset names in array order, so position i matches the index GetMeshIndexFromName
	/// returns for that name.
	/// </summary>
	public string[] GetConfigNames()
	{
		string[] configNames = new string[m_MeshConfigs.Length];
		for (int i = 0; i < m_MeshConfigs.Length; i++)
		{
			configNames[i] = m_MeshConfigs[i].Name;
		}
		return configNames;
	}
}
