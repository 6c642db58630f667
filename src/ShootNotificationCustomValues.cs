using UnityEngine;

/// <summary>
/// Other settings for the shoot notification (the triangles around an enemy about to fire) of
/// one enemy, used by the tutorial to point that enemy out. Enabled, it puts its values on the
/// ShootNotificationSetter of the same enemy; disabled, it puts the setter's own values back.
/// </summary>
public class ShootNotificationCustomValues : MonoBehaviour
{
    public bool trianglesEnabled = true;
    public bool classicColours = false;
    public float appearTime = 0.3f;
    public float afterHitDisappearTime = 0.3f;

    private ShootNotificationSetter _setter;
    private bool _applied;
    private bool _savedTriangles;
    private bool _savedClassicColours;
    private float _savedAppearTime;
    private float _savedDisappearTime;

    private void OnEnable()
    {
        if (_setter == null)
        {
            Enemy enemy = GetComponentInParent<Enemy>();
            _setter = enemy != null
                ? enemy.GetComponentInChildren<ShootNotificationSetter>()
                : GetComponentInChildren<ShootNotificationSetter>();
        }
        if (_setter == null || _applied)
        {
            return;
        }
        _savedTriangles = _setter.trianglesEnabled;
        _savedClassicColours = _setter.classicColours;
        _savedAppearTime = _setter.appearTime;
        _savedDisappearTime = _setter.afterHitDisappearTime;

        _setter.trianglesEnabled = trianglesEnabled;
        _setter.classicColours = classicColours;
        _setter.appearTime = appearTime;
        _setter.afterHitDisappearTime = afterHitDisappearTime;
        _applied = true;
    }

    private void OnDisable()
    {
        if (_setter == null || !_applied)
        {
            return;
        }
        _setter.trianglesEnabled = _savedTriangles;
        _setter.classicColours = _savedClassicColours;
        _setter.appearTime = _savedAppearTime;
        _setter.afterHitDisappearTime = _savedDisappearTime;
        _applied = false;
    }
}
