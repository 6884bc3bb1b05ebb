using System.Collections;
using UnityEngine;

namespace Prime31.TransitionKit
{
    /// <summary>
    /// onScreenObscured returns an IEnumerator, so it can run as a Unity coroutine.
    /// </summary>
    public interface TransitionKitDelegate
    {
        Shader shaderForTransition();

        Mesh meshForDisplay();

        Texture2D textureForDisplay();

        IEnumerator onScreenObscured(TransitionKit transitionKit);
    }
}
