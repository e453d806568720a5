/*
 * Declares the bloom settings enums: lens flare style, tweak mode, HDR mode and screen blend mode.
 */
namespace UnitySampleAssets.ImageEffects
{
    public enum LensflareStyle34
    {
        Ghosting,
        Anamorphic,
        Combined,
    }


    public enum TweakMode34
    {
        Basic,
        Complex,
    }


    public enum HDRBloomMode
    {
        Auto,
        On,
        Off,
    }


    public enum BloomScreenBlendMode
    {
        Screen,
        Add,
    }   
}
