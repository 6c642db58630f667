/*
 * Tracks the player's health and armour, applies incoming damage and plays hit, death and revive
 * sounds. Awake fills health from UserPreferences.PlayerHP plus any kevlar item's health, and
 * records that as the start value that Health divides by. While a DieHardItem is active, health is
 * set to a fixed large value and the real value waits in previousHealth. Healing during that time
 * goes to previousHealth, and CancelImmortal restores it. Damage and death are reported through
 * Evt events and the PlayerManager singleton.
 */
using System;
using UnityEngine;

public class PlayerHealth : MortalGameObject
{
    #region variables
    public GameObject CameraControllerOwner;
    public CameraShaker cameraShaker;

    public int DefaultStartingHostageCount = 3;

    public float DefaultStartingArmour = 0f;
    /// <summary>
    /// Share of armour-absorbed damage that never reaches health. At 0.5, half of what armour takes
    /// is also removed from health.
    /// </summary>
    public float damageGrabedByArmour = 0.5f;

    private float _health; 
    private float _startHealth; //health at start of game
    private float _armour; //armoud remaining

    public PlayerSoundSet playerSoundSet;

    private AudioSource audioSource; //To play sound effects

    private DieHardItem immortal;
    private float immortalElapsed;

    public KevlarItem kevlarItem;
    #endregion

    PlayerWeapon playerWeapon;

    public float previousHealth;
    #region functions

