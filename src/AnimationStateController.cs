/*
 * Drives a legacy Animation component from six state strings and a variant number. Awake clones
 * the assigned AnimationStateSet and initialises the copy, and OnDestroy destroys that copy. Each
 * Update compares the state fields with the values it recorded last frame and, on any change,
 * crossfades to the clip the set picks for the new state. Clips are added to the Animation
 * component the first time a lookup finds them. Helpers rescale clip speed to hit a target length,
 * overlay a mix on chosen bones, and pause or resume playback with a nesting count.
 */
using UnityEngine;
using UnityHelpers;

[RequireComponent(typeof(Animation))]
public class AnimationStateController : MonoBehaviour {
  /// <summary>
  /// Awake replaces this with a private clone, so InitRuntime's row removal happens in the copy's
  /// lists and leaves the assigned asset's lists unchanged.
  /// </summary>
  public AnimationStateSet stateSet;
  /// <summary>
  /// The six state strings go to the set as one query in this order: direction, moving, posture,
  /// action, weapon, kind.
  /// </summary>
  public string stateDirection = AnimationStateSet.Default;
  public string stateMoving = AnimationStateSet.Default;
  public string statePosture = AnimationStateSet.Default;
  public string stateAction = AnimationStateSet.Default;
  public string stateWeapon = AnimationStateSet.Default;
  public string stateKind = AnimationStateSet.Default;
  /// <summary>
  /// A row earns the set's extra variant point only when its variant equals this.
  /// </summary>
  public int stateVariant = 0;
  /// <summary>
  /// Crossfade time in seconds that Update uses when it sees a state change.
  /// </summary>
  public static readonly float defaultAnimSwitchTime = 0.3f;
  /// <summary>
  /// Values recorded at the end of the last Update or UpdateStates call; comparing them with the
  /// public fields detects a change.
  /// </summary>
  private int previousVariant;
  private string previousDirection = AnimationStateSet.Default;
  private string previousMoving = AnimationStateSet.Default;
  private string previousPosture = AnimationStateSet.Default;
  private string previousAction = AnimationStateSet.Default;
  private string previousWeapon = AnimationStateSet.Default;
  private string previousKind = AnimationStateSet.Default;

  private Animation anim;
  /// <summary>
  /// Nesting count for Pause and Resume; the Animation component is re-enabled only when it returns
  /// to zero.
  /// </summary>
  private int pause = 0;

  /// <summary>
  /// Without a set this returns before anim is fetched, and Update then logs an error every frame
  /// and does nothing else.
  /// </summary>
  void Awake() {
    if (stateSet == null) {
      DDebug.LogError("stateSet is null " + this, LogTags.defaultTag);
      return;
    }

    // Cloning before InitRuntime gives each controller its own random pick among rows flagged
    // random.
    stateSet = stateSet.Clone();
    stateSet.InitRuntime();
    anim = gameObject.SafeComponent<Animation>();
  }

  /// <summary>
  /// The isClone check keeps a set this controller did not clone, such as the original asset, from
  /// being destroyed.
  /// </summary>
  void OnDestroy() {
    if (stateSet != null && stateSet.isClone) {
      stateSet.Destroy();
      stateSet = null;
    }
  }

  /// <summary>
  /// Returns null when no row matches; the lookup also registers the clip with the Animation
  /// component.
  /// </summary>
  public string CurrentClipName(bool strictMatch = false) {
    var clip = CurrentClip(strictMatch);
    return clip ? clip.name : null;
  }
  public string GetClipName(string direction, string moving, string posture,
                  string action, string weapon, string kind, int variant = 0,
                  bool strictMatch = false) {
    var clip = GetClip(direction, moving, posture, action, weapon, kind, variant, strictMatch);
    return clip ? clip.name : null;
  }
  /// <summary>
  /// Names follow the set's row order; an empty array means nothing matched.
  /// </summary>
  public string[] GetClipNames(string direction, string moving, string posture,
                  string action, string weapon, string kind, int variant = 0,
                  bool strictMatch = false) {
    var clips = GetClips(direction, moving, posture, action, weapon, kind, variant, strictMatch);
    var names = new string[clips.Count];
    var i = 0;
    foreach (var c in clips) {
        names[i++] = c.name;
    }
    return names;
  }
  private AnimationClip CurrentClip(bool strictMatch = false) { return GetClip(stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind, stateVariant, strictMatch); }
  /// <summary>
  /// A found clip is added to the Animation component under its own name, so anim[name], Rewind and
  /// CrossFade can use that name later. If anim is missing, null is returned even though the set
  /// found a clip.
  /// </summary>
  private AnimationClip GetClip(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
    if (stateSet == null) {
      DDebug.LogError("StateSet is null!", LogTags.defaultTag);
      return null;
    }

    var clip = stateSet.GetState(new string[] {direction, moving, posture, action, weapon, kind}, variant, strictMatch);
    if (clip) {
      if (anim == null) {
        DDebug.LogError("Anim is null!", LogTags.defaultTag);
        return null;
      }

      if (!anim.GetClip(clip.name)) {
        anim.AddClip(clip, clip.name);
      }
    }
    else {
      DDebug.LogWarning("Can't get clip for state: direction=" + direction + ", moving=" + moving +
                  ", posture=" + posture + ", action=" + action + ", weapon=" + weapon +
                  ", kind=" + kind + ", strictMatch=" + strictMatch, LogTags.defaultTag);
    }
    return clip;
  }
  /// <summary>
  /// Each returned clip not yet in the Animation component is added under its own name. In
  /// non-strict mode GetStates ignores the variant, so clips of every variant can come back.
  /// </summary>
  private System.Collections.Generic.List<AnimationClip> GetClips(string direction, string moving, string posture, string action, string weapon, string kind, int variant = 0, bool strictMatch = false) {
    var clips = stateSet.GetStates(new string[] {direction, moving, posture, action, weapon, kind}, variant, strictMatch);
    if (clips.Count > 0) {
      foreach (var clip in clips) {
        if (clip != null && !anim.GetClip(clip.name)) {
          anim.AddClip(clip, clip.name);
        }
      }
    }
    else {
      DDebug.LogWarning("Can't get any clip for state: direction=" + direction + ", moving=" + moving +
                        ", posture=" + posture + ", action=" + action + ", weapon=" + weapon +
                        ", kind=" + kind + ", strictMatch=" + strictMatch, LogTags.defaultTag);
    }
    return clips;
  }

