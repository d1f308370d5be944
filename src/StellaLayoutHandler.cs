/*
 * Sizes and places a phone-style chat interface from the screen's pixel density. SizeHandler's
 * Start coroutine reads Screen.dpi and works out the screen size in inches. It then calls
 * PhoneLayout, which scales bar heights, font sizes, offsets and the popup by dpi/160, and hands a
 * scroll goal to scContents. One frame later, it stretches four fixed panels to the full screen
 * height. ShadowHandler only caches two Image references at Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.EventSystems;  

[System.Serializable]

public class ShadowHandler : MonoBehaviour {
	/// <summary>
	/// Must be assigned in the inspector before Start runs, because Start calls GetComponent on it.
	/// </summary>
	public GameObject oParent;
	public Image uiParent;
	public Image uiImage;

	// Use this for initialization  
	public void Start () {
		// Replaces any inspector-set value with the Image on this same object.
		uiImage	= transform.GetComponent<Image>();
		uiParent	= oParent.GetComponent<Image>();
	}
	// Update is called once per frame  
	public void Update () {

	}

}



[System.Serializable]

public class SizeHandler : MonoBehaviour {
	public float fScreenDPI;
	public float fRatio;
	public float fFontRatio;
	/// <summary>
	/// Physical screen size in inches, filled in by Start.
	/// </summary>
	public Vector2 fRealScreenSize;
	public int iLayoutSize;

	// Use this for initialization  
	public IEnumerator Start () {
		fScreenDPI			= Screen.dpi;
		// Screen.dpi is not usable in the Windows editor, nor where the engine reports none (0), so a
		// fixed density stands in there; otherwise fRealScreenSize would divide by that value.
		if ( Application.platform == RuntimePlatform.WindowsEditor || fScreenDPI == 0 ) fScreenDPI = 256.0f;
		// Example: 1080x1920 pixels at 480 dpi gives 2.25 x 4.0 inches; in the editor at 256 dpi
		// the same screen gives about 4.2 x 7.5.
		fRealScreenSize.x	= Screen.width/fScreenDPI;
		fRealScreenSize.y	= Screen.height/fScreenDPI;

		// The layout runs first, then Start pauses one frame, so the four fixed panels below are
		// sized only on the next frame.
		PhoneLayout();
		yield return null;

		// Each panel is anchored to its parent's top edge with no inset and given a height of
		// Screen.height.
		scLoginFixedPanel.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Screen.height );
		scContactsFixedPanel.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Screen.height );
		scMessengerFixedPanel.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Screen.height );
		scOverlayFixedPanel.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Screen.height );
	}

	public Image uiLoginLogo;
	public Image uiContactsAppBar;
	public Image uiContactsBottomBar;
	public Image uiContactsAppIcon;
	public Text uiContactsAppName;
	public Image uiContactsAppLogout;

	public Image uiMessengerAppBar;
	public Image uiMessengerBottomBar;
	public Image uiMessengerAppIcon;
	public Text uiMessengerAppName;
	public Image uiMessengerAppOption;

	public Image uiContactsArea;
	public Image uiMessengerArea;

	public Image uiContactsFloatingButton;

	public Text uiLoadingPanelHeader;
	public Text uiLoadingPanelFont;

	public Text uiPreferenceTitle;
	public Text uiOptionsTitle;
	public Text uiOptionsNickTitle;
	public Text uiOptionsNickPlaceholder;
	public Text uiOptionsNickText;

	public Text uiMessagePlaceholder;
	public Text uiMessageInput;

	public Image uiPopupPanel;
	public Text uiPopupTitle;
	public Text uiPopupText;

	public Image uiLoginButton;
	public Image uiCancelButton;
	public Image uiRegisterButton;

	public float fUserListHeight;
	public float fFontSize;
	public float fHeaderSize;
	public float fSubFontSize;
	
	
	/// <summary>
	/// Receives fGoalPoint from PhoneLayout.
	/// </summary>
	public Contents scContents;

	public Image scLoginFixedPanel;
	public Image scContactsFixedPanel;
	public Image scMessengerFixedPanel;
	public Image scOverlayFixedPanel;

	

	/// <summary>
	/// Values here are density-independent units times fRatio, with 160 dpi as ratio 1. At 480 dpi
	/// the ratio is 3: the app bar is 168 and the fonts are 54, 72 and 42. At the editor's 256 dpi
	/// the ratio is 1.6: the bar is 89.6 (rounded to 90 where rounded) and the fonts are 29, 38 and
	/// 22.
	/// </summary>
	public void PhoneLayout () {
		fRatio				= fScreenDPI / 160f;

		float	fAppBarHeight		= 56 * fRatio;

		fUserListHeight		= 96 * fRatio;
		fFontSize			= Mathf.Round(18 * fRatio);
		fHeaderSize			= Mathf.Round(24 * fRatio);
		fSubFontSize		= Mathf.Round(14 * fRatio);

		float	fPopupHeight		= 144 * fRatio;
		var popupSize		= uiPopupPanel.rectTransform.sizeDelta;
		popupSize.y			= fPopupHeight;
		uiPopupPanel.rectTransform.sizeDelta	= popupSize;
		var popupPosition	= uiPopupPanel.rectTransform.anchoredPosition;
		// The popup is moved up from its anchor by its own new height, for example 230.4 at ratio
		// 1.6.
		popupPosition.y		= uiPopupPanel.rectTransform.sizeDelta.y;
		uiPopupPanel.rectTransform.anchoredPosition = popupPosition;

		
		// The sizes were already rounded, so the int casts drop nothing.
		uiPopupTitle.fontSize = (int)(fHeaderSize);
		uiPopupText.fontSize = (int)(fFontSize);
		
		uiLoadingPanelHeader.fontSize = (int)(fFontSize);
		uiLoadingPanelFont.fontSize = (int)(fSubFontSize);
		
		uiPreferenceTitle.fontSize = (int)(fHeaderSize);
		uiOptionsTitle.fontSize = (int)(fHeaderSize);
		uiOptionsNickTitle.fontSize = (int)(fFontSize);
		uiOptionsNickPlaceholder.fontSize = (int)(fFontSize);
		uiOptionsNickText.fontSize = (int)(fFontSize);
		
		// One twentieth of the screen height, negated; for example, -96 on a 1920-pixel screen.
		scContents.fGoalPoint = -(Screen.height / 20.0f);
		
		uiMessageInput.fontSize = (int)(fFontSize);
		uiMessagePlaceholder.fontSize = (int)(fFontSize);

		// The top and bottom bars get the rounded bar height and are pinned to their parent's top
		// and bottom edges.
		uiContactsAppBar.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Mathf.Round(fAppBarHeight ) 		);
		uiContactsBottomBar.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, 0, Mathf.Round(fAppBarHeight) 	);

		float fIconOffset	= Mathf.Round(16 * fRatio);
		var iconPosition	= uiContactsAppIcon.rectTransform.anchoredPosition;
		iconPosition.x		= fIconOffset;
		uiContactsAppIcon.rectTransform.anchoredPosition	= iconPosition;
		// Width is set to the icon's current height, making it square; this uses the rect as it
		// stands at this point.
		var fIconWidth		= uiContactsAppIcon.rectTransform.rect.height;
		var iconSize		= uiContactsAppIcon.rectTransform.sizeDelta;
		iconSize.x		= fIconWidth;
		uiContactsAppIcon.rectTransform.sizeDelta	= iconSize;

		var	fNameOffset	= Mathf.Round(64 * fRatio);
		var namePosition	= uiContactsAppName.rectTransform.anchoredPosition;
		namePosition.x		= fNameOffset;
		uiContactsAppName.rectTransform.anchoredPosition	= namePosition;

		// A negative x moves the button left of its anchor by 16 units scaled by fRatio.
		var fLogoutOffset	= Mathf.Round(-16 * fRatio);
		var logoutPosition	= uiContactsAppLogout.rectTransform.anchoredPosition;
		logoutPosition.x		= fLogoutOffset;
		uiContactsAppLogout.rectTransform.anchoredPosition	= logoutPosition;
		var fLogoutWidth	= uiContactsAppLogout.rectTransform.rect.height;
		var logoutSize		= uiContactsAppLogout.rectTransform.sizeDelta;
		logoutSize.x		= fLogoutWidth;
		uiContactsAppLogout.rectTransform.sizeDelta	= logoutSize;

		// The bottom edge stays flush with the parent, and the top edge is pulled down by the
		// rounded bar height, for example -90 at ratio 1.6.
		float fBottomArea	= 0;
		var offsetMin		= uiContactsArea.rectTransform.offsetMin;
		offsetMin.y			= fBottomArea;
		uiContactsArea.rectTransform.offsetMin		= offsetMin;
		var fTopArea		= Mathf.Round(-fAppBarHeight);
		var offsetMax		= uiContactsArea.rectTransform.offsetMax;
		offsetMax.y			= fTopArea;
		uiContactsArea.rectTransform.offsetMax		= offsetMax;

		uiMessengerAppBar.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, Mathf.Round(fAppBarHeight) );
		uiMessengerBottomBar.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, 0, Mathf.Round(fAppBarHeight) );

		// Both calls set the same vertical axis, so the second one wins. The area ends up anchored
		// to the bottom, with an inset of the unrounded bar height and a height of Screen.height
		// minus twice the rounded bar height: at 1920 and ratio 1.6, that is inset 89.6 and height
		// 1740.
		uiMessengerArea.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, fAppBarHeight, Screen.height-Mathf.Round(fAppBarHeight)*2 );
		uiMessengerArea.rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, fAppBarHeight, Screen.height-Mathf.Round(fAppBarHeight)*2 );

		// Positions and squares the messenger icon, name and option button the same way as their
		// contacts counterparts.
		var fMessengerIconOffset		= Mathf.Round(16 * fRatio);
		var messengerIconPosition	= uiMessengerAppIcon.rectTransform.anchoredPosition;
		messengerIconPosition.x		= fMessengerIconOffset;
		uiMessengerAppIcon.rectTransform.anchoredPosition	= messengerIconPosition;
		var fMessengerIconWidth		= uiMessengerAppIcon.rectTransform.rect.height;
		var messengerIconSize		= uiMessengerAppIcon.rectTransform.sizeDelta;
		messengerIconSize.x		= fMessengerIconWidth;
		uiMessengerAppIcon.rectTransform.sizeDelta	= messengerIconSize;
		
		var	fMessengerNameOffset	= Mathf.Round(64 * fRatio);
		var messengerNamePosition	= uiMessengerAppName.rectTransform.anchoredPosition;
		messengerNamePosition.x		= fMessengerNameOffset;
		uiMessengerAppName.rectTransform.anchoredPosition	= messengerNamePosition;

		var fOptionOffset	= Mathf.Round(-16 * fRatio);
		var optionPosition	= uiMessengerAppOption.rectTransform.anchoredPosition;
		optionPosition.x		= fOptionOffset;
		uiMessengerAppOption.rectTransform.anchoredPosition	= optionPosition;
		var fOptionWidth	= uiMessengerAppOption.rectTransform.rect.height;
		var optionSize		= uiMessengerAppOption.rectTransform.sizeDelta;
		optionSize.x		= fOptionWidth;
		uiMessengerAppOption.rectTransform.sizeDelta	= optionSize;
	}
	
	/// <summary>
	/// Has no body; Start calls only PhoneLayout.
	/// </summary>
	public void TabletLayout () {

	}

}
