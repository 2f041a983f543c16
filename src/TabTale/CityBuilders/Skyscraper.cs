/*
 * Switches the skyscraper's ToggleTexture texture set with the day/night cycle. Day assigns the
 * light-on list and night the light-off list. It applies the current phase on registration, then
 * follows the day and night start signals until it is unregistered.
 */
using strange.extensions.context.api;
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class Skyscraper : GameView
	{
		public Renderer renderer;

		public List<Texture> skyscaperLightOnTextures;

		public List<Texture> skyscaperLightOffTextures;

		[Inject]
		public DayStartSignal dayStartSignal { get; set; }
		
		[Inject]
		public NightStartSignal nightStartSignal { get; set; }
		
		[Inject]
		public DayTimer dayTimer { get; set; }

        protected override void OnRegister()
        {
            base.OnRegister();

			// Syncs to the phase in effect at registration instead of waiting for the next signal.
			if(dayTimer.dayOrNight == DayNightState.Day)
				OnDayStart();
			else
				OnNightStart();
			
			dayStartSignal.AddListener(OnDayStart);
			nightStartSignal.AddListener(OnNightStart);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            // Unsubscribing here stops the signals from calling into a view that has been
            // unregistered.
            dayStartSignal.RemoveListener(OnDayStart);
			nightStartSignal.RemoveListener(OnNightStart);
        }

		void OnDayStart()
		{
			// The component is looked up on every call, so a ToggleTexture must be on the same
			// object.
			GetComponent<ToggleTexture>().textures = skyscaperLightOnTextures;
		}
		
		void OnNightStart()
		{
			GetComponent<ToggleTexture>().textures = skyscaperLightOffTextures;
		}
	}
}
