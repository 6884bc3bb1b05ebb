/*
 * Phoneme groups for lip sync, with Rest as the last.
 */
using UnityEngine;

namespace IxlaVio.Lipsync {
	public enum Phoneme {
		AI,
		E,
		U,
		O,
		CDGKNRSThYZ,
		FV,
		L,
		MBP,
		WQ,
		Rest
	}
}
