/*
 * Shows the name of the street under the map cursor each frame while its map icon is selected.
 * Selecting the icon turns the per-frame raycast on, and deselecting turns it off and hides the
 * info panel.
 */
using Lanmevia;
using UnityEngine;

public class MapStreetIndicator : MapIconController
{
    #region Unity Functions

    private bool checkStreetRaycast;

    private void OnEnable()
    {
        OnIconSelected.AddListener(ShowStreet);
        OnIconDeselected.AddListener(HideStreet);
    }

    private void OnDisable()
    {
        OnIconSelected.RemoveListener(ShowStreet);
        OnIconDeselected.RemoveListener(HideStreet);
    }

    private void Update()
    {
        if (checkStreetRaycast)
        {
            UpdateStreetInfo();
        }
    }

    #endregion

    #region Class Functions

    private void UpdateStreetInfo()
    {
        var cursorPosition = Singleton<MapIconManager>.Instance.GetCursorWorldPosition();

        RaycastHit[] hits = null;

        // Casts straight up from the cursor's world position over unlimited distance on all
        // layers, with trigger colliders included.
        hits = Physics.RaycastAll(new Ray(cursorPosition, Vector3.up), Mathf.Infinity, ~0,
                                  QueryTriggerInteraction.Collide);

        var successfulHit = false;
        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];

            var t = hit.collider.GetComponent<StreetChangeTriggerSimple>();

            if (t != null && !IsZoomActive)
            {
                // Enum names become display text by turning underscores into spaces, so Elm_Road
                // shows as Elm Road.
                var text = t.Street.ToString();

                text = text.Replace('_', ' ');

                // When several street triggers are hit, each calls ShowInfo in turn, so the last
                // hit's name is the one left shown.
                Singleton<MapIconManager>.Instance.ShowInfo(text, "");
                successfulHit = true;
            }
        }

        // The panel is hidden when no street was hit or while zoom is active.
        if (!successfulHit || IsZoomActive)
        {
            Singleton<MapIconManager>.Instance.HideInfo(true);
        }
    }

    private void ShowStreet()
    {
        checkStreetRaycast = true;
    }

    private void HideStreet()
    {
        checkStreetRaycast = false;
        Singleton<MapIconManager>.Instance.HideInfo();
    }

    #endregion
}
