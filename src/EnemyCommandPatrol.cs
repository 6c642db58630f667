/*
 * Walks the enemy around a named path in a loop that does not end on its own. StartCommand looks
 * up the path through the PlayerManager singleton, sets the walk animation and aims at the first
 * point. Each FixedUpdate turns the enemy toward the current point and steps the target forward at
 * its walk speed. Once within reach, it moves on to the next point, wrapping to the first after
 * the last.
 */
using System.Linq;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command used to manage enemies patrols
[System.Serializable]
public class EnemyCommandPatrol : EnemyCommand
{

    protected AnimationStateController animController;
    // path's name (must be defined under the attached enemy parent in the inspector)
    public string pathName;



    Enemy enemy;
    EnemyPath path;
    int currentPoint;
    Vector3 nextPoint;

    /// \return "Patrol" as the Command's name
    public static string CommandName()
    {
        return "Patrol";
    }

    public override void Destroy()
    {
        animController = null;
        base.Destroy();        
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandPatrol).clone = true;
        (other as EnemyCommandPatrol).pathName = this.pathName;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        StartCommand(enemy, null);
    }

    public void StartCommand(Enemy enemy, Action action)
    {
        base.StartCommand(enemy);

        this.enemy = enemy;

        animController = enemy.gameObject.GetComponent<AnimationStateController>();
        // This child search replaces the value found just before it, and it also checks the
        // enemy's own object.
        animController = enemy.gameObject.GetComponentInChildren<AnimationStateController>();
        animController.stateMoving = "walk";
        animController.SetCurrentSpeed(1);

        this.path = MonoSingleton<PlayerManager>.instance.FindPathWithName(pathName);
        // The path must have at least one point, because First throws on an empty list.
        this.nextPoint = path.Points.First().Position;
        currentPoint = 0;
    }

    public override void FixedUpdate()
    {
        animController.stateMoving = "walk";
        animController.SetCurrentSpeed(1);

        Vector3 posA = nextPoint - enemy.transform.position;
        Vector3 targetForward = posA.normalized;
        posA.y = 0;
        enemy.transform.forward = Vector3.MoveTowards(enemy.transform.forward, posA.normalized, 7 * Time.deltaTime);
        // The vertical part of the direction to the point is kept, while the horizontal part
        // follows the turned heading.
        targetForward = new Vector3(enemy.transform.forward.x, targetForward.y, enemy.transform.forward.z);
        target.transform.position = Vector3.MoveTowards(target.transform.position, target.transform.position + targetForward, target.velocityWalk * Time.deltaTime);
        // Squared distance is compared, so 0.1 means about 0.32 units. With three points, the
        // index goes 0, 1, 2 and then back to 0.
        if ((target.transform.position - nextPoint).sqrMagnitude < 0.1f)
        {
            currentPoint++;
            if (currentPoint >= path.Points.Count)
            {
                currentPoint = 0;
            }
            nextPoint = path.Points[currentPoint].Position;
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        // A large fixed estimate, since patrolling never sets isDone.
        return 1000;
    }

}
