// Builds the client's scene in code, as the engine would load it: the objects the scripts look up,
// their components and field values, and the UI events wired to the handlers.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the client's object tree for one server URL. One EventSystem object carries the handler
/// scripts, their settings and the references between them. Then the Login, Contacts, Messenger and
/// Overlay canvases and an inactive Prefabs root are filled in, with most parts stored in the
/// script fields that use them. Only Login starts active, and since GameObject.Find skips inactive
/// objects, the scripts reach the hidden canvases and panels through these fields. Program.Main
/// calls Build before the first frame, so every field is set when the handlers' Start runs. The
/// helpers at the end make a named child, optionally stretched over its parent, and add a
/// component, label, field, button or toggle group to it.
/// </summary>
public static class Scene
{
	public static void Build(string url)
	{
		// This object is created before every other node here. With all the handlers on it, each
		// frame runs their Start and Update in the order they are added below.
		GameObject system = new GameObject("EventSystem");
		EventSystem eventSystem = system.AddComponent<EventSystem>();
		LogInHandler login = system.AddComponent<LogInHandler>();
		ContactsHandler contacts = system.AddComponent<ContactsHandler>();
		MessageHandler messages = system.AddComponent<MessageHandler>();
		SizeHandler size = system.AddComponent<SizeHandler>();
		Contents contents = system.AddComponent<Contents>();
		login.sURL = url;
		contacts.sSearching = "false";
		contents.VelocityThreshold = 20;
		messages.OwnerFont = new Font();
		messages.DefaultFont = new Font();
		// Each chained assignment hands one instance to every field on its left, so the single
		// ContactsHandler is shared by login, messages and contents.
		login.scContactsHandler = messages.scContactsHandler = contents.scContactsHandler = contacts;
		login.scMessageHandler = contacts.scMessengerHandler = messages;
		login.scEventSystem = contents.scEventSystem = eventSystem;
		contacts.scLoginHandler = login;
		contacts.scSizeHandler = size;
		messages.scContents = size.scContents = contents;

		GameObject loginCanvas = Canvas("Login", true);
		login.oLoginCanvas = loginCanvas;
		size.scLoginFixedPanel = Add<Image>("Panel", loginCanvas, stretch: true);
		size.uiLoginLogo = Add<Image>("Logo", loginCanvas);
		// Window and Area are both stretched, so each takes its parent's full size: 1080 by 1920
		// with the default screen.
		login.iCredentialsWindow = Add<Image>("Window", loginCanvas, stretch: true);
		login.oCredentialsWindow = login.iCredentialsWindow.gameObject;
		login.iCredentialsArea = Add<Image>("Area", login.oCredentialsWindow, stretch: true);
		GameObject area = login.oCredentialsArea = login.iCredentialsArea.gameObject;
		login.oName = Field("Name", area, true);
		login.oPassword = Field("Password", area, true);
		login.oConfirm = Field("Confirm", area, false);
		login.oAge = Field("Age", area, false);
		login.oGender = Node("Gender", area, false);
		Toggle male = Add<Toggle>("Male", login.oGender);
		Toggle female = Add<Toggle>("Female", login.oGender);
		// Male is switched on before Group adds the listeners, so this default calls no handler.
		male.isOn = true;
		Group(new[] { male, female }, login.ToggleGender);
		login.oMale = male.gameObject;
		login.oFemale = female.gameObject;
		login.oButtonGroup = Node("Buttons", area);
		size.uiLoginButton = Button("Login", login.oButtonGroup, login.LoginButton);
		size.uiRegisterButton = Button("Register", login.oButtonGroup, login.RegisterButton);
		size.uiCancelButton = Button("Cancel", login.oButtonGroup, login.CancelButton, false);
		login.oButtonLogin = size.uiLoginButton.gameObject;
		login.oButtonRegister = size.uiRegisterButton.gameObject;
		login.oButtonCancel = size.uiCancelButton.gameObject;
		// Alpha 0 keeps the scrollbar and its handle in the tree, and findable, while giving them
		// a fully transparent colour.
		login.iCredentialsScrollbar = Add<Image>("Scrollbar", loginCanvas, alpha: 0);
		login.oCredentialsScrollbar = login.iCredentialsScrollbar.gameObject;
		login.iCredentialsScrollHandle = Add<Image>("Handle", login.oCredentialsScrollbar, alpha: 0);

		GameObject contactsCanvas = Canvas("Contacts", false);
		login.oContactsCanvas = contactsCanvas;
		size.scContactsFixedPanel = Add<Image>("Panel", contactsCanvas, stretch: true);
		size.uiContactsAppBar = Add<Image>("AppBar", contactsCanvas);
		Add<Image>("Shadow", size.uiContactsAppBar.gameObject).gameObject.AddComponent<ShadowHandler>().oParent = size.uiContactsAppBar.gameObject;
		size.uiContactsAppIcon = Add<Image>("Icon", size.uiContactsAppBar.gameObject);
		size.uiContactsAppName = Label("Name", size.uiContactsAppBar.gameObject, "Friends");
		size.uiContactsAppLogout = Button("Logout", size.uiContactsAppBar.gameObject, contacts.LogoutButton);
		size.uiContactsArea = messages.iContactsWindow = Add<Image>("Area", contactsCanvas, stretch: true);
		messages.iContactsArea = Add<Image>("Section", size.uiContactsArea.gameObject);
		// Section hangs from the top centre of Area, screen-wide with zero height. Its rect is
		// 1080 by 0 whatever Area's size, because equal anchors take nothing from the parent.
		messages.iContactsArea.rectTransform.anchorMin = messages.iContactsArea.rectTransform.anchorMax = messages.iContactsArea.rectTransform.pivot = new Vector2(0.5f, 1);
		messages.iContactsArea.rectTransform.sizeDelta = new Vector2(Screen.width, 0);
		contacts.oContactsSection = messages.iContactsArea.gameObject;
		messages.iContactsScrollbar = Add<Image>("Scrollbar", contactsCanvas, alpha: 0);
		messages.iContactsScrollHandle = Add<Image>("Handle", messages.iContactsScrollbar.gameObject, alpha: 0);
		size.uiContactsBottomBar = Add<Image>("BottomBar", contactsCanvas);
		size.uiContactsFloatingButton = Button("Find", contactsCanvas, contacts.FindButton);
		contacts.oFindButton = size.uiContactsFloatingButton.gameObject;
		Label("Idle", contacts.oFindButton, "Find a friend");
		Label("Searching", contacts.oFindButton, "Searching...").gameObject.active = false;
		contacts.oFindIndicator = Node("FindIndicator", contactsCanvas, false);

		GameObject messengerCanvas = Canvas("Messenger", false);
		login.oMessengerCanvas = messengerCanvas;
		size.scMessengerFixedPanel = Add<Image>("Panel", messengerCanvas, stretch: true);
		size.uiMessengerAppBar = Add<Image>("AppBar", messengerCanvas);
		Add<Button>("Back", size.uiMessengerAppBar.gameObject).onClick.AddListener(messages.BackButton);
		size.uiMessengerAppIcon = Add<Image>("Icon", size.uiMessengerAppBar.gameObject);
		size.uiMessengerAppName = messages.uiTopBarName = Label("Name", size.uiMessengerAppBar.gameObject);
		size.uiMessengerAppOption = Button("Options", size.uiMessengerAppBar.gameObject, messages.OptionsButton);
		size.uiMessengerArea = Add<Image>("Area", messengerCanvas, stretch: true);
		messages.uiScrollArea = size.uiMessengerArea.gameObject.AddComponent<ScrollRect>();
		Image messageArea = Add<Image>("Messages", size.uiMessengerArea.gameObject);
		messageArea.rectTransform.anchorMin = new Vector2(0, 1);
		// Messages spans Area's width from its top edge, with the pivot at the top right. With
		// sizeDelta zero, its rect is Area's width (1080) by 0.
		messageArea.rectTransform.anchorMax = messageArea.rectTransform.pivot = new Vector2(1, 1);
		messageArea.rectTransform.sizeDelta = new Vector2(0, 0);
		messages.oMessageArea = messageArea.gameObject;
		messages.uiScrollbar = Add<Scrollbar>("Scrollbar", messengerCanvas);
		size.uiMessengerBottomBar = Add<Image>("BottomBar", messengerCanvas);
		messages.uiInputField = Add<InputField>("Input", size.uiMessengerBottomBar.gameObject);
		// Each change of the message text calls OnValueChanged, without passing the text.
		messages.uiInputField.onValueChanged.AddListener(text => messages.OnValueChanged());
		size.uiMessagePlaceholder = Label("Placeholder", messages.uiInputField.gameObject, "Type a message");
		size.uiMessageInput = Label("Text", messages.uiInputField.gameObject);
		messages.uiSendButton = Add<Button>("Send", size.uiMessengerBottomBar.gameObject);
		// Send starts disabled, so a tap on it does nothing until interactable is set again.
		messages.uiSendButton.interactable = false;
		messages.uiSendButton.onClick.AddListener(() => messages.SendButton(messages.uiInputField));

		GameObject overlay = Canvas("Overlay", false);
		login.oOverlayCanvas = contents.oOverlay = overlay;
		size.scOverlayFixedPanel = Add<Image>("Panel", overlay, stretch: true);
		contents.uiOverlay = Add<Image>("Dim", overlay, stretch: true);
		login.oLoadingPanel = Node("Loading", overlay, false);
		login.scLoadingText = size.uiLoadingPanelHeader = Label("Header", login.oLoadingPanel);
		login.scLoadingSubtext = size.uiLoadingPanelFont = Label("Subtext", login.oLoadingPanel);
		login.oIndicator = Node("Indicator", login.oLoadingPanel, false);
		GameObject card = contacts.oPreferencesCard = Node("Card", Node("Preferences", overlay, false));
		size.uiPreferenceTitle = Label("Title", card, "Find a friend");
		GameObject ages = Node("Age", card);
		InputField min = Add<InputField>("Min", ages);
		Add<InputField>("Hint", min.gameObject);
		// Age limits are passed when editing ends, as the type command does, and the handler gets
		// the field itself rather than the text.
		min.onEndEdit.AddListener(text => contacts.MinAge(min));
		InputField max = Add<InputField>("Max", ages);
		Add<InputField>("Hint", max.gameObject);
		max.onEndEdit.AddListener(text => contacts.MaxAge(max));
		GameObject genders = Node("Gender", card);
		// The handler gets the name of the toggle switched on: Male, Female or Any.
		Group(new[] { Add<Toggle>("Male", genders), Add<Toggle>("Female", genders), Add<Toggle>("Any", genders) }, contacts.GenderSelect);
		Button("Ok", card, contacts.OkPreferencesButton);
		Button("Cancel", card, contacts.CancelPreferencesButton);
		messages.oOptionsPanel = Node("Options", overlay, false);
		size.uiOptionsTitle = Label("Title", messages.oOptionsPanel, "Options");
		size.uiOptionsNickTitle = Label("NickTitle", messages.oOptionsPanel, "Nick name");
		messages.uiNickNameField = Add<InputField>("Nick", messages.oOptionsPanel);
		size.uiOptionsNickPlaceholder = Label("Placeholder", messages.uiNickNameField.gameObject, "Nick name");
		size.uiOptionsNickText = Label("Text", messages.uiNickNameField.gameObject);
		Button("Ok", messages.oOptionsPanel, messages.OkOptionsButton);
		Button("Block", messages.oOptionsPanel, messages.BlockButton);
		// Start here is a Text that also takes taps through a Button added to the same object. It
		// starts hidden.
		contacts.oStartHere = Label("StartHere", overlay, "Start here").gameObject;
		contacts.oStartHere.AddComponent<Button>().onClick.AddListener(contacts.StartHereTap);
		contacts.oStartHere.active = false;
		size.uiPopupPanel = Add<Image>("Popup", overlay, active: false);
		messages.PopupWindow = size.uiPopupPanel.gameObject;
		size.uiPopupTitle = Label("Title", messages.PopupWindow);
		size.uiPopupText = Label("Text", messages.PopupWindow);
		contents.uiBase = Button("Notification", overlay, contents.ContentsButton, false);
		contents.oSelectable = contents.uiBase.gameObject;
		Add<Image>("Background", contents.oSelectable);
		contents.uiMessage = Label("Message", contents.oSelectable);

		// Prefabs is an inactive root, so nothing under it is found by Find or gets Start and
		// Update. The items themselves are active, and Instantiate copies that flag, so copies
		// made as roots run at once.
		GameObject prefabs = Node("Prefabs", null, false);
		GameObject item = contacts.oContactItem = Add<Image>("ContactItem", prefabs).gameObject;
		RectTransform itemRect = item.GetComponent<RectTransform>();
		itemRect.anchorMin = itemRect.anchorMax = itemRect.pivot = new Vector2(0.5f, 1);
		Label("Message", item);
		Label("Time", item);
		Add<Button>("Button", item).gameObject.AddComponent<ContactItemInit>();
		Label("Nick", item);
		messages.oMessageItemYou = MessageItem("MessageYou", prefabs);
		messages.oMessageItemThem = MessageItem("MessageThem", prefabs);
	}

