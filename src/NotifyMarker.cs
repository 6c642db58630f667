using UnityEngine;

/// <summary>
/// Widget wysyłający do NotificationMarkperController event o wygaszeniu jego markera.
/// </summary>
public class NotifyMarker : MonoBehaviour 
{
    [SerializeField]
    private NotificationType type;

	void OnEnable()
	{
	    // Dispatched every time this widget is enabled, so opening the screen counts as seeing the
	    // notification.
	    Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(type));
	}
}
