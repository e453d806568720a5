/*
 * Camera post-effect that adds bloom. OnRenderImage copies the frame into a reduced buffer with
 * shader pass 1, blurs that buffer Iterations times with a pair of passes chosen by Mode, then
 * composites it over the source with pass 0. CheckResources must succeed first; it builds the
 * material from BloomShader, and OnDisable destroys it again. Each temporary texture is released
 * once the next pass has read it.
 */
using System;


using UnityEngine;

using UnitySampleAssets.ImageEffects;

[ExecuteInEditMode, RequireComponent(typeof (Camera)), AddComponentMenu("Image Effects/Bloom and Glow/Bloom (Optimized)")]
internal sealed partial class BloomEffect : UnitySampleAssets.ImageEffects.PostEffectsBase {
    /// <summary>
    /// Size of the blur buffer: Low works at a quarter of the screen, High at half.
    /// </summary>
    public enum Resolution {
        Low = 0,
        High = 1,
    }
    /// <summary>
    /// Standard uses blur passes 2 and 3, Sleek passes 4 and 5.
    /// </summary>
    public enum BlurType {
        Standard = 0,
        Sleek = 1,
    }
    /// <summary>
    /// Starts at Low, the enum's zero value; being private and not marked for serialization, it
    /// does not show in the inspector.
    /// </summary>
    private Resolution resolution;
    public BlurType Mode;
    public UnityEngine.Shader BloomShader;
    private UnityEngine.Material bloomMaterial;
    [Range(0f, 1.5f)]
    public float Threshold = 0.25f;
    [Range(0f, 2.5f)]
    public float Intensity = 0.75f;
    [Range(0.25f, 5.5f)]
    public float BlurSize = 1f;
    [Range(1f, 4f)]
    public int Iterations = 1;

    public override bool CheckResources() {
        CheckSupport(false);
        bloomMaterial = CheckShaderAndCreateMaterial(BloomShader, bloomMaterial);
        if (!isSupported) {
            ReportAutoDisable();
        }
        return isSupported;
    }
    private void OnDisable() {
        // Checks the Unity object, so a material that was never built is skipped.
        if (bloomMaterial) {
            DestroyImmediate(bloomMaterial);
        }
    }
    private void OnRenderImage(UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination) {
        // Without support the frame is still copied through unchanged, so the destination still
        // receives the image.
        if (!CheckResources()) {
            UnityEngine.Graphics.Blit(source, destination);
            return;
        }
        // At Low a 1920x1080 source gives a 480x270 buffer, and the blur size is halved to match
        // the smaller buffer.
        int divider = resolution == Resolution.Low ? 4 : 2;
        float widthMod = resolution == Resolution.Low ? 0.5f : 1f;
        bloomMaterial.SetVector("_Parameter", new UnityEngine.Vector4(BlurSize * widthMod, 0f, Threshold, Intensity));
        source.filterMode = UnityEngine.FilterMode.Bilinear;
        int width = source.width / divider;
        int height = source.height / divider;
        UnityEngine.RenderTexture current = UnityEngine.RenderTexture.GetTemporary(width, height, 0, source.format);
        current.filterMode = UnityEngine.FilterMode.Bilinear;
        UnityEngine.Graphics.Blit(source, current, bloomMaterial, 1);
        int passOffset = Mode == BlurType.Standard ? 0 : 2;
        // Each iteration widens the blur by one: with BlurSize 1 at Low and Iterations 3, the
        // first component goes 0.5, 1.5, 2.5. With Iterations 0 the loop is skipped and the output
        // of pass 1 is composited directly.
        for (int iteration = 0; iteration < Iterations; iteration++) {
            bloomMaterial.SetVector("_Parameter", new UnityEngine.Vector4(BlurSize * widthMod + iteration, 0f, Threshold, Intensity));
            UnityEngine.RenderTexture next = UnityEngine.RenderTexture.GetTemporary(width, height, 0, source.format);
            next.filterMode = UnityEngine.FilterMode.Bilinear;
            UnityEngine.Graphics.Blit(current, next, bloomMaterial, 2 + passOffset);
            // The input is released only after the pass has read it; current then takes over the
            // new texture.
            UnityEngine.RenderTexture.ReleaseTemporary(current);
            current = next;
            next = UnityEngine.RenderTexture.GetTemporary(width, height, 0, source.format);
            next.filterMode = UnityEngine.FilterMode.Bilinear;
            UnityEngine.Graphics.Blit(current, next, bloomMaterial, 3 + passOffset);
            UnityEngine.RenderTexture.ReleaseTemporary(current);
            current = next;
        }
        // The last blurred buffer must stay alive until the composite blit below reads it as
        // _Bloom, so it is released last.
        bloomMaterial.SetTexture("_Bloom", current);
        UnityEngine.Graphics.Blit(source, destination, bloomMaterial, 0);
        UnityEngine.RenderTexture.ReleaseTemporary(current);
    }
}
