/*
 * Maps animation clips to rows of state strings and chooses clips for a state query. Four
 * serialized lists run in parallel, one entry per row: the clip, its state strings, a random flag
 * and a variant, and every add, remove and sort changes all four together. GetState scores all
 * rows and returns one best match, breaking ties at random, while GetStates returns every row that
 * passes a filter. InitRuntime, run once on a clone, keeps one random row from each group of equal
 * random rows. Editing helpers hand out row snapshots with write-back setters, pad rows and sort
 * them by clip name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class StringArray {
  public List<string> array;
  public StringArray(List<string> newArray) {
    array = newArray;
  }
  /// <summary>
  /// Despite the name this is an equality test: true only when both rows have the same length and
  /// every position is equal by ordinal string comparison.
  /// </summary>
  public bool CompareTo(StringArray other) {
    if (array.Count == other.array.Count) {
      for (var i = 0; i < array.Count; ++i) {
        if (!array[i].Equals(other.array[i])) {
          return false;
        }
      }
      return true;
    }
    return false;
  }
}

[Serializable]
public class AnimationStateSet : ScriptableObject {
  /// <summary>
  /// A single space that acts as the wildcard. In GetState a row's Default matches any requested
  /// value; in non-strict GetStates a requested Default matches any row value.
  /// </summary>
  public const string Default = " ";
  /// <summary>
  /// Set only by Clone; the controller destroys a set only when this is true.
  /// </summary>
  public bool isClone;

  /// <summary>
  /// Index j in each of the four lists describes the same row.
  /// </summary>
  [SerializeField]
  private List<AnimationClip> _complexStates = new List<AnimationClip>();
  [SerializeField]
  private List<StringArray> _states = new List<StringArray>();
  [SerializeField]
  private List<bool> _randoms = new List<bool>();
  [SerializeField]
  private List<int> _variants = new List<int>();
  /// <summary>
  /// Not serialized, so every new instance, each clone included, runs InitRuntime's pruning once.
  /// </summary>
  [NonSerialized]
  private bool inited;

  public int Count { get { return _complexStates != null ? _complexStates.Count : 0; } }

  /// <summary>
  /// The clone gets its own lists but shares the StringArray row objects with the source, so
  /// padding that GetState or GetStates applies to a clone's rows also lengthens the source's rows.
  /// </summary>
  public AnimationStateSet Clone() {
    var set = CreateInstance<AnimationStateSet>();
    set._complexStates = new List<AnimationClip>(_complexStates);
    set._states = new List<StringArray>(_states);
    set._randoms = new List<bool>(_randoms);
    set._variants = new List<int>(_variants);
    set.isClone = true;
    return set;
  }

  public void Destroy() {
    UnityEngine.Object.Destroy(this);
  }

  /// <summary>
  /// Groups random rows with equal state strings and keeps one row per group, chosen at random,
  /// removing the rest from all four lists. Example: random rows 2, 5 and 7 with equal strings and
  /// lucky = 1 remove rows 2 and 7.
  /// </summary>
  public void InitRuntime() {
    if (inited) {
      return;
    }
    // Pads the flag and variant lists so indexing them by row cannot fall short of the clip list.
    RepairRandomsCount();
    var toRemove = new List<int>();
    var visitedIndices = new List<int>();
    for (var i = 0; i < _states.Count; ++i) {
      if (_randoms[i]) {
        // Rows already placed in an earlier group are skipped, so each group is built from its
        // lowest index only.
        if (!visitedIndices.Contains(i)) {
          var intersectedIndices = new List<int>();
          intersectedIndices.Add(i);
          visitedIndices.Add(i);
          for (var j = i + 1; j < _states.Count; ++j) {
            // _randoms[i] is true here, so row j must be random as well; variants are not
            // compared.
            if (_randoms[i] == _randoms[j] && _states[i].CompareTo(_states[j])) {
              intersectedIndices.Add(j);
              visitedIndices.Add(j);
            }
          }
          if (intersectedIndices.Count > 1) {
            var lucky = UnityEngine.Random.Range(0, intersectedIndices.Count);
            for (int k = 0, cnt = intersectedIndices.Count; k < cnt; ++k) {
              if (k != lucky) {
                toRemove.Add(intersectedIndices[k]);
              }
            }
          }
        }
      }
    }
    // Indices from different groups interleave, so they are sorted and removed from the highest
    // down; removing a lower index first would shift the rows above it.
    toRemove.Sort();
    for (var i = toRemove.Count - 1; i >= 0; --i) {
      var index = toRemove[i];
      _complexStates.RemoveAt(index);
      _states.RemoveAt(index);
      _randoms.RemoveAt(index);
      _variants.RemoveAt(index);
    }
    inited = true;
  }

  /// <summary>
  /// This overload always appends.
  /// </summary>
  public void AddState(AnimationClip state, params string[] subStates) {
    AddState(state, new List<string>(subStates), -1);
  }

  /// <summary>
  /// A clip already in the set is rejected with a warning, so each clip is in at most one row. New
  /// rows start non-random with variant 0; atIndex -1 appends, and any other value inserts at that
  /// position in all four lists.
  /// </summary>
  public void AddState(AnimationClip state, List<string> subStates, int atIndex = -1) {
    if (state == null || subStates == null) {
      DDebug.LogError("state or subStates is null", LogTags.defaultTag);
      return;
    }
    var index = _complexStates.IndexOf(state);
    if (index == -1) {
      if (atIndex == -1) {
        _complexStates.Add(state);
        _states.Add(new StringArray(subStates));
        _randoms.Add(false);
        _variants.Add(0);
      }
      else {
        _complexStates.Insert(atIndex, state);
        _states.Insert(atIndex, new StringArray(subStates));
        _randoms.Insert(atIndex, false);
        _variants.Insert(atIndex, 0);
      }
    }
    else {
      DDebug.LogWarning("State is already added: " + state, LogTags.defaultTag);
    }
  }
  /// <summary>
  /// Returns false, with warnings, when the clip is not in the set.
  /// </summary>
  public bool RemoveState(AnimationClip state) {
    var index =_complexStates.IndexOf(state);
    if (RemoveState(index)) {
      return true;
    }
    else {
      DDebug.LogWarning("Attempt to remove state that does not exist: " + state, LogTags.defaultTag);
      return false;
    }
  }
  public bool RemoveState(int index) {
    if (index >= 0 && index < Count) {
      _complexStates.RemoveAt(index);
      _states.RemoveAt(index);
      _randoms.RemoveAt(index);
      _variants.RemoveAt(index);
      return true;
    }
    else {
      DDebug.LogWarning("Trying to remove not existing state at index : " + index, LogTags.defaultTag);
      return false;
    }
  }

  /// <summary>
  /// Replaces the clip of an existing row; an index past the end is ignored.
  /// </summary>
  public void SetClipAt(AnimationClip clip, int index) {
    if (index >= _complexStates.Count) {
      return;
    }
    _complexStates[index] = clip;
  }
  /// <summary>
  /// Out-of-range indices give null instead of throwing.
  /// </summary>
  public AnimationClip GetClipAt(int index) {
    if (index < 0 || index >= _complexStates.Count) {
      return null;
    }
    return _complexStates[index];
  }

  public AnimationClip GetState(int variant, params string[] order) {
    return GetState(new List<string>(order), variant, false);
  }
  public AnimationClip GetState(string[] order, int variant, bool strictMatch = false) {
    return GetState(new List<string>(order), variant, strictMatch);
  }
  /// <summary>
  /// Columns are compared left to right: a row value equal to the query or equal to Default earns a
  /// point, and any other value zeroes the row. A row of the requested variant with a nonzero score
  /// earns one more point. Exact column matches are counted separately and kept only for rows of
  /// the requested variant.
  /// </summary>
  public AnimationClip GetState(List<string> order, int variant, bool strictMatch = false) {
    // Top score is one point per column plus the variant point, so 7 for six columns.
    var orderMaximum = order.Count + 1;
    var subMaximum = 0;
    var subIndices = new List<int>();
    var orderMaximumSubMaximum = 0;
    var orderMaximumSubIndices = new List<int>();
    for (var j = 0; j < _states.Count; ++j) {
      var states = _states[j].array;
      var orderMatch = 0;
      var orderMaximumSubMatch = 0;
      for (var i = 0; i < order.Count; ++i) {
        var currentOrder = order[i];
        // Short rows are padded with Default in place, so the stored row itself grows.
        while (states.Count <= i) {
          states.Add(Default);
        }
        if (states[i].Equals(Default) || currentOrder.Equals(states[i])) {
          orderMatch++;
        }
        else {
          orderMatch = 0;
          orderMaximumSubMatch = 0;
          break;
        }

        if (currentOrder.Equals(states[i])) {
          orderMaximumSubMatch++;
        }
      }
      // Example with query front, walk, stand, idle, gun, human and variant 0: a row of Default
      // except walk, with variant 0, scores 7 with 1 exact match; a row spelling out all six
      // values with variant 1 scores 6, and its exact count is reset to 0.
      if (_variants[j] == variant && orderMatch > 0) {
        orderMatch += 1;
      }
      else {
        orderMaximumSubMatch = 0;
      }
      // While the maximum is still zero, rows scoring zero are collected too; they are never
      // returned, because both return paths need a score above zero.
      if (orderMatch > subMaximum) {
        subMaximum = orderMatch;
        subIndices.Clear();
        subIndices.Add(j);
      }
      else if (orderMatch == subMaximum) {
        subIndices.Add(j);
      }
      if (orderMaximumSubMatch > orderMaximumSubMaximum) {
        orderMaximumSubMaximum = orderMaximumSubMatch;
        orderMaximumSubIndices.Clear();
        orderMaximumSubIndices.Add(j);
      }
      else if (orderMaximumSubMatch == orderMaximumSubMaximum) {
        orderMaximumSubIndices.Add(j);
      }
    }
    // Random.Range with int bounds excludes the upper bound, so one tied row is picked uniformly;
    // -1 marks no candidate.
    var subRandom = subIndices.Count > 0 ? subIndices[UnityEngine.Random.Range(0, subIndices.Count)] : -1;
    var orderMaximumSubRandom = orderMaximumSubIndices.Count > 0 ? orderMaximumSubIndices[UnityEngine.Random.Range(0, orderMaximumSubIndices.Count)] : -1;

    if (strictMatch) {
      // Strict mode accepts only a full score. Exact column matches never get the variant point,
      // but are kept only for rows of the requested variant, so all columns exact is a full score.
      if (order.Count > 0 && order.Count == orderMaximumSubMaximum) {
        return _complexStates[orderMaximumSubRandom];
      }
      else if (orderMaximum == subMaximum) {
        return _complexStates[subRandom];
      }
      else {
        return null;
      }
    }
    // Non-strict preference is the most exact matches among rows of the requested variant, then
    // the best wildcard score. In the example the Default-with-walk row wins on its single exact
    // match.
    if (orderMaximumSubMaximum > 0) {
      return _complexStates[orderMaximumSubRandom];
    }
    else if (subMaximum > 0) {
      return _complexStates[subRandom];
    }
    return null;
  }

  public List<AnimationClip> GetStates(string[] order, int variant, bool strictMatch = false) {
    return GetStates(new List<string>(order), variant, strictMatch);
  }

  /// <summary>
  /// Rows pass in row order, and rows whose clip was unloaded to null are skipped. Strict mode
  /// needs every column equal and the same variant, so a row's Default matches only a requested
  /// Default. Non-strict mode ignores the variant and lets a requested Default match anything,
  /// while a row's Default still matches only a requested Default.
  /// </summary>
  public List<AnimationClip> GetStates(List<string> order, int variant, bool strictMatch = false) {
    var returnList = new List<AnimationClip>();
    for (int j = 0, jCnt = _states.Count; j < jCnt; ++j) {
      var states = _states[j].array;
      // Pads the stored row in place, as GetState does.
      while (states.Count < order.Count) {
        states.Add(Default);
      }
      var passed = true;
      for (int i = 0, iCnt = order.Count; i < iCnt; ++i) {
        var currentOrder = order[i];
        var currentState = states[i];
        if (strictMatch) {
          if (!currentOrder.Equals(currentState)) {
            passed = false;
            break;
          }
        }
        else if (!currentOrder.Equals(currentState) && !currentOrder.Equals(Default)) {
          passed = false;
          break;
        }
      }
      // In strict mode a row whose variant differs from the requested one is rejected.
      if (_variants[j] != variant && strictMatch) {
        passed = false;
      }
      if (passed) {
        var clip = _complexStates[j];
        if (clip) {
          returnList.Add(clip);
        }
      }
    }
    return returnList;
  }

  /// <summary>
  /// Returns the row's live list, so edits to it change the set; null when the clip is absent.
  /// </summary>
  public List<string> GetSetForAnim(AnimationClip state) {
    var index = _complexStates.IndexOf(state);
    if (index != -1) {
      return _states[index].array;
    }
    return null;
  }
  /// <summary>
  /// Replaces the row wrapper of an existing clip; unknown clips are ignored.
  /// </summary>
  public void SetSubstatesForAnim(AnimationClip state, List<string> subStates) {
    var index = _complexStates.IndexOf(state);
    if (index != -1) {
      _states[index] = new StringArray(subStates);
    }
  }
  /// <summary>
  /// Pads every row with Default to one more than the longest row, so rows of 4 and 6 strings both
  /// become 7 long.
  /// </summary>
  public void Expand() {
    var max = 0;
    foreach (var state in _states) {
      max = Math.Max(max, state.array.Count);
    }
    // expand by 1 to add "cross" space
    max++;
    foreach (var state in _states) {
      int additional = max - state.array.Count;
      for (var i = 0; i < additional; ++i) {
        state.array.Add(Default);
      }
    }
  }

  /// <summary>
  /// Brings the flag and variant lists up to the clip count with false and 0; surplus entries are
  /// not trimmed.
  /// </summary>
  private void RepairRandomsCount() {
    while (_complexStates.Count > _randoms.Count) {
      _randoms.Add(false);
    }
    while (_complexStates.Count > _variants.Count) {
      _variants.Add(0);
    }
  }

  /// <summary>
  /// Lazy: the repair runs when enumeration starts. Each StateData carries the row's live string
  /// list but copies of the flag and variant, so changes to those go back through the setters.
  /// </summary>
  public IEnumerable<StateData> AllStates() {
    RepairRandomsCount();
    for (var i = 0; i < _complexStates.Count; ++i) {
      // Copying the index gives each closure its own row; capturing i would leave every setter
      // pointing at its final value.
      var index = i;
      yield return new StateData(_complexStates[i], _states[i].array, _randoms[i], _variants[i],
        (bool random) => {_randoms[index] = random;},
        (int variant) => {_variants[index] = variant;});
    }
  }

  /// <summary>
  /// Each parallel array is sorted with its own copy of the clip array as keys, comparing clip
  /// names without case, so each is reordered by the clip names.
  /// </summary>
  public void Sort() {
    var arrayStates     = _complexStates.ToArray();
    var _arrayRandoms   = _complexStates.ToArray();
    var _arrayVariants  = _complexStates.ToArray();
    var _arrayStates    = _states.ToArray();
    var _arrayRandomsB  = _randoms.ToArray();
    var _arrayVariantsB = _variants.ToArray();

    Array.Sort(arrayStates, _arrayStates, new AnimationClipComparer());
    Array.Sort(_arrayRandoms, _arrayRandomsB, new AnimationClipComparer());
    Array.Sort(_arrayVariants, _arrayVariantsB, new AnimationClipComparer());

    _complexStates = new List<AnimationClip>(arrayStates);
    _states        = new List<StringArray>(_arrayStates);
    _randoms       = new List<bool>(_arrayRandomsB);
    _variants      = new List<int>(_arrayVariantsB);
  }

  /// <summary>
  /// Column 4 holds the weapon. A clip is kept if any row using it has a listed weapon or Default
  /// there. Other clip slots are set to null instead of removed, which keeps the four lists
  /// aligned. An empty list of weapons nulls every clip.
  /// </summary>
  public void UnloadAnimationsExcept(string[] weapons) {
    var keep = new List<AnimationClip>();
    foreach (var weapon in weapons) {
      for (var i = 0; i < _states.Count; ++i) {
        if (_states[i].array[4] == weapon || _states[i].array[4] == Default) {
          keep.Add(_complexStates[i]);
        }
      }
    }
    for (var i = 0; i < _complexStates.Count; ++i) {
      var clip = _complexStates[i];
      if (!keep.Contains(clip)) {
        _complexStates[i] = null;
      }
    }
  }

  /// <summary>
  /// Orders clips by name without regard to case, for Sort.
  /// </summary>
  public class AnimationClipComparer : IComparer {
    int IComparer.Compare(object x, object y) {
      return new CaseInsensitiveComparer().Compare(((AnimationClip) x).name, ((AnimationClip) y).name);
    }
  }

  public delegate void SetRandom(bool random);
  public delegate void SetVariant(int var);
  /// <summary>
  /// One row as handed out by AllStates.
  /// </summary>
  public class StateData {
    public AnimationClip clip;
    public List<string> list;
    public bool random;
    public int variant;
    public SetRandom setRandom;
    public SetVariant setVariant;

    public StateData(AnimationClip c, List<string> l, bool r, int v, SetRandom sr, SetVariant sv) {
      clip = c;
      list = l;
      random = r;
      variant = v;
      setRandom = sr;
      setVariant = sv;
    }
  }

  /// <summary>
  /// Each array holds the constant values of the public fields of the matching AnimState type;
  /// GetRawConstantValue throws for a field that is not a constant.
  /// </summary>
  public static string[] Direction = Array.ConvertAll(typeof(AnimState.Direction).GetFields(), field => (string)field.GetRawConstantValue());
  public static string[] Moving = Array.ConvertAll(typeof(AnimState.Moving).GetFields(), field => (string)field.GetRawConstantValue());
  public static string[] Posture = Array.ConvertAll(typeof(AnimState.Posture).GetFields(), field => (string)field.GetRawConstantValue());
  public static string[] Action = Array.ConvertAll(typeof(AnimState.Action).GetFields(), field => (string)field.GetRawConstantValue());
  public static string[] Weapon = Array.ConvertAll(typeof(AnimState.Weapon).GetFields(), field => (string)field.GetRawConstantValue());
  public static string[] Kind = Array.ConvertAll(typeof(AnimState.Kind).GetFields(), field => (string)field.GetRawConstantValue());
}
