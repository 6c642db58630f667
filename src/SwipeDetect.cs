using UnityEngine;

/// <summary>
/// Reads NGUI drag events to turn horizontal swipes into weapon rotation and spots double taps.
/// </summary>
public class SwipeDetect : MonoBehaviour {
	public GameObject receiver;			// The GameObject that will receive the callbacks
	public string swipeLeftDelegate = string.Empty;	// The delegate is the method that will be called
	public string swipeRightDelegate = string.Empty;
	public string swipeUpDelegate = string.Empty;
	public string swipeDownDelegate = string.Empty;
	public string clickDelegate = string.Empty;
	public float ratioThreshold = 2f;	// The minimum ratio between x and y swipe or y to x swipe
	public float minimumSwipeDuration = 0.01f;	// The minimum time a swipe should be active to allow it as is swipe
	public float minimumDistance = 0.4f;	// The minimum distance in cm needed to allow a swipe
	public float minimumVelocity = 1f;	// The minimum velocity of a swipe

	bool isSwiped;
	Vector2 offset = Vector2.zero;		// the total move of your finger since the beginning of the swipe
	float duration = 0f; // how long is your finger touching the screen
	float dpcm;	// Dot per centimeter - needed to calculate minimalDistance and velocity
    bool singletap = false;

	public string beginTouchDelegate = string.Empty;	// The delegate called when the finger touch the screen
	public string underTouchDelegate = string.Empty;	// the delegate called every frame the finger is touching the screen
	public string endTouchDelegate = string.Empty;	// The delegate called when the finger is removed from the screen

    public bool swipeEnabled = true;

	void Start () {
		// Some devices report 0 or a tiny dpi; 160 is then used. Example: 160 dpi gives about 63
		// dots per cm.
		float dpi = Screen.dpi>10 ? Screen.dpi : 160;
		dpcm = dpi/2.54f;
	}
	
    void OnMouseDown()
    {
        // A second tap within 0.3 seconds of the first counts as a double tap.
        if (singletap) ArsenalUI.instance.DoubleTap();
        singletap = true;
        Invoke("TapLisenerEnded", 0.3f);
    }

    void TapLisenerEnded()
    {
        singletap = false;
    }

	void OnDragStart (){
		offset = Vector2.zero;
		duration = 0f;
        WeaponRotatingController.instance.IsRotatingAllow = false;
		if (beginTouchDelegate!=string.Empty) receiver.SendMessage(beginTouchDelegate);
		
		isSwiped = true;
	}

	void OnDrag ( Vector2 delta ){
		if(!isSwiped) return;
		
		offset += delta;
		duration += Time.deltaTime;
		
		if (underTouchDelegate!=string.Empty){
            receiver.SendMessage(underTouchDelegate, offset, SendMessageOptions.DontRequireReceiver);
        }


	}
	
	void OnDragEnd (){
		// Without a drag start, only rotation is re-allowed; after a drag it is left to
		// WeaponRotatingController.
		if(!isSwiped) {WeaponRotatingController.instance.IsRotatingAllow = true;} else {

		bool isSwipeVertical = false;

		if (underTouchDelegate!=string.Empty)
            receiver.SendMessage(underTouchDelegate, offset, SendMessageOptions.DontRequireReceiver);

		// Despite the name, this flag marks a mostly horizontal swipe: no y motion, or x at least
		// ratioThreshold times y.
		if(offset.y == 0f){
			isSwipeVertical = true;
		}
		else if(offset.x != 0f && Mathf.Abs(offset.x / offset.y) > ratioThreshold){
			isSwipeVertical = true;
		}
		
		if(isSwipeVertical){
			float distance = Mathf.Abs(offset.x) / dpcm;
            // Distance in cm divided by seconds; a zero duration gives infinity, which passes the
            // check and is then stopped by the duration minimum.
            float velocity = distance / duration;
			
			if(!(distance < minimumDistance || duration < minimumSwipeDuration || velocity < minimumVelocity)){
				if(offset.x > 0f){
					// Swipes must end within 0.3 seconds, and a delegate name must be set, though
					// the name itself is never called.
					if( !swipeRightDelegate.Equals(string.Empty) && duration<0.3f){
	                    WeaponRotatingController.instance.SwipeDetect(velocity, true);
	                }
				}
				else{					
					if(!swipeLeftDelegate.Equals(string.Empty) && duration<0.3f){
	                    WeaponRotatingController.instance.SwipeDetect(velocity, false);
	                }
				}
			}
		}
		
		if (endTouchDelegate!=string.Empty)
			receiver.SendMessage(endTouchDelegate);
		
        isSwiped = false;
        }

    }

    void Click(Vector2 positionTouch)
    {
        if (!clickDelegate.Equals(string.Empty))
            receiver.SendMessage(clickDelegate, positionTouch, SendMessageOptions.DontRequireReceiver);
    }
}
