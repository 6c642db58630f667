/*
 * Collects log messages into an in-game window that is toggled by a key or an on-screen button and
 * filtered by severity and by a bracketed category tag. HandleLog wraps each message in a
 * ConsoleMessage, registers its category, drops a repeat of the last message and trims old info
 * and warning entries. ConsoleWindow, drawn from OnGUI, reads the same list and filter flags on
 * every GUI pass. The STACK button copies an entry's stack trace into a shared field shown in the
 * lower panel.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;


// Debug Console

public class Console : MonoBehaviour {
	public static readonly Version version = new Version(1, 0);
	public KeyCode toggleKey = KeyCode.BackQuote;

	private struct ConsoleMessage {
		public readonly string message;
		public readonly string stackTrace;
		public readonly LogType type;
		public readonly string category;

		public ConsoleMessage(string message, string stackTrace, LogType type) {
			this.message = message;
			this.stackTrace = stackTrace;
			this.type = type;

			// The category comes from the first bracketed tag: "[Net] connected" matches "[Net]",
			// length 5, giving "Net". No match, or a match of 30 or more characters including the
			// brackets, gives "default".
			var match = Regex.Match(message, pattern);
			if(match.Length > 0 && match.Length < 30) {
				this.category = match.Value;
				this.category = this.category.Replace("]", string.Empty);
				this.category = this.category.Replace("[", string.Empty);
				return;
			}
			this.category = "default";
		}
	}

	private List<ConsoleMessage> entries = new List<ConsoleMessage>();
	private Vector2 scrollPos;
	private Vector2 stackScrollPos;
	/// <summary>
	/// Maps each category seen by HandleLog to whether it is shown. Keys are added as true and
	/// survive Clear, so every stored entry's category is present when ConsoleWindow indexes it.
	/// </summary>
	private Dictionary<string, bool> categoriesFilter = new Dictionary<string, bool>();
	private bool show;
	private bool collapse;
	private bool bgSolid;

	private const string pattern = @"\[.+?\]";

	/// <summary>
	/// Info entries start hidden while warnings and errors start shown; the counts feed the
	/// 150-entry caps in HandleLog.
	/// </summary>
	private bool logEnabled;
	private bool warningEnabled = true;
	private bool errorEnabled = true;
	private int infoCount;
	private int warningCount;

	// Visual elements:

	private Rect windowRect = new Rect(Console.margin,
									   Console.margin,
									   Screen.width - (Console.margin * 2),
									   Screen.height - (Console.margin * 2));

	private const int margin = 20;
	private GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
	private GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
	private string stackTrace = "Press STACK button to show item stack trace.";

	private void Update() {
		if(Input.GetKeyDown(toggleKey))
			show = !show;
	}

	void ToggleConsole()
	{
		show = !show;
	}

	void OnGUI() {
		// This button is drawn on every GUI pass, even while the window is hidden, so visibility
		// can be toggled without the keyboard.
		if (GUI.Button(new Rect(10, 350, 50, 50), "CONSOLE"))
		{
			show = !show;
		}

		if (!show) {
			return;
		}

		if(bgSolid) {
			GUI.backgroundColor = Color.black;
		}
		else {
			GUI.backgroundColor = Color.gray;
		}

		windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, "Console");
	}

	/// <summary>
	/// GUI.contentColor stays set for the controls that follow, tinting each toggle button white
	/// when on and gray when off.
	/// </summary>
	void SetEnabledColor(bool enabled) {
		if(enabled) {
			GUI.contentColor = Color.white;
		}
		else {
			GUI.contentColor = Color.gray;
		}
	}

	// Window functionality:

	void ConsoleWindow(int windowID) {
		 
		GUILayout.BeginHorizontal(GUILayout.MaxWidth(800));

		SetEnabledColor(logEnabled);
		if(GUILayout.Button("Info", GUILayout.Width(40))) {
			logEnabled = !logEnabled;
		}

		SetEnabledColor(warningEnabled);
		if(GUILayout.Button("Warn", GUILayout.Width(40))) {
			warningEnabled = !warningEnabled;
		}

		SetEnabledColor(errorEnabled);
		if(GUILayout.Button("Error", GUILayout.Width(40))) {
			errorEnabled = !errorEnabled;
		}

		// Create a list so we can modify the dictionary's values.
		// Oherwise an exception will be thrown.
		List<string> keys = new List<string>();
		foreach(var k in categoriesFilter.Keys)
			keys.Add(k);

		foreach(var k in keys) {
			SetEnabledColor(categoriesFilter[k]);
			if(GUILayout.Button(k)) {
				categoriesFilter[k] = !categoriesFilter[k];
			}
		}

		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width(700));
		for(var i = 0; i < this.entries.Count; ++i) {
			var entry = this.entries[i];

			// Collapse compares only with the immediately preceding stored entry, whether or not
			// that entry was drawn.
			if(collapse && i > 0) {
				var previousEntry = this.entries[i - 1];
				if(entry.message == previousEntry.message) {
					continue;
				}
			}

			var hideEntry = false;

			switch(entry.type) {
				case LogType.Error:
				case LogType.Exception: {
						GUI.contentColor = new Color(1f, 0.25f, 0f);
						if(errorEnabled == false) {
							hideEntry = true;
						}
						break;
					}
				case LogType.Warning: {
						GUI.contentColor =  Color.yellow;
						if(warningEnabled == false) {
							hideEntry = true;
						}
						break;
					}
				default: {
						GUI.contentColor = Color.white;
						if(logEnabled == false) {
							hideEntry = true;
						}
						break;
					}
			}

			// The category filter applies on top of the severity toggle; either one off hides the
			// entry.
			if(categoriesFilter[entry.category] == false) {
				hideEntry = true;
			}

			if(hideEntry == false) {
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("STACK", GUILayout.Width(70))) {
					this.stackTrace = entry.stackTrace;
				}
				GUILayout.Label(entry.message);
				GUILayout.EndHorizontal();
			}
		}
		// Restores the tint so later controls aren't drawn in the last entry's color.
		GUI.contentColor = Color.white;
		GUILayout.EndScrollView();


		GUILayout.BeginVertical();
		if(GUILayout.Button("UP")) {
			scrollPos.y -= 300;
		}
		if(GUILayout.Button("DOWN")) {
			scrollPos.y += 300;
		}
		if(GUILayout.Button("BG")) {
			bgSolid = !bgSolid;
		}

		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();

		stackScrollPos = GUILayout.BeginScrollView(stackScrollPos, GUILayout.Height(120));
		GUILayout.Label(stackTrace);
		GUILayout.EndScrollView();

		// Clear button

		GUILayout.BeginHorizontal();
		if(GUILayout.Button(clearLabel)) {
			entries.Clear();
			infoCount = 0;
			warningCount = 0;
		}

		// Collapse toggle
		collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();

		// Only the top 20-pixel strip acts as a drag handle; the large width spans any title bar.
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
	}

	void HandleLog(string message, string stackTrace, LogType type) {
		var entry = new ConsoleMessage(message, stackTrace, type);
		// The category is registered before the repeat check, so even a dropped duplicate adds its
		// category button.
		if(categoriesFilter.ContainsKey(entry.category) == false) {
			categoriesFilter.Add(entry.category, true);
		}
		if(entries.Count > 0) {
			var lastEntry = entries[entries.Count-1];
			// Only a repeat of the very last stored message is dropped; the same text after a
			// different message is stored again.
			if(message == lastEntry.message) {
				return;
			}
		}

		this.entries.Add(entry);

		// Remove entries from list
		bool needRemove = false;
		switch(type) {
			case LogType.Log:
				infoCount++;
				if(infoCount > 150) {
					needRemove = true;
				}
				break;
			case LogType.Warning:
				warningCount++;
				if(warningCount > 150) {
					needRemove = true;
				}
				break;
		}

		// When a type passes 150 stored entries, the scan removes the first, oldest, entry of that
		// type and decrements its count back to 150. Errors, exceptions and asserts are never
		// trimmed.
		if(needRemove) {
			for(int i = 0; i < this.entries.Count; i++) {
				if(entries[i].type == type) {
					entries.RemoveAt(i);
					if(type == LogType.Log) {
						infoCount--;
					}
					else if(type == LogType.Warning) {
						warningCount--;
					}

					break;
				}
			}
		}
	}
}
