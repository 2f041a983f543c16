/*
 * An empty GameView subclass that adds no fields or behaviour.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class DirtContainer : GameView
    {
        
    }
}