  /// <summary>
  /// Rows whose weapon column holds neither a listed weapon nor Default lose their clip in the set,
  /// so later lookups of those rows yield null. Clips already added to the Animation component are
  /// not removed here.
  /// </summary>
  public void UnloadAnimationsExceptWeapons(params string[] weapons) {
    stateSet.UnloadAnimationsExcept(weapons);
  }

  /// <summary>
  /// Playback duration is clip length divided by speed: a 2 s clip at speed 0.5 lasts 4 s. A zero
  /// speed returns 0 instead of dividing.
  /// </summary>
  public float GetCurrentLength() {
    var state = anim[CurrentClipName()];
    if (state != null) {
      return (state.speed != 0 ? (state.length/state.speed) : 0);
    }

    return 0;
  }
  public void SetCurrentLengthDefault() {
    var state = anim[CurrentClipName()];
    if (state != null) {
      state.speed = 1.0f;
    }
  }
  /// <summary>
  /// Speed is set so the clip lasts the given length: a 1.2 s clip asked for 0.6 s gets speed 2. A
  /// length of 0 restores speed 1.
  /// </summary>
  public void SetCurrentLength(float length) {
    var state = anim[CurrentClipName()];
    if (state != null) {
      state.speed = (length == 0 ? 1 : (state.length/length));
    }
  }
  public void SetCurrentSpeed(float speed) {
    var state = anim[CurrentClipName()];
    if (state != null) {
      state.speed = speed;
    }
  }
  /// <summary>
  /// Same as the current-state versions, but the clip is picked from the given state instead of the
  /// public fields.
  /// </summary>
  public void SetStateLengthDefault(string direction, string moving, string posture,
                                    string action, string weapon, string kind,
                                    int variant = 0, bool strictMatch = false) {
    var state = anim[GetClipName(direction, moving, posture, action, weapon, kind, variant, strictMatch)];
    if (state != null) {
      state.speed = 1.0f;
    }
  }
  public void SetStateLength(float length, string direction, string moving, string posture,
                             string action, string weapon, string kind,
                             int variant = 0, bool strictMatch = false) {
    var state = anim[GetClipName(direction, moving, posture, action, weapon, kind, variant, strictMatch)];
    if (state != null) {
      state.speed = (length == 0 ? 1 : (state.length/length));
    }
  }
  /// <summary>
  /// Applies to every clip GetStates matches, which in non-strict mode includes all variants.
  /// </summary>
  public void SetStatesLengthDefault(string direction, string moving, string posture,
                                     string action, string weapon, string kind,
                                     int variant = 0, bool strictMatch = false) {
    var names = GetClipNames(direction, moving, posture, action, weapon, kind, variant, strictMatch);
    foreach (var name in names) {
      var state = anim[name];
      if (state != null) {
        state.speed = 1.0f;
      }
    }
  }
  /// <summary>
  /// Each matched clip gets a speed from its own length, so clips of different lengths all come to
  /// last the given length.
  /// </summary>
  public void SetStatesLength(float length, string direction, string moving, string posture,
                              string action, string weapon, string kind,
                              int variant = 0, bool strictMatch = false) {
    var names = GetClipNames(direction, moving, posture, action, weapon, kind, variant, strictMatch);
    foreach (var name in names) {
      var state = anim[name];
      state.speed = (length == 0 ? 1 : (state.length/length));
    }
  }

