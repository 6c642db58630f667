/*
 * Slides a HUD widget into view when a SHOW event carries this button's ID, and moves or fades it
 * away on a matching HIDE. Awake records the widget's resting local position. Show eases the
 * widget down from that position by the widget's height and enables its collider. Hide disables
 * the collider and then either eases the widget back or fades it out and resets it. The HIDE
 * listener is registered only after a matching show and is dropped again once the button hides.
 */
using UnityEngine;
using UnityHelpers;

[RequireComponent(typeof(UIWidget))]
public class EdgeHUDButton : MonoBehaviour
{
	public struct Events
	{
		public const string SHOW = "EdgeHUDButton.Show"; //Evt<string>() where string = "EdgeHUDButton._ButtonID"
		public const string HIDE = "EdgeHUDButton.Hide"; //Evt<string>() where string = "EdgeHUDButton._ButtonID"
		public const string CLICK = "EdgeHUDButton.Click"; //Evt()
	}

	public enum ShowDir
	{
		topDown = 1,
	}

	public enum HideMode
	{
		slideOut = 1,
		fadeOut = 2,
	}


	/// <summary>
	/// Compared with the string carried by SHOW and HIDE events; only an equal ID acts on this
	/// button.
	/// </summary>
	[SerializeField] string _ButtonID;
	[SerializeField] ShowDir _ShowDirection = ShowDir.topDown;
	[SerializeField] HideMode _HideMode = HideMode.slideOut;
	[SerializeField] float _ShowAnimDuration = 0.4f;
	[SerializeField] float _HideAnimDuration = 0.4f;
	private Vector3 _originalPos;
	private Vector3 _destinationPos;
	private UIWidget _widget;
	private Collider _collider;
	
	private Action _showAnim;
	private Action _hideAnim;

	private bool _initialized = false;
	private int _numActivations;

	/// <summary>
	/// Keeps the collider off so the button takes no clicks before its first show. HIDE is not
	/// registered here; OnShow adds it.
	/// </summary>
	public void Awake() {
		_originalPos = transform.localPosition;
		_widget = GetComponent<UIWidget>();
		_collider = GetComponent<Collider>();
		if(_collider != null){
			_collider.enabled = false;
		}
		_numActivations = 0;
		EvtBase<EvtDelegate<string>>.Register(EdgeHUDButton.Events.SHOW, OnShow);
		_initialized = true;
	}

	public void OnDestroy() {
		EvtBase<EvtDelegate<string>>.Unregister(EdgeHUDButton.Events.SHOW, OnShow);
		EvtBase<EvtDelegate<string>>.Unregister(EdgeHUDButton.Events.HIDE, OnHide);
		KillShowAnim();
		KillHideAnim();
	}

	private void OnClick()
	{
		Evt.Dispatch(EdgeHUDButton.Events.CLICK);
	}

	private void OnShow(string buttonID)
	{
		if(buttonID != _ButtonID){ //Not for this button
			return;
		}
		EvtBase<EvtDelegate<string>>.Register(EdgeHUDButton.Events.HIDE, OnHide);
		Show();
	}

	private void OnHide (string buttonID){
		if(buttonID != _ButtonID){ //Not for this button
			return;
		}
		// The count is clamped at zero, so a matching HIDE at zero still hides. Dropping the
		// listener lets the next OnShow register it again.
		_numActivations--;
		if(_numActivations <= 0){
			_numActivations = 0;
			EvtBase<EvtDelegate<string>>.Unregister(EdgeHUDButton.Events.HIDE, OnHide);
			Hide();
		}
	}

	void Show(){
		if(!_initialized){ return; }
		// Resetting first makes every show start from the resting position at full alpha, even
		// after a fade-out.
		ResetButton();
		switch(_ShowDirection)
		{
			case ShowDir.topDown:
				// Example: a resting y of 100 and a widget height of 40 give a destination y of
				// 60.
				_destinationPos = _originalPos - new Vector3(0, _widget.height, 0);
				break;
			default:
				_destinationPos = Vector3.zero;
				DDebug.LogError("Not handledf animation direction");
				break;
		}
		// Aborting a running hide first keeps two tweens from driving the transform at once.
		KillHideAnim();
		_showAnim = new EaseExponentialOut(new MoveLocalTo(_destinationPos, _ShowAnimDuration, true));
		_showAnim.Start(gameObject);
		if(_collider != null){
			_collider.enabled = true;
		}
	}

	void ResetButton(){
		if(!_initialized){ return; }
		transform.localPosition = _originalPos;
		_widget.alpha = 1;
	}

	void Hide()
	{
		if(!_initialized){ return; }
		// The collider goes off before the animation starts, so the button takes no clicks while
		// leaving.
		if(_collider != null){
			_collider.enabled = false;
		}
		KillShowAnim();
		switch(_HideMode)
		{
			case HideMode.slideOut:
				_hideAnim = new EaseExponentialOut(new MoveLocalTo(_originalPos, _HideAnimDuration, true));
				break;
			case HideMode.fadeOut:
				// Fade-out leaves the position alone. After alpha reaches 0, ResetButton restores
				// the resting position and alpha 1.
				_hideAnim = new Sequence(new FadeUIWidgetTo(0, _HideAnimDuration), new Call(ResetButton));
				break;
			default:
				_hideAnim = new EaseExponentialOut(new MoveLocalTo(_originalPos, _HideAnimDuration, true));
				break;
		}
		_hideAnim.Start(gameObject);
	}

	void KillShowAnim()
	{
		if(_showAnim != null){
			_showAnim.Abort();
			_showAnim = null;
		}
	}
	
	void KillHideAnim()
	{
		if(_hideAnim != null){
			_hideAnim.Abort();
			_hideAnim = null;
		}
	}
}
