/*
 * Shows one building in the recipe popup and switches it between a colored look and a locked
 * grayscale look. Awake caches the original materials of the image and ground box and the ground
 * box position. BlackOut applies grayscale and, for reward recipes, hides the building behind the
 * unknown ground sprite with a lock icon; Color restores the cached state. SetRecipe must come
 * before SetImage, BlackOut or Color, because they read the recipe.
 */
using UnityEngine;
using UnityEngine.UI;

using strange.extensions.mediation.impl;

using GameStateManagerSpace;
using GoKit;
using GameLogic;

namespace TabTale.CityBuilders
{
    public class RecipeViewPopupBuildingButtonView : GameView
    {
		[SerializeField] Sprite groundSprite;
		[SerializeField] Sprite unknownSprite;
		public Material grayscale;
		public Image image;
		public Image groundBox;
		public Image grassTile;
		public Image rewardLockIcon;
		public Text rewardLockText;

        private Recipe recipe;
		/// <summary>
		/// Cached before any BlackOut so Color can put the original back; the null checks in Color
		/// skip restoring when nothing was cached.
		/// </summary>
		Material imageColorMaterial;
		Material groundBoxColorMaterial;
		Vector3 origGroundPos;
        
		protected override void Awake()
		{
			base.Awake();
			
			imageColorMaterial = image.material;
			groundBoxColorMaterial = groundBox.material;
			rewardLockIcon.material = grayscale;
			rewardLockIcon.gameObject.SetActive (false);
			origGroundPos = groundBox.transform.localPosition;
		}
        
        public Recipe GetRecipe()
        {
            return this.recipe;
        }
        
        public void SetRecipe(Recipe _recipe)
        {
            this.recipe = _recipe;
            
            if (this.recipe.isReward)
            {
                // The lock text shows the reward level and is left untouched for non-reward
                // recipes.
                this.rewardLockText.text = this.recipe.rewardLevel.ToString();
            }
        }

        public void SetImage(Sprite sprite)
        {
            if (this.image != null && sprite != null)
            {
                image.sprite = sprite;
            }

			// The grass tile is shown only for reward recipes.
			grassTile.gameObject.SetActive (recipe.isReward);
        }

        public void BlackOut()
        {
            if (this.recipe.isReward)
            {
                this.image.gameObject.SetActive(false);
				this.grassTile.gameObject.SetActive(false); 
                this.groundBox.sprite = this.unknownSprite;
                // The box is shifted 2 left and 10 up from the cached position while the unknown
                // sprite is shown; Color moves it back to origGroundPos.
                this.groundBox.transform.localPosition = new Vector3(this.origGroundPos.x-2, this.origGroundPos.y + 10, this.origGroundPos.z);
                this.rewardLockIcon.gameObject.SetActive(true);
            }
			
			image.material = grayscale;
			groundBox.material = grayscale;
		}

		public void Color()
		{
			if (this.recipe.isReward)
			{
				this.image.gameObject.SetActive(true);
				this.grassTile.gameObject.SetActive(true); 
				this.groundBox.sprite = this.groundSprite;
				this.groundBox.transform.localPosition = origGroundPos;
				this.rewardLockIcon.gameObject.SetActive(false);
            }
			
			if (imageColorMaterial != null)
			{
				image.material = imageColorMaterial;
            }
			
			if (groundBoxColorMaterial != null)
			{
				groundBox.material = groundBoxColorMaterial;
			}
		}
    }
}
