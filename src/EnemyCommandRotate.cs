/*
 * Turns the enemy in place, either toward its next waypoint or toward an aim point. The aim point
 * is the shooting opponent's head, or the main camera when the enemy has no EnemyShooting.
 * StartCommand computes the heading once and starts a spherical rotation sequence on the target
 * object. In async mode the command is done at once; otherwise the sequence's closing call
 * finishes it. EstimateDuration stores the last heading on the enemy, so estimates for a series of
 * commands must run in order.
 */
using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command for enemies to be able to rotate themselves 
[System.Serializable]
public sealed class EnemyCommandRotate : EnemyCommand
{
    /// RotateTo modes
    public enum RotateTo
    {
        /// Rotate to next waypoint
        nextPoint,
        /// Rotate to end point of current enemy
        target
    }

    /// RotaeTo mode
    public RotateTo mode;
    /// Asynchrous rotation (does not wait for rotation to end)
    public bool async = true;
    /// used for angular offset when rotating
    public float offset;

    private WayPoint nextPoint;
    private bool alreadySetOnTheFloor;
    /// <summary>
    /// Null when the enemy has no EnemyShooting, which makes the target mode aim at the main
    /// camera.
    /// </summary>
    private EnemyShooting enemy;

    public override void Destroy()
    {
        if (!isClone)
        {
            return;
        }
        nextPoint = null;
        base.Destroy();
    }

    /// \return "Rotate" as the Command's name
    public static string CommandName()
    {
        return "Rotate";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandRotate).mode = this.mode;
        (other as EnemyCommandRotate).async = async;
        (other as EnemyCommandRotate).offset = this.offset;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        this.nextPoint = enemy.GetNextPoint();

        this.enemy = enemy.GetComponent<EnemyShooting>();

        setIsOnFloor(null);
    }

    public override void FixedUpdate()
    {
        if (async)
        {
            isDone = true;
        }
    }

    private void SetIsDone()
    {
        isDone = true;
        target.rotatedFirstTime = true;
    }

    private void setIsOnFloor(GameObject floor)
    {
        // The flag makes the rotation start at most once per instance.
        if (alreadySetOnTheFloor)
        {
            return;
        }

        alreadySetOnTheFloor = true;

        Vector3 dst;

        if (this.mode == RotateTo.nextPoint)
        {
            // With no next waypoint, the command ends without turning.
            if (this.nextPoint == null)
            {
                isDone = true;
                return;
            }

            dst = this.nextPoint.Position;
        }
        else
        {
            if (this.enemy != null)
            {
                dst = this.enemy.OponentHead.position;
            }
            else
            {
                dst = GameObject.FindGameObjectWithTag("MainCamera").transform.position;
            }
        }

        Vector3 direction = dst - this.target.gameObject.transform.position;
        // Flattening the direction keeps the turn about the vertical axis only.
        direction.y = 0;
        Vector3 currentRotation = this.target.transform.rotation.eulerAngles;
        Quaternion currentQuat = Quaternion.Euler(currentRotation);
        Quaternion targetRotation = Quaternion.LookRotation(direction);

        if (offset != 0)
        {
            // The offset is in degrees about the vertical axis and is applied after the look
            // rotation, so 90 faces to the right of the aim point.
            targetRotation *= Quaternion.Euler(Vector3.up * offset);
        }

        // Once the enemy has turned before, the duration is the angle divided by rotationSpeed.
        // For example, 90 degrees at 180 per second takes 0.5 seconds. The very first turn snaps
        // instantly.
        float angle = Quaternion.Angle(currentQuat, targetRotation);

        Sequence sq = new Sequence(
            new RotateQuaternionSpherically(targetRotation, target.rotatedFirstTime ? angle / target.rotationSpeed : 0, false),
            new Call(() =>
            {
                if (!async)
                {
                    SetIsDone();
                }
            }
            )
        );

        sq.Start(target.gameObject);

        // In async mode, the command and the first-turn flag are set right away while the rotation
        // keeps playing.
        if (async)
        {
            SetIsDone();
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint a = enemy.GetCurrentPoint(pointOffset), b;

        if (mode == RotateTo.nextPoint)
        {
            b = enemy.GetCurrentPoint(1 + pointOffset);
            if (a != null && b != null)
            {
                Vector3 direction = (b.position - a.position);
                this.estimatedDuration = Estimate(b.position, enemy, a.position);
            }
        }
        else
        {
            if (a != null)
            {
                EnemyShooting shootingEnemy = enemy.GetComponent<EnemyShooting>();

                if (shootingEnemy == null)
                {
                    this.estimatedDuration = Estimate(GameObject.FindGameObjectWithTag("MainCamera").transform.position, enemy, a.position);
                }
                else
                {
                    this.estimatedDuration = Estimate(shootingEnemy.OponentHead.position, enemy, a.position);
                }
            }
        }

        return this.estimatedDuration;
    }

    private float Estimate(Vector3 dst, Enemy enemy, Vector3 currentPosition)
    {
        Vector3 direction = dst - currentPosition;
        direction.y = 0;

        // Vector3.Angle gives an unsigned heading from 0 to 180 degrees, so directions mirrored
        // across world forward yield the same value.
        float rotation = Vector3.Angle(Vector3.forward, direction);

        // DeltaAngle gives the shortest difference, so going from 170 to 10 degrees gives 160.
        // lastRotation is updated even when the method returns early below.
        float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(enemy.lastRotation, rotation));
        enemy.lastRotation = rotation;

        // The first estimate for an enemy is zero, matching the instant first turn when the
        // command runs.
        if (!enemy.rotatedFirstTimeInEstimations)
        {
            enemy.rotatedFirstTimeInEstimations = true;
            this.estimatedDuration = 0;
            return 0;
        }

        if (async)
        {
            this.estimatedDuration = 0;
            return this.estimatedDuration;
        }

        // For example, 60 degrees at rotationSpeed 120 gives 0.5 seconds.
        return this.estimatedDuration = deltaAngle / enemy.rotationSpeed;
    }
}
