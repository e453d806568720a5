/*
 * Shown only while the local player has no linked account id.
 */
using UnityEngine;

public class DisplaySocialInfoOnMap : MonoBehaviour
{

    void Start()
    {
        NGUITools.SetActive(gameObject, string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()));
    }
}
