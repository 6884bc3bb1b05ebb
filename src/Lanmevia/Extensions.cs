using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lanmevia
{
    /// <summary>
    /// The studio's common extension methods.
    /// </summary>
    public static class Extensions
    {
        public enum SizeUnits
        {
            Byte,
            KB,
            MB,
            GB,
            TB,
            S
        }

        public static Vector3 Zero => Vector3.zero;

        /// <summary>
        /// The text of the value's [Description] attribute, or its name when it has none.
        /// </summary>
        public static string Description(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            System.ComponentModel.DescriptionAttribute attribute = field?.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }

        public static bool IsNan(this float value)
        {
            return float.IsNaN(value);
        }

        public static bool IsNan(this Vector3 value)
        {
            return float.IsNaN(value.x) || float.IsNaN(value.y) || float.IsNaN(value.z);
        }

        public static IEnumerator WaitCallback(float seconds, Action callback)
        {
            yield return Yielders.Get(seconds);
            callback?.Invoke();
        }

        public static IEnumerator WaitCallback(Func<bool> until, Action callback)
        {
            yield return new WaitUntil(until);
            callback?.Invoke();
        }

        /// <summary>
        /// Runs the callback on the next frame.
        /// </summary>
        public static IEnumerator WaitCallback(Action callback)
        {
            yield return null;
            callback?.Invoke();
        }

        /// <summary>
        /// Blends an animator float to the target over the given time.
        /// </summary>
        public static IEnumerator SetFloatBlend(Animator animator, string parameter, float target, float time)
        {
            float start = animator.GetFloat(parameter);
            for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
            {
                animator.SetFloat(parameter, Mathf.Lerp(start, target, elapsed / time));
                yield return null;
            }
            animator.SetFloat(parameter, target);
        }

        public static void SetFloatBlend(this Animator animator, MonoBehaviour owner, string parameter, float target)
        {
            owner.StartCoroutine(SetFloatBlend(animator, parameter, target, 0.25f));
        }

        /// <summary>
        /// Wraps the angle into -360..360 and clamps it.
        /// </summary>
        public static float ClampAngle(this float angle, float min, float max)
        {
            if (angle < -360f)
                angle += 360f;
            if (angle > 360f)
                angle -= 360f;
            return Mathf.Clamp(angle, min, max);
        }

        /// <summary>
        /// Wraps the angle into -180..180.
        /// </summary>
        public static float WrapAngle(this float angle)
        {
            angle %= 360f;
            if (angle > 180f)
                return angle - 360f;
            if (angle < -180f)
                return angle + 360f;
            return angle;
        }

        public static bool FastApproximately(this float a, float b, float epsilon)
        {
            return Math.Abs(a - b) < epsilon;
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            T result = component.GetComponent<T>();
            return result != null ? result : component.gameObject.AddComponent<T>();
        }

        public static bool IsLayerInMask(this int layer, LayerMask mask)
        {
            return (mask.value & (1 << layer)) != 0;
        }

        public static bool IsIncludedInLayer(this int layer, LayerMask mask)
        {
            return mask == (mask | (1 << layer));
        }

        /// <summary>
        /// Wraps the index into 0..count-1.
        /// </summary>
        public static int Wrap(this int i, int count)
        {
            return ((i % count) + count) % count;
        }

        public static int Clamp(this int value, int max)
        {
            return Mathf.Clamp(value, 0, max);
        }

        public static void RemoveNull<T>(this List<T> list) where T : UnityEngine.Object
        {
            list.RemoveAll(item => item == null);
        }

        /// <summary>
        /// Moves an object marked DontDestroyOnLoad back into the active scene.
        /// </summary>
        public static void ResetDontDestroyOnLoad(this GameObject gameObject)
        {
            if (gameObject.transform.parent != null)
                return;
            SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());
        }

        public static void RecursiveNameToLayer(this Transform transform, string layer)
        {
            transform.gameObject.layer = LayerMask.NameToLayer(layer);
            foreach (Transform child in transform)
                child.RecursiveNameToLayer(layer);
        }

        public static Transform FindRecursive(this Transform transform, string name)
        {
            foreach (Transform child in transform)
            {
                if (child.name == name)
                    return child;
                Transform found = child.FindRecursive(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static Transform GetChildObjectWithTag(this Transform transform, string tag)
        {
            foreach (Transform child in transform)
            {
                if (child.CompareTag(tag))
                    return child;
                Transform found = child.GetChildObjectWithTag(tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every object of the type in the loaded scenes, inactive ones included.
        /// </summary>
        public static IEnumerable<T> GetAllObjectsInScene<T>() where T : Component
        {
            return Resources.FindObjectsOfTypeAll<T>().Where(component => component.gameObject.scene.IsValid());
        }

        public static CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// "Weekday, Month day," for the date, in the current culture.
        /// </summary>
        public static string GetDateFromString(int year, int month, int day)
        {
            return new DateTime(year, month, day).ToString("dddd, MMMM d,", GetCurrentCultureInfo());
        }

        /// <summary>
        /// The camera's view as world bounds, for an orthographic camera.
        /// </summary>
        public static Bounds OrthographicBounds(this Camera camera)
        {
            float height = camera.orthographicSize * 2f;
            return new Bounds(camera.transform.position, new Vector3(height * camera.aspect, height, 0f));
        }

        public static string SplitCamelCase(this string text)
        {
            return Regex.Replace(text, "(?<=[a-z])(?=[A-Z])", " ");
        }

        /// <summary>
        /// The byte count in the unit; S takes megabytes, as SystemInfo reports them, back to bytes.
        /// </summary>
        public static long ToSize(this long value, SizeUnits unit)
        {
            return unit == SizeUnits.S ? value * 1024L * 1024L : (long)(value / Math.Pow(1024, (int)unit));
        }

        /// <summary>
        /// The scene name without the first of the given suffixes that it ends with.
        /// </summary>
        public static string CleanSceneName(this string sceneName, params string[] suffixes)
        {
            foreach (string suffix in suffixes)
            {
                if (sceneName.EndsWith(suffix))
                    return sceneName.Substring(0, sceneName.Length - suffix.Length);
            }
            return sceneName;
        }

        /// <summary>
        /// Copies the render texture's current image into a new texture.
        /// </summary>
        public static Texture2D ToTexture2D(this RenderTexture renderTexture)
        {
            Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            return texture;
        }

        /// <summary>
        /// -1 when the target direction lies to the left of forward around up, 1 to the right, 0
        /// straight ahead or behind.
        /// </summary>
        public static float AngleDirection(this Vector3 forward, Vector3 targetDirection, Vector3 up)
        {
            float direction = Vector3.Dot(Vector3.Cross(forward, targetDirection), up);
            return direction > 0f ? 1f : direction < 0f ? -1f : 0f;
        }
    }
}
