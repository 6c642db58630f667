// Stand-in for NGUI (UISpriteData): one sprite's name and size in an atlas.
public class UISpriteData
{
    public string name = "Sprite";
    public int width = 0;
    public int height = 0;
}
