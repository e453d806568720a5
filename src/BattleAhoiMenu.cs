/*
 * Hides the HUD buttons while the battle menu exists and shows them again when it is destroyed; on
 * Awake it locks the PvP button when no lighthouse is built and tints the league background by
 * whether a league map is active.
 */
using UnityEngine;

public class BattleAhoiMenu : MonoBehaviour {

    public GameObject _leagueButton;
    public GameObject _pvpButtonLocked;
    public GameObject _tournamentButtonLocked;
    public GameObject _mapButton;
    public UISprite _leagueBG;
    public UILabel _leagueText;


    /// <summary>
    /// Undoes the HideAllHudButtons call in Awake, so the two must stay paired.
    /// </summary>
    void OnDestroy()
    {
        HUDElement.ShowAllHudButtons();
    }

    void Awake()
    {
        HUDElement.HideAllHudButtons();
        bool _hasLighthouse = BuildingManager.Instance.HasLighthouse();
        NGUITools.SetActive(_pvpButtonLocked, !_hasLighthouse);
        bool _enableTournaments = NetworkManager.TournamentsEnabled;
        // The tournament lock shows unless the lighthouse exists and tournaments are enabled.
        NGUITools.SetActive(_tournamentButtonLocked, !(_hasLighthouse && _enableTournaments));

        // Check for active league map.
        if (GameManager.Instance.hasLeagueMap)
        {
            _leagueBG.color = Color.white;
        }
        else
        {
            // Grey marks that no league map is active.
            _leagueBG.color = Color.grey;
        }

    }
}
