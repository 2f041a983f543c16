// The "CityView" scene's part for rewards, recipe book, daily tasks, tutorial, ads timer and rate us (built after the city itself), its prefabs and the commands rewards, card, book and tutorial.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	public static class CityViewRewards
	{
		/// <summary>
		/// Resource paths used twice: RegisterPrefabs registers a builder under each path, and
		/// Build and the popup builders load the same paths with Resources.Load, so a path changed
		/// in one place must match the other.
		/// </summary>
		private const string RecipeBook = "Prefabs/UI/RecipeViewPopupView", BookButton = "Prefabs/UI/RecipeViewPopupBuildingButton",
			Ingredient = "Prefabs/UI/RecipeViewPopupBuildingIngredient", Result = "Prefabs/UI/RecipeViewPopupBuildingResult",
			GroupName = "Prefabs/UI/RecipeViewPopupGroupName", Spacer = "Prefabs/UI/RecipeViewPopupSpacer", ResultBox = "Prefabs/UI/RecipeResultBuilding",
			Equal = "Prefabs/UI/RecipeSymbolEqual", Plus = "Prefabs/UI/RecipeSymbolPlus", Question = "Prefabs/UI/RecipeSymbolQuestion",
			Present = "Prefabs/UI/RewardPresent", Emitter = "Prefabs/UI/RewardEmitter", Fireworks = "Prefabs/UI/PopupFireworks";

		/// <summary>
		/// Wires the scene's reward, recipe, daily-task, ads-timer and tutorial objects by finding
		/// them through the city controller and by name, so it depends on "TutorialCanvas",
		/// "ElementsMenuView", "BackButton" and "DecorationButton" being named exactly so; only the
		/// decoration button and the decoration side bar may be missing.
		/// </summary>
		public static void Build()
		{
			CityViewController city = Object.FindObjectOfType<CityViewController>();
			// GameObject.Find returns only active objects, so the tutorial canvas and the elements
			// menu must be active when Build runs or the later member accesses fail.
			GameObject canvas = city.mainUICanvas.gameObject, tutorialCanvas = GameObject.Find("TutorialCanvas");
			GroundElementMenuView menu = GameObject.Find("ElementsMenuView").GetComponent<GroundElementMenuView>();
			RewardButtonView reward = city.rewardButtonView;
			// The full present box gets a Button, so a tap on it goes to the reward view's
			// PresentClick.
			reward.fullBoxImage.gameObject.AddComponent<Button>().onClick.AddListener(reward.PresentClick);

			// The recipe book button (its icon is what the tutorial fades) and the palette that pins a recipe.
			GameObject recipeObj = menu.recipeViewButtonObj;
			// The recipe book button is made from the menu's existing recipe object; its Icon
			// image is also handed to every tutorial step below as "recipeButton".
			RecipeButtonView recipeButton = recipeObj.AddComponent<RecipeButtonView>();
			recipeButton.buttonImage = Scenes.Add<Image>(recipeObj, "Icon");
			recipeButton.recipeViewPopupPrefab = Resources.Load<GameObject>(RecipeBook);
			recipeButton.tutorialHand = city.tutorialHand;
			recipeObj.AddComponent<Button>().onClick.AddListener(recipeButton.RecipeViewClick);
			// These fields on the menu view are filled by name through CityPrefabs.Set, so the
			// string must match the menu view's field name exactly.
			CityPrefabs.Set(menu, "recipeViewPopupBuildingIngredientPrefab", Resources.Load<GameObject>(Ingredient));
			CityPrefabs.Set(menu, "recipeViewPopupBuildingResultPrefab", Resources.Load<GameObject>(Result));
			CityPrefabs.Set(menu, "resultBuilding", Resources.Load<GameObject>(ResultBox));
			CityPrefabs.Set(menu, "symbolEqual", Resources.Load<GameObject>(Equal));
			CityPrefabs.Set(menu, "symbolPlus", Resources.Load<GameObject>(Plus));
			// The sprite carries only a name; the "?" name is what a reader of the sprite's name
			// sees for a mystery slot.
			CityPrefabs.Set(menu, "mysterySprite", new Sprite { name = "?" });
			CityPrefabs.Set(menu, "grayscale", Grayscale());
			// recipePaletteObj and getFreeImage are non-public on GroundElementMenuView, so they
			// are read by reflection; renaming either field makes GetField return null and this
			// line throw.
			GameObject palette = (GameObject)typeof(GroundElementMenuView).GetField("recipePaletteObj", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
			Image getFree = (Image)typeof(GroundElementMenuView).GetField("getFreeImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
			getFree.gameObject.AddComponent<Button>().onClick.AddListener(menu.ShowRewardedVideoPopup);
			Scenes.Add<Button>(palette, "CloseButton").onClick.AddListener(menu.RecipePaletteCloseClicked);
			// Only tools that have no buttonImage yet get one, so tools already wired keep their
			// image and running Build twice does not stack images.
			foreach (GroundElementMenuButtonView tool in menu.allButtonViews.Where(t => t.buttonImage == null))
			{
				tool.buttonImage = Scenes.Add<Image>(tool.gameObject, "buttonImage");
				// The sprite is named after the tool's element type, so the image names which tool
				// it stands for.
				tool.buttonImage.sprite = new Sprite { name = tool.elementType.ToString() };
			}

			// The daily tasks button gets a background image that holds the clickable Button and a
			// separate Icon image; the rewards command reads that icon's enabled flag to tell
			// whether daily tasks are locked.
			DailyTasksButton daily = city.dailyTasksButton;
			daily.backgroundImage = Scenes.Add<Image>(daily.gameObject, "Background");
			daily.backgroundButton = daily.backgroundImage.gameObject.AddComponent<Button>();
			daily.backgroundButton.onClick.AddListener(daily.DailyTasksClick);
			daily.iconImage = Scenes.Add<Image>(daily.gameObject, "Icon");

			// The ads timer is built under the main UI canvas at a fixed local position of (420,
			// 330) and registered on the city as city.adsTimer, where the rewards command reads
			// its countdown text.
			GameObject timerObj = Scenes.Child(canvas, "AdsTimer");
			timerObj.transform.localPosition = new Vector3(420f, 330f, 0f);
			AdsTimer adsTimer = timerObj.AddComponent<AdsTimer>();
			// The timer keeps a link to the same reward button view the city uses, set through its
			// field name.
			CityPrefabs.Set(adsTimer, "rewardButtonView", reward);
			CityPrefabs.Set(adsTimer, "backgroundImage", timerObj.AddComponent<Image>());
			CityPrefabs.Set(adsTimer, "countdownText", Scenes.Add<Text>(timerObj, "Countdown"));
			CityPrefabs.Set(adsTimer, "radialFill", Scenes.Add<Image>(timerObj, "RadialFill"));
			timerObj.AddComponent<Button>().onClick.AddListener(adsTimer.TimerClick);
			city.adsTimer = adsTimer;

			// The tutorial's mask (under the hand) and speech bubble, and its steps.
			TutorialMask mask = Scenes.Add<TutorialMask>(tutorialCanvas, "TutorialMask");
			// Moving the mask to first sibling puts it before the bubble and any other child of
			// the tutorial canvas in hierarchy order.
			mask.transform.SetAsFirstSibling();
			mask.quad = Scenes.Child(mask.gameObject, "Quad", false);
			mask.quad.AddComponent<MeshRenderer>();
			TutorialBubble bubble = Scenes.Add<TutorialBubble>(tutorialCanvas, "TutorialBubble");
			bubble.normal = Scenes.Child(bubble.gameObject, "Normal");
			bubble.alternative = Scenes.Child(bubble.gameObject, "Alternative");
			bubble.smaller = Scenes.Child(bubble.gameObject, "Smaller");
			// The order normal, alternative, smaller is the bubble's text array order; the
			// tutorial command reports the first of these whose object is active.
			bubble.text = new[] { Scenes.Add<Text>(bubble.normal, "Text"), Scenes.Add<Text>(bubble.alternative, "Text"), Scenes.Add<Text>(bubble.smaller, "Text") };
			GameObject back = GameObject.Find("BackButton");
			// Reuses the back button's Image if it has one, otherwise adds one, so each step's
			// backButton always points at an Image.
			Image backImage = back.GetComponent<Image>() ?? back.AddComponent<Image>();
			GameObject decoration = GameObject.Find("DecorationButton");
			DecorationSideBarView decorations = Object.FindObjectOfType<DecorationSideBarView>();
			GameObject tutorial = new GameObject("Tutorial");
			// The four tutorial steps live on one new "Tutorial" object and all get the same
			// shared references; only step 4 then gets the decoration extras.
			foreach (TutorialStep step in new TutorialStep[] { tutorial.AddComponent<TutorialStep1>(), tutorial.AddComponent<TutorialStep2>(), tutorial.AddComponent<TutorialStep3>(), tutorial.AddComponent<TutorialStep4>() })
			{
				CityPrefabs.Set(step, "backButton", backImage);
				CityPrefabs.Set(step, "recipeButton", recipeButton.buttonImage);
				// The reward button is set with the extra true argument, unlike the other step
				// fields.
				CityPrefabs.Set(step, "rewardButton", reward, true);
				CityPrefabs.Set(step, "elementMenuView", menu);
				// Each step gets its own array copy of the menu's button list at this moment, so
				// tools added to the menu afterwards are not in it.
				CityPrefabs.Set(step, "elements", menu.allButtonViews.ToArray());
				CityPrefabs.Set(step, "tutorialMask", mask);
				CityPrefabs.Set(step, "tutorialBubble", bubble);
				CityPrefabs.Set(step, "tutorialHand", city.tutorialHand);
			}
			// GetComponent finds the TutorialStep4 added in the loop above, as the object holds
			// one of each step type.
			TutorialStep4 step4 = tutorial.GetComponent<TutorialStep4>();
			// Without a "DecorationButton" in the scene, step 4's decorationButton is left as it
			// was.
			if (decoration != null)
				step4.decorationButton = decoration.GetComponent<Image>() ?? decoration.AddComponent<Image>();
			// Without a DecorationSideBarView, step 4 gets no side bar, air elements or scroll
			// rect.
			if (decorations != null)
			{
				step4.decorationBarSideView = decorations;
				// The true argument includes inactive children, so air element buttons hidden at
				// build time are still collected.
				step4.airElements = decorations.GetComponentsInChildren<AirElementMenuButtonView>(true);
				step4.scrollRect = decorations.scrollRect;
			}
			step4.tutorialCenterAirObj = Scenes.Child(tutorialCanvas, "TutorialCenterAir");
		}

		/// <summary>
		/// Registers a builder for each UI prefab path, extends the resources store popup with a
		/// free-video button, and adds the rewards, card, book and tutorial console commands.
		/// </summary>
		public static void RegisterPrefabs()
		{
			Scenes.Prefab(Fireworks, root => root.AddComponent<ParticleSystem>());
			// Ingredient and Result share one builder, so both prefabs have the same ingredient
			// view layout.
			Scenes.Prefab(Ingredient, IngredientView);
			Scenes.Prefab(Result, IngredientView);
			Scenes.Prefab(ResultBox, root => root.AddComponent<LayoutElement>());
			Scenes.Prefab(Equal, root => Symbol(root, "="));
			Scenes.Prefab(Plus, root => Symbol(root, "+"));
			Scenes.Prefab(Question, root => Symbol(root, "?"));
			// The spacer is registered with an empty builder: only the root object itself.
			Scenes.Prefab(Spacer, root => { });
			Scenes.Prefab(GroupName, root => Scenes.Add<Text>(root, "Name"));
			// A recipe book cell: a GroundBox background and an Image whose material is a fresh
			// grayscale material for undiscovered buildings.
			Scenes.Prefab(BookButton, root =>
			{
				root.AddComponent<RectTransform>();
				RecipeViewPopupBuildingButtonView view = root.AddComponent<RecipeViewPopupBuildingButtonView>();
				root.AddComponent<Button>();
				view.groundBox = Scenes.Add<Image>(root, "GroundBox");
				view.image = Scenes.Add<Image>(root, "Image");
				view.grayscale = Grayscale();
			});
			Scenes.Prefab(RecipeBook, RecipeBookPopup);
			Scenes.Prefab(Present, root => Scenes.Add<Animator>(root, "Box", false));
			Scenes.Prefab(Emitter, root => root.AddComponent<ParticleSystem>());
			// These four paths have no constant, as nothing else in this class loads them by path.
			Scenes.Prefab("Prefabs/UI/RewardUnboxPopupView", UnboxPopup);
			Scenes.Prefab("Prefabs/UI/DailyTasksPopupActive", DailyTasksActive);
			Scenes.Prefab("Prefabs/UI/DailyTasksPopupDisabled", DailyTasksDisabled);
			Scenes.Prefab("Prefabs/UI/RateUsPopup", RateUs);
			Scenes.Prefab("Prefabs/Shared/RewardedVideoPopup", root =>
			{
				RewardedVideoPopup popup = root.AddComponent<RewardedVideoPopup>();
				popup.loadingVideoMessage = Scenes.Child(root, "Loading");
				Scenes.Add<Text>(popup.loadingVideoMessage, "Text").text = "Loading video...";
				popup.noVideoAvailableMessage = Scenes.Child(root, "NoVideo");
				Scenes.Add<Text>(popup.noVideoAvailableMessage, "Text").text = "No video available, try again later";
				Scenes.Add<Button>(root, "CloseButton").onClick.AddListener(popup.CloseClicked);
			});
			// "Out of materials?": a free pack of house tools for a video, with the shared cooldown.
			Scenes.Extend("Prefabs/Store/StorePopupViewResources", root => FreeVideoButton(root.transform.Find("Background").gameObject, "ChocolateCube", 5));
			Commands.Add("rewards", args => Rewards());
			Commands.Add("card", args => Card());
			// Arguments are joined with spaces, so "book Chocolate House" looks up "Chocolate
			// House"; with no arguments the recipe is null and the whole book is listed.
			Commands.Add("book", args => Book(args.Length > 0 ? string.Join(" ", args) : null));
			Commands.Add("tutorial", args => Tutorial());
		}

		/// <summary>
		/// Each call builds a new material from the "UI/Grayscale" shader; its name "Grayscale" is
		/// what Book and Formula compare against to mark a building undiscovered or dark.
		/// </summary>
		private static Material Grayscale()
		{
			return new Material(Shader.Find("UI/Grayscale")) { name = "Grayscale" };
		}

		/// <summary>
		/// A formula sign: a LayoutElement on the root and a "Sign" child holding the sign text,
		/// which Formula later reads back through GetComponentInChildren&lt;Text&gt;.
		/// </summary>
		private static void Symbol(GameObject root, string sign)
		{
			root.AddComponent<LayoutElement>();
			Scenes.Add<Text>(root, "Sign").text = sign;
			// Scenes.Add created the "Sign" child, so Find locates it here to give it an Image as
			// well.
			root.transform.Find("Sign").gameObject.AddComponent<Image>();
		}

		/// <summary>
		/// The grid starts hidden; Formula shows the icon when it is active and otherwise the
		/// building image.
		/// </summary>
		private static void IngredientView(GameObject root)
		{
			RecipeViewPopupBuildingIngredientView view = root.AddComponent<RecipeViewPopupBuildingIngredientView>();
			view.grayscale = Grayscale();
			view.groundBox = Scenes.Add<Image>(root, "GroundBox");
			view.grid = Scenes.Add<Image>(root, "Grid");
			view.grid.gameObject.SetActive(false);
			view.icon = Scenes.Add<Image>(root, "Icon");
			view.building = Scenes.Add<Image>(root, "Building");
		}

		// The recipe book: the groups of buildings in a scroll view, the discovered bar, the formula box with the pin and
		// hint-video buttons.
		private static void RecipeBookPopup(GameObject root)
		{
			// The popup's fields are filled directly, except the non-public ones (scroll handle,
			// discovered text and fill, play-to-win texts, fireworks, ingredient sprites) set
			// through CityPrefabs.Set by field name.
			RecipeViewPopupView book = root.AddComponent<RecipeViewPopupView>();
			book.fade = Scenes.Add<Image>(root, "Fade");
			book.fade.color = new Color(0f, 0f, 0f, 0.6f);
			book.background = Scenes.Child(root, "Background");
			book.closeButton = Scenes.Child(book.background, "CloseButton");
			book.closeButton.AddComponent<Image>();
			book.closeButton.AddComponent<Button>().onClick.AddListener(book.CloseClick);
			book.scrollRect = Scenes.Add<ScrollRect>(book.background, "Scroll");
			book.scrollTransform = book.scrollRect.GetComponent<RectTransform>();
			// Content under the scroll view holds the group-name rows and button rows that the
			// book command walks through.
			book.scrollContent = Scenes.Child(book.scrollRect.gameObject, "Content").GetComponent<RectTransform>();
			book.groupContent = Scenes.Add<GridLayoutGroup>(book.background, "GroupContent").gameObject;
			// The group content template and the selected-building background start hidden.
			book.groupContent.SetActive(false);
			book.recipeViewPopupBuildingButtonBG = Scenes.Child(book.background, "SelectedBackground");
			book.recipeViewPopupBuildingButtonBG.SetActive(false);
			book.loadingText = Scenes.Add<Text>(book.background, "Loading");
			book.loadingText.text = "Loading...";
			book.loadingText.gameObject.SetActive(false);
			CityPrefabs.Set(book, "scrollHandle", Scenes.Add<Image>(book.background, "ScrollHandle"));
			// The "Discovered" name is how the book command finds this text again among the
			// popup's Text children.
			CityPrefabs.Set(book, "discoveredText", Scenes.Add<Text>(book.background, "Discovered"));
			CityPrefabs.Set(book, "discoveredFill", Scenes.Add<Image>(book.background, "DiscoveredFill"));
			GameObject formula = Scenes.Child(book.background, "Formula");
			book.formulaIngredients = Scenes.Add<GridLayoutGroup>(formula, "Ingredients");
			book.formulaResult = Scenes.Add<VerticalLayoutGroup>(formula, "Result");
			book.playToWinLocked = Scenes.Child(formula, "PlayToWinLocked");
			CityPrefabs.Set(book, "playToWinBaseText", Scenes.Add<Text>(book.playToWinLocked, "Text"));
			CityPrefabs.Set(book, "playToWinIconText", Scenes.Add<Text>(book.playToWinLocked, "Level"));
			book.playToWinUnlocked = Scenes.Child(formula, "PlayToWinUnlocked");
			Scenes.Add<Text>(book.playToWinUnlocked, "Text").text = "You have unlocked this surprise building!";
			book.pinRecipeButton = Scenes.Add<Button>(formula, "PinRecipe");
			book.pinRecipeButton.gameObject.AddComponent<Image>();
			book.pinRecipeButton.onClick.AddListener(book.PinRecipeClicked);
			Scenes.Add<Text>(book.pinRecipeButton.gameObject, "Text").text = "PIN";
			book.rewardedVideoButton = Scenes.Add<Button>(formula, "HintVideo");
			book.rewardedVideoButton.gameObject.AddComponent<Image>();
			book.rewardedVideoButton.onClick.AddListener(book.RewardedVideoClicked);
			Scenes.Add<Text>(book.rewardedVideoButton.gameObject, "Text").text = "HINT";
			book.blocker = Scenes.Child(root, "Blocker");
			book.blocker.SetActive(false);
			book.recipeViewPopupBuildingButtonPrefab = Resources.Load<GameObject>(BookButton);
			book.recipeViewPopupBuildingIngredientPrefab = Resources.Load<GameObject>(Ingredient);
			book.recipeViewPopupBuildingResultPrefab = Resources.Load<GameObject>(Result);
			book.recipeViewPopupSpacerPrefab = Resources.Load<GameObject>(Spacer);
			book.recipeViewPopupGroupNamePrefab = Resources.Load<GameObject>(GroupName);
			// Result building and empty building point at the same result box prefab.
			book.resultBuilding = book.emptyBuilding = Resources.Load<GameObject>(ResultBox);
			book.symbolEqual = Resources.Load<GameObject>(Equal);
			book.symbolPlus = Resources.Load<GameObject>(Plus);
			book.symbolQuestion = Resources.Load<GameObject>(Question);
			book.grayscale = Grayscale();
			CityPrefabs.Set(book, "fireworksPrefab", Resources.Load<GameObject>(Fireworks));
			// Each of the seven ground element types gets a sprite field named from the type with
			// its first letter lowercased: ChocolateCube becomes "chocolateCubeSprite", SugarDust
			// becomes "sugarDustSprite".
			foreach (GroundElementType type in new[] { GroundElementType.ChocolateCube, GroundElementType.Candy, GroundElementType.PinkJuice, GroundElementType.SourStrip,
				GroundElementType.SodaBubbles, GroundElementType.ChocolateCoin, GroundElementType.SugarDust })
				CityPrefabs.Set(book, char.ToLowerInvariant(type.ToString()[0]) + type.ToString().Substring(1) + "Sprite", new Sprite { name = type.ToString() });
		}

		// The present in the middle of the screen: tapping it reveals a card, tapping again sends the card to its place.
		private static void UnboxPopup(GameObject root)
		{
			// The background is a SpriteRenderer tinted 60% black; the present and the emitter are
			// spawned from prefabs under their parent objects.
			RewardUnboxPopupView popup = root.AddComponent<RewardUnboxPopupView>();
			popup.backgroundSpriteRenderer = Scenes.Add<SpriteRenderer>(root, "Background", false);
			popup.backgroundSpriteRenderer.color = new Color(0f, 0f, 0f, 0.6f);
			popup.presentParent = Scenes.Child(root, "Present").GetComponent<RectTransform>();
			popup.emitterParent = Scenes.Child(root, "Emitter").transform;
			popup.presentPrefab = Resources.Load<GameObject>(Present);
			popup.emitterPrefab = Resources.Load<GameObject>(Emitter);
			MeshRenderer card = Scenes.Add<MeshRenderer>(root, "CardFront", false);
			// The card front is turned 180 degrees about Y and starts hidden.
			card.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			card.gameObject.SetActive(false);
			CityPrefabs.Set(popup, "cardFrontMesh", card);
			popup.reward = Scenes.Add<SpriteRenderer>(card.gameObject, "Reward", false);
			// The amount text list holds a single TextMesh, so the popup has one amount label on
			// the card.
			CityPrefabs.Set(popup, "rewardAmountTextMeshList", new List<TextMesh> { Scenes.Add<TextMesh>(card.gameObject, "Amount", false) });
			// The card counter's TextMesh is named "Count"; Unbox finds it by that name to report
			// the cards left.
			SpriteRenderer counter = Scenes.Add<SpriteRenderer>(root, "CardCounter", false);
			counter.gameObject.SetActive(false);
			CityPrefabs.Set(popup, "cardCounterSpriteRenderer", counter);
			CityPrefabs.Set(popup, "cardCounterTextMesh", Scenes.Add<TextMesh>(counter.gameObject, "Count", false));
			// Each sprite is named after its field with "Sprite" removed: "decorationCardSprite"
			// becomes "decorationCard", "mysterySprite" becomes "mystery".
			foreach (string sprite in new[] { "decorationCardSprite", "destroyCardSprite", "happinessCardSprite", "materialCardSprite", "surpriseCardSprite", "happinessSprite", "mysterySprite" })
				CityPrefabs.Set(popup, sprite, new Sprite { name = sprite.Replace("Sprite", "") });
		}

		// A popup's fade and background with a close button, as the daily tasks and rate-us popups have them.
		private static GameObject PopupFrame(MonoBehaviour popup, string title, Action close, bool rectFields)
		{
			// Creates the fade, the background with a title text and a close button, and sets the
			// popup's fade, background and closeButton fields by name.
			Image fade = Scenes.Add<Image>(popup.gameObject, "Fade");
			fade.color = new Color(0f, 0f, 0f, 0.6f);
			GameObject background = Scenes.Child(popup.gameObject, "Background");
			Scenes.Add<Text>(background, "Title").text = title;
			Button closeButton = Scenes.Add<Button>(background, "CloseButton");
			// The lambda calls the close delegate given by the caller, so each popup's own close
			// method runs.
			closeButton.onClick.AddListener(() => close());
			CityPrefabs.Set(popup, "fade", fade);
			// rectFields picks the field types: true stores RectTransforms, false stores the
			// background GameObject and the close button's Transform; the daily tasks popups pass
			// true and rate us passes false.
			CityPrefabs.Set(popup, "background", rectFields ? (object)background.GetComponent<RectTransform>() : background);
			CityPrefabs.Set(popup, "closeButton", rectFields ? closeButton.GetComponent<RectTransform>() : closeButton.transform);
			return background;
		}

		// Three task rows (icon, "Build x2", "(0/2)", a bar and a check), the button that shows the building's recipe, and
		// the gift with the total progress.
		private static void DailyTasksActive(GameObject root)
		{
			// The six row lists are non-public fields; each is created as an instance of the
			// field's own type via reflection, so the list's element type matches the field and
			// the value can be assigned back below.
			DailyTasksPopupActive popup = root.AddComponent<DailyTasksPopupActive>();
			GameObject background = PopupFrame(popup, "Daily tasks", popup.CloseClick, true);
			string[] lists = { "backgroundImageList", "taskImageList", "amountTextList", "progressTextList", "progressFillList", "checkObjList" };
			Dictionary<string, System.Collections.IList> rows = lists.ToDictionary(field => field, field => (System.Collections.IList)Activator.CreateInstance(typeof(DailyTasksPopupActive)
				.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).FieldType));
			// Exactly three task rows are built; every row adds one item to each of the six lists,
			// so index i in every list refers to the same row.
			for (int i = 0; i < 3; i++)
			{
				Image row = Scenes.Add<Image>(background, "Task" + i);
				rows["backgroundImageList"].Add(row);
				rows["taskImageList"].Add(Scenes.Add<Image>(Scenes.Child(row.gameObject, "TaskIcon"), "Image"));
				Text amount = Scenes.Add<Text>(row.gameObject, "Amount");
				amount.gameObject.AddComponent<Shadow>();
				amount.gameObject.AddComponent<Outline>();
				rows["amountTextList"].Add(amount);
				Text progress = Scenes.Add<Text>(row.gameObject, "Progress");
				progress.gameObject.AddComponent<Outline>();
				rows["progressTextList"].Add(progress);
				rows["progressFillList"].Add(Scenes.Add<Image>(row.gameObject, "ProgressFill"));
				// The check mark is added through CityPrefabs.Inactive, so it is not shown until
				// the popup shows it.
				rows["checkObjList"].Add(CityPrefabs.Inactive(row.gameObject, "Check"));
			}
			foreach (string field in lists)
				CityPrefabs.Set(popup, field, rows[field]);
			// Only the first row gets a "ShowRecipe" button.
			GameObject recipe = Scenes.Child(((Image)rows["backgroundImageList"][0]).gameObject, "ShowRecipe");
			recipe.AddComponent<Button>().onClick.AddListener(popup.RecipeClick);
			CityPrefabs.Set(popup, "recipeButtonRootObj", recipe);
			GameObject gift = Scenes.Child(background, "Gift");
			CityPrefabs.Set(popup, "giftProgressFill", Scenes.Add<Image>(gift, "ProgressFill"));
			CityPrefabs.Set(popup, "giftProgressText", Scenes.Add<Text>(gift, "Progress"));
			CityPrefabs.Set(popup, "giftEmptyObj", Scenes.Child(gift, "GiftEmpty"));
			GameObject full = Scenes.Child(gift, "GiftFull");
			full.AddComponent<Button>().onClick.AddListener(popup.GiftClick);
			Scenes.Add<Text>(full, "Text").text = "Tap to open!";
			CityPrefabs.Set(popup, "giftFullObj", full);
			CityPrefabs.Set(popup, "recipeViewPopupBuildingResultPrefab", Resources.Load<GameObject>(Result));
			CityPrefabs.Set(popup, "fireworksPrefab", Resources.Load<GameObject>(Fireworks));
			// Active and disabled colors are fixed to white and gray.
			CityPrefabs.Set(popup, "activeColor", Color.white);
			CityPrefabs.Set(popup, "disabledColor", Color.gray);
		}

		// "New tasks in 23h:59m" and the video button that skips the wait.
		private static void DailyTasksDisabled(GameObject root)
		{
			// The video button is stored as its RectTransform, with its text and clapper image as
			// children.
			DailyTasksPopupDisabled popup = root.AddComponent<DailyTasksPopupDisabled>();
			GameObject background = PopupFrame(popup, "Daily tasks done!", popup.CloseClick, true);
			CityPrefabs.Set(popup, "readyText", Scenes.Add<Text>(background, "Ready"));
			Button video = Scenes.Add<Button>(background, "VideoButton");
			video.onClick.AddListener(popup.VideoClick);
			CityPrefabs.Set(popup, "videoButton", video.GetComponent<RectTransform>());
			CityPrefabs.Set(popup, "buttonText", Scenes.Add<Text>(video.gameObject, "Text"));
			CityPrefabs.Set(popup, "clapperImage", Scenes.Add<Image>(video.gameObject, "Clapper"));
		}

		private static void RateUs(GameObject root)
		{
			// RateUsPopup and RateUsView share the root, and the popup keeps the view; rate and
			// later buttons are stored as Transforms because the frame is built with rectFields
			// false.
			RateUsPopup popup = root.AddComponent<RateUsPopup>();
			popup.rateUsView = root.AddComponent<RateUsView>();
			GameObject background = PopupFrame(popup, "Enjoying your city? Rate us!", popup.CloseClicked, false);
			Button rate = Scenes.Add<Button>(background, "RateButton");
			rate.onClick.AddListener(popup.RateClicked);
			Scenes.Add<Text>(rate.gameObject, "Text").text = "RATE";
			popup.rateButton = rate.transform;
			Button later = Scenes.Add<Button>(background, "LaterButton");
			later.onClick.AddListener(popup.LaterClicked);
			Scenes.Add<Text>(later.gameObject, "Text").text = "LATER";
			popup.laterButton = later.transform;
		}

		// A "get free" button: the lock with the countdown label and bar covers it while the shared video cooldown runs.
		private static void FreeVideoButton(GameObject parent, string key, int amount)
		{
			// The button is set up as an item reward of the given key and amount: with key
			// "ChocolateCube" and amount 5 its label reads "FREE x5", and a tap calls
			// ShowRewardedAd.
			Button button = Scenes.Add<Button>(parent, "GetFree");
			RewardedVideoButtonView view = button.gameObject.AddComponent<RewardedVideoButtonView>();
			view.elementType = ElementType.TOOL_ELEMENT_TYPE;
			view.rewardType = GameElementType.Item;
			view.key = key;
			view.amount = amount;
			button.onClick.AddListener(view.ShowRewardedAd);
			Scenes.Add<Text>(button.gameObject, "Text").text = "FREE x" + amount;
			// The "Locked" image holds the countdown text and bar as children, so hiding it hides
			// both.
			view.inactiveButton = Scenes.Add<Image>(button.gameObject, "Locked");
			view.countdown = button.gameObject.AddComponent<CountdownLabel>();
			view.countdown.label = Scenes.Add<Text>(view.inactiveButton.gameObject, "Countdown");
			view.countdown.prefix = "Free in ";
			view.countdown.postfix = "s";
			view.countdownProgressBar = button.gameObject.AddComponent<CountdownImageFill>();
			view.countdownProgressBar.image = Scenes.Add<Image>(view.inactiveButton.gameObject, "Bar");
			// The progress bar is linked back to the button view through its rvbv field.
			CityPrefabs.Set(view.countdownProgressBar, "rvbv", view);
			// The lock starts hidden.
			view.inactiveButton.gameObject.SetActive(false);
		}

		private static T Instance<T>()
		{
			// Shared lookups go through CityViewCommands.Get, so all commands read the same model
			// and timer instances.
			return CityViewCommands.Get<T>();
		}

		private static string Clock(int seconds)
		{
			// 9999 or more reads "not running", 0 or less reads "up"; below an hour the format is
			// m:ss, so 75 gives "1:15 left", and from an hour the format is h:mm:ss, so 4000 gives
			// "1:06:40 left"; since the cutoff is under three hours, the hour field always fits.
			return seconds >= 9999 ? "not running" : seconds <= 0 ? "up" : TimeSpan.FromSeconds(seconds).ToString(seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss") + " left";
		}

		// The reward timer, the present, the jar, the surprise building, the daily tasks, the ads timer and rate us.
		private static string Rewards()
		{
			// Returns early when no city is open, since every line below reads the city's views.
			CityViewController city = CityViewController.Instance;
			if (city == null)
				return "no city open";
			RewardButtonView reward = city.rewardButtonView;
			RewardTimer timer = Instance<RewardTimer>();
			RewardTimeStateModel state = Instance<RewardTimeStateModel>();
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("reward timer: {0} (of {1}s, rewards received {2}); present: {3}\n", Clock(timer.GetSecondsLeft()), state.RewardSeconds, state.RewardsReceived,
				reward.fullBoxImage.gameObject.activeSelf ? "READY" : "closed");
			// The surprise building's item type comes from the "RewardBuildingItemType"
			// preference; PlayerPrefs.GetInt gives 0 when the key is missing, and a recipe that is
			// not found prints as "?".
			Recipe surprise = Instance<RecipeManager>().RecipeForRewardItemType((RewardItemType)PlayerPrefs.GetInt("RewardBuildingItemType"));
			sb.AppendFormat("city level {0}, happiness {1}{2}; surprise building: {3}\n", reward.currentLevel, reward.currentHappiness,
				reward.happinessMeterObj.activeInHierarchy ? "" : " (jar hidden)", !reward.baseImage.enabled ? "none"
				: (surprise != null ? surprise.name : "?") + " x" + reward.currentRewardQuantity);
			DailyTasksButton daily = city.dailyTasksButton;
			// The checks run in order: icon disabled means locked, then done with the time until
			// new tasks, then open with no target recipe, otherwise all three task counts.
			if (!daily.iconImage.enabled)
				sb.Append("daily tasks: locked (city level 3)\n");
			else if (daily.isDisabled)
				sb.Append("daily tasks: done, new tasks in ").Append(daily.GetDisabledTimeRemaining().ToString(@"hh\:mm\:ss")).Append('\n');
			else if (daily.targetConstructedRecipe == null)
				sb.Append("daily tasks: open\n");
			else
				sb.AppendFormat("daily tasks: build {0} {1}/{2}, remove {3} {4}/{5}, {6} {7}/{8}\n", daily.targetConstructedRecipe.name, daily.amountConstructedBuilding,
					daily.limitConstructedBuilding, daily.targetDestroyedRecipe.name, daily.amountDestroyedBuilding, daily.limitDestroyedBuilding,
					daily.GetStringForThoughtBubble().ToLowerInvariant(), daily.amountThoughtBubble, daily.limitThoughtBubble);
			// countdownText is non-public on AdsTimer and is read by reflection; the text is shown
			// only while the timer object is active in the hierarchy.
			Text ads = (Text)typeof(AdsTimer).GetField("countdownText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(city.adsTimer);
			sb.Append("ads timer: ").Append(city.adsTimer.gameObject.activeInHierarchy ? ads.text : "hidden");
			// Rate us shows its points and, once "HasInitialBeenForced" is set, the "RateUsAnswer"
			// value maps 0 to nothing, 1 to ", rated" and 2 to ", never".
			sb.AppendFormat("; rate us: {0} points{1}\n", PlayerPrefs.GetInt("RateUsPoints"), PlayerPrefs.GetInt("HasInitialBeenForced") == 0 ? " (not started)"
				: new[] { "", ", rated", ", never" }[PlayerPrefs.GetInt("RateUsAnswer")]);
			RecipeButtonView recipeButton = Object.FindObjectOfType<RecipeButtonView>();
			// The count of newly discovered recipes is read from a non-public list on the recipe
			// button.
			int discovered = ((List<Recipe>)typeof(RecipeButtonView).GetField("newlyDiscoveredRecipes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recipeButton)).Count;
			// Any GoKit tween still running on the button's transform is reported as punching.
			sb.AppendFormat("recipe book button: {0} new{1}", discovered, Go.tweensWithTarget(recipeButton.transform, false).Count > 0 ? " (punching)" : "");
			// Each active direct child of "PopupCanvas" is listed: a reward unbox popup through
			// Unbox, any other popup as its non-empty, trimmed texts joined with " | ".
			foreach (Transform popup in GameObject.Find("PopupCanvas").transform)
				if (popup.gameObject.activeInHierarchy)
					sb.Append("\npopup: ").Append(popup.name).Append(' ').Append(popup.GetComponent<RewardUnboxPopupView>() != null ? Unbox(popup.GetComponent<RewardUnboxPopupView>())
						: string.Join(" | ", popup.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text.Trim())));
			return sb.ToString();
		}

		// A tap on the present in the reward unbox popup: the card shown flies to its place, the next one is revealed.
		private static string Card()
		{
			// Records the card shown before the tap so the result can name both the card sent and
			// the one now shown.
			RewardUnboxPopupView popup = Object.FindObjectOfType<RewardUnboxPopupView>();
			if (popup == null)
				return "no present open";
			string sent = Unbox(popup);
			// The tap is a pointer down, 0.1 s of game time, then a pointer up; the 1.5 s run lets
			// the card animation finish before the popup is read again.
			popup.OnPointerDown();
			GameHost.Run(0.1f);
			popup.OnPointerUp();
			GameHost.Run(1.5f);
			// Unity's == treats a destroyed object as null, so a popup destroyed during the run
			// reads as closed.
			return "sent " + sent + (popup == null ? "; the present closed" : "; now " + Unbox(popup));
		}

		// The card shown in the unbox popup and the cards left.
		private static string Unbox(RewardUnboxPopupView popup)
		{
			// The current item type and amount are non-public fields read by reflection; an Empty
			// item type is reported as the surprise building.
			FieldInfo type = typeof(RewardUnboxPopupView).GetField("currentRewardItemType", BindingFlags.Instance | BindingFlags.NonPublic);
			FieldInfo amount = typeof(RewardUnboxPopupView).GetField("currentRewardAmount", BindingFlags.Instance | BindingFlags.NonPublic);
			// True includes inactive children, so the "Count" text is found even while the counter
			// is hidden.
			TextMesh counter = popup.GetComponentsInChildren<TextMesh>(true).First(t => t.name == "Count");
			RewardItemType card = (RewardItemType)type.GetValue(popup);
			return "card: " + (card == RewardItemType.Empty ? "surprise building" : card.ToString()) + " x" + amount.GetValue(popup) + " (cards left " + counter.text + ")";
		}

		// The recipe book as shown: the groups, each building (? when not discovered), the discovered count, the formula.
		// With a recipe (name or id): a tap on its building, then the count and the formula.
		private static string Book(string recipe)
		{
			// With the book closed, the pinned formula is read from the "RecipePalette" object's
			// "FormulaIngredients" and "FormulaResult" children, and the get-free offer is
			// reported while its "GetFree" child is active.
			RecipeViewPopupView book = Object.FindObjectOfType<RecipeViewPopupView>();
			GameObject palette = GameObject.Find("RecipePalette");
			if (book == null)
				return palette == null ? "the recipe book is closed" : "the recipe book is closed; pinned to the palette: " + Formula(palette.transform.Find("FormulaIngredients"),
					palette.transform.Find("FormulaResult")) + (palette.transform.Find("GetFree").gameObject.activeSelf ? " [GET FREE: watch a video]" : "");
			List<RecipeViewPopupBuildingButtonView> buttons = book.scrollContent.GetComponentsInChildren<RecipeViewPopupBuildingButtonView>().ToList();
			if (recipe != null)
			{
				// A building matches on its exact recipe id or its name regardless of case; the
				// first match in scroll order wins.
				RecipeViewPopupBuildingButtonView button = buttons.FirstOrDefault(b => b.GetRecipe().id == recipe || string.Equals(b.GetRecipe().name, recipe, StringComparison.OrdinalIgnoreCase));
				if (button == null)
					return "no building " + recipe + " in the book";
				// Invokes the cell's own Button, as a tap would, and runs 0.1 s so the formula box
				// updates before it is read.
				button.GetComponent<Button>().onClick.Invoke();
				GameHost.Run(0.1f);
			}
			StringBuilder sb = new StringBuilder();
			// After a tap the row walk is skipped, leaving only the discovered count and the
			// formula.
			foreach (Transform row in recipe == null ? book.scrollContent.Cast<Transform>() : Enumerable.Empty<Transform>())
			{
				if (!row.gameObject.activeSelf)
					continue;
				RecipeViewPopupBuildingButtonView[] inRow = row.GetComponentsInChildren<RecipeViewPopupBuildingButtonView>();
				Text name = row.GetComponentInChildren<Text>();
				// A row with building cells prints their names, with " (?)" for cells whose image
				// uses the Grayscale material, and ends the line; a row without cells but with a
				// Text is a group name, printed with ": " so the next row's buildings follow on
				// its line.
				if (inRow.Length > 0)
					sb.Append(string.Join(", ", inRow.Select(b => b.GetRecipe().name + (b.image.material != null && b.image.material.name == "Grayscale" ? " (?)" : "")))).Append('\n');
				else if (name != null)
					sb.Append(name.text).Append(": ");
			}
			// First finds the text named "Discovered" built in RecipeBookPopup.
			sb.Append(book.GetComponentsInChildren<Text>().First(t => t.name == "Discovered").text);
			string formula = Formula(book.formulaIngredients.transform, book.formulaResult.transform);
			if (formula.Length > 0)
				sb.Append("\nformula: ").Append(formula);
			// Whichever play-to-win panel is active adds its text on one line, with line breaks
			// turned into spaces; the locked panel is checked first.
			if (book.playToWinLocked.activeSelf || book.playToWinUnlocked.activeSelf)
				sb.Append("\n").Append((book.playToWinLocked.activeSelf ? book.playToWinLocked : book.playToWinUnlocked).GetComponentInChildren<Text>().text.Replace("\n", " "));
			if (book.pinRecipeButton.gameObject.activeSelf)
				sb.Append("\n[PIN to the palette]");
			if (book.rewardedVideoButton.gameObject.activeSelf)
				sb.Append("\n[HINT: watch a video to unlock]");
			return sb.ToString();
		}

		// A formula box: the ingredients (? when hidden), the signs and the building, (dark) when not discovered.
		private static string Formula(Transform ingredients, Transform result)
		{
			// Walks the ingredient children first and then the result children, so the output
			// reads in formula order, for example "A + B = C".
			List<string> formula = new List<string>();
			foreach (Transform part in ingredients.Cast<Transform>().Concat(result.Cast<Transform>()))
			{
				RecipeViewPopupBuildingIngredientView view = part.GetComponentInChildren<RecipeViewPopupBuildingIngredientView>();
				Text sign = part.GetComponentInChildren<Text>();
				if (view != null)
				{
					// The shown image is the icon when active, else the building; its sprite name
					// is taken as the id, or empty when it has no sprite.
					Image shown = view.icon.gameObject.activeSelf ? view.icon : view.building;
					string id = shown.sprite != null ? shown.sprite.name : "";
					// Only a visible building image is looked up as a recipe id, so its recipe
					// name is printed; otherwise, or when no recipe matches, the raw sprite name
					// is printed.
					Recipe built = view.building.gameObject.activeSelf ? Instance<RecipeManager>().RecipeForRecipeID(id, false) : null;
					// A building image with the Grayscale material gets " (dark)".
					formula.Add((built != null ? built.name : id) + (view.building.material != null && view.building.material.name == "Grayscale" ? " (dark)" : ""));
				}
				else if (sign != null)
					formula.Add(sign.text);
			}
			return string.Join(" ", formula);
		}

		// The tutorial's step, what the bubble says, where the hand points, the highlighted tiles and the locked controls.
		private static string Tutorial()
		{
			TutorialStateModel state = Instance<TutorialStateModel>();
			StringBuilder sb = new StringBuilder();
			// CurrentTutorial counts from zero, so the first step is reported as step 1.
			sb.Append(state.IsFinished ? "tutorial: finished" : "tutorial: step " + (state.CurrentTutorial + 1));
			TutorialBubble bubble = Object.FindObjectOfType<TutorialBubble>();
			if (bubble != null)
				sb.Append("; bubble: \"").Append(bubble.text.First(t => t.gameObject.activeInHierarchy).text.Replace("\n", " ")).Append('"');
			CityViewController city = CityViewController.Instance;
			// Without a city or ground only the step and bubble are reported.
			if (city == null || Ground.Instance == null)
				return sb.ToString();
			if (city.tutorialHand.gameObject.activeInHierarchy)
				sb.Append("; hand shown");
			// Tiles are flattened over every ring and each highlighted one is listed as "row,col".
			List<string> lit = Ground.Instance.tileRingList.SelectMany(r => r).Where(t => t.IsHighlighted()).Select(t => t.rowIndex + "," + t.colIndex).ToList();
			if (lit.Count > 0)
				sb.Append("; highlighted tiles: ").Append(string.Join(" ", lit));
			if (TileView.onlyProcessClicksOnHighlightedTiles)
				sb.Append("; only highlighted tiles answer");
			List<string> locked = new List<string>();
			// A tool counts as locked when its object is inactive or its Button is disabled.
			foreach (GroundElementMenuButtonView tool in GroundElementMenuView.Instance.allButtonViews)
				if (!tool.gameObject.activeSelf || !tool.GetComponent<Button>().enabled)
					locked.Add(tool.elementType.ToString());
			foreach (string control in new[] { "BackButton", "RecipeButton" })
			{
				GameObject go = GameObject.Find(control);
				// The Button is looked up on the object or its parents, so a control whose button
				// sits on a parent is also covered.
				if (go != null && !go.GetComponentInParent<Button>().enabled)
					locked.Add(control);
			}
			if (locked.Count > 0)
				sb.Append("; locked: ").Append(string.Join(", ", locked));
			return sb.ToString();
		}
	}
}
