/*
 * Fills a consumable slot in the UI. ShowItem switches to the normal container and, through
 * SetImage, sets the localized name, the UnitManager sprite, the description and a small icon for
 * the effect type. ShowPending hides both containers, and ShowEmpty shows only the empty one. Each
 * widget is optional and is skipped when unassigned.
 */
using UnityEngine;

public class GangConsumablePanel : MonoBehaviour
{
	public UILabel Label;
	public UISprite Image;
	public UILabel InfoLabel;
	public UISprite EffectIcon;
	public GameObject NormalContainer;
	public GameObject EmptyContainer;
	
	void SetImage( PowerupType _powerup )
	{
		if(Label != null)
		{
			Label.text = Language.Get(_powerup.ToString().ToUpper(), "Text");
		}
		
		if( Image != null )
		{
			Image.spriteName = UnitManager.Instance.GetConsumableSprite( _powerup );
			
			// The cluster bomb sprite is drawn 1.3 times larger. Other sprites are reset to scale
			// 1 because the panel is reused.
			if(_powerup == PowerupType.GangClusterBomb)
				Image.transform.localScale = new Vector3(1.3f,1.3f,1.3f);
			else
				Image.transform.localScale = Vector3.one;
		}
		
		if( InfoLabel != null)
		{
			SetInfoText(_powerup);
		}

		if(EffectIcon != null)
		{
			EffectIcon.spriteName = GetEffectIconSprite(_powerup);
		}
	}

	string GetEffectIconSprite(PowerupType _powerup)
	{
		// Maps each type to an icon by its effect: healing, damage or control. Anything else,
		// including types not listed, gets the exclamation mark.
		switch(_powerup)
		{
			case PowerupType.BottleOfGrog:
			case PowerupType.GangBottleOfGrog:
				return "heart_icon";
			case PowerupType.ShipSupport:
			case PowerupType.GrenadeBomb:
			case PowerupType.EnragePotion:
			case PowerupType.GangBombardment:
			case PowerupType.GangClusterBomb:
				return "damage_icon";
			case PowerupType.ControlBomb:
				return "consumable_control_doll";
			case PowerupType.FoofPowder:
			case PowerupType.InsultingSword:
			case PowerupType.FogInJar:
			case PowerupType.Repair:
			case PowerupType.EnchantedPowder:
			case PowerupType.TarPotion:
			default:
				return "mission_exclamation";
		}
	}
	
	public void SetInfoText(PowerupType _powerup)
	{
		// The description key is the uppercased type name plus _DESC, for example
		// GANGBOTTLEOFGROG_DESC.
		string text = Language.Get(_powerup.ToString().ToUpper() + "_DESC", "Text");
		
		// Only the gang grog text is filled in: {X} gets the STUN value (the heal) and {Y} gets
		// the ENRAGE value (the duration).
		if( _powerup == PowerupType.GangBottleOfGrog )
		{
			int _heal = UnitManager.Instance.GetUnitConsumablePower_STUN(_powerup);
			float _time = UnitManager.Instance.GetUnitConsumablePower_ENRAGE(_powerup);

			text = text.Replace("{X}", _heal.ToString())
					   .Replace("{Y}", _time.ToString());
		}
		
		if( InfoLabel ) InfoLabel.text = text;
	}
	
	public void ShowItem( PowerupType _powerup )
	{
		NGUITools.SetActive(NormalContainer , true);
		NGUITools.SetActive(EmptyContainer , false);
		
		// Set the Image
		SetImage(_powerup);

	}
	
	public void ShowPending()
	{
		// In the pending state neither container is shown.
		NGUITools.SetActive(NormalContainer , false);
		NGUITools.SetActive(EmptyContainer , false);
	}
	
	public void ShowEmpty()
	{
		NGUITools.SetActive(NormalContainer , false);
		NGUITools.SetActive(EmptyContainer , true);
	}
}