	static GameObject MessageItem(string name, GameObject parent)
	{
		GameObject item = Node(name, parent);
		RectTransform rect = item.GetComponent<RectTransform>();
		rect.anchorMin = new Vector2(0, 1);
		// Message items stretch across their parent's width from its top edge, with the pivot at
		// the top right. They keep the default sizeDelta of 100 by 100, so they come out 100 wider
		// than the parent and 100 tall.
		rect.anchorMax = rect.pivot = new Vector2(1, 1);
		Text text = Label("Text", item);
		Add<Image>("Bubble", text.gameObject);
		CopyText copy = Add<CopyText>("Copy", text.gameObject);
		copy.HostText = text;
		// Copy is a child of the message Text and carries both a CopyText and its own Text.
		// HostText and ThisText point inside the item, so Instantiate re-points them at the copy's
		// components.
		copy.ThisText = copy.gameObject.AddComponent<Text>();
		Label("Time", text.gameObject);
		return item;
	}

	// Switched on, a toggle calls its handler with its name and switches the others off, as a toggle group does.
	static void Group(Toggle[] toggles, System.Action<string> select)
	{
		foreach (Toggle toggle in toggles)
			toggle.onValueChanged.AddListener(on =>
			{
				// Switching off does nothing more, so turning the others off below never calls
				// select for them.
				if (!on) return;
				foreach (Toggle other in toggles) if (other != toggle) other.isOn = false;
				// select gets the object name. For example, Any goes through once Male and Female
				// have been switched off.
				select(toggle.name);
			});
	}

