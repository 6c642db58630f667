/*
 * Serialized GameObject list; the Items getter creates an empty list when none exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class SomeComponent : MonoBehaviour {
  [SerializeField]
  public List<GameObject> _items;
  public List<GameObject> Items {
    get {
      if (_items == null) {
        _items = new List<GameObject>();
      }
      return _items;
    }
  }
}
