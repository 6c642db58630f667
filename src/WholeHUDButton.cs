/*
 * Shows its object on ACTIVATE events and hides it once DEACTIVATE events bring an activation
 * count back to zero. OnClick dispatches CLICKED.
 */
using UnityEngine;

public class WholeHUDButton : MonoBehaviour
{
	public struct Events
	{
		public const string ACTIVATE = "WholeHUDButton.ACTIVATE"; //Evt()
		public const string DEACTIVATE = "WholeHUDButton.DEACTIVATE"; //Evt()
		public const string CLICKED = "WholeHUDButton.CLICKED"; //Evt()
	}

	private int _numActivations;

	public void Awake() {
		_numActivations = 0;
		// The object starts hidden. Only the ACTIVATE listener is live until the first activation
		// registers DEACTIVATE.
		gameObject.SetActive(false);
		EvtBase<EvtDelegate>.Register(WholeHUDButton.Events.ACTIVATE, OnActivate);
	}

	public void OnDestroy() {
		EvtBase<EvtDelegate>.Unregister(WholeHUDButton.Events.ACTIVATE, OnActivate);
		EvtBase<EvtDelegate>.Unregister(WholeHUDButton.Events.DEACTIVATE, OnDeactivate);
	}

	private void OnClick()
	{
		Evt.Dispatch(WholeHUDButton.Events.CLICKED);
	}

	private void OnActivate(){
		_numActivations++;
		EvtBase<EvtDelegate>.Register(WholeHUDButton.Events.DEACTIVATE, OnDeactivate);
		gameObject.SetActive(true);
	}

	private void OnDeactivate (){
		EvtBase<EvtDelegate>.Unregister(WholeHUDButton.Events.DEACTIVATE, OnDeactivate);
		_numActivations--;
		// The count is clamped at zero, so an extra DEACTIVATE cannot leave it negative; for
		// example, a count of 1 and one DEACTIVATE hides the object.
		if(_numActivations <= 0){
			_numActivations = 0;
			gameObject.SetActive(false);
		}
	}
}
