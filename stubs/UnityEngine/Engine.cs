// Stand-in for the Unity engine, not Unity itself: time, screen, log, input, the camera with its one
// ray test, and Player, the part of Unity's player that runs the frames. No rendering, no physics
// beyond Physics.Raycast against box colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime = 0.02f;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        None, Backspace, Return, Space, A, D, F, S, W,
        UpArrow, RightArrow, LeftArrow, RightShift, LeftShift, RightAlt, LeftAlt,
        Mouse0, Mouse1
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        static float scroll;

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? scroll : 0;
        }

        /// <summary>
        /// The input of the next frame: the keys and mouse buttons held during it, the pointer,
        /// the wheel and the text typed (Backspace adds '\b').
        /// </summary>
        public static void SetFrame(IEnumerable<KeyCode> keys, Vector3 pointer, float wheel, string typed)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
            mousePosition = pointer;
            scroll = wheel;
            inputString = (typed ?? "") + (GetKeyDown(KeyCode.Backspace) ? "\b" : "");
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    /// <summary>
    /// Taken as a box at its object's position, sized by its localScale.
    /// </summary>
    public class Collider : Component
    {
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest active object with a Collider that the ray meets.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (GameObject go in GameObject.Scene().Where(g => g.activeInHierarchy))
            {
                var collider = go.GetComponent<Collider>();
                if (collider == null) continue;
                Vector3 centre = go.transform.position, size = go.transform.localScale;
                float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
                float[] c = { centre.x, centre.y, centre.z }, h = { Math.Abs(size.x) / 2, Math.Abs(size.y) / 2, Math.Abs(size.z) / 2 };
                float near = 0, far = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0)
                    {
                        if (Math.Abs(o[i] - c[i]) > h[i]) far = -1;
                        continue;
                    }
                    float t1 = (c[i] - h[i] - o[i]) / d[i], t2 = (c[i] + h[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = collider, distance = near };
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>
    /// A perspective view: 60 degrees vertical, the screen's aspect.
    /// </summary>
    public class Camera : Component
    {
        static readonly float tanHalfFov = (float)Math.Tan(Math.PI / 6);

        /// <summary>
        /// The Camera on the active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get { return GameObject.FindGameObjectsWithTag("MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        static float aspect { get { return Screen.width / (float)Screen.height; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var local = new Vector3((2 * pos.x / Screen.width - 1) * tanHalfFov * aspect, (2 * pos.y / Screen.height - 1) * tanHalfFov, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / (local.z * tanHalfFov * aspect) + 1) / 2 * Screen.width,
                (local.y / (local.z * tanHalfFov) + 1) / 2 * Screen.height,
                local.z);
        }
    }

    /// <summary>
    /// The part of Unity's player that runs the scene: one frame at a time, and the quit.
    /// </summary>
    public static class Player
    {
        public static int frameCount;
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.Scene().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>
        /// Calls the message by name, whatever its access; what it throws is logged.
        /// </summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            var key = new KeyValuePair<Type, string>(behaviour.GetType(), message);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
                messages[key] = method = key.Key.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>
        /// Start for the behaviours that have not started, Update, the waiting coroutines, then the
        /// destroys.
        /// </summary>
        public static void RunFrame()
        {
            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
                Send(behaviour, "Update");
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.ResumeCoroutines();
            Object.DestroyPending();
            frameCount++;
            Time.time += Time.deltaTime;
        }

        /// <summary>
        /// OnApplicationQuit to every behaviour, then the scene is gone.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Send(behaviour, "OnApplicationQuit");
            foreach (Transform root in GameObject.roots.ToList())
                Object.Destroy(root.gameObject);
            Object.DestroyPending();
        }
    }
}
