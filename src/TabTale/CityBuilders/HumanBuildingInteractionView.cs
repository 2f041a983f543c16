/*
 * Holds an interaction prefab's animation length, which its launcher reads, and the building view
 * the launcher assigns.
 */
namespace TabTale.CityBuilders
{
    public class HumanBuildingInteractionView : GameView
    {
        public float animationDuration;
        public BuildingView buildingView;
    }
}
