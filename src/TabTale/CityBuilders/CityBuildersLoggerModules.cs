/*
 * Registers a CameraControl logger module when the class is first used and keeps its id.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public static class CityBuildersLoggerModules
    {
        public static readonly int CameraControl = CoreLogger.RegisterModule("CameraControl");
    }
}
