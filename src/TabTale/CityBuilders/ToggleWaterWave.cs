/*
 * Keeps the materials of all live water waves in step through shared static settings. Each
 * instance adds itself to a static list on Awake and removes itself on destroy. Setting alpha,
 * scale or toggle count pushes the value to every listed material, and the toggle count picks
 * which texture frame is shown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class ToggleWaterWave : GameView
	{
        protected override void Awake()
        {
            base.Awake();
			// Renderer.material gives this instance its own material, and the static setters then
			// change it.
			mainMaterial = GetComponent<Renderer>().material;
			waveList.Add(this);
        }

        protected override void OnDestroy()
        {
            waveList.Remove(this);
            base.OnDestroy();
        }

		public List<Texture> textures;
		
		public Material mainMaterial;
		
		void UpdateToCurrentCount()
		{
			// Modulo cycles the frames: count 7 with 3 textures shows index 1. C# % keeps the
			// sign, so the count must be non-negative here.
			mainMaterial.mainTexture = textures[toggleCount % textures.Count];
		}
		
		public static List<ToggleWaterWave> waveList = new List<ToggleWaterWave>();
		
		static float _toggleInterval = 0.1f;
		public static float toggleInterval
		{
			get {
				return _toggleInterval;
			}
			set {
				_toggleInterval = value;
			}
		}

		static float _textureAlpha = 0.6f;
		public static float textureAlpha
		{
			get {
				return _textureAlpha;
			}
			set {
				_textureAlpha = value;
				foreach(ToggleWaterWave wave in waveList)
				{
					wave.mainMaterial.SetFloat("_Alpha", _textureAlpha);
				}
			}
		}

		static float _textureScale = 1;
		public static float textureScale
		{
			get {
				return _textureScale;
			}
			set {
				_textureScale = value;
				foreach(ToggleWaterWave wave in waveList)
				{
					wave.mainMaterial.SetFloat("_Scale", _textureScale);
				}
			}
		}

		static int _toggleCount = -1;
		public static int toggleCount
		{
			get {
				return _toggleCount;
			}
			set {
				_toggleCount = value;
				foreach(ToggleWaterWave wave in waveList)
					wave.UpdateToCurrentCount();
			}
		}
	}
}
