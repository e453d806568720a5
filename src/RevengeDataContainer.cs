/*
 * Holds the target, revenger name, scene and brawl flag for a revenge battle. SetData sets them
 * together and the getters read them back; the scene defaults to "Stronghold_Var_01".
 */
using UnityEngine;

public class RevengeDataContainer : MonoBehaviour
{
    private string _scene, _target, _revenger;
    private bool _brawlBattle;
    public void SetData(string target, string revenger, bool isBrawlBattle, string scene = "Stronghold_Var_01")
    {
        _scene = scene;
        _target = target;
        _revenger = revenger;
        _brawlBattle = isBrawlBattle;
    }
    
    public string GetScene()
    {
        return _scene;
    }

    public string GetTarget()
    {
        return _target;
    }

    public string GetPlayerName()
    {
        // Returns the revenger value passed to SetData.
        return _revenger;
    }

    public bool GetBrawlBattle()
    {
        return _brawlBattle;
    }
}
