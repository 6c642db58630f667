using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

// This command CAN be considered a container their own but really shouldn't
public class CommandContainer : MonoBehaviour
{
    [SerializeField]
    public List<EnemyCommand> commands = new List<EnemyCommand>();
}
/* This is the base class for the enemy AI command objects. Most of the
 * other classes are derived from this one. This one can't do anything in
 * itself, it just defines the methods that all of the commands have to have.
 */
public abstract class EnemyCommand : ScriptableObject
{
    /// <summary>
    /// Set on copies made by Clone; Destroy only frees instances with this flag, so shared editor
    /// assets survive.
    /// </summary>
    protected bool clone = false;
    protected float estimatedDuration = 0.0f;
    public abstract void FixedUpdate();
    protected abstract EnemyCommand InitClone(EnemyCommand other);

    // ------------ Methods/Props that can safely be ignored or hidden from sight
    // This is a debugging information for the command, particularly its time-aware
    // duration. (see EstimateDuration)
    private static float lastStartTime = -1.0f;
    /// <summary>
    /// Debug record for comparing each command's estimated duration with the real time between
    /// command starts.
    /// </summary>
    protected static List<string> commandNames = new List<string>();
    protected static List<float> estimatedTime = new List<float>();
    private static List<float> realTime = new List<float>();

    // I expect to add commands that can be safely cloned, but this is my
    // default property, this way if I change it to meet the needs of specific
    // commands, I don't have to worry about other commands being affected
    public virtual bool cloneable
    {
        get { return false; }
    }
    public bool isClone
    {
        get { return clone; }
        set { clone = value; }
    }

    public bool isDone
    {
        get;
        set;
    }

    public Enemy target
    {
        get;
        protected set;
    }

    // I can't figure out how to see both members and methods of a object within the Inspector,
    // but I'd like to see the actual class instead of the base class I'm stuck with, so I do
    // this: declare this FAUX static base class.
    public static string CommandName()
    {
        return "Base Command";
    }

    // This is where the command is actually started
    public virtual void StartCommand(Enemy enemy)
    {
        // A null enemy is logged but not rejected; target is still assigned null, and callers'
        // later enemy access will then fail.
        if(enemy == null)
        {
            DDebug.LogError(string.Format("ERROR: {0}", "enemy is null"));
        }
        target = enemy;
        isDone = false;

        // I don't want to store the times of created "wrapper" commands (ie EnemyCommandCustom),
        // but I'll keep a timestamp for the 'real' ones so I can see the estimates vs the times.
        if(this as EnemyCommandCustom == null)
        {
            if(lastStartTime == -1.0f)
            {
                lastStartTime = Time.time;
            }
            else
            {
                realTime.Add(Time.time - lastStartTime);
                lastStartTime = Time.time;
            }
        }
    }

#region Cloning
    /// <summary>
    /// Two commands match when they have the same concrete type and the same asset name; field
    /// values are not compared.
    /// </summary>
    public virtual bool Equals(EnemyCommand other)
    {
        bool rval = false;
        do
        {
            if(other == null)
            {
                rval = false;
            }
            else if(other.GetType() != this.GetType())
            {
                rval = false;
            }
            else if(!other.name.Equals(this.name))
            {
                rval = false;
            }
            else
            {
                rval = true;
            }
        } while(false);
        return rval;
    }

    public EnemyCommand Clone()
    {
        // InitClone receives a fresh instance of the same runtime type and must copy any
        // per-command fields onto it.
        EnemyCommand rval = InitClone(ScriptableObject.CreateInstance(this.GetType()) as EnemyCommand);
        rval.name = this.name;
        rval.clone = true;
        return rval;
    }
#endregion

#region EnemyCommandEditor Help Methods
    public virtual float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return estimatedDuration;
    }

    public float EstimatedDuration()
    {
        return estimatedDuration;
    }
#endregion

    public virtual void Destroy()
    {
        if(isClone)
        {
            UnityEngine.Object.Destroy(this);
        }
    }
}


