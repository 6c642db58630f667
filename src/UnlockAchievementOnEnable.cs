using UnityEngine ;

// This class unlocks the specified achievement (only once) when the gameObject is enabled.
// It can be used for unlocking the achievement in a given 3D-location by simply instantiating the
// gameObject with this component in the editor.
public class UnlockAchievementOnEnable : MonoBehaviour {
	public AchievementManager.AchievementKeys achievement ;

    /// <summary>
    /// Start runs once per component, so enabling the object again does not repeat the unlock call.
    /// </summary>
    private void Start ()
	{
        AchievementManager.UnlockAchievement ( achievement, false ) ;
	}
}
