/*
 * A name-keyed publish/subscribe registry with one listener list per event name. Because the
 * fields are static inside a generic class, each delegate type DT, and so each Evt variant below,
 * has its own separate set of listeners. Register and Unregister change the list at once, except
 * while some Enumerate is running; then the request is queued and applied when the last running
 * enumeration ends. The Dispatch methods in the subclasses call Enumerate and invoke each listener
 * with their arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class EvtBase<DT>
{
	//the biggest troubles are with registering and unregistering listeners
	//during current evt enumeration
	
	private static Dictionary<string, List<DT>> listeners = new Dictionary<string, List<DT>> ();
	
	/// <summary>
	/// Requests made while a dispatch is running, kept in the order they arrived until the running
	/// count drops back to zero.
	/// </summary>
	static List<EventPair> toRegister = new List<EventPair>();
	static List<EventPair> toUnregister = new List<EventPair>();
	
	/// <summary>
	/// How many enumerations are running at once; a listener that dispatches another event raises
	/// it to 2, and queued changes wait until both have finished.
	/// </summary>
	static int _duringEnumerate = 0;
	static int duringEnumerate
	{
		get
		{
			return _duringEnumerate;
		}
		set
		{
			_duringEnumerate = value;
			
			// Queued removals run before queued additions, so a listener both unregistered and
			// registered during one dispatch ends up registered, whichever call came first.
			if(_duringEnumerate == 0)
			{
				
				foreach(EventPair ep in toUnregister)
				{
					Unregister(ep.eventName, ep.listener);		
				}
				
				toUnregister.Clear();
				
				foreach(EventPair ep in toRegister)
				{
					Register(ep.eventName, ep.listener);
				}
				
				toRegister.Clear();
			}
		}
	}
	
	public static void Register(string eventName, DT listener)
	{
		if(duringEnumerate > 0)
		{
			EventPair ep = new EventPair();
			ep.eventName = eventName;
			ep.listener = listener;
			toRegister.Add(ep);
		}
		else
		{
		
			List<DT> l;
			if (!listeners.TryGetValue (eventName, out l)) {	
				l = new List<DT> ();
				listeners.Add (eventName, l);		
			}
			// A listener already present under this name is not added again, so it is called once
			// per dispatch.
			if (!l.Contains (listener)) {
				l.Add (listener);
			}
		}
	}
	
	public static void Unregister(string eventName, DT listener)
	{
		if(duringEnumerate > 0)
		{
			EventPair ep = new EventPair();
			ep.eventName = eventName;
			ep.listener = listener;

			toUnregister.Add(ep);
		}
		else
		{
			List<DT> l;
			// Unregistering from an unknown name, or a listener that is not in the list, does
			// nothing.
			if (listeners.TryGetValue (eventName, out l)) {
				l.Remove (listener);
			}
		}
	}
	
	/// <summary>
	/// Listeners are returned newest first. A dispatch that throws or stops early still decrements
	/// the counter once the enumerator is disposed.
	/// </summary>
	protected static IEnumerable<DT> Enumerate(string eventName) {
		duringEnumerate++;
		try {
		
		List<DT> l;
		if (listeners.TryGetValue (eventName, out l)) {
			// Changes are deferred while this loop runs, so the list cannot shift under the index.
			for (int i = l.Count - 1; i >= 0; i--) {
				yield return l[i];
			}
		}

		} finally {
			duringEnumerate--;
		}
	}
	
	/// <summary>
	/// One deferred Register or Unregister request.
	/// </summary>
	class EventPair
	{
		public string eventName;
		public DT listener;
	}
}

public class Evt : EvtBase<EvtDelegate>
{
	/// <summary>
	/// A name with no listeners dispatches nothing.
	/// </summary>
	public static void Dispatch(string eventName)
	{
		foreach(EvtDelegate d in Enumerate(eventName))
		{
			d();
		}
	}
}

public class Evt<T1> : EvtBase<EvtDelegate<T1>>
{
	public static void Dispatch(string eventName, T1 arg)
	{
		foreach(EvtDelegate<T1> d in Enumerate(eventName))
		{
			d(arg);
		}
	}
}

public class Evt<T1, T2> : EvtBase<EvtDelegate<T1, T2>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2)
	{
		foreach(EvtDelegate<T1, T2> d in Enumerate(eventName))
		{
			d(arg1, arg2);
		}
	}
}

public class Evt<T1, T2, T3> : EvtBase<EvtDelegate<T1, T2, T3>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2, T3 arg3)
	{
		foreach(EvtDelegate<T1, T2, T3> d in Enumerate(eventName))
		{
			d(arg1, arg2, arg3);
		}
	}
}

public class Evt<T1, T2, T3, T4> : EvtBase<EvtDelegate<T1, T2, T3, T4>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
	{
		foreach(EvtDelegate<T1, T2, T3, T4> d in Enumerate(eventName))
		{
			d(arg1, arg2, arg3, arg4);
		}
	}
}

public class Evt<T1, T2, T3, T4, T5> : EvtBase<EvtDelegate<T1, T2, T3, T4, T5>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
	{
		foreach(EvtDelegate<T1, T2, T3, T4, T5> d in Enumerate(eventName))
		{
			d(arg1, arg2, arg3, arg4, arg5);
		}
	}
}
