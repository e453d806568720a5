/*
 * Requests a purchase of Amount gold from GameManager when clicked.
 */
using UnityEngine;


public class BuyGoldButton : MonoBehaviour
{
	public int Amount = 0;


	void OnClick()
	{
		int value = GameManager.Instance.BuyGold( Amount );
	}
}
