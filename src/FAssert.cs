/*
 * Debug checks that log an error through DDebug when an object is null or a value is false; calls
 * are compiled out unless DEBUG or UNITY_EDITOR is defined.
 */
using UnityEngine;

public class FAssert {

  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public static void Null(object obj, string message = "") {
    if (obj == null) {
      DDebug.LogError("Object is null or was destroyed. " + message, LogTags.defaultTag);
    }
  }

  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public static void True(bool value, string message = "") {
    if (!value) {
      DDebug.LogError("Value is false. " + message, LogTags.defaultTag);
    }
  }
}
