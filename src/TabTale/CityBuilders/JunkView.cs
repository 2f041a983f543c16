/*
 * Drives a junk object on a tile: after loading completes, a bubble appears at random intervals,
 * and tapping the junk either removes it or asks for pickaxes. With the bubble visible, a tap with
 * no pickaxes offers a rewarded-ad popup or the store; with pickaxes, it adds happiness to the
 * tile and destroys the building. With the bubble hidden, a tap shows an invalid effect and brings
 * the bubble up at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class JunkView : GameView
    {
        #region Inject

        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [Inject]
        public TabTale.Publishing.IRewardedAds rewardedAds { get; set; }

        [Inject]
        public LoadingCompleteSignal loadingCompleteSignal { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        #endregion

        #region SerializeField

        [SerializeField]
        private GameObject rootBubbleObj;

        #endregion

        #region Constant

        private const string kPickaxePopupViewPath = "Prefabs/UI/PickaxePopupView";

        #endregion

        /// <summary>
        /// Handle of the pending DelayBubbleRoutine, cleared when a tap cancels it.
        /// </summary>
        private Coroutine delayBubbleRoutine;

        #region GameView API

        protected override void OnRegister()
        {
            base.OnRegister();

            loadingCompleteSignal.AddListener(OnLoadingComplete);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            loadingCompleteSignal.RemoveListener(OnLoadingComplete);
        }

        #endregion

        #region Events

        /// <summary>
        /// Starts the bubble cycle only once loading has finished.
        /// </summary>
        private void OnLoadingComplete()
        {
            delayBubbleRoutine = StartCoroutine(DelayBubbleRoutine());
        }

        public void HandleClick()
        {
            if (rootBubbleObj.activeInHierarchy)
            {
                PlaySound("UI/bubble_tap");

                var pickaxeAmount = 0;
                // Reads the pickaxe count from the ground element menu's Destroy button; if
                // several buttons match, the last one wins.
                foreach (var buttonView in GroundElementMenuView.Instance.allButtonViews)
                {
                    if (buttonView.elementType == GroundElementType.Destroy)
                    {
                        pickaxeAmount = buttonView.quantity;
                    }
                }

                if (pickaxeAmount == 0)
                {
                    // Outside iPhone builds, the pickaxe popup appears when a rewarded ad is ready
                    // or fake ads are enabled; otherwise the store's remove-ads popup opens.
                    if (Application.platform != RuntimePlatform.IPhonePlayer && (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady()))
                    {
                        var obj = Instantiate(Resources.Load<GameObject>(kPickaxePopupViewPath));
                        // Placed at the centre of the object named PopupCanvas, with unit scale.
                        obj.transform.SetParent(GameObject.Find("PopupCanvas").transform);
                        obj.transform.localPosition = Vector3.zero;
                        obj.transform.localScale = Vector3.one;
                    }

                    else
                    {
                        StorePopupView.ShowRemoveAds(false);
                    }
                }
                
                else
                {
                    // Happiness is granted before the tile destroys the building; the config
                    // default is 1.0.
                    var happinessGranted = generalParameterConfigModel.GetFloat("HappinessAmountJunk", 1.0f);

                    var tileView = GetComponentInParent<TileView>();
                    tileView.AddPartialHappiness(happinessGranted);
                    tileView.DestroySingleBuilding();
                }
            }

            else
            {
                GetComponentInParent<TileView>().ShowInvalidEffect();

                // Cancels the waiting delay so it cannot start a second show routine on top of the
                // one started below.
                if (delayBubbleRoutine != null)
                {
                    StopCoroutine(delayBubbleRoutine);
                    delayBubbleRoutine = null;
                }
                StartCoroutine(ShowBubbleRoutine());
            }
        }

        #endregion

        /// <summary>
        /// Shows the bubble for 10 s, hides it, then starts the next random delay, so the bubble
        /// keeps cycling for as long as the object lives.
        /// </summary>
        private IEnumerator ShowBubbleRoutine()
        {
            rootBubbleObj.SetActive(true);
            yield return new WaitForSeconds(10.0f);
            rootBubbleObj.SetActive(false);

            delayBubbleRoutine = StartCoroutine(DelayBubbleRoutine());
        }

        private IEnumerator DelayBubbleRoutine()
        {
            var min = generalParameterConfigModel.GetInt("JunkBubbleDelayMin", 30);
            var max = generalParameterConfigModel.GetInt("JunkBubbleDelayMax", 60);

            // Integer Random.Range excludes its upper bound, hence max + 1; with the defaults, the
            // wait is a whole number of seconds from 30 to 60.
            var randomDelay = Random.Range(min, max + 1);
            yield return new WaitForSeconds(randomDelay);

            StartCoroutine(ShowBubbleRoutine());
        }

        private void PlaySound(string path)
        {
            var sounds = new List<string>();
            sounds.Add(path);
            soundManager.PlaySound(sounds, SoundLayer.Main, false);
        }
    }
}
