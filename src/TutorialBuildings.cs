using UnityEngine;

/// <summary>
/// Sits in the stronghold scene with the objects that belong to the first-time tutorial (the
/// wreckage and props its story plays around). BuildingManager calls Init before it places the
/// player's buildings: the objects stay while a main tutorial is still to do and go away after.
/// </summary>
public class TutorialBuildings : MonoBehaviour
{
	public static TutorialBuildings instance;

	public GameObject[] tutorialObjects;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Init()
	{
		bool inTutorial = TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo();
		if (tutorialObjects == null)
		{
			return;
		}
		for (int i = 0; i < tutorialObjects.Length; i++)
		{
			if (tutorialObjects[i] != null && tutorialObjects[i].activeSelf != inTutorial)
			{
				tutorialObjects[i].SetActive(inTutorial);
			}
		}
	}
}
