// Stand-in for the chat server the client calls (the *.php paths): a small working replacement on
// HttpListener at 127.0.0.1, keeping users, contact rows and messages in memory while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class ChatServer
{
	class User
	{
		public string name, password, gender, preference = "Any", pushkey = "";
		public int age, minage, maxage;
		public bool searching;
		public long searchingSince;
	}

	class Row
	{
		public string name, contact, nick, text = "";
		public long time;
		public bool read, blocked;
	}

	class Message
	{
		public string sender, receiver, text;
		public long time;
	}

	readonly Dictionary<string, User> users = new Dictionary<string, User>();
	readonly List<Row> rows = new List<Row>();
	readonly List<Message> messages = new List<Message>();
	readonly HttpListener listener = new HttpListener();

	public static void Main(string[] args)
	{
		Start(int.Parse(args[0]));
		Console.WriteLine("Chat server stand-in on http://127.0.0.1:" + args[0] + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	public static ChatServer Start(int port)
	{
		ChatServer server = new ChatServer();
		server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.listener.Start();
		new Thread(server.Serve) { IsBackground = true }.Start();
		return server;
	}

	public void Stop() => listener.Close();

	void Serve()
	{
		while (listener.IsListening)
		{
			try { Respond(listener.GetContext()); }
			catch (Exception) { }  // a request cut off, or the server stopped
		}
	}

	void Respond(HttpListenerContext context)
	{
		string raw = context.Request.RawUrl;
		int query = raw.IndexOf('?');
		string path = (query < 0 ? raw : raw.Substring(0, query)).TrimStart('/');
		string answer;
		int status = 200;
		try
		{
			string form = new StreamReader(context.Request.InputStream).ReadToEnd();
			lock (this) answer = Answer(path, HttpUtility.ParseQueryString(query < 0 ? "" : raw.Substring(query + 1)), HttpUtility.ParseQueryString(form));
			if (answer == null) (status, answer) = (404, "Not Found");
		}
		catch (Exception e) { (status, answer) = (500, e.Message); }
		context.Response.StatusCode = status;
		byte[] body = Encoding.UTF8.GetBytes(answer);
		context.Response.ContentType = "text/plain; charset=utf-8";
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

	static string Bool(bool value) => value ? "true" : "false";

	Row RowOf(string name, string contact) => rows.FirstOrDefault(r => r.name == name && r.contact == contact);

	static bool Fits(int age, string gender, int minage, int maxage, string preference) =>
		age >= minage && age <= maxage && (preference == "Any" || preference == gender);

	// The password comes in the POST body (form), the rest in the query.
	string Answer(string path, NameValueCollection q, NameValueCollection form)
	{
		users.TryGetValue(q["name"] ?? "", out User user);
		Row row = RowOf(q["name"], q["contact"]);
		switch (path)
		{
			case "checkname.php":
				return Bool(user != null);
			case "register.php":
				if (user != null) return "false";
				int age = int.Parse(q["age"]);
				users[q["name"]] = new User { name = q["name"], password = form["password"], age = age, gender = q["gender"], minage = age < 18 ? 13 : 18, maxage = age < 18 ? 17 : 99 };
				return "true";
			case "login.php":
				if (user == null || user.password != form["password"]) return "false";
				return string.Join(",", user.name, user.age, user.gender, user.preference, user.minage, user.maxage, Bool(user.searching)) + ",";
			case "heartbeat.php":
				user.pushkey = q["pushkey"] ?? "";
				return "true";
			case "getpushkey.php":
				return user?.pushkey ?? "";
			case "getcontacts.php":
				StringBuilder list = new StringBuilder();
				foreach (Row r in rows.Where(r => r.name == q["name"] && !r.blocked).OrderByDescending(r => r.time))
					list.Append(r.contact + ":" + WebUtility.UrlEncode(r.nick) + ":" + WebUtility.UrlEncode(r.text) + ":" + r.time + ":" + (RowOf(r.contact, r.name)?.nick ?? "Stranger") + ":" + Bool(r.read) + "\n");
				return list.ToString();
			case "addcontact.php":
				if (row == null) rows.Add(new Row { name = q["name"], contact = q["contact"], nick = q["nick"], time = Now() });
				return "true";
			case "updatenickname.php":
				row.nick = q["nick"];
				return "true";
			case "block.php":
				row.blocked = true;
				return "true";
			case "checkblocked.php":
				return Bool(rows.Any(r => r.blocked && ((r.name == q["name"] && r.contact == q["contact"]) || (r.name == q["contact"] && r.contact == q["name"]))));
			case "send.php":
				Message message = new Message { sender = q["name"], receiver = q["contact"], text = q["message"], time = Now() };
				messages.Add(message);
				Row theirs = RowOf(q["contact"], q["name"]);
				if (theirs != null) theirs.read = false;
				return message.time.ToString();
			case "lastmessage.php":
				foreach (Row r in new[] { row, RowOf(q["contact"], q["name"]) }.Where(r => r != null))
				{
					r.text = q["message"];
					r.time = long.Parse(q["time"]);
				}
				return "true";
			case "getmessages.php":
				long since = long.Parse(q["since"]);
				return string.Concat(messages
					.Where(m => m.time > since && ((m.sender == q["sender"] && m.receiver == q["receiver"]) || (m.sender == q["receiver"] && m.receiver == q["sender"])))
					.OrderBy(m => m.time)
					.Select(m => m.sender + "," + m.time + "," + m.text + "\n"));
			case "read.php":
				if (row != null) row.read = true;
				return "true";
			case "search.php":
				user.searching = q["search"] == "true";
				user.searchingSince = Now();
				return "true";
			case "updatepreferences.php":
				user.preference = q["preference"];
				user.minage = int.Parse(q["minage"]);
				user.maxage = int.Parse(q["maxage"]);
				return "true";
			case "findfriend.php":
				int searcherAge = int.Parse(q["age"]);
				User found = users.Values.Where(u => u.searching).OrderBy(u => u.searchingSince).FirstOrDefault(u =>
					Fits(u.age, u.gender, int.Parse(q["minage"]), int.Parse(q["maxage"]), q["preference"]) &&
					Fits(searcherAge, q["gender"], u.minage, u.maxage, u.preference));
				return found?.name ?? "%Empty";
			default:
				return null;
		}
	}
}
