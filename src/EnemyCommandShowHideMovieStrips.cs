using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
// Command used to show or hide movie strips
[System.Serializable]
public class EnemyCommandShowHideMovieStrips : EnemyCommand
{
    /// Determines if the movie strips are shown or hidden.
    public bool showMovieStrips = true;

    /// \return "ShowHideMovieStrips" as the Command's name
    public static string CommandName()
    {
        return "ShowHideMovieStrips";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowHideMovieStrips).clone = true;
        (other as EnemyCommandShowHideMovieStrips).showMovieStrips = showMovieStrips;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // Uses speed 2 and finishes at once without waiting for the strips to move.
        ShowHideMovieStrips(showMovieStrips, 2);

        isDone = true;
    }

    /// Shows or hides movie strips an a given speed.
    public static void ShowHideMovieStrips(bool show, float speed = 2)
    {
        // reuse the simple old hierarchy provided by EZGUI
        GameObject topStrip = GameObject.Find("topStrip");
        GameObject bottomStrip = GameObject.Find("bottomStrip");
        // Each strip's parent must have a "destination" child; a missing strip throws here before
        // the check further down.
        GameObject topGB = topStrip.transform.parent.gameObject;
        GameObject botGB = bottomStrip.transform.parent.gameObject;
        GameObject destTop = topGB.FindGameObjectWithNameInChilds("destination");
        GameObject destBot = botGB.FindGameObjectWithNameInChilds("destination");

        // setup the starting state, used for the transition, this should be constant in all circumstances
        GameObject origTop = topGB.FindGameObjectWithNameInChilds("original"); // use existing if any
        GameObject origBot = botGB.FindGameObjectWithNameInChilds("original"); // use existing if any

        // The first call stores where the strips begin as "original", so hiding always goes back
        // there; later calls reuse it.
        if (origTop == null && origBot == null) // no existing so create it
        {
            origTop = GameObject.Instantiate(destTop) as GameObject;
            origTop.transform.parent = destTop.transform.parent;
            origTop.transform.position = topStrip.transform.position;
            origTop.name = "original";

            origBot = GameObject.Instantiate(destBot) as GameObject;
            origBot.transform.parent = destBot.transform.parent;
            origBot.transform.position = bottomStrip.transform.position;
            origBot.name = "original";
        }

        Vector3 posDestTop = destTop.transform.localPosition;
        Vector3 posDestBottom = botGB.FindGameObjectWithNameInChilds("destination").transform.localPosition;
        Vector3 posOrigTop = origTop.transform.localPosition;
        Vector3 posOrigBot = origBot.transform.localPosition;

        // perform
        if (topStrip && bottomStrip)
        {
            // Schedules keep marking the widgets as changed while the strips move, so NGUI redraws
            // them; each stops when its move ends.
            Schedule sch1 = new Schedule(new Call(delegate()
            {
                MarkAsChangedRecursive(topStrip);
            }));

            Schedule sch2 = new Schedule(new Call(delegate()
            {
                MarkAsChangedRecursive(bottomStrip);
            }));

            ActionEase act1, act2;

            if (!show)
            {
                // Hiding eases in back to the original spots and showing eases out to the
                // destinations; speed is used as the duration.
                act1 = new EaseExponentialIn(new MoveLocalTo(posOrigTop, speed));
                act2 = new EaseExponentialIn(new MoveLocalTo(posOrigBot, speed));
            }
            else
            {
                act1 = new EaseExponentialOut(new MoveLocalTo(posDestTop, speed));
                act2 = new EaseExponentialOut(new MoveLocalTo(posDestBottom, speed));
            }

            sch1.Start(topStrip);
            sch2.Start(bottomStrip);

            new Sequence(
                act1,
                new Call(delegate ()
                {
                    sch1.Abort();
                })
            ).Start(topStrip);

            new Sequence(
                act2,
                new Call(delegate ()
                {
                    sch2.Abort();
                })
            ).Start(bottomStrip);
        }
    }

    /// Marks the object and all its childs as changed, to ensure proper rendering.
    public static void MarkAsChangedRecursive(GameObject obj)
    {
        UIWidget w = obj.GetComponent<UIWidget>();
        if (w != null)
        {
            // NGUI widgets are only redrawn when marked; children are handled recursively.
            w.MarkAsChanged();
        }

        foreach (Transform child in obj.transform)
        {
            MarkAsChangedRecursive(child.gameObject);
        }
    }

    public override void FixedUpdate()
    {

    }
}
