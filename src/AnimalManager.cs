/*
 * Each frame, for goats and mountain cats separately, it silences the idle sounds of every animal
 * and then lets only the two nearest living, idle animals make them. At most four animals are
 * audible at once.
 */
using UnityEngine;

public class AnimalManager : MonoBehaviour
{
	private PlayerController m_Player;

	private Goat[] m_AllGoats;
	private MountainCat[] m_AllCats;

	private void Start()
	{
		m_Player = (PlayerController)GameObject.FindObjectOfType(typeof(PlayerController));
		Util.WarnIfObjectNull(() => m_Player);

		m_AllGoats = (Goat[])GameObject.FindObjectsOfType(typeof(Goat));
		m_AllCats = (MountainCat[])GameObject.FindObjectsOfType(typeof(MountainCat));
	}

	private void Update()
	{
		SetNearestTwoAnimals(m_AllGoats);
		SetNearestTwoAnimals(m_AllCats);
	}

	private void SetNearestTwoAnimals(Animal[] animals)
	{
		if(animals == null ){
			return;
		}

		if(animals.Length == 0)
		{
			return;
		}

		// Find the two nearest animals
		float nearestAnimalDist1 = 99999;
		// 99999 is a sentinel larger than any expected distance, so an animal farther than this is
		// never picked. Example: with distances 5, 3 and 8, the 5 goes first. Then the 3 pushes
		// the 5 into second place, and the 8 beats neither, so the animals at 3 and 5 win.
		float nearestAnimalDist2 = 99999;
		
		Animal nearestAnimal1 = null;
		Animal nearestAnimal2 = null;

		// Ranks the animals by distance from the player - so the two nearest animals are set true
		foreach (Animal animal in animals)
		{
			animal.AllowAnimalToMakeIdleSounds(false);
			
			if(animal.m_Alive && animal.m_Behaviour == BehaviourState.Idle)
			{
				float dist = Vector3.Distance(m_Player.transform.position, animal.transform.position);
				if(dist < nearestAnimalDist1)
				{
					if(nearestAnimal1 != null)
					{
						nearestAnimalDist2 = nearestAnimalDist1;
						nearestAnimal2 = nearestAnimal1;
					}
					nearestAnimalDist1 = dist;
					nearestAnimal1 = animal;
				}
				else if(dist < nearestAnimalDist2)
				{
					nearestAnimalDist2 = dist;
					nearestAnimal2 = animal;
				}
			}
		}
		
		if(nearestAnimal1 != null)
		{
			nearestAnimal1.AllowAnimalToMakeIdleSounds(true);
		}
		if(nearestAnimal2 != null)
		{
			nearestAnimal2.AllowAnimalToMakeIdleSounds(true);
		}
	}
}
