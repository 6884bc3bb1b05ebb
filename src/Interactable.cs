/*
 * Plain data component holding interaction settings: type, spot, text lines, portrait and label
 * color.
 */
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour {

    public InteractableType Type;
	public Transform		InteractionSpot;
	public string[]			InteractionText;

	public Sprite	Portrait;
	public bool		PlayOnAwake;
	public Color	LabelColor = Color.white;

}
