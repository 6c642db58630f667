/*
 * Gives each popup subclass T a single static instance: Awake records the first object, and the
 * instance property otherwise looks one up in the scene. Because the field is static per closed
 * generic type, each subclass has its own instance.
 */
using UnityEngine;

/// <summary>
///  Abstract singleton popup
/// </summary>
public abstract class AbstractSingletonPopup<T> : AbstractPopup 
	where T : AbstractSingletonPopup<T> {

	private static T _instance;
	static private object _lock = new object();

	protected AbstractSingletonPopup() { }

	protected virtual void Awake() {
		if (_instance == null)
			_instance = this as T;

		// Init runs on the stored instance, so a second object's Awake re-initializes the first
		// one, not itself.
		_instance.Init();
	}

	public static T instance {
		get {
			lock(AbstractSingletonPopup<T>._lock) {
				if(_instance == null) {
					_instance = (T) FindObjectOfType(typeof(T));
				}

				return _instance;
			}
		}
	}

	public virtual void OnApplicationQuit() {
		// release reference on exit
		_instance = null;
	}
	
	public static void DestroyInstance() {
		_instance = null;
	}

	public virtual void Init() {
	}

	public static bool exists {
		// Reads the field without triggering the scene lookup that instance performs.
		get { return _instance != null; }
	}
}
