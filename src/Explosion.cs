/*
 * Children are deactivated with their particles stopped in Awake, and again in Start. Start then
 * calls StartExplosion, so the explosion plays once when the object starts. StartExplosion plays
 * the AudioSource and reactivates every child. It plays each child's ParticleSystem and turns on
 * legacy ParticleEmitter emission. It can be called again later to replay.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
    void Awake()
    {
        for(int i = 0; i < transform.childCount; i++)
        {
            Transform childTransform = transform.GetChild(i);
            childTransform.gameObject.SetActive(false);

            ParticleSystem ps = childTransform.gameObject.GetComponent<ParticleSystem>();
            ParticleEmitter pe = childTransform.gameObject.GetComponent<ParticleEmitter>();
            
            // Unity objects convert to false when missing, so children without either component
            // are only deactivated.
            if(ps)
            {
                ps.Stop();
            }
            
            if(pe)
            {
                pe.emit = false;
            }
        }
    }

	// Use this for initialization
	void Start ()
    {
        for(int i = 0; i < transform.childCount; i++)
        {
            Transform childTransform = transform.GetChild(i);
            childTransform.gameObject.SetActive(false);

            ParticleSystem ps = childTransform.gameObject.GetComponent<ParticleSystem>();
            ParticleEmitter pe = childTransform.gameObject.GetComponent<ParticleEmitter>();
            
            if(ps)
            {
                ps.Stop();
            }
            
            if(pe)
            {
                pe.emit = false;
            }
        }

        StartExplosion();
	}
    
    public void StartExplosion()
    {
        // Expects an AudioSource on this object; without one GetComponent returns null and this
        // call throws.
        gameObject.GetComponent<AudioSource>().Play();

		//1. Change objects inside
		Transform child = null;
		Transform thisTransform = gameObject.transform;

		for(int i = 0; i < thisTransform.childCount; i++)
		{
            child = thisTransform.GetChild(i);
			// The child is activated before its particles are played.
			child.gameObject.SetActive(true);

			ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem>();
			ParticleEmitter pe = child.gameObject.GetComponent<ParticleEmitter>();
			
			if(ps)
			{
				ps.Play();
			}
			
			if(pe)
			{
				pe.emit = true;
			}

		}
    }
}
