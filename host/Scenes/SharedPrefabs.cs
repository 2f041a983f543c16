// The prefabs both menus (and the city) load: the age gate, the loading clouds, the store popups and the fake ads.
using System.Collections.Generic;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.UI;

namespace CityBuildersHost
{
	/// <summary>
	/// Gives each shared prefab path a builder that fills the root GameObject handed to it, and
	/// stores the views' serialized fields on that root, so code that finds these prefabs by path
	/// gets fully wired popups.
	/// </summary>
	public static class SharedPrefabs
	{
		/// <summary>
		/// Keyed by item id, not by object name; Store looks up every entry's id here, so an id
		/// missing from this table makes the indexer throw KeyNotFoundException while the popup is
		/// being built.
		/// </summary>
		private static readonly Dictionary<string, string> ItemLabels = new Dictionary<string, string>
		{
			{ "Land", "More land for new cities" },
			{ "Resources", "Unlimited building materials" },
			{ "NoAds", "No more ads" },
			{ "FullVersion", "Full version: land, materials, no ads" },
			{ "DecorationKit", "Every sky decoration" }
		};

		public static void Register()
		{
			Scenes.Prefab("Prefabs/UI/AgeGatePopupView", AgeGate);
			Scenes.Prefab("Prefabs/UI/LoadingView", Loading);
			Scenes.Prefab("Prefabs/Store/StorePopupView", root => Store(root, "Store", false, "Land", "Resources", "NoAds", "FullVersion"));
			Scenes.Prefab("Prefabs/Store/StorePopupViewResources", root => Store(root, "Out of materials?", true, "Resources", "FullVersion"));
			Scenes.Prefab("Prefabs/Store/StorePopupViewDecorationKit", root => Store(root, "Decorate your sky", true, "DecorationKit", "FullVersion"));
			Scenes.Prefab("Prefabs/Store/StorePopupViewGetMoreLand", root => Store(root, "Get more land", true, "Land", "FullVersion"));
			// These entries use the "ObjectName:ItemId" form: the buttons are named
			// RemoveAdsForever and BuyFullVersion, but their itemId stays NoAds and FullVersion,
			// so MainMenuScene.Buy, which matches on itemId, still finds them.
			Scenes.Prefab("Prefabs/Store/StorePopupViewRemoveAds", root => Store(root, "Remove ads", true, "RemoveAdsForever:NoAds", "BuyFullVersion:FullVersion"));
			Scenes.Prefab("Prefabs/Shared/FakeInterstitialAd", root => FakeAd(root, "Interstitial ad (fake)"));
			Scenes.Prefab("Prefabs/Shared/FakeRewardedAd", root => FakeAd(root, "Rewarded video (fake)"));
		}

		// "a + b = ?" with three choices and a close button, over a dark fade.
		private static void AgeGate(GameObject root)
		{
			AgeGatePopupView gate = root.AddComponent<AgeGatePopupView>();
			gate.fade = Scenes.Add<Image>(root, "Fade");
			gate.fade.color = new Color(0f, 0f, 0f, 0.6f);
			GameObject background = Scenes.Child(root, "Background");
			gate.background = background.GetComponent<RectTransform>();
			Scenes.Add<Text>(background, "Title").text = "Ask your parents";
			// Set writes by reflection and reaches non-public fields; a misspelled field name
			// makes GetField return null, and SetValue then throws NullReferenceException.
			MainMenuScene.Set(gate, "formulaText", Scenes.Add<Text>(background, "Formula"));
			for (int i = 0; i < 3; i++)
			{
				// MainMenuScene.Answer looks for buttons whose names start with "Answer" and whose
				// child Text matches the argument, so these names and the Text child below must
				// stay as they are.
				Button answer = Scenes.Add<Button>(background, "Answer" + i);
				answer.gameObject.AddComponent<Image>();
				Text text = Scenes.Add<Text>(answer.gameObject, "Text");
				MainMenuScene.Set(gate, "answerText" + i, text);
				// AnswerClicked receives the Text component itself, which the handler can read,
				// rather than a copied string.
				ClickWith.Wire(answer, gate, "AnswerClicked", text);
			}
			Button close = Scenes.Add<Button>(background, "CloseButton");
			close.onClick.AddListener(gate.CloseClick);
			gate.closeButton = close.GetComponent<RectTransform>();
		}