/* This is the command to make an enemy crawl along one section of ground. It is
 * the ground version of the EnemyCommandFall command. It is nearly identical to
 * EnemyCommandWalk, but it just moves at a different rate and shows a crawling
 * animation.
 */

[System.Serializable]
public class EnemyCommandCrawl : EnemyCommandWalk
{
    public float crawlVelocity = 0.4f;

    public static new string CommandName()
    {
        return "Crawl";
    }

    // For the other versions of walk, we're going to need to adjust the movement velocity to
    // match the attribute of the enemy, this is all dead reckoning to pretend to move the
    // enemy the proper amount between points. This is a variation from the normal, but
    // it saves me creating this entire command for a couple lines of adjustment.
    public override void StartCommand(Enemy enemy)
    {
        // Velocity and moving state must be set before base.StartCommand, which reads them when
        // starting the walk.
        targetOriginalVelocity = crawlVelocity;
        targetVelocity = crawlVelocity;
        targetMovingState = "run";

        // Now just go about starting the command as usual
        base.StartCommand(enemy);

        // Any class extending this one will still have to adjust their animControl to match
        // their behavior
        animController.statePosture = "lie";
    }

    // This method is for the benefit of the command line tool, it is just showing estimated
    // duration of the command, based on difference between the given way points. This doesn't
    // work when it is a result of a command, at this point, the difference between two points
    // isn't relevant to the action of the command.
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint current = enemy.GetCurrentPoint(pointOffset);
        WayPoint next = enemy.GetCurrentPoint(1 + pointOffset);
        if(current != null && next != null)
        {
            // Example: points 2 units apart at crawlVelocity 0.4 give an estimate of 5 seconds.
            // With a missing point, the previous estimate is kept.
            estimatedDuration = (next.Position - current.Position).magnitude / this.crawlVelocity;
        }

        return this.estimatedDuration;
    }
}
/* This is EnemyCommandCrouch, basically tells the character to get down on one knee, which for some reason
 * is slow and awkward to execute, so I'm just going to use the crouch for them now.
 */
[System.Serializable]
public class EnemyCommandCrouch : EnemyCommand
{
    public static new string CommandName()
    {
        return "Crouch";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        // There is no motion involved, which means I don't use the parent class' velocity,
        // I just set the direction and update the animation state string.
        var animController = enemy.GetComponent<AnimationStateController>();
        animController.statePosture = "crouch";
        // Finishes on the same call; crouching is an instant posture change, not a timed step.
        isDone = true;
    }

    public override void FixedUpdate()
    {

    }
}

/* This is a wrapper command that runs the other commands one after another.
 */
[System.Serializable]
public sealed class EnemyCommandCustom : EnemyCommand
{
    /// <summary>
    /// Runs its child commands in order, starting each one when the one before it reports isDone.
    /// </summary>
    [SerializeField]
    public List<EnemyCommand> _commands;
    [System.NonSerialized]
    private int _currentIndex;

    public List<EnemyCommand> commands
    {
        get
        {
            if(_commands == null)
            {
                _commands = new List<EnemyCommand>();
            }
            return _commands;
        }
        private set
        {
            _commands = new List<EnemyCommand>(value);
        }
    }

    #region Cloning
    /* This function overrides base class and destroys the cloned child commands as well
     */
    public override void Destroy()
    {
        if(!isClone)
        {
            return;
        }

        foreach(EnemyCommand command in _commands)
        {
            if(command)
            {
                command.Destroy();
            }
        }
        _commands.Clear();
        base.Destroy();
    }
#endregion

    public static new string CommandName()
    {
        return "Custom Command";
    }

    public EnemyCommand GetChildCommand()
    {
        // Recurses through nested custom commands to reach the leaf command now running; throws if
        // _currentIndex is past the end.
        EnemyCommand rval = commands[_currentIndex];
        if(rval != null)
        {
            if(rval is EnemyCommandCustom)
            {
                return (rval as EnemyCommandCustom).GetChildCommand();
            }
        }
        return rval;
    }

    public T GetCurrentValue<T>(string propertyName)
    {
        T rval = default(T);
        EnemyCommand leafCommand = GetChildCommand();
        if(leafCommand != null)
        {
            rval = leafCommand.GetValue<T>(propertyName);
        }
        return rval;
    }

