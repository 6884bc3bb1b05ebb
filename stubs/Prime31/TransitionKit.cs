// Stand-in for Prime31 TransitionKit (TransitionKit, FadeTransition): runs a transition over frames and raises
// its events; nothing is drawn. TransitionKitDelegate.cs beside it is the package's own interface, which the
// game shipped in its scripts.
using System;
using System.Collections;
using UnityEngine;

namespace Prime31.TransitionKit
{
    /// <summary>Singleton object (created on first use, kept across scene loads) that runs transitions.</summary>
    public class TransitionKit : MonoBehaviour
    {
        /// <summary>Raised once the screen is covered (the first frame of a transition).</summary>
        public static event Action onScreenObscured;

        /// <summary>Raised when the transition's delegate has finished.</summary>
        public static event Action onTransitionComplete;

        static TransitionKit _instance;

        public static TransitionKit instance
        {
            get
            {
                if (_instance == null)
                {
                    var holder = new GameObject("TransitionKit");
                    DontDestroyOnLoad(holder);
                    _instance = holder.AddComponent<TransitionKit>();
                }
                return _instance;
            }
        }

        /// <summary>Starts a transition: next frame onScreenObscured is raised, then the delegate's
        /// onScreenObscured coroutine runs to its end, then onTransitionComplete is raised.</summary>
        public void transitionWithDelegate(TransitionKitDelegate transitionKitDelegate)
        {
            StartCoroutine(RunTransition(transitionKitDelegate));
        }

        IEnumerator RunTransition(TransitionKitDelegate transitionKitDelegate)
        {
            yield return null;
            onScreenObscured?.Invoke();

            yield return transitionKitDelegate.onScreenObscured(this);

            onTransitionComplete?.Invoke();
        }
    }

    /// <summary>Fades to a colour over durationIn, holds it for fadedDelay, then fades back over durationOut
    /// (seconds of unscaled time, so it also runs while the game is paused).</summary>
    public class FadeTransition : TransitionKitDelegate
    {
        /// <summary>Project-added: raised when the fade has fully reached fadeToColor.</summary>
        public static event Action OnFullyObscured;

        public Color fadeToColor = Color.black;
        public float durationIn = 0.5f;
        public float durationOut = 0.5f;
        public float fadedDelay = 0f;

        public Shader shaderForTransition() => null;

        public Mesh meshForDisplay() => null;

        public Texture2D textureForDisplay() => null;

        public IEnumerator onScreenObscured(TransitionKit transitionKit)
        {
            for (float elapsed = 0f; elapsed < durationIn; elapsed += Time.unscaledDeltaTime)
                yield return null;
            OnFullyObscured?.Invoke();
            for (float elapsed = 0f; elapsed < fadedDelay; elapsed += Time.unscaledDeltaTime)
                yield return null;
            for (float elapsed = 0f; elapsed < durationOut; elapsed += Time.unscaledDeltaTime)
                yield return null;
        }
    }
}
