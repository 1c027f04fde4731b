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

	// Each scene's table (the entries are explained at Scene below). The prefabs that Mypage, Talk and EventMap
	// each hold: the common popups (shop, gift box, news, help, settings, profile, restore, web view) and the menu
	// popups (candy, level-up, special sale, partner change).
	static readonly string[] CommonPopups = {
		"CommonPopupManager",
		// issue 6 (J06)
		// issue 8 (J13, J14, J16-J19)
		// issue 9 (J21-J24)
		"-CommonPopupManager/ShopPopup:",
		"-CommonPopupManager/ShopPopup/CoinShop:ShopPopup",
		"@ProductList:",
		"@ProductList/Sale:TimerText",
		"ShopPopup.ProductList=@ProductList",
		"-CommonPopupManager/ShopPopup/TikectShop:ShopNonProductPopup",
		"-CommonPopupManager/ShopPopup/CandyShop:ShopNonProductPopup",
		"CommonPopupManager/ShopPopup/CandyShop:ShopNonProductPopup.ItemKind=6",
		"-CommonPopupManager/GiftPopup:",
	};

	static readonly string[] CommonMenu = {
		"CommonMenuPopupAdapter",
		// issue 8
		// issue 9 (J24-J27)
		"-CommonMenuPopupAdapter/SpecialSalePopup:SpecialSalePopupContoroller",
		"CommonMenuPopupAdapter/SpecialSalePopup/ScrollSnap:ScrollSnapSelector2",
		"SpecialSalePopupContoroller.ScrollSnap=CommonMenuPopupAdapter/SpecialSalePopup/ScrollSnap",
		"CommonMenuPopupAdapter/SpecialSalePopup/Timer:TimerText",
		"-CommonMenuPopupAdapter/SpecialSalePopup/SpecialItemGetSinglePopup:",
		"-CommonMenuPopupAdapter/SpecialSalePopup/ItemGetFivePopup:",
		"-CommonMenuPopupAdapter/SpecialSalePopup/SpecialSaleAnime:",
		"-CommonMenuPopupAdapter/SpecialSalePopup/SeamlessBg:",
		"CommonMenuPopupAdapter/SpecialSalePopup/FiveItemList/FiveItemResult1:",
		"CommonMenuPopupAdapter/SpecialSalePopup/FiveItemList/FiveItemResult2:",
		"CommonMenuPopupAdapter/SpecialSalePopup/FiveItemList/FiveItemResult3:",
		"CommonMenuPopupAdapter/SpecialSalePopup/FiveItemList/FiveItemResult4:",
		"CommonMenuPopupAdapter/SpecialSalePopup/FiveItemList/FiveItemResult5:",
		"-CommonMenuPopupAdapter/UseCandyPopup:UseCandyPopup",
		"-CommonMenuPopupAdapter/EventUseCandyPopup:EventUseCandyPopup",
		"-CommonMenuPopupAdapter/LevelUpPopup:LevelUpController",
		"-CommonMenuPopupAdapter/EventLevelUpPopup:EventLevelUpController",
		// issue 10 (J29)
	};

	static readonly string[] Splash = {
		"Me", "Chara", "PopupManager", "EventManager",
		"SocketIO.SocketIOComponent+DatabaseHelper+SocketIOManager", "NativeReciver", "BgmPlayer",
		"VoicePlayer", "SoundEffectPlayer", "LoadingManager", "UserStatusManager", "GameManager", "VoicePool",
		"SplashSceneController",
		// issue 14
	};

	static readonly string[] Movie = {
		"MoviePlayer",
	};

	static readonly string[] Top = {
		"CachingLoadAssetBundle+TopSceneController",
		"-TopSceneController/NameSetting:NameSettingPopupController",
		"-TopSceneController/RestorePopup:RestorePopupController",
		"-RestoreConfirmPopupController",
		// issue 6 (J02-J05)
		// issue 14 (S09)
	};

	static readonly string[] Download = {
		"DataDownloader",
		// issue 7 (J07)
	};

	static readonly string[] LoginBonus = {
		"LoginBonusController",
		"-LoginBonusBeginnerController",
		"-LoginBonusComebackController",
		"-LoginBonusAnniversaryController",
		// issue 7 (J09)
	};

	static readonly string[] Mypage = {
		"MypageController",
		"MypageActiveController",
		"FooterController",
		"HeaderController",
		"MypagePopupController",
		// the panels that MypageController and FooterController switch between
		"MypageController/MypageObj:",
		"MypageController/MypageChangeObj:",
		"MypageController/MypageUIObj:",
		"MypageController/CharaObj:",
		"MypageController/CharaStoryObj:",
		"MypageController/CharaProfileObj:",
		"MypageController/CharaAlbumObj:",
		"MypageController/GachaObj:",
		"FooterController.MypageObj=MypageController/MypageObj",
		"FooterController.MypageChangeObj=MypageController/MypageChangeObj",
		"FooterController.MypageUIObj=MypageController/MypageUIObj",
		"FooterController.CharaObj=MypageController/CharaObj",
		"FooterController.CharaStoryObj=MypageController/CharaStoryObj",
		"FooterController.CharaProfileObj=MypageController/CharaProfileObj",
		"FooterController.CharaAlbumObj=MypageController/CharaAlbumObj",
		"FooterController.GachaObj=MypageController/GachaObj",
		// issue 8 (J10-J20)
		// issue 9 (J21-J27)
		"HeaderController.LvBgImage=#6",
		"HeaderController.FreeTicket=#3",
		"HeaderController/RemainTime:TimerText",
		// issue 10 (J28-J34)
		// issue 11 (J35-J39)
		// issue 14 (J08)
	};

	static readonly string[] Talk = {
		"TalkController",
		// issue 12 (J40-J50)
		// issue 9 (J26, J27)
		"EventPopupController",
		"EventHeaderController",
		"EventHeaderController.LvBgImage=#6",
		// issue 13 (J54)
		// issue 14 (J08)
	};

	static readonly string[] Story = {
		"StoryController",
		// issue 10 (J32)
	};

	static readonly string[] EventMap = {
		"EventMapController",
		"EventMapSetting",
		// issue 13 (J51-J54)
		// issue 9 (J23 gems)
	};

	static readonly string[] EventStory = {
		"EventStoryController",
		// issue 13 (J53)
	};

	public static void Register()
	{
		Scene("Splash", Splash);
		Scene("Movie", Movie);
		Scene("Top", Top);
		Scene("Download", Download);
		Scene("LoginBonus", LoginBonus);
		Scene("Mypage", With(CommonPopups, CommonMenu, Mypage));
		Scene("Talk", With(CommonPopups, CommonMenu, Talk));
		Scene("Story", Story);
		Scene("EventMap", With(CommonPopups, EventMap));
		Scene("EventStory", EventStory);
	}

	// A scene's own entries after the prefabs it holds.
	static string[] With(params string[][] groups)
	{
		List<string> entries = new List<string>();
		foreach (string[] group in groups) entries.AddRange(group);
		return entries.ToArray();
	}

	// Each entry is one object: "A+B" is a root object, named B, holding the behaviours A and B in that order;
	// "Path/Of/Object:A+B" is the object at that path (under an earlier entry's object where the path starts
	// with its name) holding A and B, or none. A leading "-" makes the object start inactive, as a popup does; a
	// leading "@" makes it a prefab, outside the scene. "Owner.field=Entry" joins the field of the first Owner
	// behaviour to the object of that entry (its name or path; "@name" for a prefab), or to the component of the
	// field's type on it, as the scene file's reference would; "Owner.field=#N" fills an array field with N blank
	// elements (art named "field#1" ..., or child objects named as the field: "Owner/field#2" is the second).
	static void Scene(string name, params string[] entries)
	{
		Host.RegisterScene(name, () => {
			Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
			foreach (string entry in entries)
			{
				if (entry.Contains("=")) continue;
				bool prefab = entry.StartsWith("@");
				string body = entry.TrimStart('-', '@');
				int colon = body.IndexOf(':');
				string[] behaviours = (colon < 0 ? body : body.Substring(colon + 1)).Split('+', StringSplitOptions.RemoveEmptyEntries);
				string path = colon < 0 ? behaviours[behaviours.Length - 1] : body.Substring(0, colon);
				string[] parts = path.Split('/');
				GameObject parent;
				GameObject obj = objects.TryGetValue(parts[0], out parent) ? parent.transform.Find(path.Substring(parts[0].Length).TrimStart('/')).gameObject
					: prefab ? Host.Asset(parts[0]) : new GameObject(parts[0]);
				if (parent == null && parts.Length > 1) obj = obj.transform.Find(path.Substring(parts[0].Length + 1)).gameObject;
				obj.SetActive(!entry.StartsWith("-"));
				foreach (string behaviour in behaviours)
				{
					Type type = FindType(behaviour);
					if (type == null) Console.WriteLine("[error] no behaviour " + behaviour);
					else obj.AddComponent(type);
				}
				objects[(prefab ? "@" : "") + path] = obj;
				if (prefab) objects[path] = obj;
			}
			foreach (string entry in entries)
			{
				if (entry.Contains("=")) Join(entry, objects);
			}
		});
	}

	// "Owner.field=5" sets a number field; "Path:Owner.field=..." is the Owner behaviour of the entry at Path.
	static void Join(string entry, Dictionary<string, GameObject> objects)
	{
		string[] sides = entry.Split('=');
		int dot = sides[0].LastIndexOf('.');
		int colon = sides[0].IndexOf(':');
		Type ownerType = FindType(sides[0].Substring(colon + 1, dot - colon - 1));
		Component owner = null;
		foreach (GameObject obj in objects.Values)
		{
			if (ownerType != null && Host.Holds(obj, ownerType)) owner = (Component)obj.GetComponent(ownerType);
		}
		if (colon > 0 && ownerType != null) owner = (Component)objects[sides[0].Substring(0, colon)].GetComponent(ownerType);
		FieldInfo field = null;
		for (Type t = ownerType; t != null && field == null; t = t.BaseType)
		{
			field = t.GetField(sides[0].Substring(dot + 1), Members | BindingFlags.DeclaredOnly);
		}
		GameObject target = null;
		if (owner != null && field != null && field.FieldType.IsPrimitive)
		{
			field.SetValue(owner, Convert.ChangeType(sides[1], field.FieldType));
			return;
		}
		if (owner != null && field != null && field.FieldType.IsArray && sides[1].StartsWith("#"))
		{
			Array array = Array.CreateInstance(field.FieldType.GetElementType(), int.Parse(sides[1].Substring(1)));
			Type element = array.GetType().GetElementType();
			bool child = element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element);
			for (int i = 0; i < array.Length; i++) array.SetValue(Host.Blank(element, field.Name + (child ? "" : "#" + (i + 1)), owner.gameObject), i);
			field.SetValue(owner, array);
			return;
		}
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