    public override void FixedUpdate()
    {
        if(!isDone && commands.Count > 0)
        {
            EnemyCommand currentCommand = commands[_currentIndex];
            currentCommand.FixedUpdate();
            if(currentCommand.isDone)
            {
                _currentIndex++;
                if(_currentIndex >= commands.Count)
                {
                    isDone = true;
                }
                else
                {
                    EnemyCommand nextCommand = commands[_currentIndex];
                    // Children that already have a target are treated as started and are not
                    // started again.
                    if(nextCommand.target == null)
                    {
                        nextCommand.StartCommand(this.target);
                    }
                }
            }
        }
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        // The index resets on every start, but children already holding a target are not
        // restarted, so a second run does not replay them.
        _currentIndex = 0; // Command shouldn't be able to run more than once right now
        if(commands.Count > 0)
        {
            EnemyCommand firstCommand = commands[_currentIndex];
            if(firstCommand.target == null)
            {
                firstCommand.StartCommand(enemy);
            }
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        foreach(EnemyCommand c in commands)
        {
            var startShooting = c as EnemyCommandStartShooting;
            var stopShooting = c as EnemyCommandStopShooting;
            var strafeAndShoot = c as EnemyCommandStrafeAndShoot;
            var shootToEnemies = c as EnemyCommandShootToEnemies;

            // Start markers are reported at the time this child begins, which is before its
            // duration is added.
            if((startShooting != null) || (strafeAndShoot != null) || (shootToEnemies != null))
            {
                enemy.ShootingStartFound(accumulatedDuration + estimatedDuration);
            }

            // The "est vs duration isn't suppose to consider the time of a command element of a custom command..."
            float duration = c.EstimateDuration(enemy, pointOffset, accumulatedDuration + estimatedDuration);
            // Nested custom commands are not logged themselves, since their own leaf children
            // already log themselves.
            if((c as EnemyCommandCustom) == null)
            {
                commandNames.Add(c.ToString());
                estimatedTime.Add(duration);
            }

            // estimatedDuration is never reset here, so calling this twice on the same instance
            // adds the children's durations onto the old total.
            estimatedDuration = estimatedDuration + duration;

            if(stopShooting != null)
            {
                enemy.ShootingStopFound(accumulatedDuration + estimatedDuration);
            }

            // Strafe-and-shoot reports both a start and a stop, covering exactly its own duration.
            if(strafeAndShoot != null)
            {
                enemy.ShootingStopFound(accumulatedDuration + estimatedDuration);
            };
        }
        return estimatedDuration;
    }

    // Helper method so custom commands can be recursively added to
    public string CanBeAddedTo(EnemyCommandCustom other)
    {
        // I communicate errors by logging them in DDebug
        if(other == null)
        {
            DDebug.LogError(string.Format("ERROR: {0}", "other is null"));
            return string.Empty;
        }

        // Returns the path of names leading to a cycle, for example "A -> B -> A", when adding
        // other would nest a command inside itself; null means it can be added.
        if(other.Equals(this))
        {
            return this.name;
        }

        foreach(EnemyCommand sc in commands)
        {
            if(sc is EnemyCommandCustom)
            {
                string message = (sc as EnemyCommandCustom).CanBeAddedTo(other);
                if(message != null)
                {
                    return this.name + " -> " + message;
                }
            }
        }
        return null;
    }

    protected override EnemyCommand InitClone(EnemyCommand _other)
    {
        EnemyCommandCustom other = _other as EnemyCommandCustom;
        // Every child is cloned recursively, so Destroy on the clone can free the whole tree
        // without touching the source assets.
        other._commands = new List<EnemyCommand>(_commands.Count);
        foreach(EnemyCommand element in _commands)
        {
            other._commands.Add(element.Clone());
        }
        return other;
    }
}

/* This command makes the enemy stare at you for a short period of time.
 */
[System.Serializable]
public class EnemyCommandDelay : EnemyCommand
{
    public float duration = 1.0f;

