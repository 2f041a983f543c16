/*
 * Plays short interaction animations for a resident at a building. A caller asks
 * ShouldShowHumanInteraction about a resident, and that check also records the prefab list for the
 * resident's identity, which StartAnimation then draws from; the two must therefore be called in
 * that order. An interaction instantiates one random prefab beside this object, waits for its
 * animationDuration, destroys it and reports back through the callback. interactionInProgress
 * blocks a second interaction in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class HumanBuildingInteractionLauncher : GameView
    {
        public GroundDirection entranceDirection = GroundDirection.UP;

        public BuildingView buildingView;
        /// <summary>
        /// Prefab pools for each identity; an empty list means that identity never interacts here.
        /// </summary>
        public List<GameObject> boyBlondeAnimations;
        public List<GameObject> boyBlueAnimations;
        public List<GameObject> boyBrownAnimations;
        public List<GameObject> girlBlondeAnimations;
        public List<GameObject> girlPurpleAnimations;
        public List<GameObject> girlRedAnimations;
        public List<GameObject> gumballAnimations;
        public List<GameObject> gumStickAnimations;
        public List<Transform> entrancePath;
        /// <summary>
        /// Set as a side effect of CanInteractWith and read by AnimationCoroutine.
        /// </summary>
        private List<GameObject> targetPrefabList;
        private bool interactionInProgress;

        /// <summary>
        /// Returns false while an interaction runs or when the resident's identity has no prefabs;
        /// on success, targetPrefabList points at that identity's list.
        /// </summary>
        public bool ShouldShowHumanInteraction(ResidentView resident)
        {
            if (interactionInProgress)
            {
                return false;
            }
            if (!CanInteractWith(resident.identity))
            {
                return false;
            }

            // With probability 1 this check never rejects, since the float Random.Range result
            // never exceeds 1.0; a lower value would make interactions random.
            float probability = 1;
            if (UnityEngine.Random.Range(0.0f, 1.0f) > probability)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the busy flag before the coroutine starts, so calls to ShouldShowHumanInteraction
        /// in between already return false.
        /// </summary>
        public void StartAnimation(System.Action<HumanBuildingInteractionLauncher> onComplete)
        {
            interactionInProgress = true;
            StartCoroutine(AnimationCoroutine(onComplete));
        }

        System.Collections.IEnumerator AnimationCoroutine(System.Action<HumanBuildingInteractionLauncher> onComplete)
        {
            // Integer Random.Range excludes its upper bound, so the index is valid for the list
            // CanInteractWith chose, and CanInteractWith only picks non-empty lists.
            int randomIndex = Random.Range(0, targetPrefabList.Count);
            GameObject targetPrefab = targetPrefabList[randomIndex];
            // A null slot ends the interaction at once, still calling onComplete and clearing the
            // busy flag.
            if (targetPrefab == null)
            {
                onComplete(this);
                interactionInProgress = false;
                yield break;
            }

            GameObject animatedObject = Object.Instantiate(targetPrefab);
            if (animatedObject == null)
            {
                yield break;
            }

            // The instance becomes a sibling of this object, sits at the parent's local origin
            // with unit scale, and takes the parent's up direction.
            animatedObject.transform.parent = this.transform.parent;

            animatedObject.transform.localScale = Vector3.one;
            animatedObject.transform.localPosition = Vector3.zero;
            animatedObject.transform.up = this.transform.parent.up;

            var interactionView = animatedObject.GetComponent<HumanBuildingInteractionView>();
            interactionView.buildingView = this.buildingView;

            // The prefab's own HumanBuildingInteractionView sets how long the interaction lasts,
            // and it receives the building view before the wait.
            yield return new WaitForSeconds(interactionView.animationDuration);

            Destroy(animatedObject);
            // onComplete runs before the busy flag clears, so during the callback this launcher
            // still reports itself busy.
            onComplete(this);
            interactionInProgress = false;
        }

        /// <summary>
        /// Picks the list for the identity and returns true only when that list has entries; in
        /// every other case it returns false and leaves targetPrefabList unchanged.
        /// </summary>
        bool CanInteractWith(ResidentView.Identity identity)
        {
            if (identity == ResidentView.Identity.BoyBlonde)
            {
                if (boyBlondeAnimations.Count > 0)
                {
                    targetPrefabList = boyBlondeAnimations;
                    return true;
                }
            }
            else if (identity == ResidentView.Identity.BoyBlue)
            {
                if (boyBlueAnimations.Count > 0)
                {
                    targetPrefabList = boyBlueAnimations;
                    return true;
                }
            }
            else if(identity == ResidentView.Identity.BoyBrown)
            {
                if(boyBrownAnimations.Count > 0)
                {
                    targetPrefabList = boyBrownAnimations;
                    return true;
                }
            }
            else if(identity == ResidentView.Identity.GirlBlonde)
            {
                if(girlBlondeAnimations.Count > 0)
                {
                    targetPrefabList = girlBlondeAnimations;
                    return true;
                }
            }
            else if (identity == ResidentView.Identity.GirlPurple)
            {
                if (girlPurpleAnimations.Count > 0)
                {
                    targetPrefabList = girlPurpleAnimations;
                    return true;
                }
            }
            else if (identity == ResidentView.Identity.GirlRed)
            {
                if (girlRedAnimations.Count > 0)
                {
                    targetPrefabList = girlRedAnimations;
                    return true;
                }
            }
            else if(identity == ResidentView.Identity.Gumball)
            {
                if(gumballAnimations.Count > 0)
                {
                    targetPrefabList = gumballAnimations;
                    return true;
                }
            }
            else if(identity == ResidentView.Identity.GumStick)
            {
                if(gumStickAnimations.Count > 0)
                {
                    targetPrefabList = gumStickAnimations;
                    return true;
                }
            }
            return false;
        }
    }
}
