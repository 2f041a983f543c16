/*
 * Hides the assigned grass bunches one at a time in random order, using a coroutine that spreads
 * the removals evenly over the given duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
    public class OvergrownGrass : GameView
    {
        public List<GameObject> grassBunches;

        public void StartTrimming(float duration)
        {
            StartCoroutine(TrimmingCoroutine(duration));
        }

        IEnumerator TrimmingCoroutine(float duration)
        {
            // Works on a copy so removals leave grassBunches intact. For example, 4 bunches over 2
            // seconds waits 0.5 s after each hide.
            List<GameObject> grass = new List<GameObject>(grassBunches);
            float individualDuration = duration / grass.Count;
            do {
                int randomIndex = Random.Range(0, grass.Count);
                GameObject g = grass[randomIndex];
                g.SetActive(false);
                grass.Remove(g);

                yield return new WaitForSeconds(individualDuration);

            } while(grass.Count > 0);
        }
    }
}
