/*
 * Copies uvRect onto the required UITexture every late update, so animating uvRect scrolls the
 * texture, even in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
public class NGUIAnimatedTextureUV : MonoBehaviour
{
    public Rect uvRect = new Rect(0, 0, 1, 1);

    UITexture mUITexture;

	void OnEnable()
	{
		mUITexture = GetComponent<UITexture>();
		// Applies the rect on enable, without waiting for the next frame.
		LateUpdate();
	}
	void LateUpdate () 
	{
		if (mUITexture)
		{
			mUITexture.uvRect = uvRect;
		}
	}


}
