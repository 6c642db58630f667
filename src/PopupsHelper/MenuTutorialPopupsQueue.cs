/*
 * Shows menu tutorial popups one at a time using static state shared by every caller. showPopup
 * displays a type at once only when nothing is shown and nothing is waiting; otherwise it queues
 * the type. Each shown popup gets onLastPopupHide as its hide callback, which clears the shown
 * flag and shows the next queued type. reset empties the queue, sets the popup's onHideDel to null
 * and clears the flag.
 */
using System.Collections.Generic;
using UnityHelpers;

namespace PopupsHelper
{
	public class MenuTutorialPopupsQueue
	{
		#region Fields
		/// <summary>
		/// Waiting popup types in first-in, first-out order; a type requested twice is shown twice.
		/// </summary>
		private static Queue<MenuTutorialPopup.MenuTutorialPopupType> _popupsQueue = new Queue<MenuTutorialPopup.MenuTutorialPopupType>();
		private static bool _isAnyPopupShown = false;
		#endregion

		#region Public functions
		/// <summary>
		/// Checking the queue as well as the flag keeps order, so a new request never jumps ahead
		/// of types still waiting.
		/// </summary>
		public static void showPopup(MenuTutorialPopup.MenuTutorialPopupType pPopupType)
		{
			if (_popupsQueue.Count == 0 && !_isAnyPopupShown)
			{
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>(delegate(MenuTutorialPopup majorPopup)
				{
					majorPopup.Show(pPopupType, onLastPopupHide);
				}, null);
				_isAnyPopupShown = true;
			}
			else
			{
				_popupsQueue.Enqueue(pPopupType);
			}
		}

		/// <summary>
		/// The delay runs before the queue check, so delayed requests are ordered by when they
		/// fire, not when they were made.
		/// </summary>
		public static void showPopup(MenuTutorialPopup.MenuTutorialPopupType pPopupType, float pDelay)
		{
			Delayed.Call(pDelay, delegate()
			{
				showPopup(pPopupType);
			}, null);
		}

		public static void reset()
		{
			_popupsQueue.Clear();
			if (PopupLoader.Instance)
			{
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>(delegate(MenuTutorialPopup majorPopup)
				{
					majorPopup.onHideDel = null;
				}, null);
			}
			_isAnyPopupShown = false;
		}
		#endregion

		#region Private functions
		private static void onLastPopupHide()
		{
			_isAnyPopupShown = false;
			// With an empty queue the flag stays cleared, so the next showPopup displays at once.
			if (_popupsQueue == null || _popupsQueue.Count == 0)
			{
				return;
			}

			// Every shown popup gets onLastPopupHide as its hide callback, so the shown flag clears
			// and the chain stops after the queue empties.
			if (_popupsQueue.Count > 1)
			{
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>(delegate(MenuTutorialPopup majorPopup)
				{
					majorPopup.Show(_popupsQueue.Dequeue(), onLastPopupHide);
				}, null);
			}
			else
			{
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>(delegate(MenuTutorialPopup majorPopup)
				{
					majorPopup.Show(_popupsQueue.Dequeue(), onLastPopupHide);
				}, null);
			}
			_isAnyPopupShown = true;
		}
		#endregion
	}
}
