/*
 * Spawns a happiness pickup that pops out in an arc, then flies to the city-level reward icon and
 * is counted there. OnRegister starts the spawn animation and schedules an automatic collect, and
 * a tap through OnPointerClick can collect it sooner. Both paths run Collect, which first stops
 * the pending auto-collect so a pickup is counted once. The tap combo counter is static, so taps
 * on different pickups share one rising sound sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class Happiness : GameView
    {
        #region Inject

        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [Inject]
        public HappinessCollectedSignal happinessCollectedSignal { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        #endregion

        #region Const

        /// <summary>
        /// Range of the random peak height of the spawn arc, added on top of the start position's
        /// y.
        /// </summary>
        private const float minHeight = 0.25f;
        private const float maxHeight = 0.75f;

        #endregion

        #region Static

        /// <summary>
        /// Shared by every instance: tapCount picks the tap sound and tapTime is the Time.time of
        /// the last tap on any pickup.
        /// </summary>
        private static int tapCount;
        private static float tapTime;

        #endregion

        #region SerializeField

        [SerializeField]
        private BoxCollider collider;
        [SerializeField]
        private AnimationCurve spawnCurve;
        [SerializeField]
        private GameObject particlesObj;

        #endregion

        #region Members

        /// <summary>
        /// Handle for the pending AutoCollect, kept so Collect can stop it.
        /// </summary>
        private Coroutine autoCollectRoutine;

        #endregion

        #region GameView API

        protected override void OnRegister()
        {
            base.OnRegister();

            StartCoroutine(Spawn());

            // The delay counts from registration and includes the 1.5 s spawn flight; with the
            // config default of 6.5, the pickup collects itself 8.0 s after appearing, about 6.5 s
            // after landing.
            var generalBuff = 1.5f;
            var delay = (generalBuff) + generalParameterConfigModel.GetFloat("HappinessAutoCollectDelay", 6.5f);
            autoCollectRoutine = StartCoroutine(AutoCollect(delay));
        }

        #endregion

        #region Events

        public void OnPointerClick()
        {
            // A gap of over 3 s since the last tap resets the combo to 0; otherwise the count
            // rises. The very first tap finds tapTime at 0, so the count goes from 0 to 1 and the
            // second sound plays.
            if (tapTime != 0 && Time.time - tapTime > 3.0f)
            {
                tapCount = 0;
            }

            else
            {
                ++tapCount;
            }

            tapTime = Time.time;

            // Counts 0 to 4 map to five sounds, and every higher count keeps playing the last one.
            switch (tapCount)
            {
                case 0:
                    PlaySound("UI/tap_present");
                    break;
                case 1:
                    PlaySound("UI/tap_present2");
                    break;
                case 2:
                    PlaySound("UI/tap_present3");
                    break;
                case 3:
                    PlaySound("UI/tap_present4");
                    break;
                case 4:
                    PlaySound("UI/tap_present5");
                    break;
                default:
                    PlaySound("UI/tap_present6");
                    break;
            }

            StartCoroutine(Collect());
        }

        #endregion

        #region Private

        /// <summary>
        /// Moves the pickup along an arc for 1.5 s: x drifts to a random offset within half the
        /// ground chord, z moves back by half the chord, and y follows spawnCurve scaled by the
        /// random height.
        /// </summary>
        private IEnumerator Spawn()
        {
            PlaySound("UI/icon_present_pop_out");

            var chordHalf = Ground.Instance.ChordLength * 0.5f;
            var delta = new Vector3(Random.Range(-chordHalf, chordHalf), Random.Range(minHeight, maxHeight), -chordHalf);
            var origPos = this.transform.localPosition;
            var halfwayBounce = false;
            var threeQuarterBounce = false;

            var elapsed = 0.0f;
            var duration = 1.5f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = elapsed / duration;

                // On the last frame t can exceed 1; Lerp clamps it, so x and z end exactly at
                // their offsets.
                this.transform.localPosition = origPos + new Vector3(Mathf.Lerp(0.0f, delta.x, t), delta.y * spawnCurve.Evaluate(t), Mathf.Lerp(0.0f, delta.z, t));
                
                yield return null;

                // Bounce sounds use the t from before the yield; if one frame passes both 0.5 and
                // 0.75, the else-if plays only the halfway bounce that frame and the other on the
                // next frame, if the loop continues.
                if (t >= 0.5f && !halfwayBounce)
                {
                    halfwayBounce = true;
                    PlaySound("UI/icon_present_drop_on_floor");
                }

                else if (t >= 0.75f && !threeQuarterBounce)
                {
                    threeQuarterBounce = true;
                    PlaySound("UI/icon_present_drop_on_floor");
                }
            }

            // The collider is switched on only after landing, together with the final floor sound.
            collider.enabled = true;
            PlaySound("UI/icon_present_drop_on_floor");
        }

        private IEnumerator AutoCollect(float delay)
        {
            yield return new WaitForSeconds(delay);

            StartCoroutine(Collect());
        }

        /// <summary>
        /// Runs until the pickup reaches the icon and has no time limit.
        /// </summary>
        private IEnumerator Collect()
        {
            PlaySound("UI/icon_present_fly_to_bar_particles_loop");

            // Stops the scheduled auto-collect so it cannot start a second Collect for the same
            // pickup.
            StopCoroutine(autoCollectRoutine);

            particlesObj.SetActive(true);
            // Keeps further taps from reaching the pickup while it flies; reparenting with
            // worldPositionStays true keeps its current world pose.
            collider.enabled = false;
            this.transform.SetParent(CityViewController.Instance.skyRootTrans, true);

            // The reward icon sits on a UI canvas with its own camera, so its position goes to
            // screen space through that camera and back to world space through the main camera,
            // using the pickup's world z offset from the main camera as depth.
            var origDepth = (transform.position - Camera.main.transform.position).z;
            var rewardTrans = CityViewController.Instance.rewardButtonView.cityLevelIcon.transform;
            var rewardScreenPos = CityViewController.Instance.mainUICanvas.worldCamera.WorldToScreenPoint(rewardTrans.position);
            var rewardWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(rewardScreenPos.x, rewardScreenPos.y, origDepth));
            var origScale = (transform.localScale.x + transform.localScale.y) * 0.5f;
            var origDistance = Vector3.Distance(transform.position, rewardWorldPos);
            var elapsed = 0.0f;

            while (true)
            {
                elapsed += Time.deltaTime;

                // Re-engage reward icon
                rewardTrans = CityViewController.Instance.rewardButtonView.cityLevelIcon.transform;
                // Recomputed every frame so the flight follows the icon if it or the camera moves.
                rewardScreenPos = CityViewController.Instance.mainUICanvas.worldCamera.WorldToScreenPoint(rewardTrans.position);
                rewardWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(rewardScreenPos.x, rewardScreenPos.y, origDepth));

                // Update distance
                var currentDistance = Vector3.Distance(transform.position, rewardWorldPos);

                // Scale down over time
                var scaleFactor = Mathf.Lerp(origScale * 0.5f, origScale, currentDistance / origDistance);
                // Scale goes from full size at the starting distance to half size at the icon; for
                // example, origScale 1 with half the distance left gives 0.75. Lerp clamps, so
                // drifting farther than the start keeps full size.
                transform.localScale = new Vector3(scaleFactor, scaleFactor, 1.0f);

                // Move towards
                transform.position = Vector3.MoveTowards(transform.position, rewardWorldPos, Time.deltaTime * 4.0f);

                // Rotate around
                transform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime * 256.0f));

                // Dispatch, destroy
                if (currentDistance < 0.025f)
                {
                    // The distance tested was measured before this frame's move; once it is under
                    // 0.025, the signal fires, the reward view's happiness count rises by one and
                    // the object is destroyed.
                    happinessCollectedSignal.Dispatch();
                    CityViewController.Instance.rewardButtonView.currentHappiness++;
                    Destroy(gameObject);

                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Wraps one clip path in a list, the form SoundManager.PlaySound takes, and plays it on
        /// the main layer without looping flag set.
        /// </summary>
        private void PlaySound(string path)
        {
            var sounds = new List<string>();
            sounds.Add(path);
            soundManager.PlaySound(sounds, SoundLayer.Main, false);
        }

        #endregion
    }
}
