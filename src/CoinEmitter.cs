/*
 * Launches a burst of child rigidbody coins from this object's position, lets them fly for a
 * while, then shrinks them away and destroys the whole emitter. Start gathers the child
 * rigidbodies and renderers, jitters each coin's start position, gives each coin random linear and
 * angular velocities, waits destroyDelay seconds and then hands off to ScaleDown. ScaleDown
 * shrinks every renderer each frame and destroys the emitter once the first renderer's x scale is
 * no longer above 0.05.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CoinEmitter : MonoBehaviour
{
    public Rigidbody[] coins;
    public MeshRenderer[] renderers;

    public Vector3 velocityMin;
    public Vector3 velocityMax;

    public Vector3 angularVelocityMin;
    public Vector3 angularVelocityMax;

    public float destroyDelay;
    public float fadeoutSpeed;

	private Vector3[] velocities;

	private IEnumerator Start() {
	    coins = GetComponentsInChildren<Rigidbody>();
        renderers = GetComponentsInChildren<MeshRenderer>();
	    velocities = new Vector3[coins.Length];

	    foreach (var coin in coins)
	    {
	        // RandomSign is drawn per axis but Random.value only once per coin, so all three
	        // offset components share one magnitude up to 0.2 and the coin lands on a diagonal of
	        // a small cube around the emitter.
	        coin.transform.position = transform.position + new Vector3(RandomSign, RandomSign, RandomSign)*Random.value*.2f;
	    }

	    foreach (var coin in coins){
            coin.isKinematic = false;
	        // Only X and Z get a random sign, so coins scatter both ways horizontally, while Y
	        // keeps the sign of its range; a positive velocityMin.y to velocityMax.y range throws
	        // every coin upward.
	        coin.velocity = new Vector3(
                RandomSign * Random.Range(velocityMin.x, velocityMax.x),
                Random.Range(velocityMin.y, velocityMax.y),
                RandomSign * Random.Range(velocityMin.z, velocityMax.z));
	        coin.angularVelocity = new Vector3(
                RandomSign * Random.Range(angularVelocityMin.x, angularVelocityMax.x),
                Random.Range(angularVelocityMin.y, angularVelocityMax.y),
                RandomSign * Random.Range(angularVelocityMin.z, angularVelocityMax.z));
	    }

	    yield return new WaitForSeconds(destroyDelay);

	    StartCoroutine(ScaleDown());

	}

    private IEnumerator ScaleDown()
    {
        // Only the first renderer is checked as the loop condition; MoveTowards shortens each
        // whole scale vector toward zero by Time.deltaTime * fadeoutSpeed per frame.
        while (renderers.First().transform.localScale.x > .05f)
        {
            foreach (var coin in renderers)
            {
                coin.transform.localScale = Vector3.MoveTowards(coin.transform.localScale, Vector3.zero, Time.deltaTime * fadeoutSpeed);
            }

            yield return null;
        }

        Destroy(gameObject);
    }

    public float RandomSign
    {
        // Returns -1 or 1 with roughly equal odds.
        get { return Random.value > .5 ? -1 : 1; }
    }
}
