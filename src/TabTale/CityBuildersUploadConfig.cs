/*
 * Uploads game config records to a server-side store. Each injected config model holds a set of
 * records; UploadGLD walks the models in a fixed order, and UploadConfigModel starts one coroutine
 * per record from modelSyncService.UploadConfig. Because the work runs as coroutines on this
 * component, the uploads proceed over later frames rather than finishing inside the call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using strange.extensions.injector.api;

namespace TabTale
{
    public class CityBuildersUploadConfig : GameView
    {
        /// <summary>
        /// Properties marked Inject are set by the strange injector after construction, so they are
        /// still null inside the constructor.
        /// </summary>
        [Inject]
        public ItemConfigModel itemConfigModel {get; set;}

        [Inject]
        public AchievementsConfigModel achievementsConfigModel {get; set;}

        [Inject]
        public LeaderboardConfigModel leaderboardConfigModel {get; set;}

        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel {get; set;}

        [Inject]
        public CategoryConfigModel categoryConfigModel {get; set;}

        [Inject]
        public TextConfigModel textConfigModel {get; set;}

        [Inject]
        public ModelSyncService modelSyncService {get; set;}

        [Inject]
        public RankConfigModel rankConfigModel {get; set;}
        [Inject]
        public TabTale.CityBuilders.TopTownConfigModel topTownConfigModel {get; set;}

        [Inject]
        public TabTale.CityBuilders.LoadingHintConfigModel loadingHintConfigModel {get; set;}
				
				[Inject]
        public TabTale.CityBuilders.MaterialConfigModel materialConfigModel {get; set;}
				
        [Inject]
        public TabTale.CityBuilders.RecipeConfigModel recipeConfigModel {get; set;}

        [Inject]
        public IInjectionBinder injectionBinder {get; set;}

        public CityBuildersUploadConfig()
        {
        }

        /// <summary>
        /// Only the start order follows this list; the method returns once every coroutine is
        /// started, not when the uploads complete.
        /// </summary>
        public void UploadGLD()
        {
            this.UploadConfigModel<TextConfigData>(textConfigModel);
            this.UploadConfigModel<GeneralParameterConfigData>(generalParameterConfigModel);
            this.UploadConfigModel<ItemConfigData>(itemConfigModel);
            this.UploadConfigModel<RankConfigData>(rankConfigModel);
            this.UploadConfigModel<AchievementsConfigData>(achievementsConfigModel);
            this.UploadConfigModel<LeaderboardConfigData>(leaderboardConfigModel);
            this.UploadConfigModel<GeneralParameterConfigData>(generalParameterConfigModel);
            this.UploadConfigModel<ItemConfigData>(itemConfigModel);
            this.UploadConfigModel<CategoryConfigData>(categoryConfigModel);
            this.UploadConfigModel<TabTale.CityBuilders.MaterialConfigData>(materialConfigModel);
            this.UploadConfigModel<TabTale.CityBuilders.LoadingHintConfigData>(loadingHintConfigModel);
            this.UploadConfigModel<TabTale.CityBuilders.TopTownConfigData>(topTownConfigModel);
            this.UploadConfigModel<TabTale.CityBuilders.RecipeConfigData>(recipeConfigModel);
        }

        /// <summary>
        /// The generic constraints match those ConfigModel&lt;T&gt; requires, so each model passes
        /// its own record type as T.
        /// </summary>
        private void UploadConfigModel<T>(ConfigModel<T> model) where T: class, IConfigData, new() {
            IEnumerable<T> configs = model.GetAllConfigs();
            // A model with no records starts no coroutine; one with three records starts three
            // that run side by side.
            foreach (T config in configs)
            {
                // Each coroutine is owned by this component.
                this.StartCoroutine(modelSyncService.UploadConfig(config));
            }
        }
    }
}
