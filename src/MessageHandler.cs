/*
 * Runs one chat conversation screen: it registers for push notifications, queues incoming
 * notification payloads for a popup shown through Contents, loads and lays out message history
 * from a web server, and sends new messages followed by a push to the contact. Init must run after
 * sContact and sNick are set. It copies the server URL and user name from ContactsHandler, finds
 * the contact's row in the contact list, and loads the full history with since "0" before starting
 * Loop. Loop then polls for newer messages while the messenger canvas stays active.
 * RetrieveMessages and Send share iTextPos, sLastMessageTime and the children of oMessageArea, and
 * each stacks bubbles downward from the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;
using UnityEngine.UI;
using Array = UnityScript.Lang.Array;

[Serializable]
public class MessageHandler : MonoBehaviour
{
	public Text uiContactLastMessage;

	public Text uiContactLastTime;

	public Image iContactsWindow;

	public Image iContactsArea;

	public Image iContactsScrollbar;

	public Image iContactsScrollHandle;

	public GameObject PopupWindow;

	public ScrollRect uiScrollArea;

	/// <summary>
	/// This device's OneSignal user id, filled by GetPushkey and sent as PlayerID in outgoing
	/// notification data.
	/// </summary>
	public string sPushkey;

	public string sContact;

	/// <summary>
	/// The contact's push id, read from getpushkey.php before every fetch and used as the only
	/// recipient in Send's notification.
	/// </summary>
	public string sContactPushkey;

	public string sNick;

	public string sName;

	public string sYourNick;

	public string sURL;

	public ContactsHandler scContactsHandler;

	public GameObject oMessageItemYou;

	public GameObject oMessageItemThem;

	public GameObject oMessageArea;

	public Scrollbar uiScrollbar;

	/// <summary>
	/// Epoch milliseconds, as text, of the newest message handled. "0" means nothing is loaded yet,
	/// so Loop idles.
	/// </summary>
	public string sLastMessageTime;

	/// <summary>
	/// Starts at "-1", which no parsed time equals, so the first layout pass with a loaded time
	/// scrolls to the bottom.
	/// </summary>
	public string sPreviousTime;

	public Contents scContents;

	/// <summary>
	/// FIFO of five-element payloads [contact, nick, player id, your nick, message]. Update removes
	/// one whenever Contents reports bDone.
	/// </summary>
	public Array dataList;

	public bool bSending;

	public Text uiTopBarName;

	public string sLastMessage;

	public InputField uiInputField;

	public Button uiSendButton;

	public Font OwnerFont;

	public Font DefaultFont;

	/// <summary>
	/// Time.time at which Loop may poll next. RetrieveMessages pushes it five seconds ahead each
	/// time it runs, so fetches started elsewhere also delay the next poll.
	/// </summary>
	public float fTimer;

	/// <summary>
	/// Running y offset for the next bubble, zero or negative and growing downward. Its negation is
	/// the message area's height.
	/// </summary>
	public int iTextPos;

	public InputField uiNickNameField;

	public GameObject oOptionsPanel;

	public MessageHandler()
	{
		this.sPushkey = string.Empty;
		this.sLastMessageTime = "0";
		this.sPreviousTime = "-1";
	}

	public virtual void Start()
	{
		this.dataList = new Array();
		// Registers HandleNotification as the receive callback. The ids arrive later through
		// GetPushkey.
		OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", new OneSignal.NotificationReceived(MessageHandler.HandleNotification));
		OneSignal.GetIdsAvailable(new OneSignal.IdsAvailable(this.GetPushkey));
		// Queues a fixed sample payload so the popup path runs in the Windows editor without a
		// real push.
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			this.Popup(new string[]
			{
				"Stranger",
				"Strang",
				"1234",
				"Stopal",
				"This is a test"
			});
		}
	}

	public virtual void GetPushkey(string userID, string pushToken)
	{
		// Only the user id is kept. The push token is ignored because other devices target this
		// one through include_player_ids.
		this.sPushkey = userID;
	}

	/// <summary>
	/// Static OneSignal callback. It reads the four data keys that Send and FriendPush write, in
	/// the array order Popup and replyAction expect, and locates the handler on the "EventSystem"
	/// object. If the app is active, the payload is queued as a popup. Otherwise the conversation
	/// is opened directly.
	/// </summary>
	private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		string[] data = new string[]
		{
			(string)additionalData["Contact"],
			(string)additionalData["Nick"],
			(string)additionalData["PlayerID"],
			(string)additionalData["YourNick"],
			message
		};
		MessageHandler scMessageHandler = GameObject.Find("EventSystem").GetComponent<MessageHandler>();
		if (isActive)
		{
			scMessageHandler.Popup(data);
		}
		else
		{
			scMessageHandler.replyAction(data);
		}
	}

	public virtual void Popup(string[] Data)
	{
		// Payloads for the conversation currently open and visible are skipped, because those
		// messages arrive through polling instead.
		if (Data[0] != this.sContact || !this.scContactsHandler.oMessengerCanvas.active)
		{
			this.dataList.Add(Data);
		}
	}

	/// <summary>
	/// Coroutine run when a conversation opens. Clearing uiContactLastMessage makes
	/// RetrieveMessages and Send wait until the contact's row has been found.
	/// </summary>
	public virtual IEnumerator Init()
	{
		this.sURL = this.scContactsHandler.sURL;
		this.sName = this.scContactsHandler.sName;
		this.uiNickNameField.text = this.sNick;
		this.uiContactLastMessage = null;
		// One fixed contact name gets the owner font, a coloured title and a dark top bar. Every
		// other contact gets the default font and the nickname.
		if (this.sContact == "Bralazo")
		{
			this.uiTopBarName.font = this.OwnerFont;
			this.uiTopBarName.text = "<color=#ffecac>Bralazo</color>";
			this.uiTopBarName.transform.parent.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
		}
		else
		{
			this.uiTopBarName.font = this.DefaultFont;
			this.uiTopBarName.text = this.sNick;
		}
		// The history is laid out again from the top, so the cursor restarts at zero.
		this.iTextPos = 0;
		if (this.scContactsHandler.sContacts.Length == 0)
		{
			yield return base.StartCoroutine(this.scContactsHandler.GetContacts());
		}
		// In a contact row, child 0 holds the last-message Text and child 1 holds the time Text.
		for (int i = 0; i < this.scContactsHandler.sContacts.Length; i++)
		{
			if (this.scContactsHandler.sContacts[i] == this.sContact)
			{
				this.uiContactLastMessage = this.scContactsHandler.oContacts[i].transform.GetChild(0).GetComponent<Text>();
				this.uiContactLastTime = this.scContactsHandler.oContacts[i].transform.GetChild(1).GetComponent<Text>();
			}
		}
		this.oOptionsPanel.active = false;
		// The full history has to finish first, so sLastMessageTime holds a real time before Loop
		// starts incremental polls.
		yield return base.StartCoroutine(this.RetrieveMessages("0"));
		base.StartCoroutine(this.Loop());
	}

	/// <summary>
	/// Ends once the messenger canvas is deactivated by BackButton, openAction or Block. Each frame
	/// it yields until fTimer passes, then fetches messages newer than sLastMessageTime. Because
	/// RetrieveMessages resets fTimer, the next poll comes five seconds after that fetch began.
	/// </summary>
	public virtual IEnumerator Loop()
	{
		this.fTimer = Time.time + 5f;
		while (this.scContactsHandler.oMessengerCanvas.active)
		{
			if (Time.time < this.fTimer)
			{
				yield return null;
			}
			else if (this.sLastMessageTime != "0")
			{
				yield return base.StartCoroutine(this.RetrieveMessages(this.sLastMessageTime));
			}
			else
			{
				yield return null;
			}
		}
	}

	public virtual void openAction()
	{
		// Switches canvases without destroying the message bubbles, unlike BackButton.
		this.scContactsHandler.oMessengerCanvas.active = false;
		this.scContactsHandler.oContactsCanvas.active = true;
	}

	public virtual void replyAction(string[] Data)
	{
		// Only the first four payload fields reach OpenContact. The message text at index 4 is not
		// passed.
		this.scContactsHandler.OpenContact(Data[0], Data[1], Data[2], Data[3]);
	}

	public virtual IEnumerator RetrievePushKey(object Contact)
	{
		string sPushkeyURL = this.sURL + "getpushkey.php?name=" + Contact;
		WWW www = new WWW(sPushkeyURL);
		yield return www;
		// The response body is used as the push id exactly as returned.
		this.sContactPushkey = www.text;
	}

	public virtual void OnValueChanged()
	{
		if (this.uiInputField.text == string.Empty)
		{
			this.uiSendButton.interactable = false;
		}
		else
		{
			this.uiSendButton.interactable = true;
		}
	}

	/// <summary>
	/// Shows at most one queued popup per frame, and only after Contents finishes the previous one,
	/// so popups appear one at a time in arrival order. Styling follows the open contact, sContact,
	/// rather than data[0].
	/// </summary>
	public virtual void Update()
	{
		if (this.dataList.length > 0 && this.scContents.bDone)
		{
			string[] data = (string[])this.dataList.Shift();
			this.scContents.Contact = data[0];
			this.scContents.Nick = data[1];
			this.scContents.PlayerID = data[2];
			this.scContents.YourNick = data[3];
			if (this.sContact == "Bralazo")
			{
				this.scContents.uiMessage.font = this.OwnerFont;
				this.scContents.bgColor = new Color(0.5f, 0.25f, 0.25f, 1f);
				this.scContents.uiMessage.text = "<color=#ffecac>" + data[1] + " says: \n" + data[4] + "</color>";
			}
			else
			{
				this.scContents.bgColor = new Color(0.831f, 0.929f, 1f, 1f);
				this.scContents.uiMessage.text = data[1] + " says: \n" + data[4];
			}
			base.StartCoroutine(this.scContents.Run());
		}
		// The contacts scrollbar is shown at half alpha when the list area is taller than its
		// window and hidden when it fits. The alpha checks mean the colour is written only when
		// that state changes.
		if (this.iContactsWindow.rectTransform.rect.height < this.iContactsArea.rectTransform.rect.height && this.iContactsScrollbar.color.a == 0f)
		{
			Color barColor = this.iContactsScrollbar.color;
			barColor.a = 0.5f;
			this.iContactsScrollbar.color = barColor;
			Color handleColor = this.iContactsScrollHandle.color;
			handleColor.a = 0.5f;
			this.iContactsScrollHandle.color = handleColor;
		}
		if (this.iContactsWindow.rectTransform.rect.height >= this.iContactsArea.rectTransform.rect.height && this.iContactsScrollbar.color.a > 0f)
		{
			Color barColor = this.iContactsScrollbar.color;
			barColor.a = 0f;
			this.iContactsScrollbar.color = barColor;
			Color handleColor = this.iContactsScrollHandle.color;
			handleColor.a = 0f;
			this.iContactsScrollHandle.color = handleColor;
		}
	}

	/// <summary>
	/// Expects lines of "sender,time,message\n" with time in epoch milliseconds. For example,
	/// "u1,60000,hi,there\n" yields sender u1, time 1970-01-01 00:01 UTC and message "hi,there".
	/// Later commas stay in the message because parsing leaves field 2 only at a newline.
	/// </summary>
	public virtual IEnumerator RetrieveMessages(string sLastTime)
	{
		// The contact's push id is refreshed before every fetch so Send can target it.
		yield return base.StartCoroutine(this.RetrievePushKey(this.sContact));
		this.fTimer = Time.time + 5f;
		string sMessagesURL = this.sURL + "getmessages.php?sender=" + this.sName + "&receiver=" + this.sContact + "&since=" + sLastTime;
		WWW www = new WWW(sMessagesURL);
		string sReadURL = this.sURL + "read.php?name=" + this.sName + "&contact=" + this.sContact;
		// Starts the read.php request now but waits for it only at the end, after the messages are
		// handled.
		WWW wwwRead = new WWW(sReadURL);
		bool bLoading = false;
		// The loading overlay appears only for a full history load, not for background polls.
		if (sLastTime == "0")
		{
			bLoading = true;
			this.scContactsHandler.oOverlayCanvas.active = true;
			this.scContactsHandler.oLoadingPanel.active = true;
			this.scContactsHandler.scLoadingText.text = "Retrieving Conversation";
			this.scContactsHandler.oIndicator.active = true;
			this.scContactsHandler.scLoadingSubtext.text = "Patience is a virtue";
		}
		yield return www;
		int iStart = 0;
		int iField = 0;
		string sSender = null;
		string sTime = null;
		string sMessage = null;
		string sTimeText = null;
		if (www.text != string.Empty)
		{
			for (int i = 0; i < www.text.Length; i++)
			{
				if (www.text.Substring(i, 1) == ",")
				{
					if (iField == 0)
					{
						sSender = www.text.Substring(iStart, i - iStart);
						iStart = i + 1;
						iField++;
					}
					else if (iField == 1)
					{
						sTime = www.text.Substring(iStart, i - iStart);
						DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						time = time.AddMilliseconds(Convert.ToInt64(sTime));
						// The date is prefixed only when the message's local date differs from
						// today. Same-day messages show just the time.
						if (time.ToLocalTime().ToShortDateString() != DateTime.UtcNow.ToLocalTime().ToShortDateString())
						{
							sTimeText = time.ToLocalTime().ToShortDateString() + " " + time.ToLocalTime().ToShortTimeString();
						}
						else
						{
							sTimeText = time.ToLocalTime().ToShortTimeString();
						}
						iStart = i + 1;
						iField++;
					}
				}
				// A full load draws every line. Incremental polls draw only the contact's lines,
				// because Send has already drawn this user's own messages.
				if (www.text.Substring(i, 1) == "\n" && (sSender == this.sContact || sLastTime == "0"))
				{
					iField = 0;
					sMessage = www.text.Substring(iStart, i - iStart);
					iStart = i + 1;
					GameObject oItem;
					// The bubble prefab depends on whether this user sent the line.
					if (sSender == this.sName)
					{
						oItem = UnityEngine.Object.Instantiate<GameObject>(this.oMessageItemYou);
					}
					else
					{
						oItem = UnityEngine.Object.Instantiate<GameObject>(this.oMessageItemThem);
						if (this.sContact == "Bralazo")
						{
							oItem.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
							oItem.transform.GetChild(0).GetComponent<Text>().font = this.OwnerFont;
							oItem.transform.GetChild(0).GetChild(1).GetComponent<Text>().font = this.OwnerFont;
							oItem.transform.GetChild(0).GetComponent<Text>().color = new Color(1f, 0.9254902f, 0.6745098f, 1f);
							oItem.transform.GetChild(0).GetChild(1).GetComponent<Text>().color = new Color(1f, 0.9254902f, 0.6745098f, 1f);
						}
					}
					// Zeroing the horizontal offsets after parenting stretches the bubble to the
					// full width of the message area.
					oItem.transform.SetParent(this.oMessageArea.transform);
					Vector2 offsetMax = oItem.GetComponent<RectTransform>().offsetMax;
					offsetMax.x = 0f;
					oItem.GetComponent<RectTransform>().offsetMax = offsetMax;
					Vector2 offsetMin = oItem.GetComponent<RectTransform>().offsetMin;
					offsetMin.x = 0f;
					oItem.GetComponent<RectTransform>().offsetMin = offsetMin;
					Text uiTime = oItem.transform.GetChild(0).GetChild(2).GetComponent<Text>();
					uiTime.fontSize = (int)this.scContactsHandler.scSizeHandler.fSubFontSize;
					uiTime.text = sTimeText;
					// The time label sits 16 units below the bottom of the message text.
					float fTimeOffset = -(oItem.transform.GetChild(0).GetComponent<Text>().rectTransform.sizeDelta.y + 16f);
					Vector2 timeOffsetMax = uiTime.rectTransform.offsetMax;
					timeOffsetMax.y = fTimeOffset;
					uiTime.rectTransform.offsetMax = timeOffsetMax;
					oItem.transform.GetChild(0).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fFontSize;
					oItem.transform.GetChild(0).GetChild(1).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fFontSize;
					oItem.transform.GetChild(0).GetComponent<Text>().text = sMessage;
				}
				else if (www.text.Substring(i, 1) == "\n")
				{
					iField = 0;
					sMessage = www.text.Substring(iStart, i - iStart);
					iStart = i + 1;
				}
				// After the last character, the routine waits for the contact row, then updates
				// the row preview and sLastMessageTime. Both come from the final parsed line,
				// whether or not it was drawn.
				if (i == www.text.Length - 1)
				{
					do
					{
						yield return null;
					}
					while (this.uiContactLastMessage == null);
					if (this.sContact == "Bralazo")
					{
						this.uiContactLastMessage.transform.parent.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
					}
					else
					{
						this.uiContactLastMessage.transform.parent.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
					}
					this.sLastMessage = sMessage;
					this.uiContactLastMessage.text = this.sLastMessage;
					this.sLastMessageTime = sTime;
				}
			}
			// Waiting one frame lets the new Text elements compute their heights before positions
			// are derived from them.
			yield return null;
			this.iTextPos = 0;
			// Every bubble is repositioned from the top. With heights 100 and 60 and fRatio 1,
			// bubbles sit at 0 and -132, iTextPos ends at -224, and the area becomes 224 tall. The
			// int cast truncates toward zero.
			for (int j = 0; j < this.oMessageArea.transform.childCount; j++)
			{
				Transform tItem = this.oMessageArea.transform.GetChild(j);
				Vector2 position = tItem.GetComponent<RectTransform>().anchoredPosition;
				position.y = this.iTextPos;
				tItem.GetComponent<RectTransform>().anchoredPosition = position;
				this.iTextPos = (int)(this.iTextPos - (tItem.GetChild(0).GetChild(0).GetComponent<RectTransform>().rect.height + 32f * this.scContactsHandler.scSizeHandler.fRatio));
				Vector2 areaSize = this.oMessageArea.GetComponent<Image>().rectTransform.sizeDelta;
				areaSize.y = -this.iTextPos;
				this.oMessageArea.GetComponent<Image>().rectTransform.sizeDelta = areaSize;
			}
			// Jumps to the bottom only when the newest message time changed since the previous
			// pass.
			if (this.sPreviousTime != this.sLastMessageTime)
			{
				this.uiScrollArea.verticalNormalizedPosition = 0f;
			}
			this.sPreviousTime = this.sLastMessageTime;
		}
		yield return wwwRead;
		// Hides the overlay only if this call showed it.
		if (bLoading)
		{
			this.scContactsHandler.oOverlayCanvas.active = false;
			this.scContactsHandler.oLoadingPanel.active = false;
		}
	}

	public virtual void SendButton(InputField uiMessageContainer)
	{
		// The text is URL-escaped once here. Send receives it escaped and unescapes it for display
		// and notifications.
		if (uiMessageContainer.text != string.Empty)
		{
			string sMessage = WWW.EscapeURL(uiMessageContainer.text);
			uiMessageContainer.text = string.Empty;
			base.StartCoroutine(this.Send(sMessage));
		}
	}

	/// <summary>
	/// Continues only when checkblocked.php answers exactly "false". Any other reply ends the
	/// coroutine with nothing shown, and the input has already been cleared.
	/// </summary>
	public virtual IEnumerator Send(string sMessage)
	{
		string sCheckURL = this.sURL + "checkblocked.php?name=" + this.sName + "&contact=" + this.sContact;
		WWW wwwCheck = new WWW(sCheckURL);
		yield return wwwCheck;
		if (wwwCheck.text == "false")
		{
			string sSendURL = this.sURL + "send.php?name=" + this.sName + "&contact=" + this.sContact + "&message=" + sMessage;
			this.bSending = true;
			GameObject oItem = UnityEngine.Object.Instantiate<GameObject>(this.oMessageItemYou);
			oItem.transform.SetParent(this.oMessageArea.transform);
			Vector2 offsetMax = oItem.GetComponent<RectTransform>().offsetMax;
			offsetMax.x = 0f;
			oItem.GetComponent<RectTransform>().offsetMax = offsetMax;
			Vector2 offsetMin = oItem.GetComponent<RectTransform>().offsetMin;
			offsetMin.x = 0f;
			oItem.GetComponent<RectTransform>().offsetMin = offsetMin;
			// The bubble is drawn grey with "Sending" before the request, then turns white once
			// send.php succeeds.
			oItem.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new Color(0.9f, 0.9f, 0.9f, 1f);
			oItem.transform.GetChild(0).GetChild(2).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fSubFontSize;
			oItem.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = "<i>Sending</i>";
			oItem.transform.GetChild(0).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fFontSize;
			oItem.transform.GetChild(0).GetChild(1).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fFontSize;
			oItem.transform.GetChild(0).GetComponent<Text>().text = WWW.UnEscapeURL(sMessage);
			// One frame lets the text size settle. The bubble is then appended at iTextPos rather
			// than triggering a full relayout.
			yield return null;
			Vector2 position = oItem.GetComponent<RectTransform>().anchoredPosition;
			position.y = this.iTextPos;
			oItem.GetComponent<RectTransform>().anchoredPosition = position;
			this.iTextPos = (int)(this.iTextPos - (oItem.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().rect.height + 32f * this.scContactsHandler.scSizeHandler.fRatio));
			Vector2 areaSize = this.oMessageArea.GetComponent<RectTransform>().sizeDelta;
			areaSize.y = -this.iTextPos;
			this.oMessageArea.GetComponent<RectTransform>().sizeDelta = areaSize;
			this.uiScrollArea.verticalNormalizedPosition = 0f;
			WWW wwwSend;
			// Repeats send.php until a request completes without error, with no delay between
			// tries.
			do
			{
				wwwSend = new WWW(sSendURL);
				yield return wwwSend;
			}
			while (wwwSend.error != null);
			oItem.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
			do
			{
				yield return null;
			}
			while (this.uiContactLastMessage == null);
			string sTimeText = DateTime.UtcNow.ToLocalTime().ToShortTimeString();
			// The current UTC epoch milliseconds become the newest time, in the same form
			// RetrieveMessages parses.
			this.sLastMessageTime = Convert.ToInt64(Math.Floor(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds)).ToString();
			oItem.transform.GetChild(0).GetChild(2).GetComponent<Text>().fontSize = (int)this.scContactsHandler.scSizeHandler.fSubFontSize;
			oItem.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = sTimeText;
			string sPlainMessage = WWW.UnEscapeURL(sMessage);
			Dictionary<string, object> notification = new Dictionary<string, object>();
			Hash contents = new Hash();
			// A fixed user name keeps its own prefix, and everyone else uses sYourNick. Text
			// longer than 105 characters is cut, so 120 characters become the first 105 plus
			// "...".
			if (this.sName == "Bralazo")
			{
				if (sPlainMessage.Length > 105)
				{
					contents.Add("en", "Bralazo says: " + sPlainMessage.Substring(0, 105) + "...");
				}
				else
				{
					contents.Add("en", "Bralazo says: " + sPlainMessage);
				}
			}
			else if (sPlainMessage.Length > 105)
			{
				contents.Add("en", this.sYourNick + " says: " + sPlainMessage.Substring(0, 105) + "...");
			}
			else
			{
				contents.Add("en", this.sYourNick + " says: " + sPlainMessage);
			}
			notification["contents"] = contents;
			// These keys are the ones HandleNotification reads. The recipient sees this user's
			// name as Contact and the open contact's nickname as YourNick.
			Hash data = new Hash();
			data.Add("Contact", this.sName);
			data.Add("Nick", this.sYourNick);
			data.Add("PlayerID", this.sPushkey);
			data.Add("YourNick", this.sNick);
			notification["data"] = data;
			notification["include_player_ids"] = new string[]
			{
				this.sContactPushkey
			};
			notification["app_id"] = "YOUR_ONESIGNAL_APP_ID";
			Hash headings = new Hash();
			headings.Add("en", "New Message from " + this.sYourNick);
			notification["headings"] = headings;
			notification["isAndroid"] = true;
			Hash groupMessage = new Hash();
			groupMessage.Add("en", "You have $[notif_count] new messages");
			notification["android_group_message"] = groupMessage;
			OneSignal.PostNotification(notification);
			// The contact row preview follows the same 105-character cut, wrapped in the highlight
			// colour for the fixed contact name.
			if (this.sContact == "Bralazo")
			{
				this.uiContactLastTime.text = "<color=#ffecac>" + sTimeText + "</color>";
				if (sPlainMessage.Length > 105)
				{
					this.uiContactLastMessage.text = "<color=#ffecac>" + sPlainMessage.Substring(0, 105) + "...</color>";
				}
				else
				{
					this.uiContactLastMessage.text = "<color=#ffecac>" + sPlainMessage + "</color>";
				}
			}
			else
			{
				this.uiContactLastTime.text = sTimeText;
				if (sPlainMessage.Length > 105)
				{
					this.uiContactLastMessage.text = sPlainMessage.Substring(0, 105) + "...";
				}
				else
				{
					this.uiContactLastMessage.text = sPlainMessage;
				}
			}
			print("CONTACT: " + this.sLastMessageTime);
			if (this.sContact == "Bralazo")
			{
				this.uiContactLastMessage.transform.parent.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
			}
			else
			{
				this.uiContactLastMessage.transform.parent.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
			}
			// Started without waiting, using the new sLastMessageTime, so only contact messages
			// newer than this send are drawn.
			base.StartCoroutine(this.RetrieveMessages(this.sLastMessageTime));
			// The send.php response body is passed as the time for lastmessage.php.
			string sLastMessageURL = this.sURL + "lastmessage.php?name=" + this.sName + "&contact=" + this.sContact + "&message=" + sMessage + "&time=" + wwwSend.text;
			wwwSend = new WWW(sLastMessageURL);
			yield return wwwSend;
			this.bSending = false;
		}
	}

	public virtual void BackButton()
	{
		// Destroy takes effect at frame end, so indexing children by i still reaches each one.
		// Clearing sContact lets Popup queue payloads from every contact again.
		for (int i = 0; i < this.oMessageArea.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.oMessageArea.transform.GetChild(i).gameObject);
		}
		this.sContact = string.Empty;
		this.scContactsHandler.oContactsCanvas.active = true;
		this.scContactsHandler.oMessengerCanvas.active = false;
	}

	public virtual void OptionsButton()
	{
		this.scContactsHandler.oOverlayCanvas.active = true;
		this.oOptionsPanel.active = true;
	}

	public virtual void OkOptionsButton()
	{
		// The nickname is saved only when it is non-empty and changed. Otherwise the field reverts
		// and every panel and overlay closes.
		if (this.uiNickNameField.text.Length > 0 && this.sNick != this.uiNickNameField.text)
		{
			base.StartCoroutine(this.UpdateNick());
		}
		else
		{
			this.uiNickNameField.text = this.sNick;
			this.oOptionsPanel.active = false;
			this.scContactsHandler.oLoadingPanel.active = false;
			this.scContactsHandler.oOverlayCanvas.active = false;
		}
	}

	/// <summary>
	/// The title shows the new nickname before the server confirms it. The contact list is then
	/// reloaded so its rows reflect the change.
	/// </summary>
	public virtual IEnumerator UpdateNick()
	{
		this.sNick = this.uiNickNameField.text;
		this.uiTopBarName.text = this.sNick;
		this.scContactsHandler.oLoadingPanel.active = true;
		this.scContactsHandler.scLoadingText.text = "Updating Nick Name!";
		this.scContactsHandler.oIndicator.active = true;
		this.scContactsHandler.scLoadingSubtext.text = "It's beautiful!";
		this.oOptionsPanel.active = false;
		string sUpdateURL = this.sURL + "updatenickname.php?name=" + this.sName + "&contact=" + this.sContact + "&nick=" + WWW.EscapeURL(this.sNick);
		WWW www = new WWW(sUpdateURL);
		yield return www;
		yield return base.StartCoroutine(this.scContactsHandler.GetContacts());
		this.scContactsHandler.oOverlayCanvas.active = false;
		this.scContactsHandler.oLoadingPanel.active = false;
	}

	public virtual void BlockButton()
	{
		base.StartCoroutine(this.Block());
	}

	/// <summary>
	/// Sends a greeting push to the given id. Its data carries the same keys as Send, so the
	/// recipient's HandleNotification can open this conversation. sName is read again from
	/// ContactsHandler because Init may not have run.
	/// </summary>
	public virtual void FriendPush(string sNewPushKey)
	{
		Dictionary<string, object> notification = new Dictionary<string, object>();
		this.sName = this.scContactsHandler.sName;
		Hash contents = new Hash();
		contents.Add("en", "New Friend found! Say hello!");
		notification["contents"] = contents;
		Hash data = new Hash();
		data.Add("Contact", this.sName);
		data.Add("Nick", this.sYourNick);
		data.Add("PlayerID", this.sPushkey);
		data.Add("YourNick", this.sNick);
		notification["data"] = data;
		notification["include_player_ids"] = new string[]
		{
			sNewPushKey
		};
		notification["app_id"] = "YOUR_ONESIGNAL_APP_ID";
		Hash headings = new Hash();
		headings.Add("en", "New Friend found!");
		notification["headings"] = headings;
		notification["isAndroid"] = true;
		OneSignal.PostNotification(notification);
	}

	/// <summary>
	/// After block.php and a contact list reload, the user is returned to the contacts canvas with
	/// all overlays closed.
	/// </summary>
	public virtual IEnumerator Block()
	{
		string sBlockURL = this.sURL + "block.php?name=" + this.sName + "&contact=" + this.sContact;
		WWW www = new WWW(sBlockURL);
		this.scContactsHandler.oLoadingPanel.active = true;
		this.scContactsHandler.scLoadingText.text = "Blocking Contact";
		this.scContactsHandler.oIndicator.active = true;
		this.scContactsHandler.scLoadingSubtext.text = "What an A-hole!";
		yield return www;
		yield return base.StartCoroutine(this.scContactsHandler.GetContacts());
		this.scContactsHandler.oLoadingPanel.active = false;
		this.scContactsHandler.oMessengerCanvas.active = false;
		this.scContactsHandler.oContactsCanvas.active = true;
		this.oOptionsPanel.active = false;
		this.scContactsHandler.oOverlayCanvas.active = false;
	}
}
