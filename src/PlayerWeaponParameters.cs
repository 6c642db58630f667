/// <summary>
/// Compile-time weapon tuning and bundle-naming constants, inlined into each caller at build time.
/// </summary>
public static class PlayerWeaponParameters
{
    public const float TOTAL_POWER_DIFFRENCE_MODIFIER = 0.7f;
    public const string WEAPON_BUNDLE_PREFIX = "weapon_";
    public const float BULLET_SPEED = 100f;
}
