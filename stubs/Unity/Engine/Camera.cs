// A stand-in for Unity's Camera, written for this project (not Unity's code): a perspective camera that maps
// between the world and screen pixels (origin bottom left) as Unity's does; it draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public void Render() { }

        // The first enabled camera tagged MainCamera, else the first camera.
        public static Camera main
        {
            get
            {
                var all = FindAll<Camera>();
                foreach (var c in all) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return all.Count > 0 ? all[0] : null;
            }
        }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Camera space: x right, y up, z forward (distance in front of the camera).
        Vector3 ToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 ScreenToCameraDir(Vector3 s)
            => new Vector3((s.x / pixelWidth * 2f - 1f) * TanHalf * aspect, (s.y / pixelHeight * 2f - 1f) * TanHalf, 1f);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = ToCamera(position);
            float x = c.x / (c.z * TanHalf * aspect), y = c.y / (c.z * TanHalf);
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, c.z);
        }

        // The ray starts on the near plane, as Unity's does.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var d = ScreenToCameraDir(position);
            return new Ray(transform.position + transform.rotation * (d * nearClipPlane), transform.rotation * d);
        }
    }
}
