/*
 * Keeps a registry of popups shared by every subclass: which are on screen, which have been
 * reported to analytics, and which are waiting to be shown. A subclass calls Show; with queueing
 * on and another popup already displayed, its arguments are stored and replayed through
 * ShowDequeuedPopup later. OnOutroFinish, which also runs from OnDestroy, reports the close and
 * unregisters the popup before advancing the queue, because the close report needs the popup still
 * registered. Analytics events go out only for types not excluded through DontReport.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// <summary>
/// Abstract popup class, base for another popup classes
/// </summary>
public abstract class AbstractPopup : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Deferred show requests in first-in, first-out order; at most one is taken each time the
	/// queue is advanced.
	/// </summary>
	private static Queue<QueuedPopupData> _enqueuedPopups;
	/// <summary>
	/// Popups counted as on screen; while any live entry remains, queued popups are held back.
	/// </summary>
	private static List<AbstractPopup> _displayedPopups;
	/// <summary>
	/// Popups whose open event was sent, so a close event is sent only after a matching open.
	/// </summary>
	private static List<AbstractPopup> _reportedPopups;
	/// <summary>
	/// Type names excluded from analytics events and from GetCurrentlyDisplayedPopupsNames.
	/// </summary>
	private static List<string> _classesNotToReport;

	public bool Require3DCamera = false;

	public abstract void Hide();

	/// <summary>
	/// A negative depth means the loader leaves Camera3D's depth unchanged; zero or more is applied
	/// to Camera3D for 3D popups.
	/// </summary>
	public float CameraDepth = -1f;

	protected AbstractPopup() {
	}

	/// <summary>
	/// Called when popup disabled
	/// </summary>
	public void OnDisable() {
	}

	/// <summary>
	/// Called when popup enabled
	/// this will be look on assure popup should be destoryed  
	/// </summary>
	private void OnEnabled() {
		// A popup with no parent is destroyed rather than shown.
		if (transform.parent == null) {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Called when popup destoryed 
	/// this will be call <code>OnOutroFinish()</code>
	/// </summary>
	public void OnDestroy() {
		// Destroying a popup takes the same close path as a finished outro, so it is unregistered
		// and the queue still advances.
		OnOutroFinish();
	}

	/// <summary>
	/// Unreport popup to analytics
	/// </summary>
	/// <param name="className"></param>
	protected void DontReport(string className) {
		if (_classesNotToReport == null) {
			_classesNotToReport = new List<string>();
		}

		// Duplicates are ignored, so a type name appears at most once.
		if (_classesNotToReport.IndexOf(className) > -1) {
			return;
		}

		_classesNotToReport.Add(className);
	}

	/// <summary>
	/// Check can this popup can reported to analytic
	/// </summary>
	/// <param name="className"></param>
	/// <returns></returns>
	protected static bool CanBeReported(string className) {
		if (_classesNotToReport == null) {
			return true;
		}

		if (_classesNotToReport.IndexOf(className) == -1) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Attemp to report this popup into analytics
	/// </summary>
	/// <param name="popupName"></param>
	protected void ReportPopupToAnalytics(string popupName) {
		// Only registered popups are reported, which keeps open and close events paired with Show.
		if (_displayedPopups == null ||
			_displayedPopups.Contains(this) == false) {
			return;
		}

		if (CanBeReported(GetType().Name)) {
			if (_reportedPopups == null) {
				_reportedPopups = new List<AbstractPopup>();
			}

			_reportedPopups.Add(this);
			Evt<string>.Dispatch("GameAnalytics.NewPopup", popupName);
		}
	}

	/// <summary>
	/// Attemp to report closing this popup into analytics
	/// </summary>
	/// <param name="popupName"></param>
	protected void ReportPopupClosedToAnalytics(string popupName) {
		if (_displayedPopups == null ||
			_displayedPopups.Contains(this) == false) {
			return;
		}

		if (CanBeReported(GetType().Name)) {
			if (_reportedPopups != null) {
				if (_reportedPopups.Contains(this)) {
					// Removing the entry means a second close call for the same popup sends
					// nothing.
					_reportedPopups.Remove(this);
					Evt<string>.Dispatch("GameAnalytics.PopupClosed", popupName);
				}
			}
		}
	}

	protected void RegisterThisPopupDisplayed() {
		if (_displayedPopups == null) {
			_displayedPopups = new List<AbstractPopup>();
		}

		if (_displayedPopups.Contains(this)) {
			return;
		}

		_displayedPopups.Add(this);
	}

	protected void UnregisterThisPopupDisplayed() {
		if (_displayedPopups == null) {
			return;
		}

		if (_displayedPopups.Contains(this) == true) {
			_displayedPopups.Remove(this);
		}
	}

	/// <summary>
	/// Returns true when at least one registered popup still exists, after pruning destroyed
	/// entries.
	/// </summary>
	protected static bool AnyPopupsDisplyed() {
		if (_displayedPopups != null && _displayedPopups.Count > 0) {
			//strip nulls
			for (int i = _displayedPopups.Count - 1; i > -1; --i) {
				if (_displayedPopups[i] == null) {
					_displayedPopups.RemoveAt(i);
				}
			}

			if (_displayedPopups.Count > 0) {
				// An inactive first entry still counts as displayed and keeps holding back the
				// queue, hence the warning.
				if (_displayedPopups[0].gameObject.activeInHierarchy == false) {
					DDebug.LogError("Warning! " + _displayedPopups[0].GetType().Name +
						" might be blocking popups' queue", LogTags.defaultTag);
				}
				return true;
			}
		}

		return false;
	}

	protected void EnqueuePopup(params object[] showParams) {
		if (_enqueuedPopups == null) {
			_enqueuedPopups = new Queue<QueuedPopupData>();
		}

		QueuedPopupData data = new QueuedPopupData(this,
			showParams,
			SceneManager.GetActiveScene().name);
		_enqueuedPopups.Enqueue(data);
	}

	protected static void ShowQueuedPopupIfNeeded() {
		// Takes one request at a time. A destroyed popup, or one whose scene is no longer current,
		// is dropped, and the method recurses to try the next. It stops once the queue is empty or
		// a popup is shown.
		if (_enqueuedPopups != null && _enqueuedPopups.Count > 0) {
			if (AnyPopupsDisplyed() == false) {
				QueuedPopupData data = _enqueuedPopups.Dequeue();

				if (data.popup == null) {
					DDebug.LogError("Nulled popup in popups queue! Skipped.", LogTags.defaultTag);
					ShowQueuedPopupIfNeeded();
					return;
				}

				if (data.popup != null) {
					if (SceneHelpers.IsCurrentScene(data.currSceneName)) {
						data.popup.ShowDequeuedPopup(data.showParams);
					} else {
						ShowQueuedPopupIfNeeded();
					}
				}
			}
		}
	}

	protected virtual void ShowDequeuedPopup(object[] showParams) {
		DDebug.LogError(GetType().Name + " has 'ShowPopupAfterDequeue' metohod not overriden. You need to override it",
			LogTags.defaultTag);
	}

	protected virtual void OnIntroFinish() {
		// Unity's overloaded equality makes this false for a destroyed object, so a destroyed
		// popup is not reported.
		if (this != null) {
			ReportPopupToAnalytics(this.GetType().Name);
		}
		PopupCanvasBlocker.Block();
	}

	protected virtual void OnOutroFinish() {
		if (this != null) {
			ReportPopupClosedToAnalytics(this.GetType().Name);
		}

		// Unregistering before advancing the queue stops this popup from counting as displayed and
		// blocking the next one.
		UnregisterThisPopupDisplayed();
		ShowQueuedPopupIfNeeded();
		PopupCanvasBlocker.Unblock();
	}

	protected virtual bool Show(bool enqueue = false, params object[] showParams) {
		if (enqueue) {
			// Without the enqueue flag, the popup registers and shows even while others are
			// displayed.
			if (AnyPopupsDisplyed()) {
				EnqueuePopup(showParams);
				return false;
			}
		}

		RegisterThisPopupDisplayed();
		return true;
	}

	public static string[] GetCurrentlyDisplayedPopupsNames() {
		var popupNames = new List<string>();
		if (_displayedPopups == null) {
			return popupNames.ToArray();
		}

		string typeName;
		for (int i = 0; i < _displayedPopups.Count; ++i) {
			typeName = _displayedPopups[i].GetType().Name;
			if (CanBeReported(typeName)) {
				popupNames.Add(typeName);
			}
		}

		return popupNames.ToArray();
	}

	private class QueuedPopupData {
		public AbstractPopup popup;
		public object[] showParams;
		public string currSceneName;

		public QueuedPopupData(AbstractPopup popup, object[] showParams, string currSceneName) {
			this.popup = popup;
			this.showParams = showParams;
			this.currSceneName = currSceneName;
		}
	}
}
