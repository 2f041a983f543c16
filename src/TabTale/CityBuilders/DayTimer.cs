using System.Collections;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // Runs the day and night cycle of the city: a day of dayDuration seconds, then a night of
    // nightDuration seconds, over and over. Each change turns the sky (SkyBackgroundView) and
    // dispatches DayStartSignal or NightStartSignal.
    public class DayTimer
    {
        private const string loopObjectName = "DayTimer";

        public float dayDuration = 180f;
        public float nightDuration = 60f;

        [Inject]
        public DayStartSignal dayStartSignal { get; set; }

        [Inject]
        public NightStartSignal nightStartSignal { get; set; }

        public DayNightState dayOrNight { get; private set; }

        private Coroutine cycle;
        private MonoBehaviour cycleRunner;

        // Called when a city starts: the city begins at daybreak. The cycle runs on an object of the
        // current scene, so it ends with the scene and a new city starts it again.
        public void StartCycle()
        {
            if (cycleRunner != null && cycle != null)
            {
                cycleRunner.StopCoroutine(cycle);
            }
            GameObject loopObj = GameObject.Find(loopObjectName);
            if (loopObj == null)
            {
                loopObj = new GameObject(loopObjectName);
            }
            cycleRunner = loopObj.GetComponent<CycleRunner>();
            if (cycleRunner == null)
            {
                cycleRunner = loopObj.AddComponent<CycleRunner>();
            }

            dayOrNight = DayNightState.Day;
            dayStartSignal.Dispatch();
            cycle = cycleRunner.StartCoroutine(Cycle());
        }

        private IEnumerator Cycle()
        {
            while (true)
            {
                yield return new WaitForSeconds(dayOrNight == DayNightState.Day ? dayDuration : nightDuration);
                SetDayOrNight(dayOrNight == DayNightState.Day ? DayNightState.Night : DayNightState.Day);
            }
        }

        private void SetDayOrNight(DayNightState state)
        {
            dayOrNight = state;
            SkyBackgroundView sky = Object.FindObjectOfType<SkyBackgroundView>();
            if (state == DayNightState.Day)
            {
                if (sky != null)
                {
                    sky.AnimateToDaySky();
                }
                dayStartSignal.Dispatch();
            }
            else
            {
                if (sky != null)
                {
                    sky.AnimateToNightSky();
                }
                nightStartSignal.Dispatch();
            }
        }

        // Hosts the cycle's coroutine.
        private class CycleRunner : MonoBehaviour
        {
        }
    }
}
