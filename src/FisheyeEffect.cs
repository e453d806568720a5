/*
 * Applies a fisheye distortion to the camera image by running the source through a material built
 * from FisheyeShader, with per-axis strengths scaled by the image's aspect ratio. CheckResources
 * is run every frame before rendering.
 */
using UnityEngine;
using UnitySampleAssets.ImageEffects;


[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Displacement/Fisheye")]
[ExecuteInEditMode]
internal sealed class FisheyeEffect : PostEffectsBase
{
	public Shader FisheyeShader;
    private Material fisheyeMaterial = null;

    public float StrengthX = 0.05f;
	public float StrengthY = 0.05f;
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) 
    {
		// If resources are unsupported, the source is copied through unchanged so the destination
		// still receives an image.
		if (CheckResources() == false) {
			Graphics.Blit (source, destination);
			return;
		}		
		
		float intensityScale = 0.15625f;		
		float ar = (source.width * 1.0f) / (source.height * 1.0f);			

		// At 1920x1080 the aspect ratio is about 1.778, so StrengthX 0.05 gives about 0.0139 and
		// StrengthY 0.05 gives 0.0078125, with the pair repeated in z and w.
		fisheyeMaterial.SetVector ("intensity", new Vector4 (StrengthX * ar * intensityScale, StrengthY * intensityScale, StrengthX * ar * intensityScale, StrengthY * intensityScale));
					
		Graphics.Blit (source, destination, fisheyeMaterial); 			
	}

	public override bool CheckResources ()
	{
		CheckSupport(false);
        fisheyeMaterial = CheckShaderAndCreateMaterial(FisheyeShader, fisheyeMaterial);

		if (!isSupported)
			ReportAutoDisable ();
		return isSupported;			
	}
}
