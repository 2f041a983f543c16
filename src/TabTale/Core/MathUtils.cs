/*
 * Curve helpers. Ease remaps a normalised time with sine acceleration and deceleration. The squad
 * pair first builds control quaternions, then evaluates a smooth spherical curve between two keys.
 * The private Log, Exp, Shortest and SlerpNoInvert are the quaternion building blocks the squad
 * methods use.
 */
using UnityEngine;

namespace TabTale
{
	public static class MathUtils
	{
		// Sine ease-in until k1 and ease-out after k2, constant speed between; (0, 1) leaves t as it is.
		public static float Ease(float t, float k1, float k2)
		{
			// f is the unscaled distance reached at t = 1, so dividing by it maps the end to 1.
			// For example, k1 = 0.2 and k2 = 0.8 give f ≈ 0.855, and t = 0.5 maps to 0.427 / 0.855
			// = 0.5.
			float f = k1 * 2f / Mathf.PI + k2 - k1 + (1f - k2) * 2f / Mathf.PI;
			float s;
			// The pieces meet with slope 1: the sine ramp reaches speed 1 at k1, and the sine
			// outro starts at speed 1 at k2. The k2 < 1 test skips the outro when it would divide
			// by zero.
			if (t < k1)
				s = k1 * (2f / Mathf.PI) * (Mathf.Sin((t / k1) * Mathf.PI / 2f - Mathf.PI / 2f) + 1f);
			else if (t < k2)
				s = 2f * k1 / Mathf.PI + t - k1;
			else
				s = 2f * k1 / Mathf.PI + k2 - k1 + (k2 < 1f ? (1f - k2) * (2f / Mathf.PI) * Mathf.Sin(((t - k2) / (1f - k2)) * Mathf.PI / 2f) : 0f);
			return s / f;
		}

		// The inner control quaternion of a squad segment at q1: q1 * exp(-(log(q1^-1 q2) + log(q1^-1 q0)) / 4).
		public static Quaternion GetSquadIntermediate(Quaternion q0, Quaternion q1, Quaternion q2)
		{
			Quaternion inv = Quaternion.Inverse(q1);
			// Shortest flips each relative rotation to w >= 0 so that Log takes the shorter arc,
			// since q and -q are the same rotation.
			Vector3 sum = Log(Shortest(inv * q0)) + Log(Shortest(inv * q2));
			return q1 * Exp(sum * -0.25f);
		}

		public static Quaternion GetQuatSquad(float t, Quaternion q1, Quaternion q2, Quaternion a, Quaternion b)
		{
			// Slerps the key pair and the control pair, then blends the two with weight 2t(1-t).
			// That weight is 0 at both ends, so the curve passes exactly through q1 at t = 0 and
			// q2 at t = 1.
			return SlerpNoInvert(SlerpNoInvert(q1, q2, t), SlerpNoInvert(a, b, t), 2f * t * (1f - t));
		}

		private static Quaternion Shortest(Quaternion q)
		{
			return q.w < 0f ? new Quaternion(-q.x, -q.y, -q.z, -q.w) : q;
		}

		private static Vector3 Log(Quaternion q)
		{
			Vector3 v = new Vector3(q.x, q.y, q.z);
			float sin = v.magnitude;
			// Near the identity the vector part is returned as is, because atan2(s, w)/s tends to
			// 1 as s goes to 0 with w near 1.
			if (sin < 1e-6f)
				return v;
			return v * (Mathf.Atan2(sin, q.w) / sin);
		}

		private static Quaternion Exp(Vector3 v)
		{
			float angle = v.magnitude;
			// For tiny angles sin(a)/a and cos(a) are both about 1, so the components are used
			// directly and not normalised.
			if (angle < 1e-6f)
				return new Quaternion(v.x, v.y, v.z, 1f);
			Vector3 axis = v * (Mathf.Sin(angle) / angle);
			return new Quaternion(axis.x, axis.y, axis.z, Mathf.Cos(angle));
		}

		private static Quaternion SlerpNoInvert(Quaternion from, Quaternion to, float t)
		{
			float dot = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w;
			// When |dot| is near 1, sin(theta) is near 0, so the method blends componentwise
			// instead of dividing by it. It never negates 'to' when dot is negative, so the
			// callers' quaternion signs are kept.
			if (Mathf.Abs(dot) > 0.9999f)
				return new Quaternion(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t, from.w + (to.w - from.w) * t);
			float theta = Mathf.Acos(Mathf.Clamp(dot, -1f, 1f));
			float sin = Mathf.Sin(theta);
			float a = Mathf.Sin((1f - t) * theta) / sin, b = Mathf.Sin(t * theta) / sin;
			return new Quaternion(from.x * a + to.x * b, from.y * a + to.y * b, from.z * a + to.z * b, from.w * a + to.w * b);
		}
	}
}
