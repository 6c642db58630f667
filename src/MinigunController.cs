/*
 * Spins a minigun barrel and plays its sounds as a special weapon controller. SetItem derives a
 * maximum spin speed from the item's rate of fire and an acceleration that reaches it in
 * FIRST_SHOT_DELAY seconds. Starting or stopping the weapon flips the acceleration sign, Update
 * integrates speed and turns the barrel, and CanShoot is true only at full speed. Warm-up,
 * between-series and cool-down clips share one AudioSource, and a delayed warm-up call is kept so
 * it can be aborted.
 */
using UnityEngine;
using UnityHelpers;

public class MinigunController : MonoBehaviour, SpecialWeaponController
{
    private const float FIRST_SHOT_DELAY = 1f;
    private const float MINIGUN_BARRELS = 6;
    private const float MINS_PEED = 0;

    public Transform minigunCanon;

    private WeaponItem _weaponItem;
    private WeaponSoundsSet _sounds;

    AudioSource _audioSource;

    private Sequence _startingSoundDelayedCall;

    // Minigun params

    private float _minigunCanonAgnel;
    private float _onSpeedUpAcceleration;
    private float _onSlowDownAcceleration;

    private float _currentAcceleration;
    private float _currentSpeed;
    private float _maxSpeed;

    bool _isWeaponStarted;
    bool _initialized;

    bool _instantlySpeedUp = true;

    /// <summary>
    /// Firing waits until the barrel has fully spun up, about one second after StartWeapon once
    /// SetItem has set the acceleration.
    /// </summary>
    public bool CanShoot
    {
        get { return this._currentSpeed >= this._maxSpeed; }
    }

    public void OnEnable()
    {
        if (this.minigunCanon == null)
        {
            DDebug.LogError("Minigun canon transform was not set.", LogTags.defaultTag);
        }

        this._audioSource = this.gameObject.SafeComponent<AudioSource>();
        // The barrel's Y angle is cached so Update keeps decreasing it from where the model
        // starts.
        this._minigunCanonAgnel = this.minigunCanon.localRotation.eulerAngles.y;
        this._currentAcceleration = 0;
    }

    public void OnDisable()
    {
        CancelSpecialWeaponStartingSound();

        this._currentAcceleration = this._currentSpeed = 0;

        this.StopWeapon();
        this._audioSource.Stop();
        this._audioSource.clip = null;
    }

    void Update()
    {
        // Speed is in degrees per second and is clamped between 0 and _maxSpeed, so spin-up and
        // slow-down stop at those limits while the acceleration stays set.
        this._currentSpeed += this._currentAcceleration * Time.deltaTime;

        if(this._currentSpeed < 0)
        {
            this._currentSpeed = 0;
        }
        else if (this._currentSpeed > this._maxSpeed)
        {
            this._currentSpeed = this._maxSpeed;
        }

        this._minigunCanonAgnel -= this._currentSpeed * Time.deltaTime;
        // The Z angle is fixed at 90 and only Y changes, overwriting any other rotation on the
        // barrel each frame.
        this.minigunCanon.localRotation = Quaternion.Euler(0, this._minigunCanonAgnel, 90);
    }

    public void SetItem(WeaponItem value, WeaponSoundsSet sounds)
    {
        _weaponItem = value;
        _sounds = sounds;

        float speedFactor = 33.333332f;
        // For example, a RateOfFire of 6 gives a maximum of about 200 degrees per second, and with
        // FIRST_SHOT_DELAY of 1 an acceleration of 200 per second squared.
        _maxSpeed = speedFactor * _weaponItem.RateOfFire;

        // With this false, StartWeapon and StopWeapon go through the acceleration branches after
        // SetItem.
        this._instantlySpeedUp = false;

        if(!this._instantlySpeedUp)
        {
            this._onSpeedUpAcceleration = (_maxSpeed / FIRST_SHOT_DELAY);
        }

        this._onSlowDownAcceleration = -this._onSpeedUpAcceleration;

        _initialized = true;
    }

    public void OnShootingStart()
    {
        if (!this._isWeaponStarted)
        {
            this.StartWeapon();
        }
    }

    public void OnShoot()
    {
        // Each shot cuts whatever clip is playing, such as the warm-up or the looping
        // between-series sound.
        this._audioSource.Stop();
    }

    public void OnShootingStop()
    {
        if (this._isWeaponStarted && this._initialized)
        {
            this.PlaySoundBetweenSeries();
        }
    }

    public void OnWeaponHide()
    {
    }

    public void OnWeaponShow()
    {
    }
    public void OnReload()
    {
        // Stops weapon on reload
        StopWeapon();
    }

    private void StartWeapon()
    {
        if (this._isWeaponStarted)
        {
            return;
        }

        // Speed is reset on each start, so a barrel still slowing down spins up again from rest.
        this._currentSpeed = 0;

        if (this._instantlySpeedUp)
        {
            this._currentSpeed = this._maxSpeed;
        }
        else
        {
            this._currentAcceleration = this._onSpeedUpAcceleration;
        }

        PlayWarmUpSound();

        this._isWeaponStarted = true;
    }

    void StopWeapon()
    {
        if (this._instantlySpeedUp)
        {
            this._currentSpeed = 0;
        }
        else
        {
            this._currentAcceleration = this._onSlowDownAcceleration;
        }

        PlayCoolDownSound();

        this._isWeaponStarted = false;
    }

    void PlayWarmUpSound()
    {
        if (this._initialized && this._sounds.startShootingSounds.Length > 0)
        {
            AudioClip clip = this._sounds.startShootingSounds[Random.Range(0, this._sounds.startShootingSounds.Length)];

            // A clip longer than one second plays at once; a shorter one is delayed by the
            // remainder so it ends one second after the start, e.g. a 0.4 s clip starts 0.6 s
            // later.
            float delayCallTime = clip.length - 1;

            this._audioSource.clip = clip;
            this._audioSource.loop = false;

            if (delayCallTime > 0)
            {
                this._audioSource.Play();
            }
            else
            {
                this._audioSource.time = 0;

                // Any earlier pending warm-up call is aborted so two delayed plays cannot stack.
                CancelSpecialWeaponStartingSound();

                this._startingSoundDelayedCall = Delayed.Call(-delayCallTime, () =>
                {
                    this._audioSource.Play();
                });
            }
        }
    }

    void PlayCoolDownSound()
    {
        if (!this._initialized)
        {
            return;
        }

        this._audioSource.Stop();

        this._audioSource.clip = this._sounds.stopShootingSounds[Random.Range(0, this._sounds.stopShootingSounds.Length)];
        this._audioSource.loop = false;

        this._audioSource.time = 0;
        this._audioSource.Play();
    }

    void PlaySoundBetweenSeries()
    {
        this._audioSource.Stop();

        this._audioSource.clip = this._sounds.betweenShotsSounds[Random.Range(0, this._sounds.betweenShotsSounds.Length)];
        this._audioSource.loop = true;

        this._audioSource.time = 0;
        this._audioSource.Play();
    }


    void CancelSpecialWeaponStartingSound()
    {
        if (this._startingSoundDelayedCall != null)
        {
            this._startingSoundDelayedCall.Abort();
        }
        this._startingSoundDelayedCall = null;
    }
}
