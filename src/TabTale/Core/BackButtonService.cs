/*
 * Keeps back-button listeners in a stack. On each frame the Escape key goes down, the press is
 * offered to them newest first; the first listener that returns true consumes it, and if none does
 * the app quits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public interface IBackButtonListener
	{
		bool HandleBackButtonPress();
	}

	public interface IBackButtonService
	{
		void AddListener(IBackButtonListener listener);
		void RemoveListener(IBackButtonListener listener);
		void DefaultBackButtonAction();
	}

	// Lives on the game root: the device's back key goes to the most recently added listener that takes it.
	public class BackButtonService : MonoBehaviour, IBackButtonService
	{
		private readonly List<IBackButtonListener> _listeners = new List<IBackButtonListener>();

		public void AddListener(IBackButtonListener listener)
		{
			// Removing first moves an already added listener to the top instead of holding it
			// twice.
			_listeners.Remove(listener);
			_listeners.Add(listener);
		}

		public void RemoveListener(IBackButtonListener listener)
		{
			_listeners.Remove(listener);
		}

		public void DefaultBackButtonAction()
		{
			Application.Quit();
		}

		public void HandleBackButton()
		{
			for (int i = _listeners.Count - 1; i >= 0; i--)
			{
				// The bound check covers listeners that remove others while handling the press,
				// which can shrink the list below i.
				if (i < _listeners.Count && _listeners[i].HandleBackButtonPress())
					return;
			}
			DefaultBackButtonAction();
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
				HandleBackButton();
		}
	}
}
