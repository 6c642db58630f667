/*
 * Counts a number shown on this object's UILabel and/or UIText from one value to another over a
 * duration, in fixed interval steps, optionally growing the object while it counts. A count starts
 * through CountFromTo, or through the event named by countOnEvent, which is registered in Awake
 * and removed in OnDestroy. Update advances the timer and writes values through UpdateLabel. At
 * the end it writes the final value and tweens the scale back.
 */
using UnityEngine;
using UnityHelpers;

public class UILabelCounter : MonoBehaviour
{

    public GameObject conditionalObject;
    public string sufix;
    public string countOnEvent = string.Empty;
    public float scaleDuringCountingBy = 1f;
    float _timer;
    UnityHelpers.Action currentAction;
    Vector3 originalLocalScale = Vector3.one;
    Vector3 scaleOffset = Vector3.zero;

    UILabel _label;
    UIText _text;

    bool _counting = false;
    float _startValue;
    float _destValue;

    private float _interval = 0.02f;
    private float _duration = 1f;
    int _numCounts = 0;

    bool started = false;
    bool needToCount = false;

    int prevValue;


    void Awake()
    {
        EvtBase<EvtDelegate<float, float, float, float>>.Register(countOnEvent, CountOnEvent);
    }


    // Use this for initialization
    public void Start()
    {
        _label = gameObject.GetComponent<UILabel>();
        _text = gameObject.GetComponent<UIText>();
        // Start overwrites _counting, so needToCount carries over a count requested before Start;
        // if none was requested, counting is off.
        _counting = needToCount;
        needToCount = false;
        started = true;
        _timer = 0f;
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate<float, float, float, float>>.Unregister(countOnEvent, CountOnEvent);
    }

    void CountOnEvent(float fromValue, float toValue, float duration, float interval)
    {
        // A zero duration writes the final value to UIText at once. The count below still runs if
        // allowed, and it finishes on its first Update.
        if (duration == 0f && _text != null)
        {
            _text.text = Mathf.RoundToInt(toValue).ToString();
        }

        if (conditionalObject == null || conditionalObject.activeSelf)
        {
            CountFromTo(fromValue, toValue, duration, interval);
        }
    }

    public void CountFromTo(float fromValue, float toValue, float duration, float interval)
    {
        _label = gameObject.GetComponent<UILabel>();
        _text = gameObject.GetComponent<UIText>();
        _timer = 0f;
        _numCounts = 0;
        _duration = duration;
        _interval = interval;
        _startValue = fromValue;
        _destValue = toValue;

        if (_counting)
        {
            transform.localScale = originalLocalScale;
        }

        _counting = true;
        if (!started)
        {
            needToCount = true;
        }

        if (currentAction != null)
        {
            currentAction.Abort();
        }

        originalLocalScale = transform.localScale;
        // With duration 1 and interval 0.02 there are 50 steps, so a scaleDuringCountingBy of 1.5
        // on scale 1 gives an offset of 0.01 per step.
        int numIterations = Mathf.FloorToInt(_duration / _interval);
        float step = 1f / numIterations;

        scaleOffset = originalLocalScale * (scaleDuringCountingBy - 1) * step;
    }



    // Update is called once per frame
    public void Update()
    {
        if (_label == null && _text == null)
            return;

        if (_counting)
        {
            _timer += Time.deltaTime;

            if (_timer < _duration)
            {
                int numCounts = Mathf.FloorToInt(_timer / _interval);

                // Scale grows once per frame in which the step index advances. When a frame skips
                // several steps, the object ends below the full growth.
                if (numCounts > _numCounts)
                {
                     _numCounts = numCounts;
                     UpdateLabel(_timer / _duration);

                     if (scaleDuringCountingBy != 1f)
                     {
                         transform.localScale += scaleOffset;
                         NGUIHelpers.RefreshPanelForGameObject(gameObject);
                     }
                }
            }
            else
            {
                UpdateLabel(1f);
                _counting = false;

                if (scaleDuringCountingBy != 1f)
                {
                    // The next CountFromTo aborts this tween back to the baseline scale. Its
                    // onAbort snaps the scale back, so the new count measures from the baseline.
                    var scalingAction = new ScaleTo(originalLocalScale, 0.3f, true);
                    var ease = new EaseExponentialOut(scalingAction);

                    var callback = new Call(() =>
                    {
                        currentAction = null;
                        NGUIHelpers.RefreshPanelForGameObject(gameObject);
                    });

                    currentAction = new Sequence(ease, callback);
                    currentAction.onAbort = () =>
                    {
                        if(this != null && transform != null)
                        {
                            transform.localScale = originalLocalScale;
                        }
                    };

                    currentAction.Start(gameObject);
                }
            }
        }
    }

    private void UpdateLabel(float timeRate)
    {
        if (_label == null && _text == null)
            return;

        int currentValue;

        if (timeRate == 1f)
        {
            prevValue = currentValue = Mathf.RoundToInt(_destValue);
        }
        else if (timeRate == 0f)
        {
            prevValue = currentValue = Mathf.RoundToInt(_startValue);
        }
        else 
        {
            float lerped = Mathf.Lerp(_startValue, _destValue, timeRate);
            int roundValue = Mathf.RoundToInt(lerped);

            // When the rounded value has not moved since the last value shown, random digits of
            // the same length are shown instead. prevValue is kept, so this repeats until the
            // rounded value changes. For example, a count from 0 to 5 over a second shows mostly
            // random single digits.
            if (prevValue == roundValue)
            {
                int length = roundValue.ToString().Length;
                string newString = string.Empty;

                for(int i = 0; i < length; i++)
                {
                    newString += Random.Range(0, 10).ToString();
                }

                // Leading zeros shrink the number shown. Ten random digits can also exceed the int
                // range; TryParse then fails and 0 is shown.
                if (!int.TryParse(newString, out currentValue))
                    currentValue = 0;
            }
            else
            {
                prevValue = currentValue = roundValue;
            }
        }

        string textValue = currentValue.ToString();

        if (_label != null)
        {
            // The suffix is appended for both outputs, and MarkAsChanged flags the label so the
            // new text is picked up.
            _label.text = textValue + sufix;
            _label.MarkAsChanged();
        }

        if(_text != null)
        {
            _text.text = textValue + sufix;
        }
    }
}
