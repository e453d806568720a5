/*
 * Unsharp-mask camera effect. The frame is shrunk to a quarter size and blurred vertically, then
 * horizontally, with the separable blur material. The combine material then blends the sharp
 * source against that blurred copy using Intensity and Threshold. CheckResources must succeed
 * before any pass runs; otherwise the frame is copied through unchanged.
 */
using UnityEngine;

using UnitySampleAssets.ImageEffects;

[AddComponentMenu("Image Effects/Color Adjustments/Contrast Enhance (Unsharp Mask)"), RequireComponent(typeof (Camera)), ExecuteInEditMode]
internal sealed class ContrastEnhance : UnitySampleAssets.ImageEffects.PostEffectsBase {
    public float Threshold;
    private UnityEngine.Material separableBlurMaterial;
    private UnityEngine.Material contrastCompositeMaterial;
    public UnityEngine.Shader blurShader;
    public UnityEngine.Shader combineShader;
    public float Intensity = 0.5f;
    public float BlurSpread = 1f;

    public override bool CheckResources() {
        CheckSupport(false);
        contrastCompositeMaterial = CheckShaderAndCreateMaterial(combineShader, contrastCompositeMaterial);
        separableBlurMaterial = CheckShaderAndCreateMaterial(blurShader, separableBlurMaterial);
        if (!isSupported) {
            ReportAutoDisable();
        }
        return isSupported;
    }
    private void OnRenderImage(UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination) {
        if (!CheckResources()) {
            UnityEngine.Graphics.Blit(source, destination);
            return;
        }
        int width = source.width;
        int height = source.height;
        // The frame is shrunk with two halving blits; with integer division, 1920x1080 gives
        // 960x540 and then 480x270.
        UnityEngine.RenderTexture halfRezColor = UnityEngine.RenderTexture.GetTemporary(width / 2, height / 2, 0);
        UnityEngine.Graphics.Blit(source, halfRezColor);
        UnityEngine.RenderTexture quarterRezColor = UnityEngine.RenderTexture.GetTemporary(width / 4, height / 4, 0);
        UnityEngine.Graphics.Blit(halfRezColor, quarterRezColor);
        UnityEngine.RenderTexture.ReleaseTemporary(halfRezColor);
        // Offsets are in UV units, one texel times BlurSpread: at 270 rows and a spread of 1 the
        // vertical step is 1/270, about 0.0037.
        separableBlurMaterial.SetVector("offsets", new UnityEngine.Vector4(0f, BlurSpread / quarterRezColor.height, 0f, 0f));
        UnityEngine.RenderTexture secondQuarterRezColor = UnityEngine.RenderTexture.GetTemporary(width / 4, height / 4, 0);
        UnityEngine.Graphics.Blit(quarterRezColor, secondQuarterRezColor, separableBlurMaterial);
        UnityEngine.RenderTexture.ReleaseTemporary(quarterRezColor);
        // The horizontal step comes from the buffer's width, for example 1/480 at 480 columns.
        separableBlurMaterial.SetVector("offsets", new UnityEngine.Vector4(BlurSpread / quarterRezColor.width, 0f, 0f, 0f));
        quarterRezColor = UnityEngine.RenderTexture.GetTemporary(width / 4, height / 4, 0);
        UnityEngine.Graphics.Blit(secondQuarterRezColor, quarterRezColor, separableBlurMaterial);
        UnityEngine.RenderTexture.ReleaseTemporary(secondQuarterRezColor);
        // These property names must match those in the combine shader, spelling included. The
        // blurred texture stays alive until the final blit has used it.
        contrastCompositeMaterial.SetTexture("_MainTexBlurred", quarterRezColor);
        contrastCompositeMaterial.SetFloat("intensity", Intensity);
        contrastCompositeMaterial.SetFloat("threshhold", Threshold);
        // The composite reads the full-resolution source, so only the blur runs at quarter size.
        UnityEngine.Graphics.Blit(source, destination, contrastCompositeMaterial);
        UnityEngine.RenderTexture.ReleaseTemporary(quarterRezColor);
    }
}
