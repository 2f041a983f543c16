using System;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // Flips the renderer's main texture through a list, one frame every interval seconds
    // (skyscraper windows, the juice wave). Setting a new list starts it from its first texture.
    // onAnimationComplete fires at the end of each pass; without loop the last texture stays.
    public class ToggleTexture : MonoBehaviour
    {
        public List<Texture> textures;
        public float interval = 0.1f;
        public bool loop = true;

        public event Action onAnimationComplete;

        private List<Texture> shownTextures;
        private int index;
        private float elapsed;
        private bool finished;

        private void Update()
        {
            if (textures == null || textures.Count == 0)
            {
                return;
            }
            if (textures != shownTextures)
            {
                shownTextures = textures;
                index = 0;
                elapsed = 0f;
                finished = false;
                Show();
                return;
            }
            if (finished)
            {
                return;
            }
            elapsed += Time.deltaTime;
            while (interval > 0f && elapsed >= interval && !finished)
            {
                elapsed -= interval;
                if (index + 1 < textures.Count)
                {
                    index++;
                }
                else
                {
                    finished = !loop;
                    index = loop ? 0 : index;
                    if (onAnimationComplete != null)
                    {
                        onAnimationComplete();
                    }
                    if (this == null || textures != shownTextures)
                    {
                        return;
                    }
                }
                Show();
            }
        }

        private void Show()
        {
            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                r.material.mainTexture = textures[index];
            }
        }
    }
}
