/*
 * Declares a strange signal that carries one IAPConfigData value.
 */
using UnityEngine;
using TabTale.Commerce;

namespace TabTale
{
	public class RequestBuyInAppItemSignal : strange.extensions.signal.impl.Signal<IAPConfigData>
	{
	}
}
