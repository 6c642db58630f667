/*
 * Base asset for a task shown and tracked in battle. Subclasses subscribe to game events in
 * OnEnter, unsubscribe in OnExit, and report progress through Remains. Completion goes through
 * SetIsDone, which moves the status from New to Done; Reset moves it back. DecorateDescription
 * fills {fieldName} placeholders in the description with the values of the task's public fields.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;

// task that played in battle
[System.Serializable]
public abstract class Task : ScriptableObject
{
    public enum ConfirmStatus
    {
        New,
        Done,
    };

    #region data declarations
    [SerializeField]
    public string description = string.Empty;
    [SerializeField]
    public string header = "task";
    [SerializeField]
    public bool persistent;
    [NonSerialized]
    public int skipCost = 1;
    [SerializeField]
    public GameObject iconPrefab;
    /// <summary>
    /// Set at runtime, not from the asset; TaskWithAmount builds its saved progress key from it.
    /// </summary>
    [NonSerialized]
    public string key = string.Empty;
    [SerializeField]
    public bool cannotDoInGame;
    [SerializeField]
    public bool challengeTask;
    [SerializeField]
    public bool finishImmediately;
    #endregion //data declarations

    private ConfirmStatus _currStatus;

    public string PvPResult = string.Empty;

    [NonSerialized]
    private string[] properties;
    [NonSerialized]
    private string decorated = string.Empty;

    #region Abstract methods
    // activate
    public abstract void OnEnter();
    // disactivate
    public abstract void OnExit();
    public abstract int Remains();
    #endregion

    #region Functional wrappers
    /// <summary>
    /// Replaces each {name} that names a public field of the concrete task with that field's value.
    /// For example, "Kill {amount} enemies" on a task with amount 5 becomes "Kill 5 enemies".
    /// Unknown names and null values stay as written. The result is cached and reused unless
    /// refresh is true.
    /// </summary>
    public string DecorateDescription(bool refresh = false)
    {
        // optimization
        if (!refresh && decorated.Length > 0)
        {
            return decorated;
        }

        if (properties == null)
        {
            // Field names are gathered once per instance by reflection.
            properties = Array.ConvertAll(GetType().GetFields(), f => f.Name);
        }

        decorated = description;
        // Matches a brace pair holding at least one character and no nested braces.
        var matches = Regex.Matches(description, @"\{[^\{\}]+\}");

        foreach (Match match in matches)
        {
            var name = match.Value;

            if (name != null && name.Length > 2)
            {
                name = name.Replace("{", string.Empty);
                name = name.Replace("}", string.Empty);

                if (properties.Contains(name))
                {
                    // name of field
                    // get field value 
                    Type type = GetType();
                    FieldInfo info = type.GetField(name);

                    if (info != null)
                    {
                        var val = info.GetValue(this);
                        if (val != null)
                        {
                            decorated = decorated.Replace(match.Value, string.Empty + val);
                        }
                    }
                }
            }
        }
        return decorated;
    }

    // not very nice but easy
    public override string ToString()
    {
        // Always rebuilds, so the current field values are shown.
        return DecorateDescription(true);
    }

    /// <summary>
    /// A normal task unsubscribes once done. A challenge task keeps its subscriptions and raises
    /// "ChallengeTaskFinished" instead.
    /// </summary>
    public virtual void SetIsDone()
    {
        if (!challengeTask)
        {
            SetAsDone();
            OnExit();
        }
        else
        {
            SetAsDone();
            //callback
            Evt.Dispatch("ChallengeTaskFinished");
        }
    }

    public ConfirmStatus ProgressStatus()
    {
        return _currStatus;
    }

    public virtual bool IsDone()
    {
        if (ProgressStatus() == ConfirmStatus.Done) return true;
        return false;
    }

    public void SetAsDone()
    {
        _currStatus = ConfirmStatus.Done;
    }

    /// <summary>
    /// loop is not used here; TaskWithAmount reads it.
    /// </summary>
    public virtual void Reset(int loop = 0)
    {
        _currStatus = ConfirmStatus.New;
    }
    #endregion
}
