/*
 * Reacts to trigger colliders by tag and by layer. Actions registered per tag or per layer run on
 * every OnTriggerStay. Boolean masks per tag or per layer record whether a matching collider was
 * seen: enter and stay set them, exit clears them, and Check reads them. Layer key -1 acts as the
 * catch-all for layers without their own entry; Schedule and Unschedule manage it for masks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FitTrigger : MonoBehaviour {
	private Dictionary<string, Action<GameObject>> actions = new Dictionary<string, Action<GameObject>>();
	private Dictionary<int, Action<GameObject>> actionsByLayer = new Dictionary<int, Action<GameObject>>();
	private Dictionary<string, bool> masks = new Dictionary<string, bool>();
	private Dictionary<int, bool> masksByLayer = new Dictionary<int, bool>();

	void Start () {	
	}
	
	public void ScheduleTriggerByTag(Action<GameObject> action, string tag)
	{
		if (action == null)
		{
			// Only logged; a null action is still stored, and invoking it later throws.
			DDebug.LogError("action is null, tag=" + tag);
		}

		if (actions.ContainsKey(tag))
		{
			// A duplicate tag is logged and the first action is kept.
			DDebug.LogError("Action already added: " + tag);
		}
		else
		{
			actions.Add(tag, action);
		}
	}

	public void UnscheduleTriggerByTag(string tag)
	{
		actions.Remove(tag);
	}

	public void ScheduleTriggerByLayer(Action<GameObject> action, int layer)
	{
		if (action == null)
		{
			DDebug.LogError("action is null, layer=" + layer);
		}

		// A duplicate layer is ignored silently, keeping the first action.
		if (actionsByLayer.ContainsKey(layer))
		{
		}
		else
		{
			actionsByLayer.Add(layer, action);
		}
	}

	public void UnscheduleTriggerByLayer(int layer)
	{
		actionsByLayer.Remove(layer);
	}
	
	public void ScheduleMaskByTag(string tag) {
		if (tag != null) {
			if(!masks.ContainsKey(tag)) {
				masks.Add(tag, false);
			}
		}
	}

	public void UnscheduleMaskByTag(string tag) {
		if (tag != null) {
			if(masks.ContainsKey(tag)) {
				masks.Remove(tag);
			}
		}
	}

	public void ScheduleMaskByLayer(int layer) {
			if(!masksByLayer.ContainsKey(layer)) {
				masksByLayer.Add(layer, false);
			}
	}

	public void UnscheduleMaskByLayer(int layer) {
			if(masksByLayer.ContainsKey(layer)) {
				masksByLayer.Remove(layer);
			}
	}

	public void Schedule() {
		if(!masksByLayer.ContainsKey(-1)) {
			masksByLayer.Add(-1, false);
		}
	}

	public void Unschedule()	{
		if(masksByLayer.ContainsKey(-1)) {
			masksByLayer.Remove(-1);
		}
	}

	/// <summary>
	/// Unscheduled tags and layers read as false.
	/// </summary>
	public bool Check(string tag) {
		if (tag != null) {
			if(masks.ContainsKey(tag)) {
				return masks[tag];
			}
		}

		return false;
	}

	public bool Check(int layer) {
		if (masksByLayer.ContainsKey(layer)) {
			return masksByLayer[layer];
		}

		return false;
	}
	
	//generic solution
	void OnTriggerStay(Collider other)
	{
		// A tag action and a layer action can both run for the same collider.
		if (actions.ContainsKey(other.tag))
		{
			actions[other.tag](other.gameObject);
		}
		
		if (actionsByLayer.ContainsKey(other.gameObject.layer))
		{
			actionsByLayer[other.gameObject.layer](other.gameObject);
		}
		else if (actionsByLayer.ContainsKey(-1))
		{
			actionsByLayer[-1](other.gameObject);
		}

		if (masks.ContainsKey(other.tag)) {
			masks[other.tag] = true;
		}
		
		if (masksByLayer.ContainsKey(other.gameObject.layer)) {
			masksByLayer[other.gameObject.layer] = true;
		}
		else
		{
			// The indexer assignment creates the -1 entry even if Schedule was never called.
			masksByLayer[-1] = true;
		}
	}
	
	//specific solution
	void OnTriggerEnter(Collider other)
	{
		if (masks.ContainsKey(other.tag)) {
			masks[other.tag] = true;
		}
		
		if (masksByLayer.ContainsKey(other.gameObject.layer)) {
			masksByLayer[other.gameObject.layer] = true;
		}
		else
		{
			masksByLayer[-1] = true;
		}
	}
	
	//specific solution
	void OnTriggerExit(Collider other)
	{
		// The masks are flags, not counts. One collider leaving clears the entry even if another
		// with the same tag or layer is still inside, until that one's next OnTriggerStay sets it
		// again.
		if (masks.ContainsKey(other.tag)) {
			masks[other.tag] = false;
		}
		
		if (masksByLayer.ContainsKey(other.gameObject.layer)) {
			masksByLayer[other.gameObject.layer] = false;
		}
		else
		{
			masksByLayer[-1] = false;
		}
	}
}
