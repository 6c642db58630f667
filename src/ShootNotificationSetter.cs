/*
 * Drives four corner triangle sprites as a countdown indicator. timeLeft turns each remaining time
 * into progress = timeLeft / showTime, and SetProgress converts that into a colour, a scale and
 * positions that swing the triangles as progress falls. Disappear starts a fade that Update runs
 * down to zero alpha over afterHitDisappearTime before disabling the sprites. Disappear is reached
 * when time runs out, after a kill, or when the timer armed by timeLeft passes.
 */
using UnityEngine;


public class ShootNotificationSetter : MonoBehaviour {

    #region Variables
    public UISprite triangleUpLeft;
    public UISprite triangleUpRight;
    public UISprite triangleBottomLeft;
    public UISprite triangleBottomRight;
	
    public bool shootNotificationActive;
	
	private float halfPI = Mathf.PI/2;
	
	private Transform triangleUpLeftTransform;
	private Transform triangleUpRightTransform;
	private Transform triangleBottomLeftTransform;
	private Transform triangleBottomRightTransform;

    /// <summary>
    /// This field is static, so one value is shared by every instance and sets the countdown length
    /// that maps timeLeft onto progress 0..1.
    /// </summary>
    public static float showTime = 2;
	
    public float appearTime = 0.3f;
    public float afterHitDisappearTime = 0.3f;
    public float killDisappearTime = 0.2f;

    public bool trianglesEnabled = true;
    public bool classicColours = true;

    private bool enemyKilledFlag = false;

    private float shootFinalScalePercent = 0.65f;
    private float startScaleTriangle;

    private float timeToFadeOut;
    private float timeToFadeOutFinish;
    private bool fadingOut = false;

    #endregion

    #region methods

    void Start()
    {
        triangleUpLeft.alpha = 0;
        triangleUpRight.alpha = 0;
        triangleBottomLeft.alpha = 0;
        triangleBottomRight.alpha = 0;

        triangleUpLeftTransform = triangleUpLeft.transform;
        triangleUpRightTransform = triangleUpRight.transform;
        triangleBottomLeftTransform = triangleBottomLeft.transform;
        triangleBottomRightTransform = triangleBottomRight.transform;

        startScaleTriangle = triangleUpLeft.gameObject.transform.localScale.x;

        // Moves the object up to its grandparent while keeping its world position. The object must
        // have a parent here, or the access throws.
        var tempPos = gameObject.transform.position;
        gameObject.transform.parent = gameObject.transform.parent.parent;
        gameObject.transform.position = tempPos;

        if (!trianglesEnabled)
        {
            triangleUpLeft.enabled = false;
            triangleUpRight.enabled = false;
            triangleBottomLeft.enabled = false;
            triangleBottomRight.enabled = false;
        }
    }

    void Update()
    {
        if (fadingOut) {
            // Runs from 1 down to 0 across the fade. For example, with afterHitDisappearTime 0.3
            // and 0.15 s left before the end, alpha is 0.5.
            var fadeTimeLeft = (timeToFadeOutFinish - Time.time) / afterHitDisappearTime;
            if (Time.time < timeToFadeOutFinish){
                triangleUpLeft.alpha = fadeTimeLeft;
                triangleUpRight.alpha = fadeTimeLeft;
                triangleBottomLeft.alpha = fadeTimeLeft;
                triangleBottomRight.alpha = fadeTimeLeft;
            }
            else {
                triangleUpLeft.enabled = false;
                triangleUpRight.enabled = false;
                triangleBottomLeft.enabled = false;
                triangleBottomRight.enabled = false;
                fadingOut = false;
            }
        // timeLeft arms the fade-out past the last fade's end and Disappear disarms it, so no fade
        // runs at startup or again once one has finished.
        } else if (timeToFadeOut > timeToFadeOutFinish && Time.time > timeToFadeOut) {
            Disappear();
        }
    }

    public void timeLeft(float timeLeft) {
        // A countdown starts only when none is active and timeLeft lies in (0, showTime]. While
        // inactive, values outside that range are ignored.
        if (!shootNotificationActive && timeLeft <= showTime && timeLeft > 0)
        {
            fadingOut = false;
            var progress = timeLeft / showTime;

            if (progress > 1)
            {
                Disappear();
            }
            else if (progress > 0) 
            {
                if (!triangleBottomRight.enabled) {
                    triangleUpLeft.enabled = true;
                    triangleUpRight.enabled = true;
                    triangleBottomLeft.enabled = true;
                    triangleBottomRight.enabled = true;
                }

                SetProgress(progress);
                // Arms the fallback in Update, which starts the fade showTime seconds after this
                // first call. Later calls while active do not move this time.
                timeToFadeOut = Time.time + showTime;
            }

            shootNotificationActive = true;
        }
        else if (shootNotificationActive)
        {
            var progress = timeLeft / showTime;

            if (progress > 1)
            {
                Disappear();
            }
            else if (progress > 0)
            {
                SetProgress(progress);
            }
            else
            {
                Disappear();
            }
        }
    }

