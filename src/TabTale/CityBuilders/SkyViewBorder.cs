/*
 * Declares an empty view type deriving from GameView, adding no fields or behavior of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using strange.extensions.command.impl;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using TabTale;
using TabTale.Plugins;
using TabTale.Analytics;

namespace TabTale.CityBuilders
{
	public class SkyViewBorder : GameView
	{
	}
}
