/*
 * Keeps a registry of UINode screens found under this object and switches between them. ShowNode
 * turns on the chosen node and the ancestors it leaves visible, turns off the rest of the
 * previously shown chain, selects matching UIMapButtons and dispatches show events. Each switch
 * can push the old node on a history stack that GoBack pops, and history requests made outside the
 * MainMenu scene are queued and replayed when it loads. Every name and GameObject lookup reads the
 * dictionaries that Link fills from Init, and a static shared-data dictionary lets screens pass
 * values through the singleton.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Reflection;
using UnityHelpers;

public class UIMap : MonoSingleton<UIMap>
{
	public const string UIMAP_SHOW_NODE_EVENT = "UIMapShowNode";
	public const string UIMAP_SHOW_NODE_AFTER_INTRO_EVENT = "UIMapShowNodeAfterIntro";

	/// <summary>
	/// Static so it can be set before this scene loads; Start shows it once and then resets it to
	/// defaultDefaultView, so an override applies a single time.
	/// </summary>
	public static string defaultView = string.Empty;
	/// <summary>
	/// Node names requested for history outside MainMenu; static so they outlive the map until
	/// LevelLoadedCallback replays them.
	/// </summary>
	private static List<string> nodesToAddToHistory = new List<string>();

	public string defaultDefaultView = string.Empty;
	public string defaultTmpParent = string.Empty;

	private Dictionary<GameObject, UINode> nodes = new Dictionary<GameObject, UINode>();
	private Dictionary<string, UINode> nodesByName = new Dictionary<string, UINode>();
	private Dictionary<string, UIMapButton> buttons = new Dictionary<string, UIMapButton>();
	/// <summary>
	/// Reached through the static sharedData, which goes through instance, so every shared-data
	/// call needs the singleton to exist.
	/// </summary>
	private Dictionary<object, object> _sharedData = new Dictionary<object, object>();

	public static Dictionary<object, object> sharedData
	{
		get
		{
			return instance._sharedData;
		}
	}
	public object defaultCustomData;

	public string CurrentView {
		get {
			if (current != null)
				return current.name;

			return "unknown";
		}
	}

	public string CurrentViewParent {
		get {
			if (current != null && current.parent != null)
				return current.parent.name;

			return "unknown";
		}
	}

	public static void SetSharedData(object key, object value) {
		Dictionary<object, object> _data = sharedData;

		if (_data.ContainsKey(key))
			_data[key] = value;
		else
			_data.Add(key, value);
	}

	public static object GetSharedData(object key) {
		object ret = null;

		sharedData.TryGetValue(key, out ret);

		return ret;
	}

	/// <summary>
	/// Returns null both for a missing key and for a stored null, and removes the key only when it
	/// was present.
	/// </summary>
	public static object PopSharedData(object key) {
		object ret = null;

		if(sharedData.TryGetValue(key, out ret))
		{
			sharedData.Remove(key);
		}

		return ret;
	}

	/// <summary>
	/// Clears the lock that ShowNode sets, so only one ShowNode call takes effect per frame and
	/// later calls in the same frame return without doing anything.
	/// </summary>
	private void Update() {
		locked = false;	//unlock input
	}

	void Start() {

		// A non-empty static defaultView set elsewhere takes priority over the inspector value.
		if (String.IsNullOrEmpty (defaultView) && !String.IsNullOrEmpty (defaultDefaultView))
			defaultView = defaultDefaultView;

		if (!String.IsNullOrEmpty (defaultView)) {
			ShowObject (defaultView, defaultTmpParent, immediate: true, customData: defaultCustomData);
			defaultView = defaultDefaultView;
		}
	}

	public static bool NodeExists(string nodeName) {
		UINode ret = null;

		instance.nodesByName.TryGetValue(nodeName, out ret);

		// A registered node whose view has been destroyed counts as missing.
		return ret != null && ret.view != null;
	}

	public static T GetReceiver<T> (string nodeName) where T : MonoBehaviour{
		UINode ret = null;

		instance.nodesByName.TryGetValue(nodeName, out ret);

		if (ret != null) {
			if(ret.receiver != null)
			{
				// Null when the receiver is not a T.
				T r = ret.receiver as T;

				return r;
			}
		}

		return default(T);
	}

	public static void AddNodeToHistoryStack(string uiNodeName) {
		if(SceneHelpers.IsCurrentScene("MainMenu"))
		{
			UINode ret = null;

			instance.nodesByName.TryGetValue(uiNodeName, out ret);

			if (ret != null)
				instance.history.Push (ret);
		}
		else
		{
			nodesToAddToHistory.Add(uiNodeName);
		}
	}

    public void LevelLoadedCallback(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        // The scene name is compared case-insensitively; in any other scene the queue is kept.
        if (scene.name.ToLower() == "MainMenu".ToLower())
        {
	        foreach(string _n in nodesToAddToHistory) 
	            AddNodeToHistoryStack(_n);

	        nodesToAddToHistory.Clear();
        }
    }

	public static void GoBack(){
		if (instance.history.Count > 0) {
			UINode n = instance.history.Pop ();
			// Shows the popped node under its hierarchy parent, not any temporary parent it had,
			// and without pushing the current node back onto history.
			instance.ShowNode (n, n.parent, false, addToHistory: false);
		} else {
			// An empty history falls back to the node named mainScreen.
			instance.ShowObject("mainScreen");
		}
	}

	public static void Show(GameObject obj, GameObject parent){
		instance.ShowObject(obj, parent);
	}

	public static void Show(GameObject obj, string parent){
		instance.ShowObject(obj, parent);
	}

	public static void Show(GameObject obj){
		instance.ShowObject(obj, string.Empty);
	}

	public static void Show(string name, string parent = null) {
		instance.ShowObject(name, parent);
	}

	public static void Show(UIMapScreens name, string parent = null){
		instance.ShowObject(name.ToString(), parent);
	}

	public static void Show(UIMapScreens name, bool tmpHideParent)
	{
		instance.ShowObject(name.ToString(), string.Empty, tmpHideParent: tmpHideParent);
	}

	public static void RegisterButton(UIMapButton button){
		instance.RegisterMapButton(button);
	}

	public void ShowObject(string nodeName, bool immediate = false)
	{
		ShowObject (nodeName, string.Empty, immediate);
	}

	public void ShowObject(string nodeName, string parent, bool immediate = false, object customData = null, bool tmpHideParent = false){

		// An unknown node name is logged and ignored; an unknown parent is logged but the node is
		// still shown with no temporary parent.
		if(!nodesByName.ContainsKey(nodeName))
		{
			DDebug.LogError("UIMap Error KeyNotFoundException: currView: " + CurrentView + " curr scene: " + SceneManager.GetActiveScene().name +
				" node name: " + nodeName + " nodesByName.Count: " + nodesByName.Count, LogTags.defaultTag);
			return;
		}

		UINode p = null;

		if (!string.IsNullOrEmpty (parent)) {
			if (nodesByName.ContainsKey (parent)) {
				p = nodesByName [parent];
			} else {
				DDebug.LogError("UIMap Error parent \"" + parent + "\" not found in dictionary. CurrView: " + CurrentView + " curr scene: " + SceneManager.GetActiveScene().name +
					" node name: " + nodeName + " nodesByName.Count: " + nodesByName.Count, LogTags.defaultTag);
			}
		}

		ShowNode (nodesByName[nodeName], p, immediate, customData, tmpHideParent);
	}

	public void ShowObject(GameObject obj, GameObject parent){
		// These overloads index the dictionaries directly, so an unregistered object throws
		// KeyNotFoundException instead of being logged.
		ShowNode (nodes [obj], parent == null ? null : nodes [parent]);
	}

	public void ShowObject(GameObject obj, string parent){
		ShowNode (nodes [obj], string.IsNullOrEmpty (parent) ? null : nodesByName [parent]);
	}

	public void ShowNode(UINode showNode, UINode parent, bool immediate = false, object customData = null, bool tmpHideParent = false, bool addToHistory = true) {

		if (locked)
			return;
		locked = true;

		// activeNodes maps every node whose view may change to its wanted state; activeByName
		// holds the names on the new node's chain for button selection.
		Dictionary<UINode, bool> activeNodes = new Dictionary<UINode, bool>();
		Dictionary<string, UINode> activeByName = new Dictionary<string, UINode> ();

		//add to history
		if(current != null && current != showNode && addToHistory &&
			current.trackHistory && (current.trackHistoryExceptions == null || !current.trackHistoryExceptions.Contains(showNode)))
			history.Push (current);

		// Marks the whole old chain off first; popParent also clears each temporary parent link it
		// passes.
		UINode temp = current;
		while(temp)
		{
			activeNodes.Add (temp, false);
			temp = temp.popParent;
		}

		// Set after the old chain walk, because if the shown node was on that chain popParent
		// would have cleared the new link.
		showNode.tmpParent = parent;

		//check node and all the parents "active".
		temp = showNode;
		bool turnOn = true;
		while(temp)
		{
			if(activeNodes.ContainsKey(temp))
				activeNodes[temp] = turnOn;
			else
				activeNodes.Add(temp, turnOn);

			// The next ancestor's state depends only on the node just below it: a temporary parent
			// always stays on, otherwise the parent stays on unless this node hides it, and
			// tmpHideParent forces a hide for the shown node only. Example: a shown node with
			// hideParent true and no parent argument leaves its hierarchy parent off, while that
			// parent's own hideParent decides the grandparent.
			turnOn = temp.tmpParent || ((showNode == temp && tmpHideParent)? false : !temp.hideParent);

			if (!String.IsNullOrEmpty(temp.name))
				activeByName.Add (temp.name, temp);
			
			temp = temp.getParent;
		}
		current = showNode;

		//Call SetCustomData on node receiver
		MonoBehaviour receiver = showNode.receiver;
		// The receiver gets customData only if its type has a public method named SetCustomData;
		// otherwise nothing is called.
		if(customData != null && receiver)
		{
			MethodInfo mi = receiver.GetType().GetMethod("SetCustomData");

			if(mi != null)
				mi.Invoke(showNode.receiver, new object[] {customData});
		}

		// Views that are off now and about to be turned on, handed to UIGenericInOut.Hide on the
		// views being turned off.
		List<GameObject> hidingObjects = new List<GameObject>();

		//turn off/on
		foreach(KeyValuePair<UINode, bool> pair in activeNodes)
		{
			GameObject go = pair.Key.view;
			turnOn = pair.Value;

			//hidingObj
			if (go.activeSelf != turnOn && turnOn)
				hidingObjects.Add (go);
		}

		foreach(KeyValuePair<UINode, bool> pair in activeNodes)
		{
			UINode n = pair.Key;
			GameObject go = n.view;
			turnOn = pair.Value;

			if (go.activeSelf != turnOn) {
				UIGenericInOut comp = go.GetComponent<UIGenericInOut> ();

				// Views carrying UIGenericInOut are hidden through it instead of being deactivated
				// directly.
				if (!turnOn && comp != null) {
					comp.Hide (hidingObjects);
				} else {
					go.SetActive (turnOn);
				}
			}

			string nodeName = n.name;

			if (turnOn && !String.IsNullOrEmpty (nodeName)) {
				// Dispatched for every named node that ends up on, even if its view was already
				// active.
				Evt<bool>.Dispatch (nodeName, immediate);
			}
		}

		foreach(KeyValuePair<UINode, bool> pair in activeNodes)
		{
			string name = pair.Key.name;
			if(buttons.ContainsKey(name))
				buttons[name].selected = activeByName.ContainsKey(name) ? true : pair.Value ;
		}

		Evt<string>.Dispatch (UIMAP_SHOW_NODE_EVENT, showNode.name);

		UIGenericInOut mainNode = showNode.view.GetComponent<UIGenericInOut> ();

		// The after-intro event waits for the fade-in of the shown view, or else of its hierarchy
		// parent's view, or fires at once when neither has UIGenericInOut.
		if (mainNode != null) {
			mainNode.OnFadeInFinish = onViewToShowIntroFinished;
		} else {
			mainNode = showNode.parent != null ? showNode.parent.view.GetComponent<UIGenericInOut> () : null;

			if (showNode.parent != null && mainNode != null) {
				mainNode.OnFadeInFinish = onViewToShowIntroFinished;
			} else {
				onViewToShowIntroFinished (null);
			}
		}
	}

	/// <summary>
	/// Clears the callback so it fires once, and reports current, which may be a different node
	/// from the one whose fade finished.
	/// </summary>
	private void onViewToShowIntroFinished(UIGenericInOut input)
	{
		if (input != null) {
			input.OnFadeInFinish = null;
		}

		if (current != null) {
            Evt<string>.Dispatch(UIMAP_SHOW_NODE_AFTER_INTRO_EVENT, current.name);
		}
	}

	public void RegisterMapButton(UIMapButton button)
	{
		// The first button registered for a view name wins; later ones are ignored and never
		// selected by ShowNode.
		if(!buttons.ContainsKey(button.ViewName))
		{
			buttons.Add(button.ViewName, button);
		}
	}

    private Stack<UINode> history;
    private UINode current;
    private bool locked;

	public override void Init ()
	{
		Link (transform);

		Evt<UIMap>.Dispatch("Awake", this);
	}

	protected override void Awake()
	{
		base.Awake ();
        // Subscribed here and removed in OnDestroy so a destroyed map stops receiving scene loads.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += LevelLoadedCallback;
        history = new Stack<UINode> ();
	}

	/// <summary>
	/// Each child UINode's parent becomes the UINode on its direct parent transform, or null when
	/// that transform has none; nodes without a view are linked but not registered.
	/// </summary>
	private void Link(Transform tr)
	{
		UINode link = tr.GetComponent<UINode>();
		
		foreach(Transform tr2 in tr)
		{
			UINode link2 = tr2.GetComponent<UINode>();
			if(link2)
			{
				link2.parent = link;
			}
			Link(tr2);
		}

		if(link && link.view)
		{
		    if(nodes.ContainsKey(link.view))
		        DDebug.LogError("Duplicate key " + link.view, LogTags.defaultTag);

            nodes.Add(link.view, link);
			nodesByName.Add(link.name, link);

			MonoBehaviour[] monos = link.view.GetComponents<MonoBehaviour> ();

			foreach(MonoBehaviour m in monos)
				m.SetValue("uinode", link);

			// Activating and then deactivating lets the view's Awake and OnEnable run while it
			// still starts hidden.
			if (link.forceInit) {
				link.view.SetActive (true);
				link.view.SetActive (false);
			}
		}
	}

	public static List<GameObject> hiddingObjects = new List<GameObject>();

	public override void OnDestroy()
	{
		base.OnDestroy ();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LevelLoadedCallback;
	}
}
