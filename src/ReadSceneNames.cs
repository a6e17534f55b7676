using UnityEngine;
using System.Collections.Generic;
using System.IO;

//! Singleton that is used to read in the scene names that were generated from the build settings at build time
public class ReadSceneNames : MonoBehaviour
{
	static public ReadSceneNames instance = null;

	private string m_SceneFilename = "LevelNames";
	public string[] m_ScenesAll { get; private set; }
	public string[] m_ScenesNormal { get; private set; }
	public string[] m_ScenesEndless { get; private set; }
	public string m_MainMenuSceneName { get; private set; }

	private void Awake()
	{
		// Singleton
		if(instance == null) 
		{
			// The first instance survives scene loads. Later copies destroy their whole
			// GameObject.
			instance = this;
			DontDestroyOnLoad(gameObject);

			// Read data in
			InitialiseSceneNames();
		}
		else if(instance != this)
		{
			Destroy(gameObject);
			return;
		}
	}

	public string GetNameFirstPlayableLevel()
	{
		// Requires at least one normal scene after the menu entry.
		return (m_ScenesNormal[0]);
	}

	public void InitialiseSceneNames()
	{
		// Order matters: the split reads m_ScenesAll, so it must be loaded first.
		LoadLevelNames();
		ExtractDifferentSceneTypes(m_ScenesAll);
		// Index 0 is taken as the main menu, which is why the split below starts at 1.
		m_MainMenuSceneName = m_ScenesAll[0]; // Should be the first one after reading in from the asset
	}

	private string BuildLoadFilename()
	{
		return m_SceneFilename;
	}

	private void LoadLevelNames()
	{
		TextAsset levelNamesAsset = (Resources.Load(BuildLoadFilename()) as TextAsset);
		if(levelNamesAsset != null)
		{
			Stream s = new MemoryStream(levelNamesAsset.bytes);
			BinaryReader br = new BinaryReader(s);
			// Layout is a 32-bit entry count followed by that many length-prefixed strings, as
			// BinaryReader.ReadString reads them. A count of 0 or less leaves m_ScenesAll
			// unassigned.
			int numEntries = br.ReadInt32 ();

			if(numEntries > 0)
			{
				m_ScenesAll = new string[numEntries];

				for(int i = 0; i < numEntries; i++)
				{
					// Read in 
					string stringRead = br.ReadString();

					// Add to staging array 
					m_ScenesAll[i] = stringRead;
				}
			}
		}
	}

	private void ExtractDifferentSceneTypes(string[] allScenes)
	{
		if(allScenes == null)
		{
			Debug.LogError("the array of all scenes is null, probably called this function in the wrong order");
			return;
		}
		if(allScenes.Length == 0)
		{
			Debug.LogError("the array of all scenes is length 0, probably called this function in the wrong order");
			return;
		}

		// NOTE: This uses dynamically sized lists then copies to arrays at the end,
		// could also have been done by counting the number of scene types (with a loop)
		// and then creating the new arrays at the object size, then keeping track
		// of the index we were adding scenes to.

		List<string> normalScenes = new List<string>();
		List<string> endlessScenes = new List<string>();

		// Iterate through and separate scenes by their prefix
		for(int i = 1; i < allScenes.Length; i++) // (i = 1) for normal scenes, menu scene will always be the first build index one but we dont want it as part of our normal scenes list
		{
			string name = allScenes[i];

			// Scenes prefixed EL_ are endless levels. Everything else except EB_EndlessBase is a
			// normal level, kept in file order.
			if(name.StartsWith("EL_"))
			{
				endlessScenes.Add(name);
			}
			else if(name != "EB_EndlessBase") // base endless scene is basically just a starting off point used to load off
			{
				normalScenes.Add(name);
			}
		}
		
		m_ScenesNormal = normalScenes.ToArray();
		m_ScenesEndless = endlessScenes.ToArray();
	}

	public int GetNumOfPlayableLevels()
	{
		return (m_ScenesNormal.Length);
	}
}
