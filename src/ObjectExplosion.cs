using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class ObjectExplosion : MonoBehaviour {
    #region ReferencesToScene
    
    /// <summary>
    /// Static: found once by the first instance and shared by all barrels.
    /// </summary>
    private static Transform enemiesNode;	// the parent object holding all enemies
    
    #endregion
    
    private bool alreadyExploded = false;
    
    public float explosionRadius = 4.5f;	// the radius in which the enemies are exposed to the blast
    /// <summary>
    /// Damage falls off linearly: damage * (radius - distance) / radius. With 10000 and radius 4.5,
    /// an enemy at 2.25 takes 5000.
    /// </summary>
    public float explosionDamage = 10000;	// the burst damage maximum (at the center of the explosion,
						        // although diverges according to the distribution curve
                                //   of the explosion. The outer edge dealing no damage)
    public float coinMultiplier = 2;   // additional coins are droped on explosion (usually it is usage of barrel). This is multiplier for chest droped.
    public int notificationMinimumKillCount = 2;
    
    List<GameObject> emittersCopy = new List<GameObject>();
    
    [Header("Controlled explosion")]
    public string eventName = "explosion";
    #region Initialization

    void Awake()
    {
        Transform wholeObject = gameObject.transform;	// exploding object

        // hide the sucking holes and hide and stop the emitters which make the explosion

        Transform child;
        for ( int i = 0; i < wholeObject.childCount; i++ )
        {
            child = wholeObject.GetChild( i );
            child.gameObject.SetActive( false );
            
            ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem>();
            ParticleEmitter particleEmitter = child.gameObject.GetComponent<ParticleEmitter>();
            if ( ps )
            {
                ps.Stop();
            }
            if ( particleEmitter )
            {
                particleEmitter.emit = false;
                // Each legacy emitter is copied and reparented to the barrel root at its origin;
                // these copies are not touched by the later loops.
                emittersCopy.Add(UnityEngine.Object.Instantiate(particleEmitter.gameObject));
            }
            
        }
        foreach(var go in emittersCopy)
        {
            go.transform.parent = wholeObject;
            go.transform.localPosition = Vector3.zero;
        }

        alreadyExploded = false;
        RegisterEvents();
    }
    
    /// <summary>
    /// Start hides children again, including copies made in Awake, then waits in 0.5 s steps until
    /// an object named "Dynamic" exists.
    /// </summary>
    IEnumerator Start()
    {
        Transform wholeObject = gameObject.transform;	// exploding object

        // hide the sucking holes and hide and stop the emitters which make the explosion

        Transform child;
        for ( int i = 0; i < wholeObject.childCount; i++ )
        {
            child = wholeObject.GetChild( i );
            child.gameObject.SetActive( false );
            
            ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem>();
            ParticleEmitter particleEmitter = child.gameObject.GetComponent<ParticleEmitter>();
            if ( ps )
            {
                ps.Stop();
            }
            if ( particleEmitter )
            {
                particleEmitter.emit = false;
            }
            
        }
        
        while ( enemiesNode == null )
        {
            GameObject dynamicNode = GameObject.Find("Dynamic");
            if ( dynamicNode )
                enemiesNode = dynamicNode.transform;
            if ( enemiesNode )
                break;
            
            yield return new WaitForSeconds(0.5f);
        }

        alreadyExploded = false;
    }
    
    #endregion
    
    public void StartExplosion()
    {
        // Guards against a second blast from both the event and a direct call.
        if (alreadyExploded)
            return;
        
        GetComponent<AudioSource>().Play();
        
        alreadyExploded = true;

        Evt.Dispatch("BarrelExploded");
        Transform wholeObject = gameObject.transform;	// exploding object
        
        // show the explosion as many fog particles released
        // show the sucking holes as many sucking particles are being emitted
        
        Transform child = null;
        for ( int i = 0; i < wholeObject.childCount; i++ )
        {
            child = wholeObject.GetChild( i );
            child.gameObject.SetActive( true );
            
            ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem>();
            ParticleEmitter particleEmitter = child.gameObject.GetComponent<ParticleEmitter>();
            if ( ps )
            {
                ps.Play();
            }
            if ( particleEmitter )
            {
                particleEmitter.emit = true;
            }
            
        }
        
        // Climbs parents while they are tagged "Exploding Object"; parent ends as the topmost
        // tagged transform, which is the one launched.
        child = wholeObject;
        Transform parent;
        do
        {
            parent = child;
            child = parent.parent;
        } while (child.gameObject.tag == "Exploding Object");

        // damage all the enemies inside the explosion radius
        int killCount = 0;
        // Needs enemiesNode found in Start; exploding earlier throws.
        foreach ( Transform enemy in enemiesNode )
        {
            if ( !enemy.gameObject.activeSelf )
                continue;
            
            Vector3 offset = enemy.position - wholeObject.position;
            
            // if enemy is in the sphere
            if ( offset.sqrMagnitude < explosionRadius*explosionRadius )
            {
                // calculate how much damage the enemy deserves based on the distance of the burst away from the center
                // then slap the enemy with it

                Enemy enemyScript = enemy.gameObject.GetComponent<Enemy>();
                if (enemyScript != null && enemyScript.alive && !enemyScript.immuneToBarrelDamage)
                {
                    EnemyHitHelpers.HitEnemyLogic(enemyScript, explosionDamage*(explosionRadius - offset.magnitude)/explosionRadius, enemy.position + new Vector3(0f, 1.5f, 0f), true, coinMultiplier);
                    // Only normal enemies killed by this blast are counted.
                    if ( !enemyScript.alive && enemyScript.type == Enemy.Type.enemy )
                    {
                        killCount++;
                    }
                }
                else
                {
                    // are there grenades to be exploded? who might have gotten into the blast radius by force?
                    GrenadeExplosion grenadeScript = enemy.gameObject.GetComponent<GrenadeExplosion>();
                    if ( grenadeScript )
                    {
                        EnemyHitHelpers.GrenadeHit(grenadeScript.gameObject);
                    }
                }
                
            }
        }

        Vector3 newPos = parent.position;
        // Random.Range with ints returns an int: rise of 20 to 49, sideways -15 to 14.
        newPos.y += UnityEngine.Random.Range(20,50);
        newPos.x += UnityEngine.Random.Range(-15,15);
        newPos.z+= UnityEngine.Random.Range(-15,15);
        LTDescr tween = LeanTween.move(parent.gameObject, newPos, 5f);
        tween.setEase(LeanTweenType.easeOutSine);
        tween.onComplete = () =>{
            // Destroys the grandparent of this object, not the launched transform, after the 5 s
            // flight.
            Destroy(transform.parent.transform.parent.gameObject);
        };
        tween = LeanTween.rotateLocal(parent.gameObject, UnityEngine.Random.onUnitSphere * 50, 0.2f);
        tween.setEase(LeanTweenType.easeInSine);
    }

    #region Event Handling

    private void RegisterEvents()
    {
        Evt.Register(eventName, StartExplosion);
    }

    private void UnregisterEvents()
    {
        Evt.Unregister(eventName, StartExplosion);
    }

    private void OnDestroy()
    {
        UnregisterEvents();
    }

    #endregion
}
