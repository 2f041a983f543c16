/*
 * Adapts a Unity AnimationCurve to ICurve, so Get returns the curve's value at a ratio.
 */
using UnityEngine;

namespace TabTale.Animation
{
	public class UnityCurve : ICurve
	{
		private readonly AnimationCurve _animationCurve;

		public UnityCurve( AnimationCurve curve )
		{
			_animationCurve = curve;
		}
		
		public float Get(float ratio)
		{
			return _animationCurve.Evaluate(ratio);
		}
	}
}
