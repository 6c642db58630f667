/// <summary>
/// Static string constants for Google Play Games achievement and event keys. Each value is its
/// field name in upper case with an _ID suffix. Entries are unordered, and the kill and headshot
/// thresholds of 50, 100 and 500 are scattered among them.
/// </summary>
public static class GooglePlayGamesConstants
{
    /// <summary>
    /// achievement_ and event_ fields are interleaved. Their values keep the same prefix in upper
    /// case, so callers can tell the two kinds apart from the string alone.
    /// </summary>
    public const string achievement_enemy_unlocked_commander = "ACHIEVEMENT_ENEMY_UNLOCKED_COMMANDER_ID";
    /// <summary>
    /// Gold and eagles each have an earned and a spent event; the earned counterparts appear
    /// further down.
    /// </summary>
    public const string event_gold_spent = "EVENT_GOLD_SPENT_ID";
    public const string achievement_harbour_completed = "ACHIEVEMENT_HARBOUR_COMPLETED_ID";
    public const string achievement_500_kills = "ACHIEVEMENT_500_KILLS_ID";
    public const string event_eagles_spent = "EVENT_EAGLES_SPENT_ID";
    public const string achievement_enemy_unlocked_johny_rocket = "ACHIEVEMENT_ENEMY_UNLOCKED_JOHNY_ROCKET_ID";
    public const string achievement_500_headshots = "ACHIEVEMENT_500_HEADSHOTS_ID";
    public const string achievement_enemy_unlocked_doctor_boom = "ACHIEVEMENT_ENEMY_UNLOCKED_DOCTOR_BOOM_ID";
    public const string achievement_tutorial_completed = "ACHIEVEMENT_TUTORIAL_COMPLETED_ID";
    public const string achievement_100_headshots = "ACHIEVEMENT_100_HEADSHOTS_ID";
    public const string achievement_50_headshots = "ACHIEVEMENT_50_HEADSHOTS_ID";
    public const string event_mission_failed = "EVENT_MISSION_FAILED_ID";
    public const string achievement_first_special_ops_completed = "ACHIEVEMENT_FIRST_SPECIAL_OPS_COMPLETED_ID";
    public const string achievement_enemy_unlocked_crazy_knight = "ACHIEVEMENT_ENEMY_UNLOCKED_CRAZY_KNIGHT_ID";
    public const string achievement_enemy_unlocked_iron_head = "ACHIEVEMENT_ENEMY_UNLOCKED_IRON_HEAD_ID";
    public const string achievement_enemy_unlocked_suicide_ted = "ACHIEVEMENT_ENEMY_UNLOCKED_SUICIDE_TED_ID";
    public const string event_eagles_earned = "EVENT_EAGLES_EARNED_ID";
    public const string achievement_50_kills = "ACHIEVEMENT_50_KILLS_ID";
    public const string event_gold_earned = "EVENT_GOLD_EARNED_ID";
    public const string achievement_metro_completed = "ACHIEVEMENT_METRO_COMPLETED_ID";
    public const string event_mission_completed = "EVENT_MISSION_COMPLETED_ID";
    public const string achievement_100_kills = "ACHIEVEMENT_100_KILLS_ID";
    /// <summary>
    /// Completes the mission trio together with the completed and failed events.
    /// </summary>
    public const string event_mission_started = "EVENT_MISSION_STARTED_ID";
}
