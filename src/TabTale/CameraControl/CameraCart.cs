using TabTale.CityBuilders;
using UnityEngine;

namespace TabTale.CameraControl
{
    // The rail cart that carries the city camera. PositionInCurve (0..1) is where it stands on its
    // rail (the zoom); Slide moves it along the ground's axis (the vertical pan). PointOfInterest
    // and GetTarget give the points of the ground the camera sees.
    public class CameraCart : Railcart
    {
        // The camera riding the cart; by default the one on the cart or under it.
        public Camera cartCamera;

        [ReadOnly]
        public float slideDistance;

        private float positionInCurve;

        public float PositionInCurve
        {
            get { return positionInCurve; }
            set
            {
                positionInCurve = Mathf.Clamp01(value);
                Place();
            }
        }

        // The ground point at the centre of the view.
        public Vector3 PointOfInterest
        {
            get { return GetTarget(new Vector2(0.5f, 0.5f)); }
        }

        // The ground point seen at a viewport point ((0,0) bottom left, (1,1) top right): where the
        // view ray meets the ground cylinder, or, if it misses, the ray's point nearest the axis.
        public Vector3 GetTarget(Vector2 viewportPoint)
        {
            Ray ray = GetCamera().ViewportPointToRay(viewportPoint);
            Ray axis = GroundAxis();
            float radius = Ground.Instance != null ? Ground.Instance.Radius : 0f;

            // Across the axis the ray is o + t d; solve |o + t d| = radius.
            Vector3 u = axis.direction;
            Vector3 o = ray.origin - axis.origin;
            o -= Vector3.Dot(o, u) * u;
            Vector3 d = ray.direction - Vector3.Dot(ray.direction, u) * u;
            float a = Vector3.Dot(d, d);
            float b = Vector3.Dot(o, d);
            float c = Vector3.Dot(o, o) - radius * radius;
            float discriminant = b * b - a * c;
            if (a > 1e-6f && discriminant >= 0f)
            {
                float root = Mathf.Sqrt(discriminant);
                float t = (-b - root) / a;
                if (t < 0f)
                {
                    t = (-b + root) / a;
                }
                if (t >= 0f)
                {
                    return ray.GetPoint(t);
                }
            }
            return ray.GetPoint(a > 1e-6f ? Mathf.Max(0f, -b / a) : 0f);
        }

        // Moves the cart this far along the ground's axis, on top of where the rail puts it.
        public void Slide(float distance)
        {
            slideDistance += distance;
            Place();
        }

        protected override void Start()
        {
            base.Start();
            Place();
        }

        private void Place()
        {
            if (_interpolator == null)
            {
                return;
            }
            MoveToNormalizedTime(positionInCurve);
            transform.position += GroundAxis().direction * slideDistance;
        }

        private Camera GetCamera()
        {
            if (cartCamera == null)
            {
                cartCamera = GetComponentInChildren<Camera>(true);
            }
            return cartCamera;
        }

        private static Ray GroundAxis()
        {
            return Ground.Instance != null ? Ground.Instance.Axis : new Ray(Vector3.zero, Vector3.forward);
        }
    }
}
