/*
 * Forwards an OnClick message to the assigned weapon's UseKnife.
 */
using UnityEngine;

public class UseKnifeButton : MonoBehaviour {

    public PlayerWeapon weapon;

    void OnClick()
    {
        weapon.UseKnife();
    }
}