		// The clouds that close over the screen between scenes, with "Loading..." and a hint; kept across the load.
		private static void Loading(GameObject root)
		{
			// A sortingOrder of 100 draws this canvas above canvases with a lower order, such as
			// the default 0.
			root.AddComponent<Canvas>().sortingOrder = 100;
			root.AddComponent<DoNotDestroy>();
			LoadingView view = root.AddComponent<LoadingView>();
			view.topCloudsRootTrans = Scenes.Child(root, "TopClouds").GetComponent<RectTransform>();
			view.bottomCloudsRootTrans = Scenes.Child(root, "BottomClouds").GetComponent<RectTransform>();
			for (int i = 0; i < 3; i++)
			{
				// For i = 0, 1, 2 the x positions are -300, 0 and 300, with the top row at y 250
				// and the bottom row at y -250.
				Scenes.Add<Image>(view.topCloudsRootTrans.gameObject, "Cloud" + i).transform.localPosition = new Vector3(-300f + 300f * i, 250f, 0f);
				Scenes.Add<Image>(view.bottomCloudsRootTrans.gameObject, "Cloud" + i).transform.localPosition = new Vector3(-300f + 300f * i, -250f, 0f);
			}
			view.loadingText = Scenes.Add<Text>(root, "LoadingText");
			view.loadingText.text = "Loading";
			List<Text> dots = new List<Text>();
			for (int i = 0; i < 3; i++)
			{
				Text dot = Scenes.Add<Text>(view.loadingText.gameObject, "Dot" + i);
				dot.text = ".";
				dots.Add(dot);
			}
			MainMenuScene.Set(view, "dotList", dots);
			view.hintText = Scenes.Add<Text>(root, "HintText");
			view.magnifyingRootTrans = Scenes.Child(root, "Magnifier").GetComponent<RectTransform>();
			view.magnifyingBaseTrans = Scenes.Child(view.magnifyingRootTrans.gameObject, "Base").GetComponent<RectTransform>();
			view.mangnifyingImage = view.magnifyingBaseTrans.gameObject.AddComponent<Image>();
		}

		// A store popup: a title, a button for each item ("Name" or "ObjectName:ItemId"), the full-store link and close.
		private static void Store(GameObject root, string title, bool fullStoreLink, params string[] items)
		{
			StorePopupView store = root.AddComponent<StorePopupView>();
			store.fade = Scenes.Add<Image>(root, "Fade");
			store.fade.color = new Color(0f, 0f, 0f, 0.6f);
			GameObject background = Scenes.Child(root, "Background");
			store.background = background.GetComponent<RectTransform>();
			Scenes.Add<Text>(background, "Title").text = title;
			foreach (string entry in items)
			{
				// "Land" splits to ["Land"], giving the object name and id "Land";
				// "RemoveAdsForever:NoAds" gives the object "RemoveAdsForever" and the id "NoAds".
				string[] parts = entry.Split(':');
				string itemId = parts[parts.Length - 1];
				GameObject item = Scenes.Child(background, parts[0]);
				item.AddComponent<Image>();
				Button button = item.AddComponent<Button>();
				Scenes.Add<Text>(item, "Label").text = ItemLabels[itemId];
				BuyItemButtonView buy = item.AddComponent<BuyItemButtonView>();
				buy.itemId = itemId;
				buy.price = Scenes.Add<Text>(item, "Price");
				buy.price.text = "Buy";
				StoreButtonView view = item.AddComponent<StoreButtonView>();
				// Two listeners go on the same button, with the ClickWith one added first: it
				// passes this StoreButtonView to StorePopupView.StoreButtonClick, and then the
				// view's own OnClick is called.
				ClickWith.Wire(button, store, "StoreButtonClick", view);
				button.onClick.AddListener(view.OnClick);
			}
			Button storeButton = Scenes.Add<Button>(background, "StoreButton");
			storeButton.gameObject.AddComponent<Image>();
			Scenes.Add<Text>(storeButton.gameObject, "Label").text = "All offers";
			storeButton.onClick.AddListener(store.FullStoreClick);
			// The link is always built but is hidden when fullStoreLink is false, as it is for the
			// main "Store" popup.
			storeButton.gameObject.SetActive(fullStoreLink);
			store.storeButton = storeButton.GetComponent<RectTransform>();
			Button close = Scenes.Add<Button>(background, "CloseButton");
			close.onClick.AddListener(store.CloseClick);
			store.closeButton = close.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Adds no view component, only a darker fade (alpha 0.8, against 0.6 for the popups) and a
		/// label.
		/// </summary>
		private static void FakeAd(GameObject root, string label)
		{
			Scenes.Add<Image>(root, "Fade").color = new Color(0f, 0f, 0f, 0.8f);
			Scenes.Add<Text>(root, "Label").text = label;
		}
	}

	// An onClick entry that passes an object to the handler, as the inspector keeps it: the target and the argument are
	// cloned with the prefab.
	public class ClickWith : MonoBehaviour
	{
		/// <summary>
		/// Public fields, so Unity serializes them and a clone of the prefab keeps the target and
		/// the argument; the method is only looked up by name when the button is clicked.
		/// </summary>
		public MonoBehaviour target;
		public Object argument;
		public string method;

		public static void Wire(Button button, MonoBehaviour target, string method, Object argument)
		{
			// Each call adds its own ClickWith to the button's GameObject, so wiring one button
			// twice gives it two independent entries.
			ClickWith click = button.gameObject.AddComponent<ClickWith>();
			click.target = target;
			click.method = method;
			click.argument = argument;
			button.onClick.AddListener(click.Click);
		}

		public void Click()
		{
			// GetMethod finds only public methods; no match returns null and leads to
			// NullReferenceException, and overloads sharing the name throw
			// AmbiguousMatchException. The target method must take exactly one parameter that
			// accepts the argument.
			target.GetType().GetMethod(method).Invoke(target, new object[] { argument });
		}
	}
}
