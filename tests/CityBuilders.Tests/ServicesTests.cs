/*
 * Checks the game's service wiring after Boot. It checks that the injection binder can supply
 * every injected member, and that config lookups fall back to the caller's default. It also checks
 * that recipe discovery is kept per city across a reboot, and that a rewarded-ad request fires its
 * signals in order. Binder reads the binder from the StrangeRoot context on each use, so after a
 * second Boot it gives the binder of the new run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using strange.extensions.command.impl;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using strange.extensions.signal.impl;
using TabTale;
using TabTale.CityBuilders;
using TabTale.Publishing;
using UnityEngine;
using Xunit;

namespace CityBuilders.Tests
{
	public class ServicesTests : TestGame
	{
		private class NoAdReady : IRewardedAds
		{
			public bool IsAdReady() { return false; }
			/// <summary>
			/// ShowAd throws, so calling it while no ad is ready could not pass silently.
			/// </summary>
			public bool ShowAd() { throw new InvalidOperationException("no ad to show"); }
		}

		private static IInjectionBinder Binder
		{
			get { return ((CrossContext)GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context).injectionBinder; }
		}

		[Fact]
		public void ContextBindsEveryTypeThatAnInjectedMemberOrCommandNeeds()
		{
			Boot();
			Assembly game = typeof(CityBuildersContext).Assembly;
			// Collects the type arguments of every class whose base is a generic signal type; a
			// class deriving Signal<int, string> adds int and string.
			HashSet<Type> payloads = new HashSet<Type>(game.GetTypes().Where(t => t.BaseType != null && t.BaseType.IsGenericType
				&& t.BaseType.Namespace == typeof(Signal<>).Namespace).SelectMany(t => t.BaseType.GetGenericArguments()));
			List<string> missing = new List<string>();
			foreach (Type type in game.GetTypes())
			{
				bool command = typeof(Command).IsAssignableFrom(type);
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				// Declared instance properties and fields of any access that carry
				// InjectAttribute, each paired with the attribute's name so named bindings are
				// looked up by that name.
				IEnumerable<(Type, object)> needs = type.GetProperties(flags).Select(p => (p.PropertyType, p.GetCustomAttribute<InjectAttribute>()))
					.Concat(type.GetFields(flags).Select(f => (f.FieldType, f.GetCustomAttribute<InjectAttribute>())))
					.Where(n => n.Item2 != null).Select(n => (n.Item1, n.Item2.name));
				if (command)
					needs = needs.Concat(type.GetConstructors().SelectMany(c => c.GetParameters()).Select(p => (p.ParameterType, (object)null)));
				foreach ((Type, object) need in needs)
				{
					// A command's payload members are filled from the signal it answers.
					if (command && payloads.Contains(need.Item1))
						continue;
					// Failures are collected, not thrown, so one run lists every missing binding
					// with the type that needs it.
					try
					{
						Assert.NotNull(Binder.GetInstance(need.Item1, need.Item2));
					}
					catch (Exception e)
					{
						missing.Add(type.Name + " needs " + need.Item1.Name + ": " + e.Message);
					}
				}
			}
			// Distinct drops repeated messages for the same missing binding.
			Assert.Empty(missing.Distinct());
		}

		[Fact]
		public void ConfigLookupGivesTheCallersDefaultForAMissingOrUnreadableValue()
		{
			Boot();
			GeneralParameterConfigModel config = Binder.GetInstance<GeneralParameterConfigModel>();
			Assert.Equal(7, config.GetInt("NoSuchKey", 7));
			Assert.Equal("x", config.GetString("NoSuchKey", "x"));
			// HappinessAmountNewBuilding is a real key, yet the caller's default of 7 is expected
			// here too.
			Assert.Equal(7f, config.GetFloat("HappinessAmountNewBuilding", 7f));
			Assert.Null(Binder.GetInstance<ItemConfigModel>().GetItem("NoSuchItem"));
		}

		[Fact]
		public void RecipesAreDiscoveredOncePerCityAndStaySoAfterARestart()
		{
			Boot();
			RecipeStateModel recipes = Binder.GetInstance<RecipeStateModel>();
			// True on the first discovery; recipe 002 is discovered in city 1 only, so it stays
			// undiscovered in city 0.
			Assert.True(recipes.MarkRecipeDiscovered("001", 0));
			Assert.True(recipes.MarkRecipeDiscovered("002", 1));

			Boot();
			recipes = Binder.GetInstance<RecipeStateModel>();
			Assert.True(recipes.IsRecipeDiscovered("001", 0));
			Assert.True(recipes.IsRecipeDiscovered("002", 1));
			Assert.False(recipes.IsRecipeDiscovered("002", 0));
			// A second mark of an already discovered recipe returns false.
			Assert.False(recipes.MarkRecipeDiscovered("001", 0));
		}

		[Fact]
		public void RewardedAdRequestEndsInClosedAndResultWithTheCachedReward()
		{
			Boot();
			List<string> seen = new List<string>();
			Binder.GetInstance<RewardedAdWillShowSignal>().AddListener(() => seen.Add("show"));
			// The reward is read from GlobalObject at closing time, so "closed True 017" shows it
			// was cached before the close signal fired.
			Binder.GetInstance<RewardedAdClosedSignal>().AddListener(ok => seen.Add("closed " + ok + " " + TabTale.CityBuilders.GlobalObject.lastCachedReward.key));
			Binder.GetInstance<RewardedAdResultSignal>().AddListener((ok, data) => seen.Add("result " + ok + " " + data.key));
			GameElementData reward = new GameElementData(GameElementType.Item, "017", 1);
			Binder.GetInstance<RequestRewardedAdsSignal>().Dispatch(reward);
			Assert.Same(reward, TabTale.CityBuilders.GlobalObject.lastCachedReward);
			Assert.Equal(new[] { "show", "closed True 017", "result True 017" }, seen);

			seen.Clear();
			// With no ad ready there is no "show", and both the close and result signals carry
			// false with the reward's key.
			Binder.Bind<IRewardedAds>().To<NoAdReady>();
			Binder.GetInstance<RequestRewardedAdsSignal>().Dispatch(new GameElementData(GameElementType.Item, "021", 1));
			Assert.Equal(new[] { "closed False 021", "result False 021" }, seen);
		}
	}
}
