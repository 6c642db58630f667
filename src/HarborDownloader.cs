using UnityEngine;

#pragma warning disable 219
/// <summary>
/// An empty component with no behaviour.
/// </summary>
public class HarborDownloader : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
