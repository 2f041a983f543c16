/*
 * Drives a slide-out drawer of air-element buttons through injected signals. A click toggles it
 * through AnimateDrawer, which flips the hidden flag and plays the open or close clip. Update
 * switches the drawer object off once the close clip has finished, and nudges the scroll view
 * while the down arrow is held. Opening also starts a delayed pick of the first button, and
 * choosing a ground element or reward closes the drawer. Button quantities are saved and restored
 * as a fixed-order list of twelve integers.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class DecorationSideBarView : GameView
	{

        public GameObject decorationButton;
        public GameObject drawer;
        public List<AirElementMenuButtonView> allButtonViews;
        public ScrollRect scrollRect;
        public Image downSymbol;
        public Animation decorationSideBarAnimation;
        /// <summary>
        /// True while the drawer is closed or closing; only AnimateDrawer changes it after
        /// OnRegister sets it.
        /// </summary>
        private bool decorationSideBarHidden;
        /// <summary>
        /// Set while the down arrow is held; cleared on release or when OnScrollRectValueChanged
        /// gets a y of zero or less.
        /// </summary>
        private bool scrollDown;


        private static DecorationSideBarView _instance;

        #region Signals
        [Inject]
        public ElementClickedSignal elementClickedSignal {get;set;}
        [Inject]
        public AirElementClickedSignal airElementClickedSignal {get;set;}
        [Inject]
        public RewardClickedSignal rewardClickedSignal { get; set; }
        [Inject]
        public AirElementDrawerClickedSignal airElementDrawerClickedSignal { get; set; }
        [Inject]
        public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }
        #endregion

        #region Other Injects
        [Inject]
        public ElementSelector elementSelector {get;set;}
        [Inject]
        public SoundManager soundManager {get;set;}
        [Inject]
        public InterstitialManager interstitialManager {get;set;}
        [Inject]
        public TutorialStateModel tutorialStateModel {get;set;}
        #endregion

        /// <summary>
        /// Looked up lazily by object name on first access; if no such object exists it returns
        /// null and searches again on the next access.
        /// </summary>
        public static DecorationSideBarView Instance 
        {
            get
            {
                if(_instance == null)
                    {
                        GameObject decorationSideBar = GameObject.Find("DecorationSideBar");
                        if(decorationSideBar != null)
                        {
                            _instance = decorationSideBar.GetComponent<DecorationSideBarView>();
                        }
                    }
                return _instance; 
            }
        }

   		protected override void OnRegister()
		{
			base.OnRegister();
			elementClickedSignal.AddListener ( ElementClicked );
            rewardClickedSignal.AddListener(RewardClicked);
            rewardedAdClosedSignal.AddListener(RewardedAdClosed);
            // Starting hidden lets the first Update with no animation playing deactivate the
            // drawer.
            decorationSideBarHidden = true;
		}


		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			elementClickedSignal.RemoveListener ( ElementClicked );
            rewardClickedSignal.RemoveListener(RewardClicked);
            rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
        }

        void Update()
        {
            // Waiting for the animation to stop keeps the drawer visible while it slides shut;
            // once closed, this runs every frame.
            if(!decorationSideBarAnimation.isPlaying && decorationSideBarHidden)
            {
                drawer.SetActive(false);
            }

            if(scrollDown)
            {
                // Moves 0.03 toward the bottom each frame and is frame-rate dependent, e.g. 0.1
                // goes 0.07, 0.04, 0.01, then clamps to 0.
                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition - 0.03f);
            }
        }

        /// <summary>
        /// The list order is the save format: index i must match the type read from index i in
        /// DeserializeElementQuantities. A missing button makes GetButtonView return null and the
        /// field read throws.
        /// </summary>
        public List<int> SerializeElementQuantities()
        {
            return new List<int>{
                GetButtonView(AirElementType.BirdGreen).quantity,
                GetButtonView(AirElementType.BirdRed).quantity,
                GetButtonView(AirElementType.CloudSpiral).quantity,
                GetButtonView(AirElementType.CloudHeart).quantity,
                GetButtonView(AirElementType.Rainbow).quantity,
                GetButtonView(AirElementType.AirBalloonYellow).quantity,
                GetButtonView(AirElementType.AirBalloonPink).quantity,
                GetButtonView(AirElementType.ZeppelinGreen).quantity,
                GetButtonView(AirElementType.ZeppelinPink).quantity,
                GetButtonView(AirElementType.AirplaneOrange).quantity,
                GetButtonView(AirElementType.AirplaneWhite).quantity,
                GetButtonView(AirElementType.AirplanePink).quantity
            };
        }

        /// <summary>
        /// Needs at least twelve entries, or indexing throws; any extra entries are ignored.
        /// </summary>
        public void DeserializeElementQuantities(List<int> quantities)
        {
            GetButtonView(AirElementType.BirdGreen).quantity = quantities[0];
            GetButtonView(AirElementType.BirdRed).quantity = quantities[1];
            GetButtonView(AirElementType.CloudSpiral).quantity = quantities[2];
            GetButtonView(AirElementType.CloudHeart).quantity = quantities[3];            
            GetButtonView(AirElementType.Rainbow).quantity = quantities[4];
            GetButtonView(AirElementType.AirBalloonYellow).quantity = quantities[5];
            GetButtonView(AirElementType.AirBalloonPink).quantity = quantities[6];
            GetButtonView(AirElementType.ZeppelinGreen).quantity = quantities[7];
            GetButtonView(AirElementType.ZeppelinPink).quantity = quantities[8];
            GetButtonView(AirElementType.AirplaneOrange).quantity = quantities[9];
            GetButtonView(AirElementType.AirplaneWhite).quantity = quantities[10];
            GetButtonView(AirElementType.AirplanePink).quantity = quantities[11];

            // Every button refreshes its lock state after the counts change.
            foreach(AirElementMenuButtonView view in allButtonViews)
            {
                view.UpdateLockStatus(false);
            }
        }

        /// <summary>
        /// Takes the current state, so true opens the drawer and false closes it.
        /// </summary>
        public void AnimateDrawer(bool currentlyHidden)
        {
            if(currentlyHidden)
            {
                decorationSideBarHidden = false;
                drawer.SetActive(true);
                decorationSideBarAnimation.Play("DecorationSideBarOpen");

                // The selection waits for the Animation component's default clip length so that it
                // comes after the open animation.
                StartCoroutine(SelectFirstElementAfterDelay(decorationSideBarAnimation.clip.length));
            }
            else
            {
                decorationSideBarHidden = true;
                decorationSideBarAnimation.Play("DecorationSideBarClose");

                // Dispatching Empty clears any air element selection when the drawer closes.
                airElementClickedSignal.Dispatch(AirElementType.Empty);
            }
        }

        IEnumerator SelectFirstElementAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            // The tutorial state is read after the delay, not when the drawer opened; a drawer
            // closed meanwhile keeps the Empty selection sent on close.
            if(tutorialStateModel.IsFinished && !decorationSideBarHidden)
            {
                // Requires at least one button view in the list.
                airElementClickedSignal.Dispatch(allButtonViews[0].airElementType);
            }
        }

        /// <summary>
        /// Linear search where the first match wins; logs an error and returns null when no button
        /// has the type.
        /// </summary>
        public AirElementMenuButtonView GetButtonView(AirElementType type)
        {
            foreach(AirElementMenuButtonView view in allButtonViews)
            {
                if(view.airElementType == type)
                {
                    return view;
                }
            }

            CoreLogger.LogError("DecorationSideBarView does not have reference to " + type.ToString());
            return null;
        }

   		public void DecorationSideBarClick()
        {
            // Taps during any animation are ignored, so a slide can't be reversed midway.
            if(decorationSideBarAnimation.isPlaying)
                return;

            PunchButton(decorationButton.transform);
            PlaySound("UI/open_slider");
           AnimateDrawer(decorationSideBarHidden);
            // AnimateDrawer has just flipped the flag, so this sends the new state: true means now
            // open.
            airElementDrawerClickedSignal.Dispatch(!decorationSideBarHidden);
        }

   		public void OnScrollRectValueChanged(Vector2 change)
        {
            // A positive y shows the arrow and shrinks the view to 476. Otherwise the arrow is
            // hidden, the height goes back to 518 and the held-arrow scrolling stops.
            if(change.y > 0)
            {
                downSymbol.gameObject.SetActive(true);

                scrollRect.GetComponent<RectTransform>().SetHeight(476f);

            }
            else
            {
                downSymbol.gameObject.SetActive(false);

                scrollRect.GetComponent<RectTransform>().SetHeight(518f);
                scrollDown = false;
            }
        }

        public void DownArrowTapped()
        {
            scrollDown = true;
        }

        public void DownArrowReleased()
        {
            scrollDown = false;
        }

   		/// <summary>
   		/// Picking any non-empty ground element closes an open drawer; Empty selections leave it as
   		/// it is.
   		/// </summary>
   		private void ElementClicked(GroundElementType clickedType)
   		{
   			if(clickedType != GroundElementType.Empty)
   			{
   				if(!decorationSideBarHidden)
   				{
   					AnimateDrawer(false);
   				}
   			}

   		}

   		/// <summary>
   		/// Same rule for rewards: a non-empty reward closes the drawer if it is open.
   		/// </summary>
   		private void RewardClicked(RewardItemType clickedType)
   		{
   			if(clickedType != RewardItemType.Empty)
   			{
   				if(!decorationSideBarHidden)
   				{
   					AnimateDrawer(false);
   				}
   			}
		}

        void RewardedAdClosed(bool success)
        {
            GameElementData lastReward = GlobalObject.lastCachedReward;

            if(success)
            {
                try
                {
                    // The reward key is matched to an AirElementType name, ignoring case. A key
                    // that names no member throws ArgumentException, which is caught, and a recipe
                    // id (a number, which Enum.Parse would take as a value) is passed over, so
                    // other reward kinds dispatch nothing.
                    if (char.IsDigit(lastReward.key, 0))
                        return;
                    AirElementType tappedReward = (AirElementType)Enum.Parse(typeof(AirElementType), lastReward.key, true);

                    airElementClickedSignal.Dispatch(tappedReward);
                }
                catch (ArgumentException )
                {

                }
            }
        }
        
		private void PunchButton ( Transform t )
		{
			// A punch starts only when no tween already targets the transform, so rapid taps don't
			// stack scaling.
			if ( Go.tweensWithTarget(t, false).Count == 0 )
			{
				// Punch-eased relative scale of 0.15 on each axis, run once with ping-pong looping
				// over half a second.
				GoTweenConfig config = new GoTweenConfig().setEaseType(GoEaseType.Punch).scale(new Vector3(0.15f, 0.15f,0.15f), isRelative:true).setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, config);
			}

		}

   		private void PlaySound(string path)
   		{
   			// The sound manager takes a list of paths, so the single path is wrapped.
   			List<string> paths = new List<string>();
			paths.Add(path);
			soundManager.PlaySound(paths, SoundLayer.Main, false);
   		}

	}
}
