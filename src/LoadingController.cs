/*
 * Fades out a loading screen once a new level has loaded, then removes it. When Unity reports the
 * load, a coroutine tweens the background material, the loading text and every dot to zero alpha
 * over one second, waits that same second, and then destroys the canvas and this object.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Collections;

// This specific "LoadingController" class cntrols the fade of the loading screen to it wont interfere with the game itSelf

public class LoadingController : MonoBehaviour
{
    #region inspector variables

    [SerializeField] private Renderer backgroundRenderer;
    [SerializeField] private Canvas mainCanvas;

    [SerializeField] private Text loadingText;
    [SerializeField] private List<Text> dotList;

    #endregion inspector variables

    private void OnLevelWasLoaded (int level)
    {
        StartCoroutine (FadeOutRoutine());
    }

    private IEnumerator FadeOutRoutine()
    {
        // Reading Renderer.material gives this renderer its own material instance, so the fade
        // does not change the shared asset.
        Material backgroundMat = backgroundRenderer.material;
        GoTweenConfig backgroundConfig = new GoTweenConfig().materialColor (new Color (backgroundMat.color.r, backgroundMat.color.g, backgroundMat.color.b, 0), "_Color", false);
        Go.to(backgroundMat, 1, backgroundConfig);
        
        GoTweenConfig loadingTweenConfig = new GoTweenConfig().colorProp ("color", new Color (loadingText.color.r, loadingText.color.g, loadingText.color.b, 0), false);
        Go.to (loadingText, 1, loadingTweenConfig);
        foreach(Text t in dotList)
        {
            GoTweenConfig dotTweenConfig = new GoTweenConfig().colorProp ("color", new Color (t.color.r, t.color.g, t.color.b, 0), false);
            Go.to (t, 1, dotTweenConfig);
        }

        // The wait matches the one-second tween duration, so nothing is destroyed before the fade
        // ends.
        yield return new WaitForSeconds (1f);

        Destroy (mainCanvas.gameObject);
        Destroy (this.gameObject);
    }
}
