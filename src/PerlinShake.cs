using System.Collections;
using UnityEngine;

public class PerlinShake : MonoBehaviour
{
	public bool test;
	public float duration = 0.5f;
	public float speed = 1.0f;
	public float magnitude = 0.1f;

	public void PlayShake()
	{
		StopAllCoroutines();
		// Started by name so StopAllCoroutines above can cancel a shake still running; a new shake
		// replaces the old one.
		StartCoroutine("Shake");
	}

	void Update()
	{
		if (test)
		{
			test = false;
			PlayShake();
		}
	}

	IEnumerator Shake()
	{
		float elapsed = 0.0f;

		Vector3 originalCamPos = Camera.main.transform.position;

		float randomStart = Random.Range(-1000.0f, 1000.0f);

		while (elapsed < duration)
		{

			elapsed += Time.deltaTime;

			float percentComplete = elapsed / duration;
			// Full strength for the first half of the shake, then a linear fade to zero at the
			// end.
			float damper = 1.0f - Mathf.Clamp(2.0f * percentComplete - 1.0f, 0.0f, 1.0f);

			// map noise to [-1, 1]
			float alpha = randomStart + speed * percentComplete;
			float x = Util.Noise.GetNoise(alpha, 0, 0) * 2.0f - 1.0f;
			float y = Util.Noise.GetNoise(0, alpha, 0) * 2.0f - 1.0f;

			x *= magnitude * damper;
			y *= magnitude * damper;

			// X and Y are added to the original position, so the camera shakes around where it
			// stood when the shake started.
			Camera.main.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

			yield return null;
		}

		// Restores the position taken when this shake started; if it was interrupted midway, that
		// saved position was itself offset.
		Camera.main.transform.position = originalCamPos;
	}
}
