/*
 * Forces the attached camera onto forward rendering and, if a vignette effect sits on the same
 * object, gives it fixed settings. The effect is enabled only when QualitySetter reports Metal
 * support.
 */
using UnityEngine;
using UnitySampleAssets.ImageEffects;

[RequireComponent(typeof(Camera))]
public class TargetRenderPath : MonoBehaviour
{	
	public int RenderTargetValue = 5;
	
	void Awake () 
	{
		Transform pTransform = this.transform;
		Camera pCamera = pTransform.GetComponent<Camera>();
		if ( null == pCamera )
		{
			Debug.LogError("Tried to set RenderTargetValue on something that is missing the Camera Component!");
			return;
		}
		
		pCamera.renderingPath = RenderingPath.Forward;
		
		VignetteAndChromaticAberration pVAC = pTransform.GetComponent<VignetteAndChromaticAberration>();
		if (pVAC)
		{
			pVAC.intensity = 1.2f;
			pVAC.blur = 0.0f;
			pVAC.mode = VignetteAndChromaticAberration.AberrationMode.Simple;
			pVAC.chromaticAberration = 0.4f;
			pVAC.enabled = QualitySetter.Instance.MetalSupported;
		}
	}
}
