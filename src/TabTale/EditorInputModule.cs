/*
 * Restricts the standalone pointer module to the editor. Both the support check and the activation
 * check return Application.isEditor, so in a player build the EventSystem never picks this module,
 * while in the editor it handles mouse input as its base class does. Activation and deactivation
 * run the base behaviour first and then log a notice naming the GameObject.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

namespace TabTale
{
    /// <summary>
    /// A version of the StandaloneInputModule that fits my needs
    /// for a input module where the update is not limited to the platform in use but to runtime of the application; this is used specially for development and testing in editor,
    /// or, should I say, this recognizes mouse clicks during play mode but also during editor-only runtime.
    /// </summary>
    public class EditorInputModule : StandaloneInputModule
    {
        public override bool IsModuleSupported()
        {
            return (Application.isEditor); 
        }

        public override bool ShouldActivateModule()
        {
            return (Application.isEditor);
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            CoreLogger.LogNotice(LoggerModules.InputSystem, String.Format("EditorInputModule {0} being activated", name));
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            CoreLogger.LogNotice(LoggerModules.InputSystem, String.Format("EditorInputModule {0} being deactivated", name));
        }
        
    }
}
