/*
 * On each enable, slides every element in from 2000 units off its original local position, one
 * after another, playing the sound on alternate elements. Nothing animates unless elements and
 * sides have the same length.
 */
using UnityEngine;
using UnityHelpers;

public class MainMenuIntro : MonoBehaviour {

	public GameObject[] elements;
	public AudioClip sound;

	public int[] sides;
	private bool soundPlayed = false;

	private Vector3[] orgPositions;

	void OnEnable () {
		if (elements.Length != sides.Length) {
			return;
		}

		// Original positions are cached once, so later enables return elements to their real spot,
		// not an offset one.
		if (orgPositions == null) {
			orgPositions = new Vector3[elements.Length];
			for (int i = 1; i <= elements.Length; i++) {
				var element = elements [i - 1];
				orgPositions [i - 1] = element.transform.localPosition;
			}
		}

		float delayBeforeIntro = 0.2f;
		float delayBetweenElements = 0.1f;
		for (int i = 1; i <= elements.Length; i++) {
			var side = sides [i - 1];
			var element = elements [i - 1];
			var orgPosition = orgPositions [i - 1];

			Vector3 direction = Vector3.up;
			// Sides 1 to 4 pick up, down, left and right; any other value keeps up.
			switch (side) {
			case 1:
				direction = Vector3.up;
				break;
			case 2:
				direction = Vector3.down;
				break;
			case 3:
				direction = Vector3.left;
				break;
			case 4:
				direction = Vector3.right;
				break;
			}

			element.transform.localPosition += direction * 2000f;

			// Element 1 starts after 0.3 s, element 3 after 0.5 s.
			DelayTime del = new DelayTime (delayBeforeIntro + delayBetweenElements * i);
			MoveLocalTo move = new MoveLocalTo (orgPosition, 0.3f, true);
			EaseExponentialOut to = new EaseExponentialOut (move);

			var call = new Call (
				() => {
					if (!soundPlayed && sound) {
						Delayed.Call (0.2f, () => NGUITools.PlaySound (sound));
					}

					// The flag flips on every call, so the sound is queued for the first, third,
					// fifth element and so on, and the flag carries over to the next enable.
					soundPlayed = !soundPlayed;
				});


			var sequence = new Sequence (new FiniteTimeAction[] { del, call, to });
			sequence.Start (element);
		}
	}
}
