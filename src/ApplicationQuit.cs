/*
 * Handles a quit click by starting a profile data sync, if the synchro singleton exists, and
 * showing a confirm popup. The app quits either right after confirmation when no sync is pending,
 * or when the sync result arrives after confirmation. Three flags coordinate these two
 * asynchronous paths, because the confirm click and the sync callback can arrive in either order.
 */
using Galnovia.dataSynchro;
using UnityEngine;


public class ApplicationQuit : MonoBehaviour 
{
	private bool				_quitClicked = false;
	private	bool				_confirmQuitClicked = false;
	private	bool				_synchroPending = false;
	private	SimpleMonit			_simpleMonitRef;

	private void OnClick()
	{
		// Further clicks are ignored until the dialog is confirmed or cancelled, since both of
		// those clear this flag.
		if (_quitClicked)
			return;

		_quitClicked = true;
		_confirmQuitClicked = false;
		_simpleMonitRef = null;

		if (UnityHelpers.MonoSingleton<PersistentDataSynchro>.instance)
		{
			_synchroPending = true;
			UnityHelpers.MonoSingleton<PersistentDataSynchro>.instance.SynchronizeData(OnProfileSynchroResult, 10f);
		}

		PopupLoader.PopupDelegate<ConfirmRejectMonit> loadDelegate1 = delegate(ConfirmRejectMonit confirmRejectMonit)
		{
			confirmRejectMonit.onConfirmClick = OnConfirmQuit;
			confirmRejectMonit.onCancelClick = OnCancelQuit;

			confirmRejectMonit.Show(
				Localization.Get("quitHeader"),
				Localization.Get("quitDescription")
			);
		};
		PopupLoader.Instance.GetPopup(loadDelegate1);
	}

	private void OnConfirmQuit(GameObject go)
	{
		_quitClicked = false;
		_confirmQuitClicked = true;

		if (!_synchroPending)
		{
			// No pending synchro. We can close.
			Application.Quit();
		}
		else
		{
			// While the sync is still pending, a waiting popup is shown instead.
			// OnProfileSynchroResult then quits, because _confirmQuitClicked is now set.
			PopupLoader.PopupDelegate<SimpleMonit> loadDelegate1 = delegate(SimpleMonit simpleMonit)
			{
				_simpleMonitRef = simpleMonit;
				simpleMonit.Show(
					"Saving progress",
					"wait while progress is being saved..."
				);
			};
			PopupLoader.Instance.GetPopup(loadDelegate1);
		}
	}

	private void OnCancelQuit(GameObject go)
	{
		_quitClicked = false;
		_confirmQuitClicked = false;
	}

	private void OnProfileSynchroResult(PersistentDataSynchro.SynchroResult result)
	{
		_synchroPending = false;
		DDebug.LogError("--------------- On exit button clicked profile synchro result: " + result, LogTags.defaultTag);

		if (_confirmQuitClicked)
		{
			Application.Quit();
		}
	}

	public void OnDestroy()
	{
		_simpleMonitRef = null;
	}
}
