/*
 * Groups UIAnimation entries, set in the inspector or added at runtime, and forwards Play, Kill,
 * Pause and Resume to each one. IsPlaying is true if any entry reports playing. Awake chains
 * entries: an entry with playAfter starts when that animation's OnFinished fires, after offset
 * seconds if positive. Chains are wired only in Awake, so a playAfter given to AddAnimation later
 * is stored but not hooked. Play starts every entry at once, chained ones included.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Galnovia.AnimEngine
{
	public class BasicUIAnimManager : MonoBehaviour, IAnimation, IUIAnimManager
	{
		[SerializeField]
		protected List<UIAnimationData> allAnimations;

		/// <summary>
		/// A shared counter, reset to the list count before each loop.
		/// </summary>
		int length;

		public void Awake()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				UIAnimationData currData = allAnimations[i];
				// OnFinished is assigned, not added to. If two entries name the same playAfter,
				// only the later one in the list stays chained.
				if(currData.playAfter != null)
				{
					// currData is declared inside the loop body, so each closure captures its own
					// entry.
					currData.playAfter.OnFinished = delegate {
						if(currData.offset > 0) {
							StartCoroutine(OffsetAnimation( currData.animation, currData.offset )); 
						} else {
							currData.animation.Play();
						}
					};
				}
			}
		}
		
		
		IEnumerator OffsetAnimation( UIAnimation anim, float offset  ) {
			yield return new WaitForSeconds(offset);
			anim.Play();
		}
		
		public virtual void Play()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				allAnimations[i].animation.Play();
			}
		}

		public virtual void Kill()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				allAnimations[i].animation.Kill();
			}
		}

		public virtual void Pause()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				allAnimations[i].animation.Pause();
			}
		}

		public virtual void Resume()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				allAnimations[i].animation.Resume();
			}
		}

		public virtual bool IsPlaying()
		{
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				if(allAnimations[i].animation.IsPlaying()){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ignores a null animation and any animation already in the list, matched by reference.
		/// </summary>
		public void AddAnimation( UIAnimation anim, UIAnimation playAfter = null, float offset = 0) {
			if(anim == null) return;
			if(GetIndexOf(anim) > -1) return;
			
			UIAnimationData newEntry = new UIAnimationData();
			newEntry.animation = anim;
			newEntry.offset = offset;
			newEntry.playAfter = playAfter;
			allAnimations.Add(newEntry);
			
		}

		/// <summary>
		/// Removes the first entry whose animation matches; an absent animation leaves the list as
		/// is.
		/// </summary>
		public void RemoveAnimation( UIAnimation anim){
			
			if(anim == null) return;
			int indexOf = GetIndexOf(anim);
			if(indexOf > -1) allAnimations.RemoveAt(indexOf);
			
		}
		
		/// <summary>
		/// Linear search by animation reference; returns -1 when not found.
		/// </summary>
		int GetIndexOf( UIAnimation anim ) {
			
			length = allAnimations.Count;
			for (int i = 0; i < length; i++) 
			{
				if(allAnimations[i].animation == anim)
					return i;
			}
			return -1;
		}
	}
	
	/// <summary>
	/// One grouped animation. offset is in seconds, and a null playAfter means the entry starts
	/// only through Play.
	/// </summary>
	[System.Serializable]
	public class UIAnimationData {
		public UIAnimation animation;
		public UIAnimation playAfter;
		public float offset;

	}
}
