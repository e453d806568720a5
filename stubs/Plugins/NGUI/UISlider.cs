// Stands in for NGUI's UISlider: a progress bar the player could drag (see UIProgressBar).
public class UISlider : UIProgressBar
{
}
