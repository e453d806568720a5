/*
 * Unity component linking a queued unit type to its labels, slider, image and cancel button.
 */
using UnityEngine;

public class UnitQueueButton : MonoBehaviour 
{
    public UnitTypes      type;
    public UILabel     Amount;
    public UILabel        Label;
    public UILabel     TimeLeft;
    public UISlider       Slider;
    public UISprite       Image;
    public ButtonCancel  Cancel;
}
