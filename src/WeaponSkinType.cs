/// <summary>
/// Texture depths for weapon skin previews, passed where CreateWeaponContainerHere takes its
/// textureDepth. FULL draws at the standard preview depth.
/// </summary>
public static class WeaponSkinType
{
    public const int FULL = 13;
}
