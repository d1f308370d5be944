// Stand-in for the OneSignal push-notification SDK: devices register in this process only, and a
// notification is handed to the handlers of the listed player ids registered here. Nothing is sent
// anywhere else.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public delegate void IdsAvailable(string userID, string pushToken);

	// Set by the host while the app is in the background.
	public static bool inBackground;
	static readonly Dictionary<string, NotificationReceived> devices = new Dictionary<string, NotificationReceived>();
	static string lastId;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived handler)
	{
		lastId = Guid.NewGuid().ToString();
		devices[lastId] = handler;
	}

	public static void GetIdsAvailable(IdsAvailable callback) => callback(lastId, "");

	public static void PostNotification(Dictionary<string, object> notification)
	{
		string message = (string)((IDictionary)notification["contents"])["en"];
		Dictionary<string, object> data = ((IDictionary)notification["data"]).Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);
		foreach (string id in (IEnumerable<string>)notification["include_player_ids"])
			if (id != null && devices.TryGetValue(id, out NotificationReceived handler)) handler(message, data, !inBackground);
	}
}
