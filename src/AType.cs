/*
 * Holds a hidden int and text; Start logs the text when it is non-null.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AType : MonoBehaviour {
  [HideInInspector]
  public int variable;
  [HideInInspector]
  public string text;

  void Start() {
    if (text != null) {
      DDebug.Log("AType start working: " + text, LogTags.defaultTag);
    }
  }
}
