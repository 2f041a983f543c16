/*
 * Drives when city residents and buildings ask for help. A coroutine started at registration wakes
 * every three seconds and checks that the tutorial has progressed far enough. It also checks that
 * fewer than 30 bubble views are registered, a count that ThoughtBubbleView keeps. It then gathers
 * idle candidates and asks one, picked at random, to add a thought bubble. While it rains, only
 * residents are picked. A queue of recent building requesters keeps the same buildings from being
 * chosen again straight away. When rain starts, every eligible resident is asked at once, outside
 * the timed loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TabTale;
using System;

namespace TabTale.CityBuilders
{
    public class ThoughtBubbleLoop : GameView
    {
        [Inject]
        public RainTimer rainTimer { get; set; }
        
        [Inject]
        public RecipeManager recipeManager { get; set; }
        
        [Inject]
        public RainStartSignal rainStartSignal { get; set; }

        [Inject]
        public TutorialStateModel tutorialStateModel { get; set; }

        /// <summary>
        /// Holds the building requesters chosen most recently, oldest first, and never more than
        /// three after each enqueue. Buildings in it are skipped when candidates are gathered.
        /// </summary>
        private Queue<IThoughtBubblesRequest> pastBuildingRequesters;

        /// <summary>
        /// This is false when no tutorial model was injected, and also while its CurrentTutorial
        /// counter is below 3.
        /// </summary>
        public bool shouldShowThoughtBubble
        {
            get
            {
                return this.tutorialStateModel != null && this.tutorialStateModel.CurrentTutorial >= 3;
            }
        }

        /// <summary>
        /// The queue is created before the coroutine starts, because the loop reads it on every
        /// tick.
        /// </summary>
        protected override void OnRegister ()
        {
            base.OnRegister();
            this.rainStartSignal.AddListener(this.OnRainStart);
            this.pastBuildingRequesters = new Queue<IThoughtBubblesRequest>();
            this.StartCoroutine(this.Loop());
        }

        protected override void OnUnRegister ()
        {
            base.OnUnRegister();
            this.rainStartSignal.RemoveListener(this.OnRainStart);
        }

        /// <summary>
        /// The loop never exits on its own. Each pass waits first, so the earliest request comes
        /// about three seconds after registration. A skipped pass simply waits again.
        /// </summary>
        private IEnumerator Loop()
        {
            while (true)
            {
                yield return new WaitForSeconds(3);

                if (!this.shouldShowThoughtBubble)
                {
                    continue;
                }

                // numberOfBubbles goes up and down with the registration of ThoughtBubbleView
                // objects, so this caps how many bubbles exist at once. At 30 or more, nothing is
                // requested on this tick.
                if (ThoughtBubbleView.numberOfBubbles < 30)
                {
                    List<IThoughtBubblesRequest> combinedObjects = new List<IThoughtBubblesRequest>();
                    List<IThoughtBubblesRequest> residents = new List<IThoughtBubblesRequest>();
                    List<IThoughtBubblesRequest> buildings = new List<IThoughtBubblesRequest>();

                    // A resident counts as a candidate only if it is not interacting with a
                    // building, has a CityCareResidentAnimationView and has no city care in
                    // progress.
                    foreach (ResidentView residentView in ResidentView.allResidents)
                    {
                        if (residentView.interactingWithBuilding)
                        {
                            continue;
                        }

                        CityCareResidentAnimationView cityCareView = residentView.GetComponent<CityCareResidentAnimationView>();

                        // for non-ResidentCare residents, this will be null
                        if (cityCareView == null)
                        {
                            continue;
                        }
                        if (!cityCareView.IsCityCareInProgress())
                        {
                            residents.Add(cityCareView);
                        }
                    }

                    foreach (BuildingView buildingView in BuildingView.allBuildings)
                    {
                        CityCareBuildingAnimationView cityCareView = buildingView.GetComponent<CityCareBuildingAnimationView>();

                        // for non-CityCare buildings, this will be null
                        if (cityCareView == null)
                        {
                            continue;
                        }

                        // don't thought bubble the last 3 buildings that thought bubbled
                        if (this.pastBuildingRequesters.Contains(cityCareView))
                        {
                            continue;
                        }

                        // no thought bubbles for buildings already mid-repair
                        if (cityCareView.IsCityCareInProgress())
                        {
                            continue;
                        }

                        // only need thought bubbles for trimming trees and cleaning buildings
                        bool needsRepairs = this.recipeManager.RecipeMatchesRequestType(buildingView.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding);
                        bool needsTrimmingTrees = this.recipeManager.RecipeMatchesRequestType(buildingView.recipe, ThoughtBubbleView.BuildingRequestType.TrimTree);
                        if (needsRepairs || needsTrimmingTrees)
                        {
                            buildings.Add(cityCareView);
                        }
                    }

                    // Residents come first and buildings last, but each draw is uniform over the
                    // list, so this order does not bias the pick.
                    combinedObjects.AddRange(residents);
                    combinedObjects.AddRange(buildings);

                    IThoughtBubblesRequest requestingObject = null;

                    // during rain, just ask from residents
                    if (this.rainTimer.IsRaining() && residents.Count > 0)
                    {
                        // The integer overload of Random.Range excludes its upper bound, so the
                        // index always falls within the list.
                        int randomIndex = UnityEngine.Random.Range(0, residents.Count);
                        requestingObject = residents[randomIndex];
                    }
                    // otherwise, pick randomly
                    else if (combinedObjects.Count > 0)
                    {
                        int randomIndex = UnityEngine.Random.Range(0, combinedObjects.Count);
                        requestingObject = combinedObjects[randomIndex];
                    }

                    if (requestingObject != null)
                    {
                        requestingObject.AddThoughtBubble();

                        // record the past thought bubble requesters
                        if (requestingObject.GetRequesterType() == ThoughtBubbleRequesterType.Building)
                        {
                            this.pastBuildingRequesters.Enqueue(requestingObject);

                            if (this.pastBuildingRequesters.Count > 3)
                            {
                                this.pastBuildingRequesters.Dequeue();
                            }
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Runs once per rain start. It applies the same resident filters as the loop and also
        /// requires HasUmbrella to return true. It ignores both the 30-bubble cap and the tutorial
        /// check in shouldShowThoughtBubble.
        /// </summary>
        private void OnRainStart()
        {
            foreach (ResidentView residentView in ResidentView.allResidents)
            {
                if (residentView.interactingWithBuilding)
                {
                    continue;
                }

                CityCareResidentAnimationView cityCareView = residentView.GetComponent<CityCareResidentAnimationView>();

                // for non-ResidentCare residents, this will be null
                if (cityCareView == null)
                {
                    continue;
                }

                // no thought bubbles for residents mid-repair
                if (cityCareView.IsCityCareInProgress())
                {
                    continue;
                }

                if (!cityCareView.HasUmbrella())
                {
                    continue;
                }

                cityCareView.AddThoughtBubble();
            }
        }
    }
}
