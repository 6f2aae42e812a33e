// Stand-in for Unity's Camera (UnityEngine.CoreModule): the projection between the screen and the world, from the
// camera's transform, field of view and the screen size. Nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// As in Unity: the first enabled camera, on an active GameObject, tagged "MainCamera" (in creation order);
        /// null when there is none. Untagged cameras are never the main camera.
        /// </summary>
        public static Camera main
        {
            get
            {
                return Engine.AllComponents().OfType<Camera>()
                    .FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"));
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); }
        }

        /// <summary>The rectangle in pixels of the screen the camera draws to.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = Screen.width;
                float h = Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        /// <summary>Width over height of pixelRect.</summary>
        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        // ---------------------------------------------------------------- projections

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        /// <summary>A point of the view, in camera space, at distance depth in front of the camera; viewport in 0..1.</summary>
        private Vector3 ViewportToCameraSpace(float vx, float vy, float depth)
        {
            float nx = vx * 2f - 1f;
            float ny = vy * 2f - 1f;
            float tan = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(nx * tan * aspect * depth, ny * tan * depth, depth);
        }

        /// <summary>The ray from the near plane through a viewport point (0..1 across the camera's rectangle).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Quaternion rot = t.rotation;
            Vector3 near = ViewportToCameraSpace(position.x, position.y, m_NearClipPlane);
            Vector3 origin = t.position + rot * near;
            Vector3 direction = rot * near;
            return new Ray(origin, direction);
        }

        /// <summary>The ray from the near plane through a screen point in pixels (origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>x, y in 0..1 across the view; z is the distance in front of the camera along its forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float nx, ny;
            float tan = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            float z = Math.Abs(local.z) < 1e-7f ? 1e-7f : local.z;
            nx = local.x / (z * tan * aspect);
            ny = local.y / (z * tan);
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
        }

        /// <summary>Pixels (origin bottom-left); z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }
    }
}
