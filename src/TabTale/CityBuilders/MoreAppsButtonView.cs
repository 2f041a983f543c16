using UnityEngine;

namespace TabTale.CityBuilders
{
    // Opens the studio's more-apps page. The menus put the age gate in front of it on iPhone
    // (MainMenuController, CitySelectController).
    public class MoreAppsButtonView : MonoBehaviour
    {
        public string moreAppsUrl = "http://www.studio.example/more-apps/";

        public void OnClick()
        {
            Application.OpenURL(moreAppsUrl);
        }
    }
}
