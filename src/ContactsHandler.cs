/*
 * Loads and shows the user's contact list and runs friend matching for a chat client built on
 * Unity UI. Init copies the server URL, canvases and loading widgets from the login handler, then
 * waits on GetContacts. GetContacts fetches colon-separated lines from the server and fills
 * parallel arrays plus one instantiated card per contact. Tapping a card hands that row's values
 * to the messenger handler. FindButton, FindAFriend and Search drive the server-side search flag,
 * which the string sSearching mirrors in the button's look. MinAge and MaxAge clamp the age
 * preference fields.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

[System.Serializable]
public class ContactsHandler : MonoBehaviour {

	//Gets URL
	public string sURL;
	/// <summary>
	/// Must be set before Init runs, since Init and the age checks read URL, age, name and shared
	/// UI objects from it.
	/// </summary>
	public LogInHandler scLoginHandler;

	public string sName;
	/// <summary>
	/// These arrays run in parallel: index i in each holds a field of the i-th line from
	/// getcontacts.php and matches the card whose GameObject name is i.
	/// </summary>
	public string[] sYourNicks;
	public string[] sContacts;
	public GameObject[] oContacts;
	public string[] sNicks;
	public string[] sTexts;
	public string[] sTimes;
	public string[] sRead;
	public string[] sPushkeys;

	public GameObject oContactItem;
	public GameObject oContactsSection;

	public GameObject oLoginCanvas;
	public GameObject oContactsCanvas;
	public GameObject oMessengerCanvas;
	public GameObject oOverlayCanvas;
	public GameObject oPreferencesCard;
	public GameObject oFindButton;
	/// <summary>
	/// Default adult range; Init narrows it to 13 to 17 when the logged-in age is under 18.
	/// </summary>
	public string sMinAge = "18";
	public string sMaxAge = "99";
	public string sGenderPreference = "Any";
	/// <summary>
	/// Holds the text "true" or "false" as last confirmed by the server through Search; Init and
	/// FindButton read it.
	/// </summary>
	public string sSearching;

	public GameObject oLoadingPanel;
	public Text scLoadingText;
	public Text scLoadingSubtext;

	public SizeHandler scSizeHandler;
	public float fUserListHeight;

	public GameObject oIndicator;
	public GameObject oFindIndicator;

	public GameObject oStartHere;

	public MessageHandler scMessengerHandler;

	public GameObject oGenderPreference;

	//Initializing the asset, gather the global variables: URL and Age
	//Also gather the contacts list
	public IEnumerator Init()
	{
		// Card height from the size handler; it sets both each card's height and the vertical
		// spacing between cards.
		fUserListHeight = scSizeHandler.fUserListHeight;

		//Getting server address
		sURL = scLoginHandler.sURL;

		//Set restricted age preferences
		if (int.Parse(scLoginHandler.sAge) < 18) {
			sMinAge = "13";
			sMaxAge = "17";
		}

		//Gets the canvases  
		oLoginCanvas = scLoginHandler.oLoginCanvas;
		oContactsCanvas = scLoginHandler.oContactsCanvas;
		oMessengerCanvas = scLoginHandler.oMessengerCanvas;
		oOverlayCanvas = scLoginHandler.oOverlayCanvas;


		oLoadingPanel = scLoginHandler.oLoadingPanel;
		scLoadingText = scLoginHandler.scLoadingText;
		scLoadingSubtext = scLoginHandler.scLoadingSubtext;
		oIndicator = scLoginHandler.oIndicator;

		// Child 1 and the find indicator show the searching state, child 0 the idle state; Search
		// repeats the same switch after each server change.
		if (sSearching == "true") {
			oFindButton.transform.GetChild (1).gameObject.active = true;
			oFindButton.transform.GetChild (0).gameObject.active = false;
			oFindIndicator.active = true;

			// ColorBlock is a struct, so each color is edited on a copy and assigned back to the
			// Button for the change to apply.
			ColorBlock normalColors = oFindButton.GetComponent<Button> ().colors;
			normalColors.normalColor = new Color (1f, 112 / 255f, 112 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = normalColors;

			ColorBlock highlightedColors = oFindButton.GetComponent<Button> ().colors;
			highlightedColors.highlightedColor = new Color (1f, 112 / 255f, 112 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = highlightedColors;

			ColorBlock pressedColors = oFindButton.GetComponent<Button> ().colors;
			pressedColors.pressedColor = new Color (251 / 255f, 27 / 255f, 27 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = pressedColors;
		} else {
			oFindButton.transform.GetChild (1).gameObject.active = false;
			oFindButton.transform.GetChild (0).gameObject.active = true;
			oFindIndicator.active = false;

			ColorBlock normalColors = oFindButton.GetComponent<Button> ().colors;
			normalColors.normalColor = new Color (112 / 255f, 196 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = normalColors;

			ColorBlock highlightedColors = oFindButton.GetComponent<Button> ().colors;
			highlightedColors.highlightedColor = new Color (112 / 255f, 196 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = highlightedColors;

			ColorBlock pressedColors = oFindButton.GetComponent<Button> ().colors;
			pressedColors.pressedColor = new Color (27 / 255f, 158 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = pressedColors;
		}

		// The overlay and loading panel stay up for the whole contact fetch, and are hidden
		// afterwards even when that fetch fails.
		oOverlayCanvas.active = true;
		oLoadingPanel.active = true;
		scLoadingText.text = "Loading Friends";
		oIndicator.active = true;

		scLoadingSubtext.text = "Wow, you're popular!";

		//Gets the contacts and associated texts
		yield return StartCoroutine (GetContacts ());

		oOverlayCanvas.active = false;
		oLoadingPanel.active = false;
		oIndicator.active = false;

		// FirstTime defaults to 1, so the start-here prompt appears until StartHereTap stores 0.
		if (PlayerPrefs.GetInt ("FirstTime", 1) == 1) {
			oOverlayCanvas.active = true;
			oStartHere.active = true;
		}

	}

	public virtual void StartHereTap()
	{
		PlayerPrefs.SetInt ("FirstTime", 0);
		PlayerPrefs.Save ();

		oStartHere.active = false;

		oOverlayCanvas.active = false;
	}

	//The servers contact list
	public IEnumerator GetContacts()
	{
		// Each response line reads contact:nick:text:time:yournick:read and ends in a newline; the
		// name parameter is appended without URL escaping.
		sName = scLoginHandler.sName;

		string sGetContactsURL = sURL + "getcontacts.php?" +
			"name=" + scLoginHandler.sName;

		WWW www = new WWW(sGetContactsURL);

		//Only continue when the asset is successfully loaded
		yield return www;
		// On a network error the arrays and cards from the previous load stay as they were.
		if (www.error != null) {
			yield break;
		}

		//First count the number of lines in the string returned by getcontacts.php
		int iNumberOfLines = 0;
		// The arrays are sized by newline count, so each record has to end with a newline to be
		// counted.
		for (int i = 0; i < www.text.Length; i++) {
			if (www.text.Substring (i, 1) == "\n")
				iNumberOfLines++;
		}

		//Initialize the arrays for each line to be pieced off
		sContacts = new string[iNumberOfLines];

		//Adjust the number of contacts displayed by adding and subtracting gameobjects 
		if (oContacts.Length != iNumberOfLines) {
			//Remove the old gameobjects, the cards are all made anew below
			for (int i = 0; i < oContacts.Length; i++)
				Destroy (oContacts [i]);
			//Initialize empty array of gameobjects to store all of the user messenger display cards
			oContacts = new GameObject[iNumberOfLines];
			// With a changed count every card is rebuilt, so the section height goes back to zero
			// and grows by one card height per new card below.
			Vector2 vSectionSize = oContactsSection.GetComponent<Image>().rectTransform.sizeDelta;
			vSectionSize.y = 0;
			oContactsSection.GetComponent<Image>().rectTransform.sizeDelta = vSectionSize;
		}

		sNicks = new string[iNumberOfLines];
		sYourNicks = new string[iNumberOfLines];
		sTexts = new string[iNumberOfLines];
		sTimes = new string[iNumberOfLines];
		sRead = new string[iNumberOfLines];
		sPushkeys = new string[iNumberOfLines];

		// iStart marks where the current field begins, iEnd counts characters since then including
		// the current one, iBegin is the record index and iOn is the field index within the
		// record.
		int iStart = 0;
		int iEnd = 0;
		int iBegin = 0;
		int iOn = 0;
		// Example: for "bob:Bob:hi:0:me:false\n" the first colon is at i=3 with iEnd=4, so
		// Substring(0, 3) yields "bob" without the colon.
		for (int i = 0; i < www.text.Length; i++) {
			iEnd++;

			//Find the end of the content being viewed
			if (www.text.Substring (i, 1) == ":") {
				if (iOn == 0) {
					bool bIsNew = false;

					// Cards are reused when the count is unchanged, and only missing ones are
					// instantiated and marked new.
					if (oContacts [iBegin] == null) {
						//Initialize each GameObject to add to the array
						oContacts [iBegin] = Instantiate (oContactItem) as GameObject;
						oContacts [iBegin].transform.parent = oContactsSection.transform;
						bIsNew = true;
					}

					//Set all of the proper spacing and scales
					RectTransform rContact = oContacts [iBegin].GetComponent<Image>().rectTransform;
					Vector2 vSize = rContact.sizeDelta;
					vSize.y = fUserListHeight;
					rContact.sizeDelta = vSize;
					// The card's name is its index, which ContactButton parses back to find this
					// row in the arrays.
					oContacts [iBegin].name = iBegin.ToString ();
					Vector2 vPosition = rContact.anchoredPosition;
					// Cards stack downward; with a height of 100 the card at index 2 sits at y =
					// -200.
					vPosition.y = -fUserListHeight * iBegin;
					rContact.anchoredPosition = vPosition;
					vSize = rContact.sizeDelta;
					// The card is stretched to the section's width and pinned to its left edge.
					vSize.x = oContacts [iBegin].transform.parent.GetComponent<Image>().rectTransform.sizeDelta.x;
					rContact.sizeDelta = vSize;
					vPosition = rContact.anchoredPosition;
					vPosition.x = 0;
					rContact.anchoredPosition = vPosition;

					if (bIsNew) {
						Vector2 vSectionSize = oContactsSection.GetComponent<Image>().rectTransform.sizeDelta;
						// Only new cards grow the section, so three new cards of height 100 leave
						// it 300 tall.
						vSectionSize.y = vSectionSize.y + fUserListHeight;
						oContactsSection.GetComponent<Image>().rectTransform.sizeDelta = vSectionSize;
					}

					sContacts [iBegin] = www.text.Substring (iStart, iEnd - 1);
					iEnd = 0;
					iStart = i + 1;
					iOn++;
				} else if (iOn == 1) {
					//The content is the contact's username so save that name in an array
					//This points to each contact's specified user messenger
					sNicks [iBegin] = WWW.UnEscapeURL(www.text.Substring (iStart, iEnd - 1));
					// The card prefab is read by child index: 3 is the name, 0 the message preview
					// and 1 the time.
					oContacts [iBegin].transform.GetChild (3).GetComponent<Text> ().fontSize = (int)scSizeHandler.fHeaderSize;

					// A single hard-coded contact name gets the owner font and a tinted color in
					// the name, preview, time and background.
					if (sContacts [iBegin] == "Bralazo") {
						oContacts [iBegin].transform.GetChild (3).GetComponent<Text> ().font = scMessengerHandler.OwnerFont;
						oContacts [iBegin].transform.GetChild (3).GetComponent<Text> ().text = "<color=#ffecac>Bralazo</color>";
					} else {
						oContacts [iBegin].transform.GetChild (3).GetComponent<Text> ().text = sNicks [iBegin];
					}

					iEnd = 0;
					iStart = i + 1;
					iOn++;
				} else if (iOn == 2) {
					//The content is the message that the contact send to the client
					sTexts [iBegin] = WWW.UnEscapeURL(www.text.Substring (iStart, iEnd - 1));
					oContacts [iBegin].transform.GetChild (0).GetComponent<Text>().fontSize = (int)scSizeHandler.fFontSize;

					if (sContacts [iBegin] == "Bralazo") {
						oContacts [iBegin].transform.GetChild (0).GetComponent<Text> ().font = scMessengerHandler.OwnerFont;
						// Previews longer than 105 characters are cut to their first 105 and
						// followed by "...".
						if (sTexts [iBegin].Length > 105) {
							oContacts [iBegin].transform.GetChild (0).GetComponent<Text> ().text = "<color=#ffecac>" + sTexts [iBegin].Substring (0, 105) + "...</color>";
						} else {
							oContacts [iBegin].transform.GetChild (0).GetComponent<Text> ().text = "<color=#ffecac>" + sTexts [iBegin] + "</color>";
						}
					}else if (sTexts [iBegin].Length > 105) {
						oContacts [iBegin].transform.GetChild (0).GetComponent<Text> ().text = sTexts [iBegin].Substring (0, 105) + "...";
					} else {
						oContacts [iBegin].transform.GetChild (0).GetComponent<Text> ().text = sTexts [iBegin];
					}

					iEnd = 0;
					iStart = i + 1;
					iOn++;
				} else if (iOn == 3) {
					//The content is the time that the message was sent to the client and converts it to local time to display 
					oContacts [iBegin].transform.GetChild (1).GetComponent<Text> ().fontSize = (int)scSizeHandler.fSubFontSize;
					sTimes [iBegin] = www.text.Substring (iStart, iEnd - 1);
					// The time field is milliseconds since the Unix epoch in UTC; Convert.ToInt64
					// throws if it is not a number.
					DateTime time = new DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
					time = time.AddMilliseconds (Convert.ToInt64 (sTimes [iBegin]));
					string sTime;
					// Messages from today show only the local time; older ones show local date and
					// time.
					if (time.ToLocalTime().ToShortDateString() != DateTime.UtcNow.ToLocalTime().ToShortDateString())
						sTime = time.ToLocalTime().ToShortDateString() + " " + time.ToLocalTime().ToShortTimeString();
					else
						sTime = time.ToLocalTime().ToShortTimeString();

					if (sContacts [iBegin] == "Bralazo") {
						oContacts [iBegin].transform.GetChild (1).GetComponent<Text> ().font = scMessengerHandler.OwnerFont;
						oContacts [iBegin].transform.GetChild (1).GetComponent<Text> ().text = "<color=#ffecac>" + sTime + "</color>";
					} else {
						oContacts [iBegin].transform.GetChild (1).GetComponent<Text> ().text = sTime;
					}

					iEnd = 0;
					iStart = i + 1;
					iOn++;
				} else if (iOn == 4) {
					//The client's username, just in case the client changes their name during the session
					sYourNicks [iBegin] = www.text.Substring (iStart, iEnd - 1);
					iEnd = 0;
					iStart = i + 1;
					iOn++;
				}
			}

			//Find the end of the line
			if (www.text.Substring (i, 1) == "\n") {
				// The last field runs up to the newline; "false" marks the message unread and
				// picks the highlighted background.
				sRead [iBegin] = www.text.Substring (iStart, iEnd - 1);
				if (sContacts[iBegin] == "Bralazo") {
					if (sRead [iBegin] == "false") {
						oContacts [iBegin].GetComponent<Image>().color = new Color (0.5f, 0.25f, 0.25f, 1f);
					} else {
						oContacts [iBegin].GetComponent<Image>().color = new Color (0.25f, 0.25f, 0.25f, 1f);
					}
				} else {
					if (sRead [iBegin] == "false") {
						oContacts [iBegin].GetComponent<Image>().color = new Color (0.831f, 0.929f, 1f, 1f);
					} else {
						oContacts [iBegin].GetComponent<Image>().color = new Color (1f, 1f, 1f, 1f);
					}
				}
				iEnd = 0;
				iStart = i + 1;
				// The record index advances and the field counter resets, so the next colon starts
				// a new card.
				iBegin++;
				iOn = 0;
			}
		}
	}
	//When each user message display card is tapped, open that chat by passing the corresponding contact's details
	public virtual void ContactButton(GameObject oParent)
	{

		// The tapped card's name is the row index written by GetContacts, so all four arrays are
		// read at that same position.
		OpenContact (sContacts [int.Parse (oParent.name)], sNicks [int.Parse (oParent.name)], sPushkeys [int.Parse (oParent.name)], sYourNicks [int.Parse (oParent.name)]);
	}

	//Open the specific contact's chat room
	public virtual void OpenContact(string sContact, string sNick, string sContactPushkey, string sYourNick)
	{
		oMessengerCanvas.active = true;
		oContactsCanvas.active = false;

		// The messenger handler's fields are set before its Init is started, since that coroutine
		// is launched only after these assignments.
		scMessengerHandler.sContact = sContact;
		scMessengerHandler.sNick = sNick;
		scMessengerHandler.sYourNick = sYourNick;
		scMessengerHandler.sContactPushkey = sContactPushkey;

		StartCoroutine (scMessengerHandler.Init ());
	}

	public virtual void LoadMessages()
	{
		string sGetMessages = sURL + "getmessages.php?";
	}

	public virtual void FindButton()
	{
		// Only the exact text "false" opens the preferences card; any other value, including an
		// unset one, asks the server to stop searching.
		if (sSearching == "false") {
			oOverlayCanvas.active = true;
			oPreferencesCard.transform.parent.gameObject.active = true;
			// The card is filled from the stored preferences, and only the toggle matching
			// sGenderPreference is switched on.
			oPreferencesCard.transform.FindChild ("Age").FindChild ("Min").GetComponent<InputField> ().text = sMinAge;
			oPreferencesCard.transform.FindChild ("Age").FindChild ("Max").GetComponent<InputField> ().text = sMaxAge;
			if(sGenderPreference == "Male") oPreferencesCard.transform.FindChild ("Gender").FindChild ("Male").GetComponent<Toggle> ().isOn = true;
			if(sGenderPreference == "Female") oPreferencesCard.transform.FindChild ("Gender").FindChild ("Female").GetComponent<Toggle> ().isOn = true;
			if(sGenderPreference == "Any") oPreferencesCard.transform.FindChild ("Gender").FindChild ("Any").GetComponent<Toggle> ().isOn = true;
		} else {
			StartCoroutine (Search ("false"));
		}
	}

	public virtual void OkPreferencesButton()
	{
		// The preferences card only edits the fields through GenderSelect, MinAge and MaxAge; this
		// sends them to the server and starts matching.
		StartCoroutine (FindAFriend());
	}

	public virtual void CancelPreferencesButton()
	{
		oPreferencesCard.transform.parent.gameObject.active = false;
        oOverlayCanvas.active = false;
	}

	public virtual IEnumerator FindAFriend()
	{
		oPreferencesCard.transform.parent.gameObject.active = false;

		// The overlay is already up from FindButton, so only the loading panel and indicator are
		// added here.
		oLoadingPanel.active = true;
		scLoadingText.text = "Updating Preferences";
		oIndicator.active = true;
		scLoadingSubtext.text = "Prepping the search engine!!";

		string sAge = scLoginHandler.sAge;
		string sGender = scLoginHandler.sGender;

		string sPreferencesURL = sURL + "updatepreferences.php?" +
			"name=" + sName +
			"&preference=" + sGenderPreference +
			"&minage=" + sMinAge +
			"&maxage=" + sMaxAge;
		WWW www = new WWW (sPreferencesURL);

		yield return www;
		// Each failed request hides the overlay, panel and indicator before stopping, leaving
		// preferences and search state as they were.
		if (www.error != null) {
			oOverlayCanvas.active = false; oLoadingPanel.active = false; oIndicator.active = false;
			yield break;
		}

		//Ask the server for someone matching the preferences
		string sFindFriendURL = sURL + "findfriend.php?" +
			"age=" + sAge +
			"&gender=" + sGender +
			"&minage=" + sMinAge +
			"&maxage=" + sMaxAge +
			"&preference=" + sGenderPreference;

		www = new WWW (sFindFriendURL);

		yield return www;
		if (www.error != null) {
			oOverlayCanvas.active = false; oLoadingPanel.active = false; oIndicator.active = false;
			yield break;
		}

		//The response is the name of the person that is a pair 
		if (www.text == "%Empty") {
			//Nobody found, keep searching
			StartCoroutine (Search ("true"));
		} else {
			//A match was found, take that person out of the search

			string sContact = www.text;
			// The matched user's search flag is set to false, and the result of this request is
			// not checked.
			string sSearchURL = sURL + "search.php?" +
				"name=" + sContact +
				"&search=" + "false";

			www = new WWW (sSearchURL);

			yield return www;
			
			bool bExists = false;

			// A linear scan of the loaded contacts keeps an existing contact from being added
			// twice.
			for (int i = 0; i < sContacts.Length; i++) {
				if (sContacts [i] == sContact) {
					bExists = true; break;
				}
			}

			if (!bExists) {
				string sPushkey = null;

				// The contact is created in both directions, each waited on in turn, so both users
				// list each other.
				yield return StartCoroutine (CreateContact (sContact, sName));
				yield return StartCoroutine (CreateContact (sName, sContact));

				string sGetPushkey = sURL + "getpushkey.php?" +
					"name=" + sContact;

				www = new WWW (sGetPushkey);

				yield return www;

				sPushkey = www.text;

				//Notifies the new friend, if the server gave a push key
				if (www.error == null && sPushkey != string.Empty)
					scMessengerHandler.FriendPush (sPushkey);

				// The list is reloaded so the new contact's card is there before the success
				// message is shown for three seconds.
				yield return StartCoroutine (GetContacts ());

				scLoadingText.text = "New Friend Found";
				oIndicator.active = false;
				scLoadingSubtext.text = "Say hello!\t";

				yield return new WaitForSeconds (3);
			} else {
				// Already a contact, keep searching
				StartCoroutine(Search("true"));
			}
		}
		oOverlayCanvas.active = false;
		oLoadingPanel.active = false;
		oIndicator.active = false;
	}

	public virtual IEnumerator CreateContact(string sSender, string sReceiver)
	{
		// Every contact made this way gets the nickname "Stranger"; the names go into the query
		// string unescaped.
		string sAddContactURL = sURL + "addcontact.php?name=" + sSender +
			"&contact=" + sReceiver +
			"&nick=" + "Stranger";

		//Add the contact on the server
		WWW www = new WWW (sAddContactURL);

		//Only continue when the asset is successfully loaded
		yield return www;
		if (www.error != null) {
			yield break;
		}
	}

	public virtual IEnumerator Search(string sBool)
	{
		string sSearchURL = sURL + "search.php?" +
			"name=" + sName +
			"&search=" + sBool;

		WWW www = new WWW(sSearchURL);

		yield return www;
		// sSearching and the button only change after the server accepts the request, so a failed
		// call leaves both on the previous state.
		if (www.error != null)
			yield break;

		sSearching = sBool;
		if (sBool == "true") {
			oFindButton.transform.GetChild (1).gameObject.active = true;
			oFindButton.transform.GetChild (0).gameObject.active = false;
			oFindIndicator.active = true;

			ColorBlock normalColors = oFindButton.GetComponent<Button> ().colors;
			normalColors.normalColor = new Color (1f, 112 / 255f, 112 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = normalColors;

			ColorBlock highlightedColors = oFindButton.GetComponent<Button> ().colors;
			highlightedColors.highlightedColor = new Color (1f, 112 / 255f, 112 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = highlightedColors;

			ColorBlock pressedColors = oFindButton.GetComponent<Button> ().colors;
			pressedColors.pressedColor = new Color (251 / 255f, 27 / 255f, 27 / 255f, 1f);
			oFindButton.GetComponent<Button> ().colors = pressedColors;
		} else {
			oFindButton.transform.GetChild (1).gameObject.active = false;
			oFindButton.transform.GetChild (0).gameObject.active = true;
			oFindIndicator.active = false;

			ColorBlock normalColors = oFindButton.GetComponent<Button> ().colors;
			normalColors.normalColor = new Color (112 / 255f, 196 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = normalColors;

			ColorBlock highlightedColors = oFindButton.GetComponent<Button> ().colors;
			highlightedColors.highlightedColor = new Color (112 / 255f, 196 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = highlightedColors;

			ColorBlock pressedColors = oFindButton.GetComponent<Button> ().colors;
			pressedColors.pressedColor = new Color (27 / 255f, 158 / 255f, 1f, 1f);
			oFindButton.GetComponent<Button> ().colors = pressedColors;
		}
	}

	public void GenderSelect(string sGender)
	{
		// Stores the choice without checking it; FindButton only recognises "Male", "Female" and
		// "Any" when restoring the toggles.
		sGenderPreference = sGender;
	}

	public void MinAge(InputField uiInput)
	{
		// An emptied field falls back to the last accepted minimum.
		if (uiInput.text == string.Empty) {
			uiInput.text = sMinAge;
		}

		if (int.Parse (scLoginHandler.sAge) < 18) {
			// The first child's InputField text is set to the lowest allowed minimum for the
			// user's age group.
			uiInput.transform.GetChild (0).GetComponent<InputField> ().text = "13";
		} else {
			uiInput.transform.GetChild (0).GetComponent<InputField> ().text = "18";
		}
		
		// Example: an adult entering 15 gets 18, a minor entering 10 gets 13, and any entry of 18
		// or more above the current maximum drops to that maximum.
		if (int.Parse (uiInput.text) < 18) {
			if (int.Parse (scLoginHandler.sAge) >= 18) {
				uiInput.text = "18";
			} else {
				if (int.Parse (uiInput.text) < 13) {
					uiInput.text = "13";
				}
			}
		} else if (int.Parse (uiInput.text) > int.Parse(sMaxAge)) {
			uiInput.text = sMaxAge;
		}

		// Non-numeric text makes int.Parse throw above, so this assignment is reached only with a
		// number.
		sMinAge = uiInput.text;
	}

	public void MaxAge(InputField uiInput)
	{
		// An emptied field falls back to the last accepted maximum.
		if (uiInput.text == string.Empty) {
			uiInput.text = sMaxAge;
		}
		
		if (int.Parse (scLoginHandler.sAge) < 18) {
			uiInput.transform.GetChild (0).GetComponent<InputField> ().text = "17";
		} else {
			uiInput.transform.GetChild (0).GetComponent<InputField> ().text = "99";
		}


		// Example: a minor entering 25 gets 17, while an adult's value of 18 or more is kept with
		// no upper cap; below 18 it is raised to the current minimum, so an adult with minimum 18
		// entering 16 gets 18.
		if (int.Parse (uiInput.text) >= 18) {
			if (int.Parse (scLoginHandler.sAge) < 18) {
				uiInput.text = "17";
			} 
		} else if (int.Parse (uiInput.text) < int.Parse (sMinAge)) {
			uiInput.text = sMinAge;
		}

		sMaxAge = uiInput.text;
	}

	public virtual void LogoutButton()
	{
		oContactsCanvas.active = false;

		// Clears the stored login flag, name and password so a restart does not log back in, then
		// returns to the login canvas.
		PlayerPrefs.SetInt ("LoggedIn", 0);

		PlayerPrefs.SetString ("sName", string.Empty);
		PlayerPrefs.SetString ("sPassword", string.Empty);

		PlayerPrefs.Save ();

		oLoginCanvas.active = true;
	}
}
