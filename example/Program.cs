// The start: builds the client's scene for the server URL given as the first argument, runs frames
// at about 30 a second, and takes a person's taps and typing as commands, one a line, on standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives the client from text commands: Main builds the scene for the URL in args[0], then runs
/// frames through Step. After each frame it takes at most one line from a queue that a background
/// thread fills from standard input. Execute turns a line into a person's action on an object
/// reached through Select, which also makes that object the EventSystem's selection. Any exception
/// a command raises is printed as an error line, and the loop carries on.
/// </summary>
public static class Program
{
	// Runs one frame: in real time here; the tests set a simulated one.
	public static Action Step = RealTimeFrame;
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static double last;

	public static void Main(string[] args)
	{
		Scene.Build(args[0]);
		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
			// Ending input queues a quit, so a piped command file stops the run after its last
			// line.
			lines.Enqueue("quit");
		}) { IsBackground = true }.Start();
		while (!Application.quitRequested)
		{
			Step();
			// With no line waiting, the loop just runs another frame, so at most one command runs
			// per frame.
			if (!lines.TryDequeue(out string line)) continue;
			if (line.Trim() == "quit") break;
			Execute(line);
		}
	}

	static void RealTimeFrame()
	{
		Thread.Sleep(33);
		double now = clock.Elapsed.TotalSeconds;
		Engine.Frame((float)(now - last));
		last = now;
	}

	public static void Execute(string line)
	{
		// Splitting into at most three parts lets typed text keep its spaces: type
		// Messenger/BottomBar/Input hi there puts hi there in the field.
		string[] words = line.Trim().Split(' ', 3);
		try
		{
			switch (words[0])
			{
				case "type":
					InputField field = Select(words[1]).GetComponent<InputField>();
					field.text = words.Length > 2 ? words[2] : "";
					field.onEndEdit.Invoke(field.text);
					break;
				case "tap":
					GameObject tapped = Select(words[1]);
					Button button = tapped.GetComponent<Button>();
					if (button != null && button.interactable) button.onClick.Invoke();
					Toggle toggle = tapped.GetComponent<Toggle>();
					if (toggle != null) toggle.isOn = true;
					break;
				case "swipe":
					Swipe(words[1], float.Parse(words[2]));
					break;
				case "key":
					if (words[1] != "escape") throw new Exception("unknown key " + words[1]);
					Input.keyDown = KeyCode.Escape;
					// Engine.Frame clears keyDown at its end, so only this one frame sees the key.
					Step();
					break;
				case "wait":
					float until = Time.time + float.Parse(words[1]);
					while (Time.time < until) Step();
					break;
				case "show":
					foreach (string root in new[] { "Login", "Contacts", "Messenger", "Overlay" })
						if (GameObject.Find(root) is GameObject shown) Show(shown.transform, root);
					break;
				case "":
					break;
				default:
					throw new Exception("unknown command " + words[0]);
			}
		}
		catch (Exception e) { Console.WriteLine("error: " + e.Message); }
	}

	static GameObject Select(string path)
	{
		GameObject found = GameObject.Find(path) ?? throw new Exception("nothing active at " + path);
		GameObject.Find("EventSystem").GetComponent<EventSystem>().currentSelectedGameObject = found;
		return found;
	}

	// One finger dragged sideways over a few frames, the pointer over the object, as the input module reports it.
	static void Swipe(string path, float dx)
	{
		Select(path);
		EventSystem.pointerOver = true;
		TouchPhase[] phases = { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Moved, TouchPhase.Moved, TouchPhase.Ended };
		for (int i = 0; i < phases.Length; i++)
		{
			// x moves right from the centre by thirds and holds on the last frame: dx 300 gives
			// 540, 640, 740, 840, 840.
			Input.mousePosition = new Vector3(Screen.width / 2f + dx * System.Math.Min(i, 3) / 3, Screen.height / 2f, 0);
			Input.touches = new[] { new Touch { fingerId = 0, phase = phases[i] } };
			Step();
		}
		Input.touches = new Touch[0];
		EventSystem.pointerOver = false;
	}

	static void Show(Transform node, string path)
	{
		// The first match wins: an object made by Scene.Button has an Image and a Button, so it
		// prints as [button].
		string value = node.GetComponent<Text>() is Text text ? text.text
			: node.GetComponent<Toggle>() is Toggle toggle ? (toggle.isOn ? "[x]" : "[ ]")
			: node.GetComponent<InputField>() is InputField field ? field.text
			: node.GetComponent<Button>() is Button button ? "[button]" + (button.interactable ? "" : " (disabled)") : null;
		if (value != null) Console.WriteLine(path + ": " + value);
		for (int i = 0; i < node.childCount; i++)
			if (node.GetChild(i).gameObject.active) Show(node.GetChild(i), path + "/" + node.GetChild(i).name);
	}
}
