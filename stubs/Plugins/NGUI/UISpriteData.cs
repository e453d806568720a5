// Stands in for NGUI's UISpriteData: one sprite's name and rectangle inside an atlas.
[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int width = 0;
	public int height = 0;
}
