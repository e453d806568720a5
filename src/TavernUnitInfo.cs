/*
 * Toggles a unit slot's description text on each click. While the text is shown, the unit sprite
 * is greyed out and both shadows fade to Transparency. The next click restores a white sprite and
 * full shadow alpha. The flag starts false, so the first click shows the text.
 */
using UnityEngine;

public class TavernUnitInfo : MonoBehaviour {
    
    public UILabel infoText;
  public GameObject info;
  public UILabel amount;
  public UISprite Unit;
  public UISprite BigShadow;
  public UISprite SmallShadow;
	public float Transparency = 0.2f;
	
	
	private bool bMobileInfoVisibile;

    public void InfoClick()
    {
		bMobileInfoVisibile = !bMobileInfoVisibile;
		NGUITools.SetActive(infoText.gameObject,bMobileInfoVisibile);
		float t = bMobileInfoVisibile ? Transparency : 1.0f;

		if(Unit)
		{
			if(bMobileInfoVisibile)Unit.color = new Color(0.5f,0.5f,0.5f,1.0f);
			if(!bMobileInfoVisibile)Unit.color = new Color(1f,1f,1f,1f);
		}
		if(BigShadow)BigShadow.alpha = t;
		if(SmallShadow)SmallShadow.alpha = t;
    }
}