	static GameObject Canvas(string name, bool active)
	{
		GameObject canvas = Node(name, null, active);
		// A canvas is a root, so its rect is just this sizeDelta: 1080 by 1920 by default.
		// Stretched children take that size.
		canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		return canvas;
	}

	static GameObject Node(string name, GameObject parent, bool active = true)
	{
		GameObject node = new GameObject(name);
		// A null parent makes a root. The GameObject constructor has already given the node a
		// RectTransform and added it to the scene.
		node.transform.SetParent(parent?.transform);
		node.active = active;
		return node;
	}

	static T Add<T>(string name, GameObject parent, bool active = true, bool stretch = false, float alpha = 1) where T : Component, new()
	{
		GameObject node = Node(name, parent, active);
		// Stretching anchors the node to its parent's corners with zero sizeDelta, so it takes the
		// parent's full size. Otherwise it keeps the default 100 by 100 at the parent's centre.
		if (stretch)
		{
			RectTransform rect = node.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(0, 0);
			rect.anchorMax = new Vector2(1, 1);
			rect.sizeDelta = new Vector2(0, 0);
		}
		T component = node.AddComponent<T>();
		// Only components that are Graphics get the colour: white, with alpha 0 for the invisible
		// scrollbars.
		if (component is Graphic graphic) graphic.color = new Color(1, 1, 1, alpha);
		return component;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		Text label = Add<Text>(name, parent);
		label.text = text;
		return label;
	}

	static GameObject Field(string name, GameObject parent, bool active)
	{
		GameObject field = Add<InputField>(name, parent, active).gameObject;
		Label("ErrorText", field);
		return field;
	}

	static Image Button(string name, GameObject parent, UnityEngine.Events.UnityAction onClick, bool active = true)
	{
		// The Image and the Button share one object. Callers get the Image and reach the button
		// through its gameObject, as Program's tap does with GetComponent.
		Image image = Add<Image>(name, parent, active);
		image.gameObject.AddComponent<Button>().onClick.AddListener(onClick);
		return image;
	}
}
