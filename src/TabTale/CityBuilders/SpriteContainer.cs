/*
 * Looks up sprites from an inspector-filled list by their asset name, using a name dictionary that
 * is built on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // Holds sprites found by name; the scene object "BuildingSpriteContainer" keeps one sprite per
    // building, named by its recipe id (BuildingView.GetSprite).
    public class SpriteContainer : MonoBehaviour
    {
        public List<Sprite> sprites = new List<Sprite>();

        private Dictionary<string, Sprite> spritesByName;

        public Sprite GetSprite(string spriteName)
        {
            // The cache is rebuilt whenever its count differs from the list's, e.g. after sprites
            // are added. Null entries or duplicate names keep the counts apart, so in that case
            // the rebuild runs on every call.
            if (spritesByName == null || spritesByName.Count != sprites.Count)
            {
                spritesByName = new Dictionary<string, Sprite>();
                foreach (Sprite sprite in sprites)
                {
                    if (sprite != null)
                    {
                        // With duplicate names the later sprite in the list wins.
                        spritesByName[sprite.name] = sprite;
                    }
                }
            }
            Sprite found;
            // An unknown name logs a warning, and the call returns null.
            if (!spritesByName.TryGetValue(spriteName, out found))
            {
                CoreLogger.LogWarning("SpriteContainer " + name + " has no sprite " + spriteName);
            }
            return found;
        }
    }
}
