using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the client's scene as example/ builds it, against the chat server stand-in,
// with frames in simulated time.
public class ClientTests : IDisposable
{
	/// <summary>
	/// One client serves every test, and Call blocks on Result, so each server call has finished
	/// before the next line of a test runs.
	/// </summary>
	static readonly HttpClient http = new HttpClient();
	readonly ChatServer server;
	readonly string url;

	public ClientTests()
	{
		// Binding to port 0 makes the OS pick a free port. The probe is stopped right away so that
		// ChatServer.Start can take that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = ChatServer.Start(port);
		url = "http://127.0.0.1:" + port + "/";
		// A new GUID-named file per test means values saved by one test, such as LoggedIn or
		// sName, are never seen by another. NewRun keeps the file, so it acts as the same phone
		// restarting.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
		// Each step is one frame of 1/30 s of simulated time. The 1 ms sleep gives the server's
		// background thread a moment between frames.
		Program.Step = () => { Engine.Frame(1 / 30f); Thread.Sleep(1); };
		NewRun();
	}

	public void Dispose()
	{
		server.Stop();
		File.Delete(PlayerPrefs.path);
		// Screen.dpi is static, so the 320 set by the density test is put back to 480 here before
		// the next test.
		Screen.dpi = 480;
	}

	void NewRun()
	{
		// Rebuilds the scene against this test's server and steps one frame before the test acts
		// on it. It is also called mid-test to imitate a fresh app start with the saved
		// PlayerPrefs.
		Engine.Reset();
		Scene.Build(url);
		Program.Step();
	}

	static void Run(string command) => Program.Execute(command);

	static void Until(Func<bool> condition)
	{
		// The loop runs at most 3000 frames, which is 100 s of simulated time at 1/30 s each. The
		// final Assert checks the condition once more, so a timeout fails the test instead of
		// hanging it.
		for (int i = 0; i < 3000 && !condition(); i++) Program.Step();
		Assert.True(condition());
	}

	// A password goes in a POST body, as the client sends it.
	string Call(string path, string password = null) =>
		(password == null ? http.GetAsync(url + path) : http.PostAsync(url + path, new FormUrlEncodedContent(new Dictionary<string, string> { { "password", password } })))
			.Result.Content.ReadAsStringAsync().Result;

	/// <summary>
	/// A path counts as active only if GameObject.Find returns an object for it. Get, Text and
	/// Field call GetComponent on that result directly, so they throw for a path Find does not
	/// return; check Active first wherever the object may be hidden.
	/// </summary>
	static bool Active(string path) => GameObject.Find(path) != null;

	static T Get<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();

	static string Text(string path) => Get<Text>(path).text;

	static string Field(string path) => Get<InputField>(path).text;

	/// <summary>
	/// The ContactsHandler sits on the EventSystem object. Tests read its oContacts and sContacts
	/// lists directly.
	/// </summary>
	static ContactsHandler Contacts => Get<ContactsHandler>("EventSystem");

	/// <summary>
	/// Registers straight with the server, bypassing the UI, always with password secret1, which
	/// LogIn and FillRegistration also type. The server sets the age bracket: age 25 gets 18..99
	/// and age 15 gets 13..17.
	/// </summary>
	void Register(string name, int age = 25, string gender = "Male") =>
		Call($"register.php?name={name}&age={age}&gender={gender}", "secret1");

	// Each user gives the other the nick "Stranger"; the row's time orders the list.
	void Befriend(string name, string contact, long time = 1000)
	{
		Call($"addcontact.php?name={name}&contact={contact}&nick=Stranger");
		Call($"addcontact.php?name={contact}&contact={name}&nick=Stranger");
		// lastmessage.php writes the empty text and this time onto both rows. getcontacts sorts
		// newest first, so a larger time puts the pair higher in the list.
		Call($"lastmessage.php?name={name}&contact={contact}&message=&time={time}");
	}

