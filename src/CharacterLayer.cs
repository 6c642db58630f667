/// <summary>NGUI depths at which 3D item previews are drawn inside menus and popups.</summary>
public enum CharacterLayer
{
    /// <summary>A preview that is part of a clickable UI element, such as an offer's item image.</summary>
    ClickableUIElement = 13
}
