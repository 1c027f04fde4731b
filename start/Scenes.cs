// The host's part: what each of the game's scenes holds (its behaviours on blank objects, and the joins a scene
// file would make between them), and a person's input: a line "Behaviour.method [argument]" calls that public
// method on the live instance (a button bound to it in the scene); "tap Path/To/Button" runs the listeners the
// code added to the Button there; "type Path/To/Field value" types into the InputField (or Slider) there.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	static readonly Assembly game = typeof(SplashSceneController).Assembly;
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static void Register()
	{
		Scene("Splash", "Me", "Chara", "PopupManager", "EventManager",
			"SocketIO.SocketIOComponent+DatabaseHelper+SocketIOManager", "NativeReciver", "BgmPlayer",
			"VoicePlayer", "SoundEffectPlayer", "LoadingManager", "UserStatusManager", "GameManager", "VoicePool",
			"SplashSceneController");
		Scene("Movie", "MoviePlayer");
		Scene("Top", "CachingLoadAssetBundle+TopSceneController", "-NameSettingPopupController",
			"-RestorePopupController", "-RestoreConfirmPopupController",
			"TopSceneController.NameSetting=NameSettingPopupController",
			"TopSceneController.RestorePopup=RestorePopupController");
		Scene("Download", "DataDownloader");
		Scene("LoginBonus", "LoginBonusController", "-LoginBonusBeginnerController", "-LoginBonusComebackController",
			"-LoginBonusAnniversaryController");
		Scene("Mypage", "MypageController", "MypageActiveController", "FooterController", "HeaderController");
		Scene("Talk", "TalkController");
		Scene("Story", "StoryController");
		Scene("EventMap", "EventMapController", "EventMapSetting");
		Scene("EventStory", "EventStoryController");
	}

	// Each entry is one root object: "A+B" puts several behaviours on the same object, in that order; a leading
	// "-" makes the object start inactive, as a popup does; a leading "@" makes it a prefab, outside the scene.
	// "Owner.field=Entry" joins the field of the Owner behaviour to the object of the entry whose last behaviour
	// is Entry ("@Entry" for a prefab), or to that behaviour where the field's type is one.
	static void Scene(string name, params string[] entries)
	{
		Host.RegisterScene(name, () => {
			Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
			foreach (string entry in entries)
			{
				if (entry.Contains("=")) continue;
				bool prefab = entry.StartsWith("@");
				string[] behaviours = entry.TrimStart('-', '@').Split('+');
				string objectName = behaviours[behaviours.Length - 1];
				GameObject obj = prefab ? Host.Asset(objectName) : new GameObject(objectName);
				obj.SetActive(!entry.StartsWith("-"));
				foreach (string behaviour in behaviours)
				{
					Type type = FindType(behaviour);
					if (type == null) Console.WriteLine("[error] no behaviour " + behaviour);
					else obj.AddComponent(type);
				}
				objects[(prefab ? "@" : "") + objectName] = obj;
			}
			foreach (string entry in entries)
			{
				if (entry.Contains("=")) Join(entry, objects);
			}
		});
	}

	static void Join(string entry, Dictionary<string, GameObject> objects)
	{
		string[] sides = entry.Split('=');
		int dot = sides[0].LastIndexOf('.');
		Type ownerType = FindType(sides[0].Substring(0, dot));
		Component owner = null;
		foreach (GameObject obj in objects.Values)
		{
			if (ownerType != null && Host.Holds(obj, ownerType)) owner = (Component)obj.GetComponent(ownerType);
		}
		FieldInfo field = null;
		for (Type t = ownerType; t != null && field == null; t = t.BaseType)
		{
			field = t.GetField(sides[0].Substring(dot + 1), Members | BindingFlags.DeclaredOnly);
		}
		GameObject target;
		if (owner == null || field == null || !objects.TryGetValue(sides[1], out target))
		{
			Console.WriteLine("[error] no join " + entry);
			return;
		}
		GameObject blank = field.GetValue(owner) as GameObject ?? (field.GetValue(owner) as Component)?.gameObject;
		object value = field.FieldType == typeof(GameObject) ? (object)target : target.GetComponent(field.FieldType);
		field.SetValue(owner, value);
		// The blank object that stood in for the field goes, as the scene never held it.
		if (blank != null && blank != target && blank.transform.parent == owner.transform) UnityEngine.Object.Destroy(blank);
	}

	static Type FindType(string name)
	{
		return game.GetType(name) ?? typeof(UnityEngine.Object).Assembly.GetType(name);
	}

	// One line of input.
	public static void Press(string line)
	{
		line = line.Trim();
		if (line.Length == 0) return;
		int space = line.IndexOf(' ');
		string call = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? null : line.Substring(space + 1).Trim();
		if (call == "tap" || call == "type")
		{
			Touch(call, argument ?? "");
			return;
		}
		int dot = call.LastIndexOf('.');
		Type type = dot < 0 ? null : FindType(call.Substring(0, dot));
		UnityEngine.Object target = null;
		if (type != null)
		{
			foreach (UnityEngine.Object candidate in UnityEngine.Object.FindObjectsOfType(type))
			{
				if (candidate != null) { target = candidate; break; }
			}
		}
		if (target == null) { Console.WriteLine("[error] no live " + call); return; }
		string methodName = call.Substring(dot + 1);
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			ParameterInfo[] parameters = method.GetParameters();
			if (method.Name != methodName || parameters.Length != (argument == null ? 0 : 1)) continue;
			try
			{
				object[] values = argument == null ? new object[0]
					: new object[] { Convert.ChangeType(argument, parameters[0].ParameterType) };
				method.Invoke(target, values);
			}
			catch (Exception e)
			{
				Exception inner = e.InnerException ?? e;
				Console.WriteLine("[error] " + inner.GetType().Name + ": " + inner.Message);
			}
			return;
		}
		Console.WriteLine("[error] no method " + call);
	}

	// A finger on what is shown at a path: a tap on its Button, or a value typed into its field.
	static void Touch(string how, string argument)
	{
		int space = argument.IndexOf(' ');
		string path = how == "tap" || space < 0 ? argument : argument.Substring(0, space);
		GameObject obj = Host.At(path);
		if (obj == null || !obj.activeInHierarchy)
		{
			Console.WriteLine("[error] nothing shown at " + path);
			return;
		}
		if (how == "tap")
		{
			Button button = obj.GetComponent<Button>();
			if (button.interactable) button.onClick.Invoke();
			else Console.WriteLine("[error] not interactable: " + path);
			return;
		}
		string value = space < 0 ? "" : argument.Substring(space + 1);
		if (Host.Holds(obj, typeof(Slider))) obj.GetComponent<Slider>().value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		else obj.GetComponent<InputField>().text = value;
	}
}
