using UnityEngine;

public class VersionCounter : MonoBehaviour {
    public UILabel label;
	// Use this for initialization
	void Start () {
        // The label is always cleared on start. Nothing here writes a version into it.
        label.text = string.Empty;
    }
}