  /// <summary>
  /// Nothing happens when the current state resolves to no clip.
  /// </summary>
  public void SetCurrentAnim(float animTime = 0.3f, bool strictMatch = false, bool rewindCurrentAnimation = false, bool rewindFadingOutAnimation = false) {
    var currentClipName = CurrentClipName(strictMatch);
    if (currentClipName != null)
    {
      // The previous fields still describe the clip being faded out, because Update records the
      // new state only after calling this method.
      if (rewindFadingOutAnimation)
      {
      var fadingOutClip = this.GetClip(previousDirection, previousMoving, previousPosture, previousAction, previousWeapon, previousKind, previousVariant, strictMatch);
      if (fadingOutClip != null)
      {
        // Rewinding now and again after animTime, when the crossfade is over, leaves the faded-out
        // clip at its start for its next use.
        anim.Rewind(fadingOutClip.name);
        var fadingOutClipName = fadingOutClip.name;
        UnityHelpers.Delayed.Call(
          animTime,
          () => {
            this.RewindAnim(fadingOutClipName);
          },
          gameObject
        );
      }
      }

      // Without this, a target clip that is still playing keeps its current time through the
      // crossfade.
      if (rewindCurrentAnimation)
      {
      anim.Rewind(currentClipName);
      }

      anim.CrossFade(currentClipName, animTime, PlayMode.StopAll);
    }
  }

  public void RewindAnim(string clipName)
  {
    if (clipName != null)
    {
      anim.Rewind(clipName);
    }
  }

  /// <summary>
  /// Stopping a target that is already playing makes the zero-length crossfade begin it from the
  /// start instead of continuing; all other clips are stopped too.
  /// </summary>
  public void SetCurrentAnimImmediately() {
    var currentClipName = CurrentClipName();
    if (currentClipName != null) {
      if (anim.IsPlaying(currentClipName)) {
        anim.Stop();
      }
      anim.CrossFade(currentClipName, 0);
    }
  }

  /// <summary>
  /// Every state field, the variant included, is compared; recording only after the crossfade lets
  /// SetCurrentAnim read last frame's state from the previous fields.
  /// </summary>
  void Update() {
    if (stateSet == null) {
      DDebug.LogError("stateSet is null " + this, LogTags.defaultTag);
      return;
    }
    if (previousDirection != stateDirection ||
        previousMoving != stateMoving ||
        previousPosture != statePosture ||
        previousAction != stateAction ||
        previousWeapon != stateWeapon ||
        previousKind != stateKind ||
        previousVariant != stateVariant) {
      SetCurrentAnim(AnimationStateController.defaultAnimSwitchTime, false, false, false);
    }
    previousDirection = stateDirection;
    previousMoving = stateMoving;
    previousPosture = statePosture;
    previousAction = stateAction;
    previousWeapon = stateWeapon;
    previousKind = stateKind;
    previousVariant = stateVariant;
  }

  /// <summary>
  /// Marks the current state as already seen, so the next Update does not crossfade; call it after
  /// playing a state by another route, such as SetCurrentAnimImmediately, to avoid a second
  /// transition.
  /// </summary>
  public void UpdateStates() {
    previousDirection = stateDirection;
    previousMoving = stateMoving;
    previousPosture = statePosture;
    previousAction = stateAction;
    previousWeapon = stateWeapon;
    previousKind = stateKind;
    previousVariant = stateVariant;
  }

  /// <summary>
  /// Plays, as an overlay, the clip that the mix's own set picks for the current state fields. The
  /// clip is limited to the listed bone paths found under this transform, and paths that are not
  /// found are skipped. It is placed on the mix's layer with its weight, then stopped and
  /// crossfaded so it starts over.
  /// </summary>
  public void Play(AnimationMix mix) {
    if (mix) {
      var state = mix.animationSet.GetState(stateVariant, stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind);
      if (state != null) {
        if (!anim.GetClip(state.name)) {
          anim.AddClip(state, state.name);
        }
        var mixState = anim[state.name];
        foreach (var bonePath in mix.bonesPaths) {
          var t = transform.FindChild(bonePath);
          if (t != null) {
            mixState.AddMixingTransform(t, mix.recursive);
          }
        }
        mixState.layer = mix.layer;
        mixState.weight = mix.weight;
        anim.Stop(state.name);
        anim.CrossFade(state.name);
      }
    }
  }

  /// <summary>
  /// The clip is looked up again from the current state fields, so if they changed since Play, a
  /// different clip may be stopped.
  /// </summary>
  public void Stop(AnimationMix mix) {
    if (mix) {
      var state = mix.animationSet.GetState(stateVariant, stateDirection, stateMoving, statePosture, stateAction, stateWeapon, stateKind);
      if (state != null) {
        anim.Stop(state.name);
      }
    }
  }

  /// <summary>
  /// Calls nest: two Pause calls need two Resume calls before the Animation is enabled again. The
  /// first call fetches the component if Awake returned early.
  /// </summary>
  public void Pause() {
    pause++;
    if (pause == 1) {
      if (anim == null) {
        anim = gameObject.SafeComponent<Animation>();
      }
      anim.enabled = false;
    }
  }

  /// <summary>
  /// Only the call that brings the count back to zero re-enables the component.
  /// </summary>
  public void Resume() {
    pause--;
    if (pause == 0) {
      anim.enabled = true;
    }
  }
}