	// A second phone for that user, registered with the push stand-in; it collects what is pushed to it.
	List<string> Device(string name)
	{
		// The Init callback adds each pushed message to the returned list. The id from
		// GetIdsAvailable is stored as this user's pushkey through heartbeat.php, so a push sent
		// to that user's key ends up in this list.
		List<string> pushed = new List<string>();
		OneSignal.Init("app", "project", (message, data, isActive) => pushed.Add(message));
		OneSignal.GetIdsAvailable((id, token) => Call($"heartbeat.php?name={name}&pushkey={id}"));
		return pushed;
	}

	long Send(string name, string contact, string text)
	{
		long time = long.Parse(Call($"send.php?name={name}&contact={contact}&message={WWW.EscapeURL(text)}"));
		Call($"lastmessage.php?name={name}&contact={contact}&message={WWW.EscapeURL(text)}&time={time}");
		return time;
	}

	void LogIn(string name)
	{
		// Logs in by typing the shared password, then waits until the contacts screen is up with
		// no loading panel. The first-run StartHere hint is dismissed if it shows, so every test
		// continues with no overlay.
		Run("type Login/Window/Area/Name " + name);
		Run("type Login/Window/Area/Password secret1");
		Run("tap Login/Window/Area/Buttons/Login");
		Until(() => Active("Contacts") && !Active("Overlay/Loading"));
		if (Active("Overlay/StartHere")) Run("tap Overlay/StartHere");
		Program.Step();
	}

	void OpenChat(int row)
	{
		// Waits first for the loading panel and only then for the messenger with no overlay. This
		// way the second wait is not met by the screen as it was before the tap.
		Run($"tap Contacts/Area/Section/{row}/Button");
		Until(() => Active("Overlay/Loading"));
		Until(() => Active("Messenger") && !Active("Overlay"));
	}

	/// <summary>
	/// Fills all four registration fields with the same password in both boxes. The extra frame
	/// lets the form react before the next tap or check.
	/// </summary>
	static void FillRegistration(string name, string age)
	{
		Run("type Login/Window/Area/Name " + name);
		Run("type Login/Window/Area/Password secret1");
		Run("type Login/Window/Area/Confirm secret1");
		Run("type Login/Window/Area/Age " + age);
		Program.Step();
	}

	/// <summary>
	/// Message bubbles are the children of the handler's oMessageArea. MessageText reads the Text
	/// on the first child of each bubble.
	/// </summary>
	static Transform Messages => Get<MessageHandler>("EventSystem").oMessageArea.transform;

	static string MessageText(int index) => Messages.GetChild(index).GetChild(0).GetComponent<Text>().text;

	[Fact]
	public void RegisteringCreatesTheAccountAndATakenNameIsRefused()
	{
		// bobby already exists on the server, so the registration attempted through the UI below
		// must be refused.
		Register("bobby");
		Run("tap Login/Window/Area/Buttons/Register");
		FillRegistration("bobby", "30");
		Run("tap Login/Window/Area/Buttons/Register");
		Until(() => Text("Overlay/Loading/Header") == "Account Name Taken");
		Until(() => !Active("Overlay"));
		Assert.Equal("", Field("Login/Window/Area/Name"));
		Assert.Equal("", Field("Login/Window/Area/Confirm"));

		FillRegistration("alice", "25");
		Run("tap Login/Window/Area/Gender/Female");
		Run("tap Login/Window/Area/Buttons/Register");
		Until(() => Active("Contacts"));
		Assert.False(Active("Login"));
		// Registration gave alice, aged 25, the 18..99 bracket and preference Any, and she is not
		// searching. login.php ends its reply with a trailing comma.
		Assert.Equal("alice,25,Female,Any,18,99,false,", Call("login.php?name=alice", "secret1"));

		// With the server gone the overlay goes away again.
		Run("tap Contacts/AppBar/Logout");
		server.Stop();
		FillRegistration("carol", "25");
		Run("tap Login/Window/Area/Buttons/Register");
		Until(() => !Active("Overlay"));
	}

