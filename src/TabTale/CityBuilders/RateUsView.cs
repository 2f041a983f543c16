namespace TabTale.CityBuilders
{
	// Sits on the rate-us popup and passes the player's answer to the rate-us service.
	public class RateUsView : GameView
	{
		[Inject]
		public IRateUsService rateUsService { get; set; }

		// Closed (button or back): do not ask again.
		public void OnClose()
		{
			rateUsService.Never();
		}

		public void OnLaterClicked()
		{
			rateUsService.Later();
		}

		// Opens the store page to rate the game.
		public void OnRateUsClicked()
		{
			rateUsService.Rate();
		}
	}
}