    public override bool cloneable
    {
        get { return true; }
    }

    public static new string CommandName()
    {
        return "Delay";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandDelay).clone = true;
        (other as EnemyCommandDelay).duration = this.duration;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        // This is the standard "Start Command" boilerplate...
        base.StartCommand(enemy);

        // ...then set up a Sequence to wait before telling the command to finish...
        var delay = new UnityHelpers.DelayTime(duration);

        // ...set up actual callback to run...
        var finish = new UnityHelpers.Call(() =>
        {
            isDone = true;
        });

        // ...and create a sequence enact that pause.
        var pause = new UnityHelpers.Sequence(delay, finish);
        // The timer is started with no owner object, so it still runs after the enemy is removed
        // and sets isDone late.
        pause.Start(null);
    }
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        this.estimatedDuration = this.duration;
        return this.duration;
    }

    public override void FixedUpdate()
    {
    }
}


/* This is the command to remove the enemy from the scene. Non-minions are
 * counted as rescued and may play a thank-you sound before they disappear.
 */
[System.Serializable]
public class EnemyCommandDestroy : EnemyCommand
{
    public static new string CommandName()
    {
        return "Destroy";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        var shootingComponent = enemy.GetComponent<EnemyShooting>();

        enemy.alive = false;

        if(shootingComponent)
        {
            shootingComponent.StopShooting();
        }

        // Every non-enemy counts toward the rescue score; only hostages also dispatch
        // TaskRescueEvent.
        if(enemy.type != Enemy.Type.enemy)
        {
            var asset = enemy.GetHostageThankYouAsset();
            if(Enemy.Type.hostage == enemy.type)
                Evt.Dispatch ("TaskRescueEvent");

			ScoreManager.Instance.HostageRescue(enemy);
            if(asset)
            {
                enemy.PlaySoundAsset(asset);
                // Removal waits for the thank-you clip to finish so the sound is not cut short.
                enemy.Remove(asset.clip.length);
            }
            else
            {
                enemy.Remove(0.0f);
            }
        }
        else
        {
            enemy.Remove(0.0f);
        }

        isDone = true;
    }

    public override void FixedUpdate()
    {
    }

}


/* This is the command to make an enemy die, which it does by stopping where it
 * is and dying in place. For the other death animations, (eg "standDie") I'm
 * using a different command, because we want them to land on their feet. It is still
 * possible to use this command with standDie, it will just make the enemies fall
 * over at that given WayPoint.
 */
[System.Serializable]
public class EnemyCommandDie : EnemyCommand
{
    private AnimationStateController animController = null;
    protected float targetVelocity;
    protected string targetMovingState;

    public static new string CommandName()
    {
        return "Die";
    }

    public override void Destroy()
    {
        if(!isClone)
        {
            return;
        }

        this.animController = null;
        base.Destroy();
    }
    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        var shootingComponent = enemy.GetComponent<EnemyShooting>();

        enemy.alive = false;

        if(shootingComponent)
        {
            shootingComponent.StopShooting();
        }
        // There is no motion involved, which means I don't use the parent class' velocity,
        // I just set the direction and update the animation state string.
        this.animController = enemy.gameObject.GetComponent<AnimationStateController>();
        if(this.animController == null)
        {
            this.animController = enemy.gameObject.GetComponentInChildren<AnimationStateController>();
        }
        // Blank strings clear the other animation layers so only the die state is chosen.
        animController.stateMoving = "die";
        animController.stateDirection = " ";
        animController.stateAction = " ";
        animController.stateWeapon = " ";
        // isDone is never set for this command, so a custom command containing it stays on this
        // step.
        animController.SetCurrentAnim(0.3f, true, false, false);

