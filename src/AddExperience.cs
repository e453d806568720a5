/// <summary>
/// Adds the configured Amount of experience through GameManager when clicked.
/// </summary>
public class AddExperience : UnityEngine.MonoBehaviour
{
	public int Amount;

	private void OnClick()
	{
		GameManager gameManager = GameManager.Instance;
		int experienceCount = gameManager.GetCurrentExperience();
		gameManager.AddExperience(Amount);
	}
}
