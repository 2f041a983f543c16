/*
 * Formats a Unity color as a '#'-prefixed eight-digit RGBA hex string, scaling each channel by 255
 * and truncating it.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static string ColorToHex(this Color color)
    {
        return "#" + ((int)(color.r * 255)).ToString("X2") + ((int)(color.g * 255)).ToString("X2") +
                        ((int)(color.b * 255)).ToString("X2") + ((int)(color.a * 255)).ToString("X2");
    }
}