        if( (enemy.kind.Equals("armored")) && (enemy.shieldGO != null) )
        {
            // The shield is detached and given physics so it flies off; GetShieldBack is called 20
            // seconds later.
            enemy.shieldGO.transform.parent = enemy.shieldGO.transform.root;
            enemy.shieldBoxCollider = enemy.shieldGO.AddComponent<BoxCollider>();
            enemy.shieldRigidbody = enemy.shieldGO.AddComponent<Rigidbody>();
            enemy.shieldRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            enemy.shieldRigidbody.detectCollisions = true;
            enemy.shieldRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            enemy.shieldRigidbody.mass = 1.0f;
            enemy.shieldRigidbody.AddExplosionForce(200.0f, enemy.shieldGO.transform.position -  new Vector3(1.0f, 0.0f, 0.0f), 3.0f);
            enemy.shieldRigidbody.AddTorque(new Vector3(10.0f,10.0f,10.0f));
            
            UnityHelpers.Delayed.Call(20.0f, () => {enemy.GetShieldBack();});
        }
    }

    private void SetIsDone()
    {
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}

/* This command is to emit an event to the rest of the game. It was introduced to
 * change the chapter 6 battle arena, but it could be used to trigger something
 * on a one-off basis. Don't forget that way points can also trigger events to
 * have the enemy initiate an event at a specific time.
 */
[System.Serializable]
public class EnemyCommandEvent : EnemyCommand
{
    public string eventName = string.Empty;
    public static new string CommandName()
    {
        return "Event";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandEvent).eventName = this.eventName;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        if(!string.IsNullOrEmpty(eventName))
        {
            string[] co = eventName.Split(new char[] { '@' }, System.StringSplitOptions.RemoveEmptyEntries);
            string co2 = null;
            string po = null;
            string nameOfEvent = null;
            if(co.Length > 1)
            {
                co2 = co[1];
            }

            string[] po2 = co[0].Split(new char[] { '$' }, System.StringSplitOptions.RemoveEmptyEntries);
            if(po2.Length > 1)
            {
                po = po2[1];
            }
            nameOfEvent = po2[0];

            if(null == co2)
            {
                if(null == po)
                {
                    Evt.Dispatch(nameOfEvent);
                }
                else
                {
                    Evt<string>.Dispatch(nameOfEvent, po);
                }
            }
            else
            {
                if(null == po)
                {
                    Delayed.Call(float.Parse(co2), ()=>
                    {
                        // Delayed dispatches are tied to the enemy's GameObject.
                        Evt.Dispatch(nameOfEvent);
                    }, this.target.gameObject);
                }
                else
                {
                    Delayed.Call(float.Parse(co2), ()=>
                    {
                        Evt<string>.Dispatch(nameOfEvent, po);
                    }, this.target.gameObject);
                }
            }
        }
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}

/* This command is to emit an series of events to the rest of the game. It was introduced to
 * change the chapter 6 battle arena, but it could be used to trigger something
 * on a looping basis. Don't forget that way points can also trigger events to
 * have the enemy initiate an event at a specific time.
 */
[System.Serializable]
public class EnemyCommandEvents : EnemyCommand
{
    public string[] events;
    public static new string CommandName()
    {
        return "Events";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandEvents).events = this.events;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        if(events != null)
        {
            foreach(string singleEvent in events)
            {
                // Each entry uses the same name[$param][@delay] format as EnemyCommandEvent.
                string[] co = singleEvent.Split(new char[] { '@' }, System.StringSplitOptions.RemoveEmptyEntries);
                string co2 = null;
                string po = null;
                string eventName = null;
                if(co.Length > 1)
                {
                    co2 = co[1];
                }

                string[] po2 = co[0].Split(new char[] { '$' }, System.StringSplitOptions.RemoveEmptyEntries);
                if(po2.Length > 1)
                {
                    po = po2[1];
                }
                eventName = po2[0];

                if(null == co2)
                {
                    if(null == po)
                    {
                        Evt.Dispatch(eventName);
                    }
                    else
                    {
                        Evt<string>.Dispatch(eventName, po);
                    }
                }
                else
                {
                    if(null == po)
                    {
                        Delayed.Call(float.Parse(co2), ()=>
                        {
                            Evt.Dispatch(eventName);
                        }, this.target.gameObject);
                    }
                    else
                    {
                        Delayed.Call(float.Parse(co2), ()=>
                        {
                            Evt<string>.Dispatch(eventName, po);
                        }, this.target.gameObject);
                    }
                }
            }
        }
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}