    public void SetProgress(float progress)
    {
        var color = GetColorFromProgress(progress);

        SetColor(color);
        SetScale(progress);
        SetTrianglesRotationAndPosition(progress);
    }

    Color GetColorFromProgress(float progress)
    {

        var color = Color.black;
        
        if (classicColours) {
        // Classic scheme: green at progress 1, yellow at 0.5 and red at 0. For example, progress
        // 0.75 gives r 0.5 and g 1.
        if (progress > 0.5f)
        {
            color.r = 1 - ((progress - 0.5f) * 2);
            color.g = 1;
        }
        else
        {
            color.r = 1;
            color.g = progress * 2;
        }
        } else {
        // Other scheme: white above 0.8. Between 0.4 and 0.8, progress is remapped onto 0..1, so
        // 0.6 becomes 0.5 and gives (1, 0.75, 0.5). At 0.4 or below it runs from orange down to
        // red.
        if (progress > 0.8f)
            {
                color.r = 1;
                color.g = 1;
                color.b = 1;
            }
            else if (progress > 0.4f)
            {
                progress = (progress - 0.4f) * 10 / 4;
                color.r = 1;
                color.g = 0.5f + (progress * 0.5f);
                color.b = (progress * 1);
            }
            else
            {
                progress = (progress * 10) / 4;
                color.r = 1;
                color.g = 0.5f * progress;
                color.b = 0;
            }

        }

        return color;
    }
	
	void SetColor(Color color)
    {
        triangleUpLeft.color = color;
        triangleUpRight.color = color;
        triangleBottomLeft.color = color;
        triangleBottomRight.color = color;
    }

    void SetScale(float progress)
    {
        if (trianglesEnabled)
        {
            // Scale grows linearly from 65% of the start scale at progress 0 to the full start
            // scale at 1. For example, progress 0.5 gives 0.825 times the start scale.
            float scale = startScaleTriangle * (
                shootFinalScalePercent
                + (1 - shootFinalScalePercent) * progress
                );

            triangleUpLeftTransform.localScale = new Vector3(scale, scale, scale);
            triangleUpRightTransform.localScale = new Vector3(scale, scale, scale);
            triangleBottomLeftTransform.localScale = new Vector3(scale, scale, scale);
            triangleBottomRightTransform.localScale = new Vector3(scale, scale, scale);
        }
    }

    void SetTrianglesRotationAndPosition(float progress)
	{
        // The up-left triangle travels a quarter circle of radius 0.5. At progress 1 it sits at
        // (-0.5, 0) rotated 90 degrees, and at progress 0 it sits at (0, 0.5) rotated 0 degrees.
        // The other three triangles mirror its position across the axes.
        if (trianglesEnabled)
        {

            //up-left
            triangleUpLeftTransform.localPosition = new Vector3(
           Mathf.Sin(Mathf.PI + (halfPI * progress)) * 0.5f,
            Mathf.Cos(halfPI * progress) * 0.5f,
            0);
            triangleUpLeftTransform.localRotation = Quaternion.Euler(0, 0, 90 * progress);

            //up-right
            triangleUpRightTransform.localPosition = new Vector3(
            -triangleUpLeftTransform.localPosition.x,
            triangleUpLeftTransform.localPosition.y,
            0);
            triangleUpRightTransform.localRotation = Quaternion.Euler(0, 0, -90 * progress);

            //down-left
            triangleBottomLeftTransform.localPosition = new Vector3(
            triangleUpLeftTransform.localPosition.x,
            -(triangleUpLeftTransform.localPosition.y),
            0);
            triangleBottomLeftTransform.localRotation = Quaternion.Euler(0, 0, 180 - 90 * progress);

            //down-right
            triangleBottomRightTransform.localPosition = new Vector3(
            triangleUpRightTransform.localPosition.x,
            -triangleUpLeftTransform.localPosition.y,
            0);
            triangleBottomRightTransform.localRotation = Quaternion.Euler(0, 0, -180 + 90 * progress);
        }
	}


	public void enemyKilled()
	{
		// Only the first kill schedules Disappear, after killDisappearTime. The call is registered
		// with gameObject, the same target OnDestroy passes to ActionManager.AbortTarget.
		if(!enemyKilledFlag)
		{
			UnityHelpers.Delayed.Call(killDisappearTime, Disappear, gameObject);	
			enemyKilledFlag = true;
		}
	}

    public void Disappear()
	{
        // Unity's overloaded null check skips the fade fields once this component is destroyed,
        // but shootNotificationActive is cleared either way.
        if(this != null) {
            timeToFadeOut = Time.time;
            timeToFadeOutFinish =  timeToFadeOut + afterHitDisappearTime;
            fadingOut = true;
        }
		shootNotificationActive = false;
	}

    void OnDestroy()
    {
        UnityHelpers.ActionManager.AbortTarget(gameObject);
    }

    #endregion

}
