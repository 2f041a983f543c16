/*
 * Switches a store buy button to an owned, disabled state once its item is purchased, and on iOS
 * routes taps through an age gate popup before buying.
 */
using UnityEngine;
using strange.extensions.command.impl;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using TabTale;
using TabTale.Plugins;
using TabTale.Analytics;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class StoreButtonView : GameView
	{
		private BuyItemButtonView buyItemButtonView;
		private Button button;
		private Image image;

		protected override void OnRegister()
		{
			base.OnRegister();
			// Components come from this same GameObject; without a BuyItemButtonView, Update does
			// nothing.
			buyItemButtonView = gameObject.GetComponent<BuyItemButtonView>();
			button = gameObject.GetComponent<Button>();
			image = gameObject.GetComponent<Image>();
		}

		private void Update()
		{
			// Purchase state is polled every fourth frame, and the text check makes the dimming
			// run once, so image alpha is halved only the first time.
			if (buyItemButtonView != null && Time.frameCount % 4 == 0 && buyItemButtonView.IsItemPurchased())
			{
				if (buyItemButtonView.price.text != "Owned")
				{
					buyItemButtonView.price.text = "Owned";
					buyItemButtonView.price.color = button.colors.disabledColor;

					button.enabled = false;
					image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a * 0.5f);
				}
			}
		}

		public void OnClick()
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				buyItemButtonView.OnClick();
			}
			else
			{
				// On iOS the buy action becomes the age gate's success handler, so it runs only if
				// the gate succeeds.
				var go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
				go.transform.SetParent(GameObject.Find("PopupCanvas").transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;

				var ageViewPopup = go.GetComponent<AgeGatePopupView>();
				ageViewPopup.onSuccessHandler = buyItemButtonView.OnClick;
			}
		}
	}
}