	[Fact]
	public void RegisterStaysDisabledUntilTheFieldsAreValid()
	{
		// Tapping Register first switches the form to registration mode, which hides the Login
		// button.
		Run("tap Login/Window/Area/Buttons/Register");
		Assert.False(Active("Login/Window/Area/Buttons/Login"));
		Run("type Login/Window/Area/Name abc");
		Run("type Login/Window/Area/Password abcde");
		Run("type Login/Window/Area/Confirm abcdef");
		// Each value breaks exactly one rule: a 3-letter name, a 5-character password, a
		// confirmation that does not match, and age 12.
		Run("type Login/Window/Area/Age 12");
		Program.Step();
		Assert.Equal("Min 4 characters", Text("Login/Window/Area/Name/ErrorText"));
		Assert.Equal("Min 6 characters", Text("Login/Window/Area/Password/ErrorText"));
		Assert.Equal("Does not match password", Text("Login/Window/Area/Confirm/ErrorText"));
		Assert.False(Get<Button>("Login/Window/Area/Buttons/Register").interactable);

		// FillRegistration makes every field valid except the age of 12. The age error is checked
		// only after tapping another field.
		FillRegistration("abcd", "12");
		Run("tap Login/Window/Area/Name");
		Program.Step();
		Assert.Equal("Min age 13", Text("Login/Window/Area/Age/ErrorText"));
		Assert.False(Get<Button>("Login/Window/Area/Buttons/Register").interactable);
		// 13 is the lowest accepted age, the same lower bound the server gives users under 18.
		Run("type Login/Window/Area/Age 13");
		Program.Step();
		Assert.True(Get<Button>("Login/Window/Area/Buttons/Register").interactable);

		Run("tap Login/Window/Area/Buttons/Cancel");
		Assert.True(Active("Login/Window/Area/Buttons/Login"));
		Assert.False(Active("Login/Window/Area/Age"));
	}

	[Fact]
	public void LogInShowsTheContactsAndAWrongPasswordFails()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		// A name without a password brings up no overlay at all.
		Run("type Login/Window/Area/Name alice");
		Run("tap Login/Window/Area/Buttons/Login");
		Assert.False(Active("Overlay"));

		// A wrong six-character password reaches the server, which answers false. The client then
		// shows the failure and empties the password field.
		Run("type Login/Window/Area/Password wrong1");
		Run("tap Login/Window/Area/Buttons/Login");
		Until(() => Text("Overlay/Loading/Header") == "Log In Failed");
		Assert.Equal("", Field("Login/Window/Area/Password"));
		Until(() => !Active("Overlay"));
		Assert.True(Active("Login"));

		LogIn("alice");
		Assert.False(Active("Login"));
		// Befriend gave both sides the nick Stranger, and that is what alice's row shows.
		Assert.Equal("Stranger", Text("Contacts/Area/Section/0/Nick"));

