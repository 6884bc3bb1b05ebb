/*
 * Road is 0, Dirt 1; Wood and Snow are pinned at 4 and 5.
 */
using UnityEngine;

namespace EVP
{
	public enum SurfaceType
	{
		Road,
		Dirt,
		Wood = 4,
		Snow = 5
	}
	 
}// namespace EVP
