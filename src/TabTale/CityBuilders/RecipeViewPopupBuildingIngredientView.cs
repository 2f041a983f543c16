/*
 * Shows one ingredient slot in the recipe popup as either an icon or a building image, with an
 * optional grayscale look and a ground box that can be hidden. Each setter switches which of the
 * two images is active before assigning the sprite. BlackOut has no reverse in this view.
 */
using UnityEngine;
using UnityEngine.UI;

using strange.extensions.mediation.impl;

using GameStateManagerSpace;
using GoKit;
using GameLogic;

namespace TabTale.CityBuilders
{
    public class RecipeViewPopupBuildingIngredientView : GameView
    {
		public Material grayscale;
        public Image icon;
        public Image grid;
        public Image building;
		public Image groundBox;
        
		protected override void Start()
		{
			base.Start();
        }

        void Update()
        {
        }

		public void SetBuildingImage(Sprite sprite)
		{
			icon.gameObject.SetActive(false);
			building.gameObject.SetActive(true);
			if (building != null && sprite != null)
			{
				building.sprite = sprite;
            }

		}

		public void SetIconImage(Sprite sprite)
		{
			icon.gameObject.SetActive(true);
			building.gameObject.SetActive(false);
			// A null sprite keeps the image's previous sprite, but visibility is still switched.
			if (icon != null && sprite != null)
			{
				icon.sprite = sprite;
            }
		}


		public void BlackOut()
		{
			// The same grayscale material is applied to all three images; the ground box is
			// included even if HideGround has hidden it.
			icon.material = grayscale;
			building.material = grayscale; 
			groundBox.material = grayscale;
		}
		
		public void HideGround()
		{
			groundBox.gameObject.SetActive(false);
		}

    }
}
