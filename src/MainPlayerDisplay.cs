using UnityEngine;

public class MainPlayerDisplay : MonoBehaviour {

	public UILabel _playerName;
	public UILabel _brawlPoints;
	public UISprite _background;
	public UISprite[] _trophy;

	public bool _displayCombat;

	public void ShowTrophy(int a) {
		for (int i = 0; i<_trophy.Length; i++) {
			// Icon i is shown only when its index equals GetBrawlLvl(); with no match, every icon is
			// hidden.
			NGUITools.SetActive (_trophy [i].gameObject, GameManager.Instance.LocalPlayerData.GetBrawlLvl () == i);
		}
	}
}