    #region initialization
    public void Awake(){
        cameraShaker = GetComponent<CameraShaker>();

        audioSource = gameObject.GetComponent<AudioSource>();
        if(!audioSource) {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // forceReset refills health whatever its value. This must run before _startHealth is
        // captured below, so the start value is full health.
        revivePlayerLogic(true);

        playerWeapon = gameObject.GetComponent<PlayerWeapon>();
        _startHealth = _health;
    }

    public void Update()
    {
        if (UnityHelpers.MonoSingleton<PlayerManager>.instance.paused)
        {
            return;
        }

        UpdateImmortal();
    }

    public bool HasImmortal => immortal != null;

    public float Health {
        // Fraction of starting health. During a DieHard effect it is far above 1 because of the
        // value ApplyDieHard sets.
        get { return _health / _startHealth; }
        set { _health = value; }
    }

    public float HealthValue {
        get { return _health; }
    }

    public float Armour {
        get { return _armour; }
        set { _armour = value; }
    }
    #endregion

    public bool ApplyDieHard(DieHardItem dieHard)
    {
        // Dead players cannot receive the effect.
        if (_health <= 0)
            return false;

        // Only the first activation saves real health, so stacking effects never saves the large
        // placeholder value.
        if (immortal == null)
            previousHealth = _health;

        // An item with an equal or longer duration replaces the current one and restarts the
        // timer. A shorter one is ignored, but the call still returns true.
        if (immortal == null || immortal.duration <= dieHard.duration)
        {
            immortal = dieHard;
            immortalElapsed = 0f;
        }

        _health = 666777;

        return true;
    }

    void UpdateImmortal()
    {
        // The timer advances only while shooting is enabled and boosts are not paused.
        if (playerWeapon.ShootingEnabled && immortal != null && UnityHelpers.MonoSingleton<PlayerManager>.instance.boostsArePaused == false)
        {
            immortalElapsed += Time.deltaTime;

            // Reports progress as elapsed divided by Duration, which reaches 1 when the effect
            // ends.
            Evt<float>.Dispatch(immortal.itemKey + "_timeUpdate", immortalElapsed / immortal.Duration);

            if (immortalElapsed >= immortal.Duration)
                CancelImmortal();
        }
    }

    public void CancelImmortal()
    {
        if (immortal != null)
        {
            _health = previousHealth;
            Evt.Dispatch(immortal.itemKey + "_end");
            immortal = null;
        }
    }

    public void RestoreHealth(float restorePercentage)
    {
        if (immortal != null)
        {
            // Caps the saved value at starting health.
            previousHealth = Mathf.Min(previousHealth + _startHealth * restorePercentage, _startHealth);
            return;
        }

        // Example: with start 100 and restorePercentage 0.25, health 40 becomes 65. Health 90
        // becomes 115 and is clamped to 100.
        _health += _startHealth * restorePercentage;

        if (_health > _startHealth) 
        { 
            _health = _startHealth;
        }
    }

    public override bool TakeDamage(float damageValue, Vector3 hitPosition)
    {
        // Default floor. A later clamp raises anything below 0 to 0, so only the floor of 1 below
        // changes the outcome.
        float minValue = - 1f;

        ChallengeMission mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;

        // For early primary missions in the harbor world that aren't finished, health can't go below
        // 1, so the player can't die.
        if (mission.missionType == ChallengeMission.Type.primary && mission.missionIndex < 4 && mission.missionSet.world == ChallengeMissionSet.World.harbor && !mission.Finished)  
        {
            minValue = 1f;
        }

        // An active DieHard effect blocks all damage and returns false.
        if (immortal)
        {
            Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major shot but immortal");
            return false;
        }

        if (_health <= 0)
            return false; //dead;

        if (damageValue <= 0)
            return false; //no damage

        //this is actually kevlar - distribute the damage between health and armour/kelvar (kevlar first)
        float armourHit = (_armour > damageValue) ? (damageValue) : (_armour);
        float healthHit = damageValue - armourHit;

        _armour -= armourHit;
        _health -= armourHit *(1 - damageGrabedByArmour) + healthHit;

        _health = Mathf.Max(minValue, _health);
        if(_armour < 0f)
            _armour = 0f;

        if(_health < 0f)
            _health = 0f;

        // Death is reported to PlayerManager. Otherwise the camera shakes and the UI receives the
        // new absolute health.
        if(_health <= 0f){
            Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major takes damage: " + damageValue + " and dies");

            PlayerDeathSound();
            
            UnityHelpers.MonoSingleton<PlayerManager>.instance.PlayerDie(true);
        }
        else
        {
            cameraShaker.Shake(hitPosition);

            Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major takes damage: " + damageValue + "; health left: " + _health);

            Evt<float>.Dispatch("PlayerHealth.HealthChanged", _health); //Will update the UI with the right values

            PlayerHitSound();
        }

        // Both events fire whether the player died or survived.
        Evt.Dispatch("PlayerTookDamage");

        // Sends the 0–1 fraction, not the absolute value.
        Evt<float>.Dispatch("CurrentHealthForBloodSplatter", Health);

        return true;
    }

    public bool HostageKilled(bool ally){

        // Kills a living player outright, whatever their remaining health. Returns false if
        // already dead.
        if(_health <= 0f)
            return false; //dead;

        PlayerDeathSound();

        UnityHelpers.MonoSingleton<PlayerManager>.instance.PlayerDieByHostages(ally);

        return true;
    }

    public void revivePlayer(){
        PlayerReviveSound();
        revivePlayerLogic();
    }

    public void revivePlayerLogic(bool forceReset = false){
        // Without forceReset, health is refilled only when the player is dead. Armour resets
        // together with health.
        if (_health <= 0 || forceReset) {
            _health = UserPreferences.PlayerHP + (kevlarItem != null ? kevlarItem.Health : 0f);//Current health + health from kevlar
            _armour = DefaultStartingArmour;
        }
    }


    #region sounds

    private void PlayerHitSound()
    {
        SoundAsset vfx = playerSoundSet.getBeingHitSound();
        if (vfx)
        {
            audioSource.PlayOneShot(vfx.clip, vfx.volume);
        }
    }

    private void PlayerDeathSound()
    {
        SoundAsset vfx = playerSoundSet.getDeathSound();
        if(vfx)
        {
            audioSource.PlayOneShot(vfx.clip, vfx.volume);
        }
    }

    private void PlayerReviveSound()
    {
        SoundAsset vfx = playerSoundSet.getReviveSound();
        if(vfx)
        {
            audioSource.PlayOneShot(vfx.clip, vfx.volume);
        }
    }

    public void PlayerLevelStartSound()
    {
        SoundAsset vfx = playerSoundSet.getLevelStartSound();
        if(vfx)
        {
            audioSource.PlayOneShot(vfx.clip, vfx.volume);
        }
    }

    private void PlayerHealedSound(bool bigMedikit)
    {
        SoundAsset vfx = bigMedikit ? playerSoundSet.getHealedSound() : playerSoundSet.getHealedSound();
        if(vfx)
        {
            audioSource.PlayOneShot(vfx.clip, vfx.volume);
        }
    }

    #endregion

    #endregion
}

class WeaponState{
    /// <summary>
    /// Holds a weapon's shot delay and the bullets left in its clip.
    /// </summary>
    public float shootDelay;
    public int clipBulletsLeft;
}
