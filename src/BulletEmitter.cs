/*
 * Emits a player bullet along a ray. A raycast against the enemy, default, floor and shield layers
 * picks the destination, and the tag of the hit object decides which side effects run immediately.
 * A MoveTo-then-Call sequence then flies the bullet there, resolves the hit and returns the bullet
 * to the pool. When an explosive hit will kill the final enemy while the kill cam is on, the
 * flight is not started. The bullet and its hit call are stored instead and run only when the
 * "UberEpicHit" event fires.
 */
using UnityEngine;
using System;
using UnityHelpers;

#region Main Class : BulletEmitter

public class BulletEmitter : ProjectileEmitter
{
    #region Fields and Properties

    /// <summary>
    /// Default speed, used when _projectileSpeed is negative at Start.
    /// </summary>
    public const float BULLET_SPEED = 100;

    #endregion

    #region Private Fields
    
    float _time;
    /// <summary>
    /// These hold the latest emit's sequence, hit call and held bullet. Each Emit overwrites them,
    /// so UberEpicHit replays only the most recent bullet.
    /// </summary>
    Sequence _sequence;
    MoveTo _moveTo;
    Call _call;
    Transform _bullet;
    bool isUberEpicBarrel = false;

    #endregion

    #region Monobehaviour Lifecycle
    
    public void Awake() {
        base.Awake();

        _hittableObjectsMask = LayerMask.GetMask(new string[] {"Enemies", "Default", "Floor", "Shield"});
        
        Evt.Register("UberEpicHit", UberEpicHit);    
    }
    
    public void Start() {
        if(_projectileSpeed < 0) {
            _projectileSpeed = BULLET_SPEED;
        }
    }

    #endregion
    
    #region Public Methods
    
    void UberEpicHit() {
        if(_call != null && _bullet != null) {
            _call.Start(_bullet.gameObject);
        }
    }

    public override sealed GameObject Emit(Transform bullet, Ray bulletPath, float bulletDamage, out Vector3 bulletDestination, float environmentDamage = 0.5f) {
        RaycastHit hit;

        if(Physics.Raycast(bulletPath, out hit, Mathf.Infinity, _hittableObjectsMask)) {
            
            GameObject collider = hit.collider.gameObject;
            Vector3 hitPoint = hit.point;

            bulletDestination = hitPoint;
            
            // All three enemy tags precompute damage the same way before the bullet arrives.
            if(collider.tag == "Enemy") {
                PrecomputeEnemyDamage(bulletDamage, collider, hitPoint);
            } else if (collider.tag == "EnemyHead") {
                PrecomputeEnemyDamage(bulletDamage, collider, hitPoint);
            } else if (collider.tag == "EnemyLimb") {
                PrecomputeEnemyDamage(bulletDamage, collider, hitPoint);
            } else if(collider.tag == "TargetWoodenBoard" || collider.tag == "TargetMetalBoard") {
                TargetBoardWillBeHit(collider.gameObject);
            } else if(collider.tag == "Exploding Object") {
                Transform Dynamic = null;
                CameraAnimations camAnim = PlayerManager.instance.playerWeapon.gameObject.GetComponent<CameraAnimations>();
                Dynamic = GameObject.Find("Dynamic").transform;
                int enemiesInRadius = 0;

                // Only active children of "Dynamic" with an Enemy component count. Distance is
                // compared squared against the squared explosion radius, which avoids a square
                // root.
                foreach (Transform trans in Dynamic)
                {
                    var enemyComp = trans.GetComponent<Enemy>();
                    if (!trans.gameObject.activeSelf || !enemyComp)
                        continue;

                    if( (trans.position - collider.transform.position).sqrMagnitude < collider.GetComponentInChildren<ObjectExplosion>().explosionRadius * collider.GetComponentInChildren<ObjectExplosion>().explosionRadius)
                    {
                        if (enemyComp != null && enemyComp.alive && !enemyComp.immuneToBarrelDamage)
                        {
                            enemiesInRadius++;

                            var currentMission = ChallengeBalance.instance.currentMission;
                            var taskKill = currentMission.MainTask as TaskKill;

                            // enemiesInRadius counts the qualifying enemies found so far, so the
                            // last-wave test holds once they cover every enemy left in the final
                            // wave.
                            var isInLastWave = PlayerManager.instance.EnemiesLeftInCurrentWave <= enemiesInRadius && enemyComp.type == Enemy.Type.enemy && PlayerManager.instance.IsOnLastWave;
                            var isLastMainMissionTaskEnemy = taskKill != null && taskKill.IsLastEnemyToKill(enemyComp);

                            camAnim.enemiesInExplosionRadius.Add(enemyComp);

                            // When the kill cam is on and this explosion finishes the wave or the
                            // main kill task, the bullet is held back and the enemy is remembered
                            // for the camera.
                            if(camAnim.finalKillCamEnabled) {
                                if(isInLastWave || isLastMainMissionTaskEnemy) {
                                    isUberEpicBullet = true;
                                    camAnim.lastEnemyInExplosionRadius = enemyComp;
                                }
                            }
                        }
                    }
                }
            }

            // Flight time is distance over speed: a hit 50 units away at the default 100 takes 0.5
            // s.
            _time = (hitPoint - bulletPath.origin).magnitude / _projectileSpeed;

            bullet.LookAt(hitPoint);

            _call = new Call(delegate {
                _projectileHitResolver.Hit(collider, hit, bulletPath, bulletDamage, _ownerID, environmentDamage);
                BulletsPool.instance.ReleasePlayerBullet(bullet);
            });

            if(isUberEpicBullet == false) {
                _moveTo = new MoveTo(hitPoint, _time, false);
                _sequence = new Sequence(_moveTo, _call);
                _sequence.Start(bullet.gameObject);
            } else {
                _bullet = bullet;
            }
            
            return collider;
            
        } else {
            // A miss still flies 20 units along the ray, which takes 0.2 s at speed 100, and then
            // returns to the pool. The null result tells the caller nothing was hit.
            Vector3 hitPoint = bulletPath.origin + bulletPath.direction * 20;

            bulletDestination = hitPoint;

            bullet.LookAt(hitPoint);
            
            _time = (hitPoint - bulletPath.origin).magnitude / _projectileSpeed;
            _moveTo = new MoveTo(hitPoint, _time, false);   
            _call = new Call(delegate{
                BulletsPool.instance.ReleasePlayerBullet(bullet);
            });
            _sequence = new Sequence(_moveTo, _call);
            _sequence.Start(bullet.gameObject);
            
            return null;
        }
    }

    #endregion
}

#endregion
