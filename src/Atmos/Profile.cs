/*
 * Base asset for a named time-of-day profile with a blend window.
 */
using UnityEngine;

namespace Atmos
{
	public class Profile : ScriptableObject
	{
		public string name = "Time of day";

		[Range(0f, 1f)] public float blendStart;
		[Range(0f, 1f)] public float blendEnd;

		AnimationCurve _curve;

		/// <summary>
		/// Each read builds a fresh curve: 0 until blendStart, 1 from blendEnd onward.
		/// </summary>
		public AnimationCurve curve {
			get {
				_curve = new AnimationCurve ();
				_curve.keys = new [] {
					new Keyframe (0f, 0f),
					new Keyframe (blendStart, 0f),
					new Keyframe (blendEnd, 1f),
					new Keyframe (1f, 1f),
				};

				return _curve;
			}
		}
	}
}
