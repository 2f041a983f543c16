using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // The clouds of the city sky. Rain darkens them and fades in the rain clouds (Rainfall); the
    // disco fades all of them out and back (DiscoView).
    public class CloudSkyView : MonoBehaviour
    {
        public List<Renderer> clouds = new List<Renderer>();
        public List<Renderer> rainClouds = new List<Renderer>();
        // The tint a cloud reaches in full rain.
        public Color rainTint = new Color(0.45f, 0.45f, 0.5f, 1f);

        private Color[] cloudColors;
        private Color[] rainCloudColors;
        private float darkness;
        private float rainCloudAlpha;
        private float alpha = 1f;

        private void Awake()
        {
            cloudColors = clouds.ConvertAll(r => r.material.color).ToArray();
            rainCloudColors = rainClouds.ConvertAll(r => r.material.color).ToArray();
            Apply();
        }

        // t from 0 (clear) to 1 (full rain).
        public void DarkenClouds(float t)
        {
            darkness = Mathf.Clamp01(t);
            Apply();
        }

        // t from 0 (rain clouds hidden) to 1 (fully shown).
        public void FadeRainClouds(float t)
        {
            rainCloudAlpha = Mathf.Clamp01(t);
            Apply();
        }

        // The opacity of every cloud, from 0 to 1.
        public void FadeClouds(float alpha01)
        {
            alpha = Mathf.Clamp01(alpha01);
            Apply();
        }

        private void Apply()
        {
            if (cloudColors == null)
            {
                return;
            }
            for (int i = 0; i < clouds.Count; i++)
            {
                Color c = Color.Lerp(cloudColors[i], cloudColors[i] * rainTint, darkness);
                c.a = cloudColors[i].a * alpha;
                clouds[i].material.color = c;
            }
            for (int i = 0; i < rainClouds.Count; i++)
            {
                Color c = rainCloudColors[i];
                c.a *= rainCloudAlpha * alpha;
                rainClouds[i].material.color = c;
                rainClouds[i].enabled = c.a > 0f;
            }
        }
    }
}
