/*
 * Switches off a building's child components while its sprite is offscreen and switches them back
 * on when it is seen again. Unity's visibility callbacks drive it. On becoming invisible, every
 * enabled Behaviour in the hierarchy, apart from a few exempt types, is disabled and queued, and
 * each particle system has its emission stopped and is queued too. On becoming visible, both
 * queues are drained and everything is restored. Awake runs the invisible path at once when the
 * sprite starts offscreen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DisableOffscreenBuilding : GameView
    {
        #region Private Properties

        private Queue<Behaviour> disabledBehaviours;
        private Queue<ParticleSystem> disabledParticleSystems;

        #endregion

        #region Private Methods

        protected override void Awake()
        {
            base.Awake();

            disabledBehaviours = new Queue<Behaviour>();
            disabledParticleSystems = new Queue<ParticleSystem>();

            // The callback fires only on a change of visibility, so a building that is created
            // offscreen is handled here instead.
            if (!isVisible())
                OnBecameInvisible();

        }

        private void OnBecameInvisible()
        {
            Component[] comps = GetComponentsInChildren<Component>();

            foreach (Component comp in comps)
            {
                // This compares exact types, so subclasses of the exempt types are still disabled.
                if (comp.GetType() == this.GetType()
                    || comp.GetType() == typeof(SpriteRenderer)
                    || comp.GetType() == typeof(BuildingView)
                    || comp.GetType() == typeof(CityCareBuildingAnimationView))
                {
                    continue;
                }
                else if (comp.GetType() == typeof(ParticleSystem))
                {
                    ParticleSystem particleSystem = comp.GetComponent<ParticleSystem>();
                    // Only emission is stopped here; the queued systems are played again when the
                    // building becomes visible.
                    particleSystem.enableEmission = false;
                    disabledParticleSystems.Enqueue(particleSystem);
                }
                else
                {
                    Behaviour behaviour = comp as Behaviour;
                    if (behaviour != null && behaviour.enabled)
                    {
                        behaviour.enabled = false;
                        disabledBehaviours.Enqueue(behaviour);
                    }
                }
            }

        }

        private void OnBecameVisible()
        {
            while (disabledBehaviours.Count > 0)
            {
                Behaviour behaviour = disabledBehaviours.Dequeue();
                // A queued component may have been destroyed in the meantime; Unity's null check
                // skips it.
                if (behaviour != null)
                    behaviour.enabled = true;
            }

            while (disabledParticleSystems.Count > 0)
            {
                ParticleSystem particleSystem = disabledParticleSystems.Dequeue();
                if (particleSystem != null)
                {
                    particleSystem.enableEmission = true;
                    particleSystem.Play();
                }
            }
        }

        private bool isVisible()
        {
            Renderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
                return spriteRenderer.isVisible;
            return true;
        }

        #endregion
    }
}
