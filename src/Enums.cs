/// <summary>
/// Standalone enums covering networking, economy, camera and controls, enemy behaviour, logging, UI
/// navigation, rendering and weapon previews. Most are sequential lists starting at zero, so a
/// field left at its default takes the zero member. A few use explicit or bit-mask values, and
/// those matter when the values are stored as numbers.
/// </summary>
public enum AvailableDataPackages : byte
{
    playerShootPackage = 0,
    pingPackage = 1,
    readyToPlayPackage = 2,
    startMatchPackage = 3,
    syncGameTimePackage = 4,
    helloPackage = 5,
    levelLoadedPackage = 6,
    invalidPackage = 7
}

public enum BonusCrateType
{
    basic = 0,
    special = 1,
    weapon = 2
}

public enum CameraBehavior
{
    NotSet = 0,
    RequirementsNotMet = 1,
    EditorMouse = 2,
    AndroidCompass = 3,
    AndroidGyro = 4,
    AndroidGyroCompass = 5,
    IOSGyro = 6
}

public enum ControlsType
{
    GYRO = 0,
    SWIPE = 1,
    hidden = 2
}

public enum Currency
{
    none = 0,
    hard = 1,
    soft = 2,
    real = 3
}

public enum EaseType
{
    NO_EASE = 0,
    SINE_IN_OUT = 1,
    SINE_CONVEX_10 = 2,
    SINE_CONVEX_01 = 3,
    SINE_CONCAVE_10 = 4,
    SINE_CONCAVE_01 = 5,
    EXP_IN = 6,
    EXP_OUT = 7
}

/// <summary>
/// The numbers do not follow declaration order: WAIT_FOR_AIM is 6 and TAUNT is 7, placed after
/// NOT_SHOOTING at 5. Code that stores the integers must rely on the values, not on position.
/// </summary>
public enum EnemyShootingActionType
{
    WAIT_FOR_SHOOT = 0,
    WAIT_FOR_AIM = 6,
    RELOAD = 1,
    SERIE_DELAY = 2,
    TAUNT = 7,
    SHOOT_AND_MISS = 3,
    SHOOT_AND_HIT = 4,
    NOT_SHOOTING = 5
}

public enum LogTags
{
    inAppPurchases = 0,
    google = 1,
    deltaDna = 2,
    events = 3,
    uniRate = 4,
    tutorial = 5,
    energy = 6,
    notifications = 7,
    upgrades = 8,
    assetBundles = 9,
    animations = 10,
    ads = 11,
    gameplay = 12,
    adverts = 13,
    autobalance = 14,
    assert = 15,
    actionManager = 16,
    dailyTasks = 17,
    social = 18,
    pvp = 19,
    firebase = 20,
    firebaseDb = 21,
    facebook = 22,
    userProfile = 23,
    defaultTag = 24
}

/// <summary>
/// All is 1000, outside the 0 to 10 range of the individual targets, so it is not a bitwise union
/// of them.
/// </summary>
public enum NotificationType
{
    MainMenuHub = 0,
    DailyCrateFreeBonus = 1,
    MainMenuCratesButton = 2,
    ArsenalPromotion = 3,
    ProfileMenuButton = 4,
    MissionsMenuButton = 5,
    DailyTasks = 6,
    ChallangeWeaponTrial = 7,
    StarBonus = 8,
    OffersMenuButton = 9,
    NewSpecops = 10,
    All = 1000
}

public enum ShadowType
{
    rectangleHard = 0,
    rectangleMedium = 1,
    rectangleSoft = 2,
    circleHard = 3,
    circleMedium = 4,
    circleSoft = 5,
    squareHard = 6,
    squareMedium = 7,
    squareSoft = 8,
    gradientHard = 9,
    gradientMedium = 10,
    gradientSoft = 11
}

public enum ShootingMode
{
    constantly = 0,
    series = 1,
    seriesWithTaunt = 2
}

/// <summary>
/// The zero member is Enemy, not None (3), so a SpawnType field left at its default means Enemy.
/// </summary>
public enum SpawnType
{
    Enemy = 0,
    DropCoin = 1,
    SpawnSet = 2,
    None = 3
}

public enum UIMapScreens
{
    missionsSetSelection = 0,
    missionBriefing = 1,
    assaultRifleTab = 2,
    eaglesShop = 3,
    eagles = 4,
    coins = 5,
    packs = 6,
    resultScreenSuccess = 7,
    resultScreenFail = 8,
    mainScreen = 9,
    survivalBriefing = 10,
    upgradeBackToMap = 11,
    upgradeBackToOverview = 12,
    overview = 13,
    worldView = 14
}

public enum UniRateMarketType
{
    GooglePlay = 0,
    AmazonAppstore = 1
}

public enum WallShadowDecals
{
    fourDecals = 0,
    twoDecals = 1,
    oneUltraSurround = 2,
    noDecals = 3
}

public enum WeaponParametersGetterTypes
{
    min = 0,
    max = 1,
    current = 2,
    upgrade = 3
}

/// <summary>
/// Values combine as bit masks. Render3D is bit 1 and Render2D is bit 2. Rotate, at 5, is bit 4
/// plus the Render3D bit, and UseCurrentUiTexture, at 10, is bit 8 plus the Render2D bit.
/// AddToList, SmallResolution and ClampedScreen are the single bits 16, 32 and 64.
/// </summary>
public enum WeaponPreviewType
{
    None = 0,
    Render3D = 1,
    Render2D = 2,
    Rotate = 5,
    UseCurrentUiTexture = 10,
    AddToList = 16,
    SmallResolution = 32,
    ClampedScreen = 64,

    // Presets: a single large 2D image rendered straight into the UI texture, or a queued,
    // small one for views that list many weapons.
    Offical = UseCurrentUiTexture,
    PurseUpgradePreview = UseCurrentUiTexture,
    WeaponProperties = UseCurrentUiTexture,
    promoPackPopUp = UseCurrentUiTexture,
    starterPromoOffer = UseCurrentUiTexture,
    /// <summary>
    /// 10 | 16 | 32 gives 58. STORE and the leaderboard preset hold the same value, so the three
    /// cannot be told apart at runtime.
    /// </summary>
    MenuItemPreview = UseCurrentUiTexture | AddToList | SmallResolution,
    STORE = UseCurrentUiTexture | AddToList | SmallResolution,
    SHOOTING_RANGE_LEADERBOARDS = UseCurrentUiTexture | AddToList | SmallResolution
}
