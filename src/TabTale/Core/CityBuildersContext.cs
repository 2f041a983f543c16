/*
 * Fills the game's MVCS context with its bindings, then starts the game. mapBindings first binds,
 * as singletons, all concrete signals and config and state models found by reflection. It then
 * binds the services by interface, the managers and timers, and the commands run by request
 * signals. Launch dispatches StartSignal last, after the context is ready.
 */
using System;
using System.Linq;
using strange.extensions.context.impl;
using strange.extensions.signal.impl;
using TabTale.CityBuilders;
using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// Dispatched by Launch and bound to StartCommand with Once.
	/// </summary>
	public class StartSignal : Signal
	{
	}

	// The game's context: binds every model, signal, service and command, then starts the game.
	public class CityBuildersContext : MVCSContext
	{
		public CityBuildersContext(MonoBehaviour view) : base(view)
		{
		}

		protected override void mapBindings()
		{
			base.mapBindings();
			// Only this assembly is scanned, so models or signals declared elsewhere would need
			// explicit binding.
			Type[] types = typeof(CityBuildersContext).Assembly.GetTypes();
			// Abstract bases and open generic definitions are skipped because the binder cannot
			// create instances of them.
			foreach (Type type in types.Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && IsModelOrSignal(t)))
				injectionBinder.Bind(type).ToSingleton();

			MonoBehaviour root = (MonoBehaviour)contextView;
			// The back-button service is the component already on the context root, bound as a
			// value rather than created by the binder.
			injectionBinder.Bind<IBackButtonService>().ToValue(root.GetComponent<BackButtonService>());
			injectionBinder.Bind<SoundManager>().ToSingleton();
			injectionBinder.Bind<TabTale.Analytics.IAnalyticsService>().To<TabTale.Analytics.AnalyticsService>().ToSingleton();
			injectionBinder.Bind<TabTale.Publishing.IRewardedAds>().To<TabTale.Publishing.RewardedAds>().ToSingleton();
			injectionBinder.Bind<TabTale.Publishing.IInterstitials>().To<TabTale.Publishing.Interstitials>().ToSingleton();
			injectionBinder.Bind<IBillingService>().To<BillingService>().ToSingleton();
			injectionBinder.Bind<IRateUsService>().To<RateUsService>().ToSingleton();
			injectionBinder.Bind<IGeneralDialogService>().To<GeneralDialogService>().ToSingleton();
			injectionBinder.Bind<INotificationService>().To<UTNotificationService>().ToSingleton();
			foreach (Type type in new[] { typeof(NetworkCheck), typeof(SocialServiceEvents), typeof(ModelSyncService), typeof(RecipeManager), typeof(RateUsManager),
				typeof(RewardTimer), typeof(RainTimer), typeof(InterstitialManager), typeof(ElementSelector), typeof(DayTimer), typeof(CityStateManager) })
				injectionBinder.Bind(type).ToSingleton();

			commandBinder.Bind<RequestRewardedAdsSignal>().To<ShowRewardedAdCommand>();
			commandBinder.Bind<RequestInterstitialSignal>().To<ShowInterstitialCommand>();
			commandBinder.Bind<RequestRestoreSignal>().To<RestorePurchasesCommand>();
			commandBinder.Bind<RequestBuyInAppItemSignal>().To<PurchaseItemCommand>();
			commandBinder.Bind<LoadingBeginSignal>().To<LoadingViewCommand>();
			commandBinder.Bind<RewardTimerUpSignal>().To<RandomRewardCommand>();

			// Once drops the binding after its first run, so a later StartSignal dispatch does not
			// run StartCommand again.
			commandBinder.Bind<StartSignal>().To<StartCommand>().Once();
		}

		private static bool IsModelOrSignal(Type type)
		{
			if (typeof(BaseSignal).IsAssignableFrom(type))
				return true;
			// Walking the whole base chain lets indirect subclasses match too, e.g.
			// RecipeStateModel, whose base is StateModel<RecipeStateData>.
			for (Type t = type.BaseType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(ConfigModel<>) || t.GetGenericTypeDefinition() == typeof(StateModel<>)))
					return true;
			}
			return false;
		}

		public override void Launch()
		{
			base.Launch();
			// Dispatched after base.Launch, so every binding above is in place before StartCommand
			// runs.
			injectionBinder.GetInstance<StartSignal>().Dispatch();
		}
	}
}