/* This command makes an enemy fall from their current WayPoint to another. It keeps
 * the animation state for falling for the entire trip, and drops them onto the next
 * surface with a ground-jolt animation. If we have an animation that make them land
 * on their feet, this could be useful for a landing platform type mission.
 */
[System.Serializable]
public class EnemyCommandFall : EnemyCommandWalk
{
    public static readonly float fallingVelocity = 6.0f;

    public static new string CommandName()
    {
        return "Fall";
    }

    public override void StartCommand(Enemy enemy)
    {
        targetOriginalVelocity = EnemyCommandFall.fallingVelocity;
        targetVelocity = targetOriginalVelocity;
        targetMovingState = "fall";

        WayPoint nextPoint = enemy.GetNextPoint();
        if(nextPoint != null)
        {
            //this code is needed to calculate second phase, when enemy hit ground
            Vector3 direction = nextPoint.Position - enemy.transform.position;

            // The side movement eases out along a quarter sine, starting fast and slowing into the
            // landing point.
            MoveBy.EaseDelegate easeSide = (timeRate) => { return Mathf.Sin(timeRate * 0.5f * Mathf.PI); };
            // The drop curve is normalized by -sin(1.6π) so it runs from 0 at the start to 1 at
            // the end; the sine arc makes the start slow and the end fast, like a fall.
            MoveBy.EaseDelegate easeDrop = (timeRate) => { return 1.0f + Mathf.Sin( (1.6f + timeRate * 0.4f ) * Mathf.PI) / -Mathf.Sin(1.6f * Mathf.PI); };
            // Travel time is the distance over the velocity: 12 units at 6 take 2 seconds.
            var upMove = new MoveBy(direction, direction.magnitude / targetVelocity, easeSide, easeDrop, easeSide);
            var finish = new UnityHelpers.Call (() => {SetIsDone();});
            var result = new UnityHelpers.Sequence(upMove, finish);
            StartCommand(enemy, result);
        }
        else
        {
            base.StartCommand(enemy);
        }
    }

    // This method is for the benefit of the command line tool, it is just showing estimated
    // duration of the command, based on difference between the given way points. This doesn't
    // work when it is a result of a command, at this point, the difference between two points
    // isn't relevant to the action of the command.
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint current = enemy.GetCurrentPoint(pointOffset);
        WayPoint next = enemy.GetCurrentPoint(1 + pointOffset);
        if(current != null && next != null)
        {
            estimatedDuration = (next.Position - current.Position).magnitude / fallingVelocity;
        }
        return this.estimatedDuration;
    }
}
/* This command makes an enemy jump up a ledge. This wasn't a trivial task,
 * I had to apply a sine function to the movement. There is probably
 * another easy function for smoothing movement like this...
 */
[System.Serializable]
public class EnemyCommandJumpUp : EnemyCommandWalk
{
	public static readonly float jumpVelocity = 5.0f;


    public static new string CommandName()
    {
        return "JumpUp";
    }

	// For the other versions of walk, we're going to need to adjust the movement velocity to
    // match the attribute of the enemy, this is all dead reckoning to pretend to move the
    // enemy the proper amount between points. This is a variation from the normal, but
    // it saves me creating this entire command for a couple lines of adjustment.
    public override void StartCommand(Enemy enemy)
    {
		targetOriginalVelocity = EnemyCommandJumpUp.jumpVelocity;
        targetVelocity = targetOriginalVelocity;
        targetMovingState = "jumpUp";

        WayPoint nextPoint = enemy.GetNextPoint();
        if(nextPoint != null)
        {
			//this code is needed to calculate second phase, when enemy hit ground
            Vector3 direction = nextPoint.Position - enemy.transform.position;

            // This curve goes from 0 at the start to 1 at the end and rises fast early on, giving
            // the upward burst of a jump.
            MoveBy.EaseDelegate ease = (timeRate) => 
				{ return 1.0f + Mathf.Sin((1.0f - timeRate ) * 0.5f * -Mathf.PI); };
            var upMove = new MoveBy(direction, direction.magnitude / targetVelocity, ease, ease, ease);
            var finish = new UnityHelpers.Call (() => { isDone = true; });
            var result = new UnityHelpers.Sequence(upMove, finish);
            StartCommand(enemy, result);
        }
        else
        {
            base.StartCommand(enemy);
        }
    }

