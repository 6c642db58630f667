/*
 * Slides two strips found by the names topStrip and bottomStrip between a destination position and
 * their starting position, switching direction on each run through a static flag shared by every
 * instance. On first use it records the starting positions by cloning each strip's destination
 * marker as an original sibling placed at the strip's current position. Each run starts a
 * two-second eased local move per strip, together with a schedule that re-marks the strip's
 * widgets as changed and is aborted when the move ends. The command reports done right away,
 * without waiting for the animation.
 */
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Toggles the movie strips on top and bottom.
/// </summary>
[System.Serializable]
public class EnemyCommandTogglMovieStrips : EnemyCommand
{
	public EnemyCommandTogglMovieStrips()
	{
	}

	public static string CommandName()
	{
		return "ToggleMovieStrips";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}

	/// <summary>
	/// Shared by all instances and never reset here: false sends the next run to the destination
	/// markers, true sends it back to the originals.
	/// </summary>
	static bool toggle = false;

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		GameObject topStrip = GameObject.Find("topStrip");
		GameObject bottomStrip = GameObject.Find("bottomStrip");

		// If either strip is missing from the scene, the command ends without animating.
		if (!topStrip || !bottomStrip)
		{
			isDone = true;
			return;
		}

		GameObject topParent = topStrip.transform.parent.gameObject;
		GameObject bottomParent = bottomStrip.transform.parent.gameObject;

		GameObject destTop = GameObjectExtensions.FindGameObjectWithNameInChilds(topParent, "destination");
		GameObject destBottom = GameObjectExtensions.FindGameObjectWithNameInChilds(bottomParent, "destination");


		GameObject original1 = GameObjectExtensions.FindGameObjectWithNameInChilds(topParent, "original");
		GameObject original2 = GameObjectExtensions.FindGameObjectWithNameInChilds(bottomParent, "original");

		// Originals are created only when neither exists; later runs find them again by name under
		// the strips' parents.
		if (original1 == null && original2 == null) {
			original1 = GameObject.Instantiate (destTop);
			original1.transform.parent = destTop.transform.parent;
			original1.transform.position = topStrip.transform.position;
			original1.name = "original";

			original2 = GameObject.Instantiate (destBottom);
			original2.transform.parent = destBottom.transform.parent;
			original2.transform.position = bottomStrip.transform.position;
			original2.name = "original";
		}

		Vector3 topFirst = destTop.transform.localPosition;
		Vector3 bottomFirst = GameObjectExtensions.FindGameObjectWithNameInChilds(bottomStrip.transform.parent.gameObject, "destination").transform.localPosition;

		Vector3 topSecond = original1.transform.localPosition;
		Vector3 bottomSecond = original2.transform.localPosition;

		if (topStrip && bottomStrip)
		{
			// Each schedule keeps marking its strip's widget hierarchy as changed while the move
			// runs, and the sequences below abort it once the move finishes.
			var sch1 = new Schedule(new Call( () => {
				MarkAsChangedRecursive(topStrip);}));
			var sch2 = new Schedule(new Call(() => {
				MarkAsChangedRecursive(bottomStrip);}));

			ActionEase n; ActionEase o;
			// The move back to the originals eases in and the move to the destinations eases out,
			// both over 2 seconds.
			if (toggle)
			{
				n = new EaseExponentialIn(new MoveLocalTo(topSecond, 2f, true));
				o = new EaseExponentialIn(new MoveLocalTo(bottomSecond, 2f, true));
			}
			else
			{
				n = new EaseExponentialOut(new MoveLocalTo(topFirst, 2f, true));
				o = new EaseExponentialOut(new MoveLocalTo(bottomFirst, 2f, true));
			}

			toggle = !toggle;

			sch1.Start(topStrip);
			sch2.Start(bottomStrip);

			new Sequence
			(
				n,
				new Call
				(
					() =>
					{
						sch1.Abort();
					}
				)
			).Start(topStrip);

			new Sequence
				(
					o,
					new Call
					(
						() =>
						{
							sch2.Abort();
						}
					)
				).Start(bottomStrip);
		}

		isDone = true;
	}

	/// <summary>
	/// Walks the hierarchy depth-first and calls MarkAsChanged on each UIWidget found on obj and
	/// all its descendants.
	/// </summary>
	public static void MarkAsChangedRecursive(GameObject obj)
	{
		UIWidget widget = obj.GetComponent<UIWidget>();

		if(widget != null)
		{
			widget.MarkAsChanged();
		}

		foreach(Transform child in obj.transform)
		{
			MarkAsChangedRecursive(child.gameObject);
		}
	}

	public override void FixedUpdate()
	{
	}
}
