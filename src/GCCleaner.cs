/*
 * Forces a garbage collection every cleanFrameInterval + 1 frames, so every 31 frames by default.
 */
using UnityEngine;

public class GCCleaner : MonoBehaviour
{
	public int cleanFrameInterval = 30;

	private int currentFrame = 0;

	void Update()
	{
		if ((++currentFrame) > cleanFrameInterval)
		{
			currentFrame = 0;

			System.GC.Collect();
		}
	}
}