    // This method is for the benefit of the command line tool, it is just showing estimated
    // duration of the command, based on difference between the given way points. This doesn't
    // work when it is a result of a command, at this point, the difference between two points
    // isn't relevant to the action of the command.
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint current = enemy.GetCurrentPoint(pointOffset);
        WayPoint next = enemy.GetCurrentPoint(1 + pointOffset);
        if(current != null && next != null)
        {
            estimatedDuration = (next.Position - current.Position).magnitude / jumpVelocity;
        }
        return this.estimatedDuration;
    }
}

/* This is the land after falling command, I solved some problems with the ground not being able to detect
 * the jolt from the fall, by letting the character trigger a 'land' command, and have them attempt to land
 * on their way to the 'drop' point. It wasn't working too well, so I decided to let them round off their
 * fall with this command.
 */
[System.Serializable]
public class EnemyCommandLand : EnemyCommand
{
    public float duration = 1.0f;

    public override bool cloneable
    {
        get { return true; }
    }

    public static new string CommandName()
    {
        return "Land";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandLand).clone = true;
        (other as EnemyCommandLand).duration = this.duration;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        // This is the standard "Start Command" boilerplate...
        base.StartCommand(enemy);

        var animController = enemy.gameObject.GetComponent<AnimationStateController>();
        if(animController == null)
        {
            animController = enemy.gameObject.GetComponentInChildren<AnimationStateController>();
        }
        animController.stateMoving = "land";
        // The animation length is set to match duration so the clip ends as the command completes.
        animController.SetCurrentLength(duration);
        // Since we're landing, we hit the brakes...
        var delay = new UnityHelpers.DelayTime(duration);

        var finish = new UnityHelpers.Call (() => 
			{ 
				isDone = true;
				// The enemy returns to idle in the same callback that marks the command done.
				animController.stateMoving = "idle";
			});

        // ...and create a sequence enact that pause.
        var landing = new UnityHelpers.Sequence(delay, finish);
        landing.Start(null);
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        this.estimatedDuration = this.duration;
        return this.duration;
    }

    public override void FixedUpdate()
    {
    }
}

/* This command makes the enemies leave a position in a queue of enemies, they will
 * move past all members of the queue till they are standing outside of the queue.
 * This can also be useful in conjunction with a custom command, indicating that
 * they were originally occupying a position in a queue.
 */
[System.Serializable]
public class EnemyCommandLeaveQueue : EnemyCommand
{
    public List<int> queueIndices = new List<int>();

    public override bool cloneable
    {
        get { return true; }
    }

    public static new string CommandName()
    {
        return "LeaveQueue";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandLeaveQueue).clone = true;
        (other as EnemyCommandLeaveQueue).queueIndices = this.queueIndices;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        foreach(int queueIndex in queueIndices)
        {
            // Only indices this enemy really holds are freed, so listing an index twice or listing
            // one it doesn't hold changes nothing.
            if(enemy.occupyingQueueIndices.Remove(queueIndex))
            {
                EnemyCommandQueueUp.IsQueueFree[queueIndex] = true;
            }
        }
        // Not a timed command
        isDone = true;
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return 0;
    }

    public override void FixedUpdate()
    {
    }

}

/* This is the command to make an enemy lie down onto the ground, just to see what it
 * looks like, I don't know what practical use it could have for the game.
 */
[System.Serializable]
public class EnemyCommandLieDown : EnemyCommand {

    public static new string CommandName()
    {
        return "LieDown";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        // There is no motion involved, which means I don't use the parent class' velocity,
        // I just set the direction and update the animation state string.
        var animController = enemy.GetComponent<AnimationStateController>();
        animController.stateMoving = "lieDown";
        // Finishes on the same call; the lying animation is only a state change.
        isDone = true;

    }

    public override void FixedUpdate()
    {
    }

}
