/*
 * Seven anti-aliasing modes, FXAA2 at 0 through DLAA at 6.
 */
namespace UnitySampleAssets.ImageEffects
{
    public enum AAMode
    {
        FXAA2,
        FXAA3Console,
        FXAA1PresetA,
        FXAA1PresetB,
        NFAA,
        SSAA,
        DLAA,
    }
}
