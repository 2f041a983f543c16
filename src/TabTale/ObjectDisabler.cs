/*
 * Deactivates its own GameObject from Update whenever activeInGame is false. Because an inactive
 * object receives no further Update calls, nothing here turns it back on; with activeInGame true,
 * the object's state is left as it is.
 */
using UnityEngine;

namespace TabTale
{
	/// <summary>Represents an object whose active state may be forcibly set at will, 
    /// regardless of hierarchy. Serves for configurating the behavior of objects in the 
    /// scene during MonoBehaviour.Update.</summary>
    public class ObjectDisabler : MonoBehaviour
    {
        /// <summary>Whether to toggle activity in editor mode.</summary>
        [Tooltip("Whether to toggle activity in editor mode")]
        public bool activeInEditor;

		/// <summary>Whether to toggle activity in game mode.</summary>
        public bool activeInGame;
        
        private void Update()
        {
            if (!activeInGame)
            {
                gameObject.SetActive(false);
            }  
        }
    }
}
