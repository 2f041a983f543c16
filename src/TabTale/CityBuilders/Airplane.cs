/*
 * A plane may get a banner when it registers: a random roll against chanceOfShowingBanner decides,
 * and the banner prefab is instantiated as the plane's child.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class Airplane : GameView {

        /////////////////////////////////////////PUBLIC MEMBERS/////////////////////////////////////////

        public GameObject bannerPrefab;
        public float chanceOfShowingBanner = 0.3f;

        /////////////////////////////////////////PUBLIC METHODS/////////////////////////////////////////

        protected override void OnRegister() {
            base.OnRegister();

            // The roll lies between 0 and 1, so the default 0.3 adds a banner on roughly three
            // registrations in ten, and 0 never adds one.
            if (Random.Range(0f, 1f) < chanceOfShowingBanner)
            {
                AddBanner();
            }
        }

        /////////////////////////////////////////PRIVATE METHODS/////////////////////////////////////////

        private void AddBanner() {
            if (bannerPrefab != null) {
                GameObject bannerGameObject = GameObject.Instantiate(bannerPrefab);

                if (bannerGameObject != null) {
                    // The banner is parented first so that the scale and position below are
                    // relative to the plane, which centres the banner on it.
                    bannerGameObject.transform.parent = this.transform;
                    bannerGameObject.transform.localScale = Vector3.one;
                    bannerGameObject.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
