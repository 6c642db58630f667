/// <summary>
/// Sets TimeScale.scale from three static flags: pause, slow-motion boost and a bullet-time
/// animation. While bullet time is on, none of the property setters write the scale. When bullet
/// time ends outside a pause, the scale returns to 0.25 with the boost or 1 without it. Pausing
/// sets the scale to 1, and unpausing restores the boost or normal scale. Changing the boost writes
/// the scale only when the game is neither paused nor in bullet time. ResetTimeScale clears every
/// flag and sets the scale to 1.
/// </summary>
public static class TimeScaleController
{
    public const float NORMAL_TIME_SCALE = 1f;
    public const float GAME_PAUSED_SCALE = 1f;
    public const float SLOW_MOTION_BOOST_SCALE = 0.25f;

    private static bool gamePaused = false;
    private static bool slowMotionBoost = false;
    private static bool bulletTimeAnim = false;

    public static void ResetTimeScale()
    {
        TimeScale.scale = NORMAL_TIME_SCALE;
        slowMotionBoost = false;
        bulletTimeAnim = false;
        gamePaused = false;
    }

    public static bool GamePaused
    {
        get { return gamePaused; }
        set 
        { 
            gamePaused = value;
            if ( gamePaused )
            {
                if (bulletTimeAnim) return;
                TimeScale.scale = NORMAL_TIME_SCALE;
            }
            else 
            {
                if (bulletTimeAnim) return;
                if ( slowMotionBoost ) TimeScale.scale = SLOW_MOTION_BOOST_SCALE;
                else TimeScale.scale = NORMAL_TIME_SCALE;
            }
        }
    }

    public static bool BulletTimeAnim
    {
        get { return bulletTimeAnim; }
        set
        {
            bulletTimeAnim = value;
            if (gamePaused) return;

            if (!bulletTimeAnim)
            {
                if (slowMotionBoost) TimeScale.scale = SLOW_MOTION_BOOST_SCALE;
                else TimeScale.scale = NORMAL_TIME_SCALE;
            }
        }
    }

    public static bool SlowMotionBoost
    {
        get { return slowMotionBoost; }
        set 
        { 
            slowMotionBoost = value;
            if ( gamePaused ) return;
            if ( bulletTimeAnim ) return;

            if (slowMotionBoost)
            {
                TimeScale.scale = SLOW_MOTION_BOOST_SCALE;
            }
            else 
            {
                if ( bulletTimeAnim ) return;
                TimeScale.scale = NORMAL_TIME_SCALE;
            }
        }
    }
}
