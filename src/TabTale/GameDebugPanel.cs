/*
 * On enable, this debug view shows in its text field whether a scene object named IAPUtil exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale
{
	public class GameDebugPanel : GameView 
	{	
		public Text iapTest;

		protected override void OnEnable ()
		{
			base.OnEnable ();

			Debug.Log ("GameDebugPanel.OnEnable");

			// GameObject.Find only sees active objects, so an inactive IAPUtil reports false.
			GameObject inAppUtil = GameObject.Find ("IAPUtil");
			bool inAppUtilExists = inAppUtil != null;

			iapTest.text = string.Format ("IAPUtil exists: {0}", inAppUtilExists);

		}
			
	}
}
