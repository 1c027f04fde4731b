// The host's part: what each of the game's scenes holds (its behaviours on blank objects), and the
// buttons: a line "Behaviour.method [argument]" calls that public method on the live instance.
using System;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
	static readonly Assembly game = typeof(SplashSceneController).Assembly;

	public static void Register()
	{
		Scene("Splash", "Me", "Chara", "PopupManager", "EventManager",
			"SocketIO.SocketIOComponent+DatabaseHelper+SocketIOManager", "NativeReciver", "BgmPlayer",
			"VoicePlayer", "SoundEffectPlayer", "LoadingManager", "UserStatusManager", "GameManager", "VoicePool",
			"SplashSceneController");
		Scene("Movie", "MoviePlayer");
		Scene("Top", "CachingLoadAssetBundle+TopSceneController", "-NameSettingPopupController",
			"-RestorePopupController", "-RestoreConfirmPopupController");
		Scene("Download", "DataDownloader");
		Scene("LoginBonus", "LoginBonusController", "-LoginBonusBeginnerController", "-LoginBonusComebackController",
			"-LoginBonusAnniversaryController");
		Scene("Mypage", "MypageController", "MypageActiveController", "FooterController", "HeaderController");
		Scene("Talk", "TalkController");
		Scene("Story", "StoryController");
		Scene("EventMap", "EventMapController", "EventMapSetting");
		Scene("EventStory", "EventStoryController");
	}

	// Each entry is one root object; "A+B" puts several behaviours on the same object, in that order;
	// a leading "-" makes the object start inactive, as a popup does.
	static void Scene(string name, params string[] objects)
	{
		Host.RegisterScene(name, () => {
			foreach (string entry in objects)
			{
				string[] behaviours = entry.TrimStart('-').Split('+');
				GameObject obj = new GameObject(behaviours[behaviours.Length - 1]);
				obj.SetActive(!entry.StartsWith("-"));
				foreach (string behaviour in behaviours)
				{
					Type type = FindType(behaviour);
					if (type == null) Console.WriteLine("[error] no behaviour " + behaviour);
					else obj.AddComponent(type);
				}
			}
		});
	}

	static Type FindType(string name)
	{
		return game.GetType(name) ?? typeof(UnityEngine.Object).Assembly.GetType(name);
	}

	// A button press: "Behaviour.method [argument]" on the first live instance of the behaviour.
	public static void Press(string line)
	{
		line = line.Trim();
		if (line.Length == 0) return;
		int space = line.IndexOf(' ');
		string call = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? null : line.Substring(space + 1);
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
}
