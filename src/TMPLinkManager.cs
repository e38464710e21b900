/*
 * Makes link tags in a TextMeshProUGUI text clickable. LateUpdate records each frame which link
 * index the mouse is over, which isLinkHighlighted exposes. OnPointerClick resolves the clicked
 * link's ID and offers it to LinkClicked, which handles known IDs in-app; unhandled IDs are opened
 * as URLs.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPLinkManager : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI pTextMeshPro;
    private Canvas pCanvas;
    private Camera pCamera;
    
    // Temp for hover effect
    private int pCurrentLink = -1;
    public bool isLinkHighlighted { get { return pCurrentLink != -1; } }

    protected virtual void Awake()
    {
        pTextMeshPro = GetComponent<TextMeshProUGUI>();
        pCanvas = GetComponentInParent<Canvas>();

        // Overlay canvases need a null camera for the TMP hit tests; every other render mode uses
        // the canvas's worldCamera.
        if (pCanvas.renderMode == RenderMode.ScreenSpaceOverlay) pCamera = null;
        else pCamera = pCanvas.worldCamera;
    }

    private void LateUpdate()
    {
        // The link search runs only when the pointer is inside the text's rect; -1 means no link.
        int intersectingLink = TMP_TextUtilities.IsIntersectingRectTransform(pTextMeshPro.rectTransform, Input.mousePosition, pCamera) ? TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera) : -1;
        if (pCurrentLink != -1 && intersectingLink != pCurrentLink)
            pCurrentLink = -1;
        if (intersectingLink != -1 && intersectingLink != pCurrentLink)
            pCurrentLink = intersectingLink;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
            if (!LinkClicked(linkInfo.GetLinkID()))
                Application.OpenURL(linkInfo.GetLinkID());
        }
    }
    
    /// <summary>
    /// Returns true for IDs handled in-app, which here means only "firewallwarning". Any other ID
    /// returns false, so the caller opens it as a URL.
    /// </summary>
    public static bool LinkClicked(string linkID)
    {
        switch (linkID)
        {
            case "firewallwarning":
                PopupsManager.Dialog.Show(DialogPopup.Type.Info, "noCon_firewallWarning");
                return true;
            default:
                return false;
        }
    }
}
