/*
 * Gives each subclass type one shared instance: instance returns the registered object, otherwise
 * one found in the scene, otherwise a new GameObject named after the type that carries the
 * component. Awake registers the first instance to wake and then calls Init on the registered one.
 */
using UnityEngine;

namespace UnityHelpers
{
	public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		protected static T self;

		public static T instance
		{
			get
			{
				ProvideInstance();
				return self;
			}
		}

		public static void ProvideInstance()
		{
			if (self == null) 
			{
                self = FindObjectOfType (typeof(T)) as T;
				
				if (self == null) 
				{
					// Adding the component runs its Awake at once, so self is already set and Init
					// has run before this assignment.
					self = (new GameObject (typeof(T).ToString(), typeof(T))).GetComponent<T>();
					if (self == null)
					{
						DDebug.LogError ("Problem during the creation of " + typeof(T).ToString(), LogTags.defaultTag);
					}
				}
			}
		}
		
		protected virtual void Awake()
		{
			if (self == null) 
			{
				self = this as T;
			}
			self.Init ();
		}
		
		public virtual void Init()
		{
		}
		
		public virtual void OnApplicationQuit()
		{
			// release reference on exit
			self = null;
		}

		public static void DestroyInstance()
		{
			// Clears only the reference; the object itself is left in place.
			self = null;
		}
		public static bool exists
		{
			get
			{
				return null != self;
			}
		}

        public virtual void OnDestroy()
        {
            
        }
	}
}