		Run("tap Contacts/AppBar/Logout");
		// Logged out, with the server down, a log-in attempt must still end with the overlay gone
		// and the login screen up.
		server.Stop();
		Run("tap Login/Window/Area/Buttons/Login");
		Until(() => !Active("Overlay"));
		Assert.True(Active("Login"));
	}

	[Fact]
	public void AfterRegisteringTheNextStartLogsInWithoutTyping()
	{
		Run("tap Login/Window/Area/Buttons/Register");
		FillRegistration("alice", "25");
		Run("tap Login/Window/Area/Buttons/Register");
		Until(() => Active("Contacts"));

		// NewRun keeps this test's PlayerPrefs file, so the name and password saved at
		// registration let the new run log in without typing.
		NewRun();
		Until(() => Active("Contacts") && !Active("Overlay/Loading"));
		Assert.False(Active("Login"));
	}

	[Fact]
	public void ContactRowsShowNickMessageTimeAndUnreadAndTheHintShowsOnce()
	{
		Register("alice");
		Register("bobby");
		Register("carol");
		// alice's row for carol is marked read. The bobby pair gets a later time from Send below,
		// so bobby becomes row 0 and carol row 1.
		Befriend("alice", "carol");
		Call("read.php?name=alice&contact=carol");
		Befriend("alice", "bobby");
		// The nick Bob: B contains a colon. getcontacts URL-encodes both nick and text, so the
		// colon separators in each line stay unambiguous, and the row must show the nick decoded.
		Call("updatenickname.php?name=alice&contact=bobby&nick=Bob%3A+B");
		// The message text also contains a colon, so the message field is checked the same way as
		// the nick.
		long time = Send("bobby", "alice", "hello: there");

		Run("type Login/Window/Area/Name alice");
		Run("type Login/Window/Area/Password secret1");
		Run("tap Login/Window/Area/Buttons/Login");
		Until(() => Active("Overlay/StartHere"));
		Assert.Equal("Bob: B", Text("Contacts/Area/Section/0/Nick"));
		Assert.Equal("hello: there", Text("Contacts/Area/Section/0/Message"));
		// The time column shows the send time, in milliseconds since the epoch, as a local short
		// time.
		Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(time).LocalDateTime.ToShortTimeString(), Text("Contacts/Area/Section/0/Time"));
		// Row 0 is unread because send.php cleared alice's read flag on her row for bobby, and it
		// gets the tinted colour. carol's row was marked read and stays white.
		Assert.Equal(new Color(0.831f, 0.929f, 1f, 1f), Get<Image>("Contacts/Area/Section/0").color);
		Assert.Equal("Stranger", Text("Contacts/Area/Section/1/Nick"));
		Assert.Equal(new Color(1f, 1f, 1f, 1f), Get<Image>("Contacts/Area/Section/1").color);

		// The hint appears on the first log-in only. After a restart with the same PlayerPrefs it
		// no longer shows.
		Run("tap Overlay/StartHere");
		Assert.False(Active("Overlay"));
		NewRun();
		Until(() => Active("Contacts") && !Active("Overlay/Loading"));
		Program.Step();
		Assert.False(Active("Overlay"));
	}

	[Fact]
	public void OpeningAChatShowsTheConversationAndMarksItRead()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		// One line each way: alice's own line shows as MessageYou and bobby's as MessageThem, in
		// time order.
		Send("alice", "bobby", "hi bob");
		Send("bobby", "alice", "hi alice, how are you");
		LogIn("alice");
		OpenChat(0);
		Assert.Equal("Stranger", Text("Messenger/AppBar/Name"));
		Assert.Equal(2, Messages.childCount);
		Assert.Equal("MessageYou(Clone)", Messages.GetChild(0).name);
		Assert.Equal("hi bob", MessageText(0));
		Assert.Equal("MessageThem(Clone)", Messages.GetChild(1).name);
		Assert.Equal("hi alice, how are you", MessageText(1));
		// Opening the chat marks alice's only row read, so her contacts line ends in :true.
		Assert.EndsWith(":true\n", Call("getcontacts.php?name=alice"));
	}

	[Fact]
	public void SendingStoresTheMessageAndPushesItToTheContact()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		// This earlier line from bobby is bubble 0, so the line sent next becomes child 1.
		Send("bobby", "alice", "hey");
		// Device stores a pushkey for bobby, so alice's client has a target to push to.
		List<string> pushed = Device("bobby");
		LogIn("alice");
		OpenChat(0);
		Assert.False(Get<Button>("Messenger/BottomBar/Send").interactable);

		Run("type Messenger/BottomBar/Input see you soon");
		Assert.True(Get<Button>("Messenger/BottomBar/Send").interactable);
		Run("tap Messenger/BottomBar/Send");
		Until(() => Messages.childCount == 2);
		// The third child of the bubble's first child holds the time. It reads Sending until the
		// server answers and then shows the local short time.
		Text time = Messages.GetChild(1).GetChild(0).GetChild(2).GetComponent<Text>();
		Assert.Equal("<i>Sending</i>", time.text);
		Until(() => pushed.Count > 0);
		// Both rows carry the nick Stranger, so the push reads Stranger says followed by the text.
		Assert.Equal(new[] { "Stranger says: see you soon" }, pushed);
		Assert.Equal("see you soon", MessageText(1));
		Assert.Equal(DateTime.Now.ToShortTimeString(), time.text);
		Assert.EndsWith(",see you soon\n", Call("getmessages.php?sender=alice&receiver=bobby&since=0"));
		// Until is used because bobby's row is updated after the send. In getcontacts the text is
		// URL-encoded, hence the plus signs.
		Until(() => Call("getcontacts.php?name=bobby").Contains(":see+you+soon:"));
		Assert.Equal("see you soon", Contacts.oContacts[0].transform.GetChild(0).GetComponent<Text>().text);

		// Once bobby has blocked alice, a further send from her is neither pushed nor stored.
		Call("block.php?name=bobby&contact=alice");
		Run("type Messenger/BottomBar/Input anyone there");
		Run("tap Messenger/BottomBar/Send");
		Run("wait 2");
		Assert.Single(pushed);
		Assert.DoesNotContain("anyone there", Call("getmessages.php?sender=alice&receiver=bobby&since=0"));
	}

	[Fact]
	public void AMessageFromTheContactArrivesWhileTheChatIsOpenAndBackReturns()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		Send("bobby", "alice", "first");
		LogIn("alice");
		OpenChat(0);
		string second = Send("bobby", "alice", "second").ToString();
		MessageHandler messenger = Get<MessageHandler>("EventSystem");
		// sLastMessageTime holds, as a string, the time of the newest line the poll has shown. It
		// matching send.php's reply shows that the poll picked up bobby's second line.
		Until(() => messenger.sLastMessageTime == second);
		Assert.Equal(2, Messages.childCount);
		Assert.Equal("second", MessageText(1));
		// In the next poll a line of her own, sent from another phone, comes before the contact's;
		// that one poll shows the contact's line.
		Send("alice", "bobby", "from my other phone");
		long third = Send("bobby", "alice", "third");
		// The test waits for any change, then requires that the change is bobby's third line and
		// that only one bubble was added.
		Until(() => messenger.sLastMessageTime != second);
		Assert.Equal(third.ToString(), messenger.sLastMessageTime);
		Assert.Equal(3, Messages.childCount);
		Assert.Equal("third", MessageText(2));

		Run("tap Messenger/AppBar/Back");
		Program.Step();
		Assert.True(Active("Contacts"));
		Assert.False(Active("Messenger"));
		Assert.Equal(0, Messages.childCount);

		OpenChat(0);
		// Escape in the chat acts as Back and does not ask to quit, unlike on the login and
		// contacts screens in the density test.
		Run("key escape");
		Assert.True(Active("Contacts"));
		Assert.False(Active("Messenger"));
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void RenamingAContactKeepsTheNewNickAndAnEmptyOneChangesNothing()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		LogIn("alice");
		OpenChat(0);
		Run("tap Messenger/AppBar/Options");
		Run("type Overlay/Options/Nick Bob B");
		Run("tap Overlay/Options/Ok");
		Until(() => !Active("Overlay"));
		// getcontacts lines start with contact:nick, and the nick is URL-encoded, so Bob B appears
		// as Bob+B.
		Assert.StartsWith("bobby:Bob+B:", Call("getcontacts.php?name=alice"));
		Assert.Equal("Bob B", Text("Messenger/AppBar/Name"));

		Run("tap Messenger/AppBar/Options");
		// Typing nothing leaves the field empty. Ok then closes the options, and the field, the
		// title and the server row all keep Bob B.
		Run("type Overlay/Options/Nick");
		Run("tap Overlay/Options/Ok");
		Assert.False(Active("Overlay"));
		Assert.Equal("Bob B", Get<MessageHandler>("EventSystem").uiNickNameField.text);
		Assert.Equal("Bob B", Text("Messenger/AppBar/Name"));
		Assert.StartsWith("bobby:Bob+B:", Call("getcontacts.php?name=alice"));
	}

	[Fact]
	public void BlockingAContactTakesItOffTheList()
	{
		Register("alice");
		Register("bobby");
		Register("carol");
		// carol is at time 1000 and bobby at 2000, so bobby is row 0 and OpenChat(0) opens his
		// chat.
		Befriend("alice", "carol", 1000);
		Befriend("alice", "bobby", 2000);
		LogIn("alice");
		OpenChat(0);
		Run("tap Messenger/AppBar/Options");
		Run("tap Overlay/Options/Block");
		Until(() => Active("Contacts") && !Active("Overlay"));
		Program.Step();
		Assert.False(Active("Messenger"));
		// block.php flags alice's row for bobby. checkblocked.php looks at both directions, so it
		// also answers true when asked from bobby's side.
		Assert.Equal("true", Call("checkblocked.php?name=bobby&contact=alice"));
		// getcontacts leaves out blocked rows, so only carol remains, both in the list and on
		// screen.
		Assert.Equal(new[] { "carol" }, Contacts.sContacts);
		Assert.Equal(1, GameObject.Find("Contacts/Area/Section").transform.childCount);
	}

	[Fact]
	public void FindingAFriendMatchesASearcherOrKeepsSearching()
	{
		Register("alice", 25, "Female");
		Register("bobby", 30, "Male");
		Register("erik", 40, "Male");
		Register("carol");
		Befriend("alice", "carol");
		// findfriend goes through searchers oldest first. erik searched first and fits alice's
		// Male 18..99, but he wants men only, so the second Fits check rejects her. bobby, a
		// 30-year-old man with Any 18..99, passes both checks.
		Call("search.php?name=erik&search=true");
		Call("search.php?name=bobby&search=true");
		Call("updatepreferences.php?name=erik&preference=Male&minage=18&maxage=99");
		List<string> pushed = Device("bobby");
		LogIn("alice");

		Run("tap Contacts/Find");
		Assert.Equal("18", Field("Overlay/Preferences/Card/Age/Min"));
		Assert.Equal("99", Field("Overlay/Preferences/Card/Age/Max"));
		Assert.True(Get<Toggle>("Overlay/Preferences/Card/Gender/Any").isOn);
		Run("tap Overlay/Preferences/Card/Gender/Male");
		Run("tap Overlay/Preferences/Card/Ok");
		// The match adds a Stranger row on each side, pushes to bobby and ends bobby's search.
		Until(() => Text("Overlay/Loading/Header") == "New Friend Found");
		Assert.Equal(new[] { "New Friend found! Say hello!" }, pushed);
		Assert.StartsWith("bobby:Stranger:", Call("getcontacts.php?name=alice"));
		Assert.StartsWith("alice:Stranger:", Call("getcontacts.php?name=bobby"));
		Assert.EndsWith(",false,", Call("login.php?name=bobby", "secret1"));
		Until(() => !Active("Overlay"));
		Assert.Equal("Stranger", Text("Contacts/Area/Section/0/Nick"));
		// carol and the new bobby row make two rows.
		Assert.Equal(2, GameObject.Find("Contacts/Area/Section").transform.childCount);

		Run("tap Contacts/Find");
		// Now erik, 40, is the only one still searching and is over alice's new maximum of 35.
		// findfriend therefore answers %Empty, and alice is left searching with Male 18..35 saved.
		Run("type Overlay/Preferences/Card/Age/Max 35");
		Run("tap Overlay/Preferences/Card/Ok");
		Until(() => Active("Contacts/Find/Searching") && !Active("Overlay"));
		Assert.False(Active("Contacts/Find/Idle"));
		Assert.True(Active("Contacts/FindIndicator"));
		Assert.Equal("alice,25,Female,Male,18,35,true,", Call("login.php?name=alice", "secret1"));

		// Tapping Find while searching stops the search instead of opening the preferences.
		Run("tap Contacts/Find");
		Until(() => Active("Contacts/Find/Idle"));
		Assert.False(Active("Overlay/Preferences"));
		Assert.EndsWith(",false,", Call("login.php?name=alice", "secret1"));

		Run("tap Contacts/Find");
		Run("tap Overlay/Preferences/Card/Cancel");
		Assert.False(Active("Overlay"));

		// With the server stopped the request fails, and the overlay must still close.
		server.Stop();
		Run("tap Contacts/Find");
		Run("tap Overlay/Preferences/Card/Ok");
		Until(() => !Active("Overlay"));
	}

	[Fact]
	public void AgePreferencesKeepToTheUsersAgeGroup()
	{
		Register("alice", 25);
		Register("timmy", 15);
		LogIn("alice");
		Run("tap Contacts/Find");
		// Within alice's 18..99 bracket: Min 10 snaps to 18, Min 50 above Max 40 becomes 40, Max
		// 10 below Min 40 stays 40, and an empty Min keeps 40.
		Run("type Overlay/Preferences/Card/Age/Max 40");
		Run("type Overlay/Preferences/Card/Age/Min 10");
		Assert.Equal("18", Field("Overlay/Preferences/Card/Age/Min"));
		Assert.Equal("18", Field("Overlay/Preferences/Card/Age/Min/Hint"));
		Run("type Overlay/Preferences/Card/Age/Min 50");
		Assert.Equal("40", Field("Overlay/Preferences/Card/Age/Min"));
		Run("type Overlay/Preferences/Card/Age/Max 10");
		Assert.Equal("40", Field("Overlay/Preferences/Card/Age/Max"));
		Run("type Overlay/Preferences/Card/Age/Min");
		Assert.Equal("40", Field("Overlay/Preferences/Card/Age/Min"));

		Run("tap Overlay/Preferences/Card/Cancel");
		Run("tap Contacts/AppBar/Logout");
		// alice logged out, so nothing is saved and timmy logs in by typing in the fresh run.
		NewRun();
		LogIn("timmy");
		Run("tap Contacts/Find");
		// timmy, aged 15, was given 13..17 at registration, and typed values are held inside that
		// range: 30 becomes 17 and 10 becomes 13.
		Assert.Equal("13", Field("Overlay/Preferences/Card/Age/Min"));
		Assert.Equal("17", Field("Overlay/Preferences/Card/Age/Max"));
		Run("type Overlay/Preferences/Card/Age/Max 30");
		Assert.Equal("17", Field("Overlay/Preferences/Card/Age/Max"));
		Assert.Equal("17", Field("Overlay/Preferences/Card/Age/Max/Hint"));
		Run("type Overlay/Preferences/Card/Age/Min 10");
		Assert.Equal("13", Field("Overlay/Preferences/Card/Age/Min"));
	}

	[Fact]
	public void LoggingOutReturnsToLogInAndForgetsTheUser()
	{
		Register("alice");
		LogIn("alice");
		Run("tap Contacts/AppBar/Logout");
		Assert.True(Active("Login"));
		Assert.False(Active("Contacts"));
		// The defaults 1 and x make these checks fail if logout deleted the keys instead of
		// writing 0 and empty strings.
		Assert.Equal(0, PlayerPrefs.GetInt("LoggedIn", 1));
		Assert.Equal("", PlayerPrefs.GetString("sName", "x"));
		Assert.Equal("", PlayerPrefs.GetString("sPassword", "x"));
		NewRun();
		Run("wait 1");
		Assert.True(Active("Login"));
	}

	void Push(string text)
	{
		// Builds the notification from Boo.Lang.Hash tables and addresses it to the pushkey held
		// by alice's MessageHandler, so it comes back to this same client. The data names bobby as
		// the contact, with nick Bob.
		Hashtable contents = new Boo.Lang.Hash { { "en", text } };
		Hashtable data = new Boo.Lang.Hash { { "Contact", "bobby" }, { "Nick", "Bob" }, { "PlayerID", "" }, { "YourNick", "Stranger" } };
		OneSignal.PostNotification(new Dictionary<string, object>
		{
			{ "contents", contents }, { "data", data }, { "include_player_ids", new[] { Get<MessageHandler>("EventSystem").sPushkey } }
		});
	}

	[Fact]
	public void APushShowsACardThatLeavesByItselfOrWhenSwiped()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		LogIn("alice");
		Push("hello");
		Until(() => Active("Overlay/Notification"));
		Assert.Equal("Bob says: \nhello", Text("Overlay/Notification/Message"));
		float shown = Time.time;
		// The card slides in until its y reaches -96 or lower, then leaves on its own 5 to 7
		// simulated seconds after it first showed.
		Until(() => Get<Image>("Overlay/Notification").rectTransform.anchoredPosition.y <= -96);
		Until(() => !Active("Overlay/Notification"));
		Assert.InRange(Time.time - shown, 5f, 7f);
		Assert.False(Active("Overlay"));

		Push("again");
		Until(() => Active("Overlay/Notification") && Get<Image>("Overlay/Notification").rectTransform.anchoredPosition.y <= -96);
		shown = Time.time;
		// A 600-unit swipe flicks the card away in under 2 s and does not open the chat.
		Run("swipe Overlay/Notification 600");
		Until(() => !Active("Overlay/Notification"));
		Assert.InRange(Time.time - shown, 0f, 2f);
		Assert.False(Active("Messenger"));

		// A small drag after that fast swipe is a tap: the card snaps back and the chat opens.
		Push("and again");
		Until(() => Active("Overlay/Notification") && Get<Image>("Overlay/Notification").rectTransform.anchoredPosition.y <= -96);
		Run("swipe Overlay/Notification 8");
		Assert.Equal(0, Get<Image>("Overlay/Notification").rectTransform.anchoredPosition.x);
		Until(() => Active("Messenger"));
	}

	[Fact]
	public void APushOpensItsChatWhenTappedOrWhenTheAppIsInTheBackground()
	{
		Register("alice");
		Register("bobby");
		Befriend("alice", "bobby");
		LogIn("alice");
		Push("hello");
		Until(() => Active("Overlay/Notification"));
		Run("tap Overlay/Notification");
		Until(() => Active("Messenger") && !Active("Overlay/Loading"));
		Assert.Equal("bobby", Get<MessageHandler>("EventSystem").sContact);

		Until(() => !Active("Overlay/Notification"));
		// With that contact's chat already open, a push from the same contact shows no card.
		Push("while open");
		Run("wait 1");
		Assert.False(Active("Overlay/Notification"));

		Run("tap Messenger/AppBar/Back");
		// While the app is in the background, the push opens the chat directly and no card
		// appears.
		OneSignal.inBackground = true;
		Push("from the background");
		Until(() => Active("Messenger"));
		Assert.Equal("bobby", Get<MessageHandler>("EventSystem").sContact);
		Assert.False(Active("Overlay/Notification"));
	}

	[Fact]
	public void TheLayoutFollowsTheDensityAndTheBackKeyQuits()
	{
		// At 320 dpi both bars are 112 high, the fonts are 36, 48 and 28, and the chat area is the
		// screen height less 224, the height of the two bars.
		Screen.dpi = 320;
		NewRun();
		Program.Step();
		SizeHandler size = Get<SizeHandler>("EventSystem");
		Assert.Equal(112, size.uiContactsAppBar.rectTransform.rect.height);
		Assert.Equal(112, size.uiMessengerBottomBar.rectTransform.rect.height);
		Assert.Equal(36, size.uiPopupText.fontSize);
		Assert.Equal(48, size.uiPopupTitle.fontSize);
		Assert.Equal(28, size.uiLoadingPanelFont.fontSize);
		Assert.Equal(Screen.height - 224, size.uiMessengerArea.rectTransform.rect.height);

		// Escape on the login screen asks the app to quit. The flag is then reset so the same
		// check can be made again from the contacts screen.
		Run("key escape");
		Assert.True(Application.quitRequested);
		Application.quitRequested = false;
		Register("alice");
		LogIn("alice");
		Run("key escape");
		Assert.True(Application.quitRequested);
	}
}
