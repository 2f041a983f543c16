/*
 * A selectable city slot in a city picker that shows a saved screenshot or a default sprite, the
 * city's level, and lock and trash states. Setup stores the index first, because LoadScreenshot
 * builds the file path from it. It then wires the select and trash callbacks and starts an endless
 * vertical bob. Showing the trash button starts a rotation wobble whose tween is kept in
 * trashTween, and hiding it removes that tween and rotates back to zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.IO;

namespace TabTale.CityBuilders
{
	public class ChooseCityButtonView : GameView 
	{
		public Transform rootTransform;

		public Image defaultScreenshot;
		public RawImage cityScreenshot;

		public Button cityButton;
		public Button trashButton;
		public Image lockImage;

		public Image cityLevelIcon;
		public Text cityLevelText;

		GoTween trashTween;

		int cityIndex;
		bool isLocked;

		public void Setup(int index, int level, UnityAction selectCity, UnityAction trashCity, Sprite defaultSprite) 
		{
			AssignCityIndex(index);

			defaultScreenshot.sprite = defaultSprite;
			LoadScreenshot();

			UpdateLevel(level);

			cityButton.onClick.AddListener(selectCity);
			trashButton.onClick.AddListener(trashCity);	
			HideTrashButton();

			// Endless ping-pong toward a local position of y = 12 over 6 seconds; the random 0–6
			// second delay staggers the start from button to button.
			GoTweenConfig tweenConfig = new GoTweenConfig().localPosition(new Vector3(0, 12, 0), false).setIterations(-1, GoLoopType.PingPong).setDelay(Random.Range(0.0f, 6.0f));
			Go.to (transform, 6.0f, tweenConfig);
		}

		public void LoadScreenshot() 
		{
			// Screenshots are named by city index, e.g. index 3 reads
			// "<persistentDataPath>/Screenshots/3.png".
			string path = Application.persistentDataPath + "/Screenshots/" + cityIndex.ToString() + ".png";
			if (File.Exists(path))
			{				
				defaultScreenshot.gameObject.SetActive(false);
				cityScreenshot.gameObject.SetActive(true);

				byte[] fileData = File.ReadAllBytes(path);
				// The 4x4 size is only a starting size, since LoadImage resizes the texture to the
				// PNG's dimensions.
				Texture2D cityTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);
				cityTexture.LoadImage(fileData);
				// Uploads the texture without mipmaps and marks it no longer readable, freeing the
				// CPU-side copy.
				cityTexture.Apply(false, true);
				cityScreenshot.texture = cityTexture;
			}
			else
			{
				cityScreenshot.texture = null;

				defaultScreenshot.gameObject.SetActive(true);
				cityScreenshot.gameObject.SetActive(false);
			}
		}

		public void UpdateLevel(int level) 
		{
			cityLevelText.text = level.ToString();
		}

		public void Lock()
		{
			isLocked = true;
			lockImage.gameObject.SetActive(true);                                             
			cityLevelIcon.gameObject.SetActive(false);
		}

		public void Unlock()
		{
			isLocked = false;
			lockImage.gameObject.SetActive(false);                                             
			cityLevelIcon.gameObject.SetActive(true);
		}

		public bool IsLocked()
		{
			return isLocked;
		}

		public void AssignCityIndex(int index)
		{
			cityIndex = index;
		}

		public int GetCityIndex()
		{
			return cityIndex;
		}

		public void ShowTrashButton()
		{
			trashButton.gameObject.SetActive(true);

			if (trashTween != null)
			{
				Go.removeTween(trashTween);
			}

			// Any earlier wobble was removed above so tweens don't stack; this first tilts 2
			// degrees relative to the current rotation over 0.2 seconds.
			GoTweenConfig tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setIterations(1, GoLoopType.PingPong).localRotation(new Vector3(0, 0, 2), true);
			trashTween = Go.to(gameObject.transform, 0.2f, tweenConfig);
			trashTween.setOnCompleteHandler(delegate(AbstractGoTween tween) 
				{
					// After the tilt, it swings endlessly to -2 degrees, and trashTween is
					// reassigned so HideTrashButton removes this looping tween.
					tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setIterations(-1, GoLoopType.PingPong).localRotation(new Vector3(0, 0, -2), false);
					trashTween = Go.to(gameObject.transform, 0.4f, tweenConfig);
				});
		}

		public void HideTrashButton()
		{
			trashButton.gameObject.SetActive(false);

			if (trashTween != null)
			{
				Go.removeTween(trashTween);
			}

			trashTween = null;

			// Eases the rotation back to zero over 0.1 seconds; this tween is not stored.
			GoTweenConfig tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).localRotation(new Vector3(0, 0, 0), false);
			Go.to(gameObject.transform, 0.1f, tweenConfig);
		}

		public bool IsTrashButtonShown()
		{
			// activeSelf reads the button's own flag, not whether its parents are active.
			return trashButton.gameObject.activeSelf;
		}
	}
}
