/*
 * Registers this sprite with the minimap's icon list on enable, using either CustomScale or the
 * original scale, and removes it on disable. Each new registration bumps the map's shared order
 * counter, so later icons draw above earlier ones unless UseCustomOrder is set.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class MinimapIconScaling : MonoBehaviour
{
	public bool UseCustomScale;
	public bool UseCustomOrder;
	public Vector3 CustomScale = Vector3.one * 15;
	public int CustomOrder = 9999;
	[Space]
	public Sprite IconInRange;
	public Sprite IconOutOfRange;

	private SpriteRenderer mRenderer;
	private MinimapBehaviour mMap;

	private SpriteRenderer Renderer
	{
		get
		{
			if (mRenderer == null)
			{
				mRenderer = GetComponent<SpriteRenderer>();
			}

			return mRenderer;
		}
	}

	private MinimapBehaviour Map
	{
		get
		{
			if (mMap == null)
			{
				mMap = GameObject.FindObjectOfType<MinimapBehaviour>();
			}
			return mMap;
		}
	}

	private SpriteRendererData Data;

	void OnEnable()
	{
		Data = new SpriteRendererData(Renderer, UseCustomScale ? CustomScale : SpriteRendererData.ORIGNAL_SCALE);
		if (!Map.Icons.Contains(Data))
		{
			Map.Icons.Add(Data);
			// The counter rises even when a custom order is used; with the counter at 10, this
			// icon gets sorting order 11.
			Map.lastOrderInLayerPin++;
			Renderer.sortingOrder = UseCustomOrder ? CustomOrder : Map.lastOrderInLayerPin;
		}
	}

	private void OnDisable()
	{
		if (Map != null && Map.Icons != null && Data != null && Map.Icons.Contains(Data))
		{
			Map.Icons.Remove(Data);
		}
	}
}
