/*
 * Runs a disco mode over the city scene. Play captures the current material values, then tweens
 * the ground and underground diffuse, cycles the light and underground colour through random hues,
 * drops and spins a disco ball, fades in a rotating projector, fades out the clouds, switches the
 * music and notifies every resident and the start signal. Stop tweens back to the captured values,
 * restores the main music and sends the stop signal. Most animated values are public properties
 * that GoKit tweens by name with this object as the target, so killing tweens on this object stops
 * them together. isPlaying guards Play and Stop against repeated calls.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace TabTale.CityBuilders
{
    public class DiscoView : GameView
    {
        #region Constants

        public const int chanceToOccur = 0;

        #endregion

        #region Public Properties

        /// <summary>
        /// Awake sets this to the most recently awakened instance, and OnDestroy clears it only if
        /// it still points at this one.
        /// </summary>
        public static DiscoView Instance;
        public Renderer ground;
        public Light light;
        public Material underground;
        public Transform discoBall;
        public Projector discoLights;

        #endregion

        #region Private Properties

        private Color _color;
        private float _cloudAlpha = 1f;
        private float _groundDiffuse;
        private float _undergroundDiffuse;
        private Color _undergroundColor;
        private CloudSkyView cloudSkyView;
        /// <summary>
        /// These hold the values read from the materials at each Play; Reset returns the materials
        /// to them.
        /// </summary>
        private float originalGroundDiffuse;
        private float originalUndergroundDiffuse;
        private Color originalUndergroundColor;
        private Vector3 discoBallOriginalPosition;
        /// <summary>
        /// Play creates a fresh copy of the projector material so that its alpha fade does not
        /// change the shared asset; the copy from the previous Play is destroyed when it is
        /// replaced.
        /// </summary>
        private Material discoLightsCopy;

        /// <summary>
        /// Guards Play and Stop against repeated calls, and gates the rotation in Update.
        /// </summary>
        private bool isPlaying;

        #endregion

        #region Injections

        [Inject]
        public DiscoStartSignal discoStartSignal { get; set; }

        [Inject]
        public DiscoStopSignal discoStopSignal { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        #endregion

        #region Private Methods

        protected override void Awake()
        {
            base.Awake();

            Instance = this;
            cloudSkyView = GameObject.FindObjectOfType<CloudSkyView>();
            discoBallOriginalPosition = discoBall.transform.localPosition;
            // The ball and the projector stay hidden until Play shows them.
            discoBall.gameObject.SetActive(false);
            discoLights.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (isPlaying) 
            {
                if (discoBall != null)
                {
                    // Rotates 2.5 degrees per second around Y, independent of frame rate through
                    // deltaTime.
                    discoBall.Rotate(new Vector3(0, 2.5f * Time.deltaTime, 0));
                }
                if (discoLights != null)
                { 
                    discoLights.transform.Rotate(new Vector3(0, 0, -2.5f * Time.deltaTime));
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Puts the ground and underground values back without a tween before this object goes
            // away.
            if (isPlaying)
                Reset(true);
            if (Instance == this)
                Instance = null;
        }

        private void NotifyObjectsDiscoStarted()
        {
            // Every resident in the shared static list is told first, and then the signal is
            // dispatched.
            List<ResidentView> allResidents = ResidentView.allResidents;

            for (int i = 0; i < allResidents.Count; i++)
            {
                allResidents[i].DiscoStarted();
            }

            discoStartSignal.Dispatch();
        }

        private void NotifyObjectsDiscoStopped()
        {
            List<ResidentView> allResidents = ResidentView.allResidents;

            for (int i = 0; i < allResidents.Count; i++)
            {
                allResidents[i].DiscoEnded();
            }

            discoStopSignal.Dispatch();
        }

        #endregion

        #region Public Methods

        public void Play()
        {
            if (isPlaying)
                return;
            
            isPlaying = true;

            // A Stop's restoring tweens may still run: end them, the ground back at its original, before reading it again.
            if (Go.tweensWithTarget(this).Count > 0)
            {
                // The ball and projector tweens left over from Stop are ended as well, so they do
                // not run against the new Play tweens.
                Go.killAllTweensWithTarget(this);
                Go.killAllTweensWithTarget(discoBall.transform);
                Go.killAllTweensWithTarget(discoLights.material);
                groundDiffuse = originalGroundDiffuse;
            }
           
            // These reads capture the pre-disco values that Reset later returns to; they must
            // happen before SetMaterialProperties starts changing them.
            _groundDiffuse = ground.material.GetFloat("_DiffusePercent");
            _undergroundDiffuse = underground.GetFloat("_DiffusePercent");
            _undergroundColor = underground.GetColor("_Color");

            originalGroundDiffuse = _groundDiffuse;
            originalUndergroundDiffuse = _undergroundDiffuse;
            originalUndergroundColor = _undergroundColor;

            SetMaterialProperties();
            Light();
            DropDiscoBall();
            ShowDiscoLights();
            FadeOutClouds();
            // The music switch runs in a coroutine that waits for the end of the frame.
            StartCoroutine(PlayDiscoMusic());
			NotifyObjectsDiscoStarted();
        }

        public void Stop()
        {
            if (!isPlaying)
                return;

            // Reset kills every tween on this object, and that ends the self-repeating colour
            // tween started in Light.
            Reset(false);
            isPlaying = false;
            StartCoroutine(PlayMainMusic());
			NotifyObjectsDiscoStopped();
        }

        public bool IsPlaying()
        {
            return this.isPlaying;
        }

        private void Reset(bool instant)
        {
            // Clears the colour loop and any fades still running on this object's properties
            // before the restoring tweens start.
            Go.killAllTweensWithTarget(this);
            
            if (ground != null && ground.material != null)
            {
                if (instant)
                {
                    // An instant reset sets the ground directly; otherwise the ground fades back
                    // over 1.2 s.
                    groundDiffuse = originalGroundDiffuse;
                }
                else
                {
                    GoTweenConfig groundDiffuseConfig = new GoTweenConfig().
                        floatProp("groundDiffuse", originalGroundDiffuse, false);
                    Go.to(this, 1.2f, groundDiffuseConfig);
                }
            }

            // The underground values are restored at once in both modes; only the ground fades
            // back.
            undergroundDiffuse = originalUndergroundDiffuse;
            undergroundColor = originalUndergroundColor;
            HideDiscoBall();
            HideDiscoLights();
            FadeInClouds();
        }

        private void SetMaterialProperties()
        {
            // Over 1.2 s the ground goes to full diffuse and the underground goes to half.
            GoTweenConfig groundDiffuseConfig = new GoTweenConfig().
                floatProp("groundDiffuse", 1f, false);
            Go.to(this, 1.2f, groundDiffuseConfig);

            GoTweenConfig undergroundDiffuseConfig = new GoTweenConfig().
                floatProp("undergroundDiffuse", 0.5f, false);
            Go.to(this, 1.2f, undergroundDiffuseConfig);
        }

        private void Light()
        {
            GoTweenConfig tweenConfig = new GoTweenConfig().
                setEaseType(GoEaseType.QuadInOut).
                colorProp("color", GetRandomColor(), false);
            
            // Each colour step lasts 0.8 to 1.2 s, and its completion starts the next step, so the
            // colour keeps changing until the tweens on this object are killed.
            AbstractGoTween tween = Go.to(this, UnityEngine.Random.Range(0.8f, 1.2f), tweenConfig);
            tween.setOnCompleteHandler((obj) => {
                Light();
            });
        }

        private void DropDiscoBall()
        {
            discoBall.gameObject.SetActive(true);

            // The ball starts at its rest position plus twice its rest Y. For example, a rest y of
            // 2 starts it at y 6; a rest y of 0 starts it at rest.
            Vector3 ballStartPosition = discoBallOriginalPosition
                + new Vector3(0, discoBallOriginalPosition.y * 2, 0);
            discoBall.transform.localPosition = ballStartPosition;

            GoTweenConfig tweenConfig = new GoTweenConfig().
                setEaseType(GoEaseType.QuadIn).
                localPosition(discoBallOriginalPosition, false).
                setDelay(1.2f);
            // The 1.2 s delay lets the other 1.2 s fades finish first, and then the ball falls in
            // 0.33 s.
            Go.to(discoBall.transform, 0.33f, tweenConfig);
        }

        private void ShowDiscoLights()
        {
            discoLights.gameObject.SetActive(true);
            Material previousCopy = discoLightsCopy;
            discoLights.material = discoLightsCopy = new Material(discoLights.material);
            if (previousCopy != null)
                Destroy(previousCopy);

            // The projector fades from its current colour at alpha 0 to the same colour at alpha
            // 1.
            Color startColor = discoLights.material.GetColor("_Color");
            startColor.a = 0f;
            Color endColor = discoLights.material.GetColor("_Color");
            endColor.a = 1f;
            discoLights.material.SetColor("_Color", startColor);

            GoTweenConfig tweenConfig = new GoTweenConfig().
                materialColor(endColor, "_Color", false);
            Go.to(discoLights.material, 1.2f, tweenConfig);
        }

        private void FadeOutClouds()
        {
            GoTweenConfig tweenConfig = new GoTweenConfig().
                floatProp("cloudAlpha", 0f, false);
            Go.to(this, 1.2f, tweenConfig);
        }

        private void FadeInClouds()
        {
            GoTweenConfig tweenConfig = new GoTweenConfig().
                floatProp("cloudAlpha", 1f, false);
            Go.to(this, 1.2f, tweenConfig);
        }

        private void HideDiscoBall()
        {
            // This is the same raised point that DropDiscoBall starts the ball from.
            Vector3 ballEndPosition = discoBallOriginalPosition
                + new Vector3(0, discoBallOriginalPosition.y * 2, 0);
            GoTweenConfig tweenConfig = new GoTweenConfig().
                localPosition(ballEndPosition, false);
            
            if (discoBall != null)
            {
                AbstractGoTween endTween = Go.to(discoBall.transform, 1.2f, tweenConfig);
                endTween.setOnCompleteHandler((obj) => {
                    // The ball is deactivated only after it has risen out of view.
                    discoBall.gameObject.SetActive(false);
                }); 
            }
        }

        private void HideDiscoLights()
        {
            if (discoLights != null)
            {
                // Keeps the current RGB and fades only the alpha to 0.
                Color endColor = discoLights.material.GetColor("_Color");
                endColor.a = 0f;
                GoTweenConfig tweenConfig = new GoTweenConfig().
                    materialColor(endColor, "_Color", false);
                AbstractGoTween endTween = Go.to(discoLights.material, 1.2f, tweenConfig);
                endTween.setOnCompleteHandler((obj) => {
                    // Checked again because the view may be destroyed before the tween ends.
                    if (discoLights != null)
                    {
                        discoLights.gameObject.SetActive(false);
                    }    
                });
            }
        }

        #endregion

        #region Sound Methods

        private IEnumerator PlayDiscoMusic()
        {            
            // Waits until the end of the frame, then stops the music layer and starts the disco
            // track looping on it.
            yield return new WaitForEndOfFrame();
            soundManager.StopSoundLayer(SoundLayer.Music);
            List<string> musicPath = new List<string>();
            musicPath.Add("Music/disco_music");
            soundManager.PlaySound(musicPath, SoundLayer.Music, true);
        }

        private IEnumerator PlayMainMusic()
        {
            // Same pattern as PlayDiscoMusic, but it switches back to the main track.
            yield return new WaitForEndOfFrame();
            soundManager.StopSoundLayer(SoundLayer.Music);
            List<string> musicPath = new List<string>();
            musicPath.Add("Music/city_builders_music2");
            soundManager.PlaySound(musicPath, SoundLayer.Music, true);
        }

        #endregion

        #region Private Methods

        private Color GetRandomColor()
        {
            // The hue spans the whole circle, while saturation stays between 0.2 and 1 and value
            // between 0.6 and 1, which keeps the colours bright.
            float h = UnityEngine.Random.Range(0f, 360f);
            float s = UnityEngine.Random.Range(.2f, 1f);
            float v = UnityEngine.Random.Range(.6f, 1f);

            int r = 0;
            int g = 0;
            int b = 0;
            HsvToRgb(h, s, v, out r, out g, out b);

            // Alpha is fixed at 255, and the color setter forces alpha to 1 in any case.
            return new Color32((byte)r, (byte)g, (byte)b, 255);
        }

        private void HsvToRgb(float h, float S, float V, out int r, out int g, out int b)
        {
            // The loops below wrap the hue into [0, 360) by whole turns; for example, -30 becomes
            // 330 and 400 becomes 40.
            float H = h;
            // ### SAFETY
            for (; H < 0F; H += 360F) ;
            for (; H >= 360F; H -= 360F) ;

            float R, G, B;
            // A value of zero gives black, and a saturation of zero gives grey at V, whatever the
            // hue.
            if (V <= 0)
            { R = G = B = 0; }
            else if (S <= 0)
            {
                R = G = B = V;
            }
            else
            {
                // hf picks the 60-degree sector i and the fraction f within it; pv, qv and tv are
                // the low, falling and rising channel levels. For example, H 90, S 0.5 and V 1
                // give i 1, f 0.5, pv 0.5, qv 0.75 and tv 0.75, so case 1 yields R 0.75, G 1 and B
                // 0.5.
                float hf = H / 60.0f;
                int i = (int)Mathf.Floor(hf);
                float f = hf - i;
                float pv = V * (1 - S);
                float qv = V * (1 - S * f);
                float tv = V * (1 - S * (1 - f));
                switch (i)
                {

                    // Red is the dominant color
                    case 0:
                        R = V;
                        G = tv;
                        B = pv;
                        break;

                    // Green is the dominant color

                    case 1:
                        R = qv;
                        G = V;
                        B = pv;
                        break;
                    case 2:
                        R = pv;
                        G = V;
                        B = tv;
                        break;

                    // Blue is the dominant color

                    case 3:
                        R = pv;
                        G = qv;
                        B = V;
                        break;
                    case 4:
                        R = tv;
                        G = pv;
                        B = V;
                        break;

                    // Red is the dominant color

                    case 5:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    // Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to have these here.

                    case 6:
                        R = V;
                        G = tv;
                        B = pv;
                        break;
                    case -1:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    default:
                        R = G = B = V; // Just pretend its black/white
                        break;
                }
            }
            // Scales each channel to 0–255, truncating the fraction and clamping the result; for
            // example, 0.75 gives 191.
            r = Clamp((int)(R * 255.0));
            g = Clamp((int)(G * 255.0));
            b = Clamp((int)(B * 255.0));
        }

        /// <summary>
        /// Clamp a value to 0-255
        /// </summary>
        int Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }

        #endregion

        #region Property

        /// <summary>
        /// Tweened by Light. The setter forces alpha to 1 and writes the same colour to the light
        /// and to the underground material's _Color.
        /// </summary>
        public Color color
        {
            get
            {
                return this._color;
            }

            set
            {
                Color newColor = value;
                newColor.a = 1f;

                light.color = newColor;
                _color = newColor;
                underground.SetColor("_Color", newColor);
            }
        }

        /// <summary>
        /// Tweened by name by the cloud fades; each value is passed to the CloudSkyView found in
        /// Awake, when one exists.
        /// </summary>
        public float cloudAlpha
        {
            get
            {
                return this._cloudAlpha;
            }

            set
            {
                if (cloudSkyView != null)
                    cloudSkyView.FadeClouds(value);
                this._cloudAlpha = value;
            }
        }

        /// <summary>
        /// Tweened by name; each value is also written to the ground material's _DiffusePercent
        /// when the ground is assigned.
        /// </summary>
        public float groundDiffuse
        {
            get
            {
                return _groundDiffuse;
            }

            set
            {
                if (ground != null)
                    ground.material.SetFloat("_DiffusePercent", value);
                _groundDiffuse = value;
            }
        }

        /// <summary>
        /// Written by the disco tween and by Reset; each value also goes to the underground
        /// material's _DiffusePercent.
        /// </summary>
        public float undergroundDiffuse
        {
            get
            {
                return _undergroundDiffuse;
            }

            set
            {
                if (underground != null)
                    underground.SetFloat("_DiffusePercent", value);
                _undergroundDiffuse = value;
            }
        }

        /// <summary>
        /// Set by Reset to restore the captured colour on the underground material's _Color.
        /// </summary>
        public Color undergroundColor
        {
            get
            {
                return _undergroundColor;
            }

            set
            {
                if (underground != null)
                    underground.SetColor("_Color",value);
                _undergroundColor = value;
            }

            #endregion
        }

    }
}
