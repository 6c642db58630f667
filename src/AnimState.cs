/// <summary>
/// Groups animation vocabulary as string constants in nested structs for action, direction,
/// character kind, movement, posture and weapon. Every struct, including the outer one, defines
/// Default as a single space. Because each value is const, C# copies it into the calling code at
/// compile time. A changed string therefore reaches only code that is rebuilt against it.
/// </summary>
public struct AnimState
{
    /// <summary>
    /// The value is one space, not an empty string, so an empty or null check will not treat
    /// Default as unset. Every nested Default holds the same space, so Defaults from different
    /// categories compare equal.
    /// </summary>
    public const string Default = " ";

    /// <summary>
    /// Most values repeat their field name exactly, and the boss2l entries at the end are the
    /// exceptions. idle here is the same string as Moving.idle, so the string alone does not show
    /// which category it came from.
    /// </summary>
    public struct Action
    {
        public const string Default = " ";
        public const string idle = "idle";
        public const string reload = "reload";
        public const string shoot = "shoot";
        public const string throwItem = "throwItem";
        public const string showWeapon = "showWeapon";
        public const string hideWeapon = "hideWeapon";
        /// <summary>
        /// lans is a prefix of the five values lans000 to lans004 below, so a StartsWith check for
        /// lans matches all six entries.
        /// </summary>
        public const string lans = "lans";
        public const string meele = "meele";
        public const string taunt = "taunt";
        public const string useSyringe = "useSyringe";
        public const string useKnife = "useKnife";
        public const string scared = "scared";
        public const string search = "search";
        public const string search2 = "search2";
        public const string lookBehind = "lookBehind";
        public const string standWithGun = "standWithGun";
        public const string surrender = "surrender";
        public const string talk = "talk";
        public const string turnBehind = "turnBehind";
        public const string crouchIdle = "crouchIdle";
        /// <summary>
        /// These values put crouch and a left or right side into a single string rather than
        /// combining Posture and Direction constants.
        /// </summary>
        public const string crouchLookBehind_right = "crouchLookBehind_right";
        public const string crouchLookBehind_right_shootReady = "crouchLookBehind_right_shootReady";
        public const string crouchTurnBack_left = "crouchTurnBack_left";
        public const string crouchTurnBack_right = "crouchTurnBack_right";
        public const string crouchTurnBehind_left_shoot = "crouchTurnBehind_left_shoot";
        public const string crouchTurnBehind_right = "crouchTurnBehind_right";
        public const string crouchTurnBehind_right_shoot = "crouchTurnBehind_right_shoot";
        public const string standTalkToSurrender = "standTalkToSurrender";
        public const string standTalkToSurrender2 = "standTalkToSurrender2";
        public const string standTalkToSurrender3 = "standTalkToSurrender3";
        public const string crouchWalkSearch = "crouchWalkSearch";
        public const string standWalkSearch = "standWalkSearch";
        public const string standWalkSurrender = "standWalkSurrender";
        public const string standWalkTalk = "standWalkTalk";
        public const string standWalkTalkToSurrender = "standWalkTalkToSurrender";
        public const string standWalkTalkToSurrender2 = "standWalkTalkToSurrender2";
        public const string standWalkTalkToSurrender3 = "standWalkTalkToSurrender3";
        public const string standWalkWithGunOnArm = "standWalkWithGunOnArm";
        public const string medicHealing = "medicHealing";
        public const string wounded = "wounded";
        public const string scope = "scope";
        /// <summary>
        /// The value lans000 differs from the field name, so string lookups must use the value. The
        /// next four follow as lans001 to lans004.
        /// </summary>
        public const string boss2l0 = "lans000";
        public const string boss2l1 = "lans001";
        public const string boss2l2 = "lans002";
        public const string boss2l3 = "lans003";
        public const string boss2l4 = "lans004";
    }

    /// <summary>
    /// Holds only four directions; the crouch entries in Action carry their side inside their own
    /// strings instead.
    /// </summary>
    public struct Direction
    {
        public const string Default = " ";
        public const string left = "left";
        public const string right = "right";
        public const string back = "back";
        public const string forward = "forward";
    }

    public struct Kind
    {
        public const string Default = " ";
        public const string armored = "armored";
        public const string normal = "normal";
        public const string hostage = "hostage";
        public const string bigBoss = "bigBoss";
        public const string femaleBoss = "femaleBoss";
        public const string dog = "dog";
        public const string bigBoss2 = "bigBoss2";
        public const string girl = "girl";
        public const string sniper = "sniper";
        public const string fatBoss = "fatBoss";
    }

    public struct Moving
    {
        public const string Default = " ";
        public const string idle = "idle";
        public const string spin = "spin";
        public const string strafe = "strafe";
        public const string walk = "walk";
        public const string run = "run";
        public const string fall = "fall";
        public const string land = "land";
        public const string die = "die";
        public const string lieDown = "lieDown";
        public const string standUp = "standUp";
        public const string jumpUp = "jumpUp";
        public const string slideOver = "slideOver";
        public const string specialAction = "specialAction";
    }

    /// <summary>
    /// stand and standing are distinct strings, as are crouch and crouching, so comparing against
    /// one form will not match the other.
    /// </summary>
    public struct Posture
    {
        public const string Default = " ";
        public const string crouch = "crouch";
        public const string stand = "stand";
        public const string standing = "standing";
        public const string crouching = "crouching";
        public const string lie = "lie";
    }

    /// <summary>
    /// Each value equals its field name except flmThw.
    /// </summary>
    public struct Weapon
    {
        public const string Default = " ";
        public const string ak47 = "ak47";
        public const string m9 = "m9";
        public const string spas = "spas";
        public const string m16 = "m16";
        public const string m249 = "m249";
        public const string mk11 = "mk11";
        public const string mp5 = "mp5";
        public const string bazooka = "bazooka";
        public const string grenade = "grenade";
        public const string minigun = "minigun";
        public const string m9_de = "m9_de";
        public const string dao12 = "dao12";
        public const string f2000 = "f2000";
        public const string p90 = "p90";
        public const string uts15 = "uts15";
        public const string pkm = "pkm";
        public const string glock = "glock";
        public const string dual_guns = "dual_guns";
        public const string baseball = "baseball";
        public const string fal = "fal";
        public const string hkg36 = "hkg36";
        public const string magnum = "magnum";
        public const string pp2000 = "pp2000";
        public const string ump = "ump";
        public const string uzi = "uzi";
        public const string aug = "aug";
        public const string krissVector = "krissVector";
        public const string mg3 = "mg3";
        public const string scar = "scar";
        public const string tavor = "tavor";
        public const string usas12 = "usas12";
        public const string m82 = "m82";
        public const string m60 = "m60";
        public const string dragunov = "dragunov";
        public const string ssg08 = "ssg08";
        public const string awp = "awp";
        /// <summary>
        /// The field name and the value differ; the string that is stored and compared is
        /// flmThrower.
        /// </summary>
        public const string flmThw = "flmThrower";
    }
}
