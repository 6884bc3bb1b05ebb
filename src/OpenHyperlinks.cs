using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMPro.TMP_Text))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler
{
	private Camera camera;

	private TMPro.TMP_Text _text;
	public TMPro.TMP_Text Text
	{
		get
		{
			if (_text == null)
			{
				_text = GetComponent<TMPro.TMP_Text>();
			}

			return _text;
		}
	}
	
	private void Start()
	{
		// Screen-space overlay canvases need a null camera for TMP hit tests.
		if (Text.canvas.renderMode == RenderMode.ScreenSpaceOverlay)
		{
			camera = null;
			return;
		}
		
		camera = Text.canvas.worldCamera;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// Hit test uses the current mouse position, not the click event position.
		var linkId = TMPro.TMP_TextUtilities.FindIntersectingLink (Text, Input.mousePosition, camera);
		
		if (linkId != -1) { // was a link clicked?
			TMPro.TMP_LinkInfo linkInfo = Text.textInfo.linkInfo [linkId];
 
			// open the link id as a url, which is the metadata we added in the text field
			Application.OpenURL (linkInfo.GetLinkID());
		}
	}
}
