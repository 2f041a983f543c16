/*
 * Fades a dirt renderer's material to fully transparent white over 4.9 seconds with a GoKit tween.
 * It also removes that tween if the object is destroyed while the fade is still running.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class DirtView : GameView
    {
        #region Public Properties

        public Renderer dirtRenderer;

        #endregion

        #region Private Properties

        private Material material;
        private GoTween tween;

        #endregion

        #region Private Methods

        protected override void Awake()
        {
            base.Awake();
            // Reading Renderer.material gives this renderer its own material instance, so the fade
            // does not affect other objects that share the material.
            material = dirtRenderer.material;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (tween != null)
            {
                Go.removeTween(tween);
            }
        }

        #endregion

        #region Public Methods

        public void FadeOut()
        {
            GoTweenConfig config = new GoTweenConfig().materialColor(new Color32(255, 255, 255, 0), "_Color", false);
            tween = Go.to(material, 4.9f, config);
        }

        #endregion

    }
}
