// Stand-in for Unity's Camera (UnityEngine): holds its settings and does real perspective/orthographic point conversions from its transform and the screen size.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        Matrix4x4? customProjection;

        // The first enabled camera tagged MainCamera.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        /// <summary>
        /// Unity's pixelWidth and pixelHeight are public ints. Here they are private floats, so a
        /// viewport scaled by rect keeps its fractional pixels.
        /// </summary>
        float pixelWidth => targetTexture != null ? targetTexture.width * rect.width : Screen.width * rect.width;
        float pixelHeight => targetTexture != null ? targetTexture.height * rect.height : Screen.height * rect.height;
        Vector2 PixelOrigin => targetTexture != null ? new Vector2(targetTexture.width * rect.x, targetTexture.height * rect.y) : new Vector2(Screen.width * rect.x, Screen.height * rect.y);
        float aspect => pixelHeight > 0f ? pixelWidth / pixelHeight : 1f;

        // Camera space looks down -z, as in Unity (scale is ignored).
        Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                float n = nearClipPlane, f = farClipPlane;
                var m = new Matrix4x4();
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float cot = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = cot / aspect; m.m11 = cot;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set => customProjection = value;
        }
        public void ResetProjectionMatrix() => customProjection = null;
        /// <summary>
        /// Empty in this stub. In Unity it makes worldToCameraMatrix follow the transform again
        /// after a custom matrix was set. Here that matrix can't be set and always follows the
        /// transform.
        /// </summary>
        public void ResetWorldToCameraMatrix() { }

        // Viewport: (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = Mathf.Abs(clip.w) < 1e-7f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Unproject the viewport point on the near and far planes, then take the point at the asked depth on that line.
            var inv = projectionMatrix.inverse;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Vector3 Unproject(float nz) { var v = inv * new Vector4(nx, ny, nz, 1f); return new Vector3(v.x, v.y, v.z) / (Mathf.Abs(v.w) < 1e-7f ? 1e-7f : v.w); }
            Vector3 a = Unproject(-1f), b = Unproject(1f);
            float t = Mathf.Abs(b.z - a.z) < 1e-7f ? 0f : (-position.z - a.z) / (b.z - a.z);
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(a + (b - a) * t);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(PixelOrigin.x + v.x * pixelWidth, PixelOrigin.y + v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        /// <summary>
        /// Private here, while Unity's ScreenToViewportPoint and ViewportPointToRay are public.
        /// </summary>
        Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3((position.x - PixelOrigin.x) / pixelWidth, (position.y - PixelOrigin.y) / pixelHeight, position.z);
        Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Nothing is drawn; a target texture gets the camera's clear colour.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Clear(backgroundColor);
        }
    }
}
