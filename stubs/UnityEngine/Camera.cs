// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // The tagged main camera: the first enabled Camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.s_All.ToArray())
                {
                    if (go.m_Destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components)
                        if (c is Camera cam && !cam.m_Destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }

        // Enabled cameras on active objects, in rendering order (depth, then creation order).
        internal static List<Camera> s_All
        {
            get
            {
                var list = new List<Camera>();
                foreach (var go in GameObject.s_All.ToArray())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components)
                        if (c is Camera cam && !cam.m_Destroyed && cam.enabled) list.Add(cam);
                }
                return list.OrderBy(c => c.depth).ToList();
            }
        }

        internal Vector2 targetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);

        // The viewport rect clamped to the target, in pixels (origin bottom-left).
        internal Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.x), y0 = Mathf.Clamp01(r.y), x1 = Mathf.Clamp01(r.x + r.width), y1 = Mathf.Clamp01(r.y + r.height);
                Vector2 s = targetSize;
                return new Rect(x0 * s.x, y0 * s.y, Math.Max(x1 - x0, 0f) * s.x, Math.Max(y1 - y0, 0f) * s.y);
            }
        }

        /// <summary>
        /// Unity's Camera.aspect is public and can be set. Here it is internal and always derived
        /// from the pixel rect, giving 1 when that rect has no height.
        /// </summary>
        internal float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; rect = other.rect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        // Nothing is drawn; a target texture ends up filled with the background colour.
        public void Render()
        {
            if (targetTexture != null) targetTexture.fill = backgroundColor;
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width > 0f ? (p.x - r.x) / r.width : 0f, r.height > 0f ? (p.y - r.y) / r.height : 0f, p.z);
        }

        // Ray from the near plane through the screen point (pixels, origin bottom-left).
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 v = ScreenToViewportPoint(p);
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f, n = nearClipPlane;
            Vector3 local, dir;
            if (orthographic)
            {
                local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, n);
                dir = Vector3.forward;
            }
            else
            {
                float th = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                dir = new Vector3(nx * th * aspect, ny * th, 1f);
                local = dir * n;
            }
            Quaternion q = transform.rotation;
            return new Ray(transform.position + q * local, q * dir);
        }
    }
}
