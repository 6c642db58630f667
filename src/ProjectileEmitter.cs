/*
 * Base class for projectile emitters. It holds the speed, the owner id and the hit resolver found
 * on the same object in Awake. The effect toggles forward to that resolver, so they need it to be
 * present. Subclasses implement Emit. Before a projectile lands, PrecomputeEnemyDamage applies its
 * expected effect to the enemy's future helmet and future hp, and marks the bullet for the final
 * kill camera when it will finish the fight.
 */
using UnityEngine;

public abstract class ProjectileEmitter : MonoBehaviour , IProjectileEmitter
{    
    /// <summary>
    /// -1 means no speed has been set; SetProjectileSpeed ignores zero and negative values, so this
    /// stays until a positive speed arrives.
    /// </summary>
    protected float _projectileSpeed = -1;
    protected string _ownerID = "Unknown";
    protected IProjectileHitResolver _projectileHitResolver;

    protected int _hittableObjectsMask;

    protected Enemy _enemy;
    protected EnemyPointer _pointer;
    protected Enemy.BodyPart _bodyPart;

    protected bool isUberEpicBullet;

    public bool DecalsEnabled { get { return _projectileHitResolver.DecalsEnabled; } set { _projectileHitResolver.DecalsEnabled = value; } }
    public bool ParticlesEnabled { get { return _projectileHitResolver.ParticlesEnabled; } set { _projectileHitResolver.ParticlesEnabled = value; } }
    public bool SoundsEnabled { get { return _projectileHitResolver.SoundsEnabled; } set { _projectileHitResolver.SoundsEnabled = value; } }

	public void Awake() {
        _projectileHitResolver = GetComponent<IProjectileHitResolver>();
	}

    public void SetSounds(PlayerSoundSet sounds){
	    if(_projectileHitResolver != null){
            _projectileHitResolver.SetSounds(sounds);
        }
    }
    
    public void SetProjectileSpeed (float speed) {
        if (speed > 0) {
            _projectileSpeed = speed;
        }
    }

    public void SetOwnerID (string ownerID) {
        _ownerID = ownerID;
    }

    public abstract GameObject Emit(Transform projectile, Ray projectilePath, float projectileDamage, out Vector3 projectileDestination,float damageEnvironment);

    protected void PrecomputeEnemyDamage (float bulletDamage, GameObject enemyGO,Vector3 hitPos) {
        // Both fields are cleared first so that a target without an EnemyPointer cannot reuse the
        // enemy from an earlier hit.
        _enemy = null;
        _pointer = null;

        _pointer = enemyGO.GetComponent<EnemyPointer>();
        if (_pointer != null) {
            _enemy = _pointer.enemyPointer;
        } else {
            DDebug.LogWarning ("Enemy should have EnemyPointer script attached", LogTags.defaultTag);
        }

        if (_enemy != null && !_enemy.Equals(null) && _enemy.alive) {
            // The collider's tag picks the body part; any tag other than head or limb counts as
            // body.
            _bodyPart = Enemy.BodyPart.body;
            if (enemyGO.tag == "EnemyHead") {
                _bodyPart = Enemy.BodyPart.head;
            } else if (enemyGO.tag == "EnemyLimb") {
                _bodyPart = Enemy.BodyPart.limb;
            } 

            // A future helmet absorbs one head hit completely: the flag is cleared and no hp is
            // lost.
            if (_bodyPart == Enemy.BodyPart.head && _enemy.futureHelmet) {
                _enemy.futureHelmet = false;
            } else {
                _enemy.futureHp -= EnemyHitHelpers.ComputeDamage(bulletDamage, _bodyPart);

                // Immortal enemies are floored at 1; for example, future hp 5 hit for 20 gives
                // -15, which is raised to 1.
                if (_enemy.immortal) {
                    _enemy.futureHp = Mathf.Max(_enemy.futureHp, 1);
                }
            }
            
            // A predicted kill marks the bullet only when the kill camera is enabled and the enemy
            // is either the last regular enemy of the last wave or the last target of a kill task.
            if (_enemy != null && _enemy.futureHp <= 0) {
                TaskKill taskKill = ChallengeBalance.instance.currentMission.MainTask as TaskKill;
                bool isLastEnemyInLastWave = PlayerManager.instance.EnemiesLeftInCurrentWave == 1 && _enemy.type == Enemy.Type.enemy && PlayerManager.instance.IsOnLastWave;

                bool isLastTaskKill = taskKill != null && taskKill.IsLastEnemyToKill(_enemy);
                if (PlayerManager.instance.playerWeapon.gameObject.GetComponent<CameraAnimations>().finalKillCamEnabled) {
                    if (isLastEnemyInLastWave || isLastTaskKill) {
                        isUberEpicBullet = true;
                    }
                }
            }
        } 
    }

    /// <summary>
    /// Announces that the board is about to be shot, before the hit lands; objects without an
    /// AbstractTargetBoard send nothing.
    /// </summary>
    protected void TargetBoardWillBeHit(GameObject targetBoard)
    {
        AbstractTargetBoard target = targetBoard.GetComponent<AbstractTargetBoard>();
        if (target)
        {
            Evt<AbstractTargetBoard>.Dispatch(AbstractTargetBoard.Events.TARGET_WILL_BE_SHOT, target);
        }
    }
}
