// The host's part: what each of the game's scenes holds (its behaviours on blank objects, and the joins a scene
// file would make between them), and a person's input: a line "Behaviour.method [argument]" calls that public
// method on the live instance (a button bound to it in the scene; "Path/To/Object/Behaviour.method" on the one
// at that path); "tap Path/To/Button" runs the listeners the code added to the Button there; "type Path/To/Field
// value" types into the InputField (or Slider) there; "pause" and "resume" are the device pausing and resuming
// the application.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Register gives Host one builder per scene name. Press and Touch then find their targets among
/// whatever objects are live, by type or by path, so input works on any loaded scene. The class
/// keeps no state apart from the two fields below.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// SplashSceneController only anchors the lookup: entry and input type names are searched in
	/// this assembly first, so any type from the game's assembly would serve equally.
	/// </summary>
	static readonly Assembly game = typeof(SplashSceneController).Assembly;
	/// <summary>
	/// Join uses these flags with DeclaredOnly while climbing base types one at a time, because
	/// GetField on a derived type does not return a private field declared on its base.
	/// </summary>
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	// Each scene's table (the entries are explained at Scene below). The prefabs that Mypage, Talk and EventMap
	// each hold: the common popups (shop, gift box, news, help, settings, profile, restore, web view) and the menu
	// popups (candy, level-up, special sale, partner change).
	static readonly string[] CommonPopups = {
		"CommonPopupManager",
		"-CommonPopupManager/RestorePopup:RestorePopup",
		"-CommonPopupManager/Bg:",
		"-CommonPopupManager/GrobalMenu:",
		"-CommonPopupManager/InformationPopup:InformationPopup",
		"-CommonPopupManager/InformationDetailPopup:",
		"@InfoList",
		"InformationPopup.InfoList=@InfoList",
		"-CommonPopupManager/WebInfoPopup:WebInformationPopup",
		"CommonPopupManager/WebInfoPopup/WebViewObject:",
		"CommonPopupManager.WebViewObject=CommonPopupManager/WebInfoPopup/WebViewObject",
		"-CommonPopupManager/GiftPopup:GiftPopup",
		"-CommonPopupManager/ProfileSettingPopup:ProfileSettingPopup",
		"CommonPopupManager/ProfileSettingPopup/FavColorArea:FavColorArea",
		"-CommonPopupManager/FavColorPopup:FavColorPopup",
		"-CommonPopupManager/SettingPopup:SettingPopup",
		"-CommonPopupManager/HelpPopup:HelpPopup",
		"-CommonPopupManager/HelpDetailPopup:",
		"-CommonPopupManager/ShopPopup:",
		"-CommonPopupManager/ShopPopup/CoinShop:ShopPopup",
		"@ProductList:",
		"@ProductList/Sale:TimerText",
		"ShopPopup.ProductList=@ProductList",
		"-CommonPopupManager/ShopPopup/TikectShop:ShopNonProductPopup",
		"-CommonPopupManager/ShopPopup/CandyShop:ShopNonProductPopup",
		"CommonPopupManager/ShopPopup/CandyShop:ShopNonProductPopup.ItemKind=6",
		"CommonPopupManager/InformationDetailPopup/Title:",
		"CommonPopupManager/InformationDetailPopup/Body:",
		"CommonPopupManager/InformationDetailPopup/EntryDate:",
		"InformationPopup.InfomationDetailPopupTitle=CommonPopupManager/InformationDetailPopup/Title",
		"InformationPopup.InfomationDetailPopupBody=CommonPopupManager/InformationDetailPopup/Body",
		"InformationPopup.InfomationDetailPopupEntryDate=CommonPopupManager/InformationDetailPopup/EntryDate",
		"CommonPopupManager/HelpDetailPopup/Title:",
		"CommonPopupManager/HelpDetailPopup/Content:",
		"HelpPopup.HelpTitle=CommonPopupManager/HelpDetailPopup/Title",
		"HelpPopup.HelpContent=CommonPopupManager/HelpDetailPopup/Content",
		"-CommonPopupManager/EditPopup:",
		"-CommonPopupManager/NameEditPopup:",
		"-CommonPopupManager/BirthdaySettingPopup:",
		"-CommonPopupManager/FavFoodEditPopup:",
		"CommonPopupManager/FavColorPopup/Red:ColorButton",
		"CommonPopupManager/FavColorPopup/Yellow:ColorButton",
		"CommonPopupManager/FavColorPopup/Green:ColorButton",
		"CommonPopupManager/FavColorPopup/Blue:ColorButton",
		"CommonPopupManager/FavColorPopup/Pink:ColorButton",
		"CommonPopupManager/FavColorPopup/Black:ColorButton",
		"CommonPopupManager/FavColorPopup/White:ColorButton",
		"CommonPopupManager/FavColorPopup/Red:ColorButton.color=1",
		"CommonPopupManager/FavColorPopup/Yellow:ColorButton.color=2",
		"CommonPopupManager/FavColorPopup/Green:ColorButton.color=3",
		"CommonPopupManager/FavColorPopup/Blue:ColorButton.color=4",
		"CommonPopupManager/FavColorPopup/Pink:ColorButton.color=5",
		"CommonPopupManager/FavColorPopup/Black:ColorButton.color=6",
		"CommonPopupManager/FavColorPopup/White:ColorButton.color=7",
		"FavColorPopup.Colors=CommonPopupManager/FavColorPopup/Red,CommonPopupManager/FavColorPopup/Yellow,CommonPopupManager/FavColorPopup/Green,"
			+ "CommonPopupManager/FavColorPopup/Blue,CommonPopupManager/FavColorPopup/Pink,CommonPopupManager/FavColorPopup/Black,CommonPopupManager/FavColorPopup/White",
	};

	/// <summary>
	/// Only Mypage and Talk take this group. An entry whose path starts with CommonMenuPopupAdapter
	/// nests under the root object made by the first entry, so that root entry must stay first.
	/// </summary>
	static readonly string[] CommonMenu = {
		"CommonMenuPopupAdapter",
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
		"-CommonMenuPopupAdapter/CharaChangePopup:CharaChangePopupController",
		"-CommonMenuPopupAdapter/FirstLevelUpPopup:FirstLevelUpPopupController",
	};

	/// <summary>
	/// Root objects named after their last behaviour:
	/// "SocketIO.SocketIOComponent+DatabaseHelper+SocketIOManager" is one object called
	/// SocketIOManager holding all three. Its socket join therefore finds the SocketIOComponent on
	/// that same object. The type needs its namespace, because FindType takes full names. The
	/// BgmPlayer join names its owner by entry, and UnityEngine.AudioSource is found in the engine
	/// assembly.
	/// </summary>
	static readonly string[] Splash = {
		"Me", "Chara", "PopupManager", "EventManager",
		"SocketIO.SocketIOComponent+DatabaseHelper+SocketIOManager", "NativeReciver", "BgmPlayer",
		"VoicePlayer", "SoundEffectPlayer", "LoadingManager", "UserStatusManager", "GameManager", "VoicePool",
		"SplashSceneController",
		"SocketIOManager.socket=SocketIOManager",
		"BgmPlayer:UnityEngine.AudioSource.loop=true",
	};

	/// <summary>
	/// A one-object scene: the MoviePlayer behaviour on a root object of that name.
	/// </summary>
	static readonly string[] Movie = {
		"MoviePlayer",
	};

	/// <summary>
	/// "TopSceneController/Top:" names no behaviour. It exists only as a target for the
	/// NameSettingPopupController join. The two restore popups point at each other through joins,
	/// which works because every join runs after every object is built.
	/// </summary>
	static readonly string[] Top = {
		"CachingLoadAssetBundle+TopSceneController",
		"-TopSceneController/NameSetting:NameSettingPopupController",
		"-TopSceneController/RestorePopup:RestorePopupController",
		"-TopSceneController/RestorePopup/RestoreConfirm:RestoreConfirmPopupController",
		"TopSceneController/Top:",
		"NameSettingPopupController.Top=TopSceneController/Top",
		"RestorePopupController.RestoreConfirmPopup=TopSceneController/RestorePopup/RestoreConfirm",
		"RestoreConfirmPopupController.RestorePopup=TopSceneController/RestorePopup",
		"TopSceneController/DebugPanel:DebugUtil",
	};

	/// <summary>
	/// A one-object scene holding only DataDownloader.
	/// </summary>
	static readonly string[] Download = {
		"DataDownloader",
	};

	/// <summary>
	/// The three boxes are inactive root objects, joined by their names. Each box's
	/// LoginBonusGetPopup field is pointed at the one shared popup under LoginBonusController, not
	/// at a popup of its own.
	/// </summary>
	static readonly string[] LoginBonus = {
		"LoginBonusController",
		"-LoginBonusBeginnerController",
		"-LoginBonusComebackController",
		"-LoginBonusAnniversaryController",
		"-LoginBonusController/LoginBonusGetPopup:",
		"LoginBonusController.LoginBonusBeginnerBox=LoginBonusBeginnerController",
		"LoginBonusController.LoginBonusComebackBox=LoginBonusComebackController",
		"LoginBonusController.LoginBonusAnniversaryBox=LoginBonusAnniversaryController",
		"-LoginBonusBeginnerController/LoginBonusBeginnerGetPopup:",
		"LoginBonusBeginnerController.LoginBonusGetPopup=LoginBonusController/LoginBonusGetPopup",
		"LoginBonusBeginnerController.LoginBonusAnniversaryBox=LoginBonusAnniversaryController",
		"-LoginBonusComebackController/LoginBonusComebackGetPopup:",
		"LoginBonusComebackController.LoginBonusGetPopup=LoginBonusController/LoginBonusGetPopup",
		"LoginBonusComebackController.LoginBonusAnniversaryBox=LoginBonusAnniversaryController",
		"-LoginBonusAnniversaryController/LoginBonusAnniversaryGetPopup:",
		"LoginBonusAnniversaryController.LoginBonusGetPopup=LoginBonusController/LoginBonusGetPopup",
	};

	/// <summary>
	/// Several entries can name the same path. A later one finds the existing object, adds its
	/// behaviours and resets its active state by its own "-". For example, GachaObj is first made
	/// active, then set inactive by the GachaBgColorChanger entry, and kept inactive by the
	/// BgmSetter entry. The last line names GachaObj as owner because MypageObj also holds a
	/// BgmSetter, and the plain form would take whichever object the search meets first.
	/// </summary>
	static readonly string[] Mypage = {
		"MypageVoiceController", // awake before MypageController, whose OnEnable plays its voice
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
		"-MypageController/EventMapBtn:",
		"-MypageController/OpenEventIcon:",
		"MypageController/EventMapBtn/EventTimer:EventMypageTimer",
		"HeaderController.LvBgImage=#6",
		"HeaderController.FreeTicket=#3",
		"HeaderController/RemainTime:TimerText",
		"AvatarLoader",
		"BannerController",
		"BannerController/ScrollView:ScrollSnapSelector2",
		"-MypagePopupController/GaoTalk:GaoTalkPushWrap",
		"-MypagePopupController/GaoTalk/GaoTalkPush:",
		"-MypagePopupController/GaoTalk/GaoTalkPushSelf:",
		"-MypagePopupController/GaoTalk/GaoTalkPushTuto:",
		"-MypagePopupController/BeginnerMission:BeginnerMissionController",
		"BeginnerMissionController.MissionDetailPopups=#9",
		"-MypagePopupController/BeginnerMission/MissionDetailBg:",
		"-MypagePopupController/BeginnerMission/MissionClearPopup:",
		"-MypagePopupController/BeginnerMission/MissionItemGetPopup:",
		"-MypagePopupController/BeginnerMission/MissionAllClearPopup:",
		"-MypagePopupController/BeginnerMission/Mask:",
		"MypageController/CharaObj:CharaController+CharaCommonController",
		"-MypageController/CharaStoryObj:CharaStoryController",
		"MypageController/CharaStoryObj/ScrollSnap:ScrollSnapSelector2",
		"CharaStoryController.ScrollSnap=MypageController/CharaStoryObj/ScrollSnap",
		"CharaCommonController.ScrollSnap=MypageController/CharaStoryObj/ScrollSnap",
		"-MypageController/CharaProfileObj:CharaProfileController+CharaSampleVoiceSetting",
		"MypageController/CharaProfileObj/Avater:CharaProfImageSetting",
		"MypageController/CharaProfileObj/AvaterBeast:CharaProfImageSetting",
		"MypageController/CharaProfileObj/AvaterBeast:CharaProfImageSetting.isBeast=true",
		"MypageController/CharaProfileObj/Name:CharaImageSetting",
		"MypageController/CharaProfileObj/Profile:CharaTextBoxSetting",
		"MypageController/CharaProfileObj/Bg:CharaColorSetting+ProfileBgColorChanger",
		"CharaSampleVoiceSetting.FileNameList=#5",
		"CharaImageSetting.SpList=#6",
		"CharaTextBoxSetting.TextList=#5",
		"CharaColorSetting.ColorPaterns=#5",
		"ProfileBgColorChanger.SimpleColorPaterns=#5",
		"ProfileBgColorChanger.DiamondColorPaterns=#5",
		"-MypageController/CharaAlbumObj:CharaAlbumController",
		"MypageController/CharaAlbumObj/ScrollSnap:ScrollSnapSelector2",
		"CharaAlbumController.ScrollSnap=MypageController/CharaAlbumObj/ScrollSnap",
		"@AlbumOnList:AlbumOnList",
		"CharaAlbumController.AlbumOnList=@AlbumOnList",
		"-MypagePopupController/AlbumDetail:AlbumDetailController",
		"-MypagePopupController/EventPastStoryPopup:EventPastStoryPopupController",
		"-MypagePopupController/CharaDetail:",
		"-MypagePopupController/TicketConsumePopup:",
		"-MypagePopupController/SpStory:",
		"-MypagePopupController/SpVoiceStory:",
		"-MypagePopupController/SpNoCondition:",
		"-MypagePopupController/SpHowTo:",
		"-MypagePopupController/SpDescriptionPopup:",
		"-MypagePopupController/SimpleSpDescriptionPopup:",
		"-MypageController/MypageChangeObj:ChangeController",
		"MypageController/MypageChangeObj/VoiceText:TypingText",
		"MypageController/MypageChangeObj/Chara:AvatarLoader",
		"@ClosetList:AvatarListLoader",
		"ChangeController.ClosetList=@ClosetList",
		"-MypageController/GachaObj:GachaBgColorChanger",
		"MypageController/GachaObj/Scroll:ScrollSnapSelector2",
		"MypageController/GachaObj/Event:EventGachaController",
		"MypageController/GachaObj/Limited:LimitedGachaController",
		"MypageController/GachaObj/Normal:GachaController",
		// the limited popups before their subclasses': FindObjectOfType<LimitedGachaPopupController> takes the first
		"MypageController/GachaObj/LimitedPopup:LimitedGachaPopupController",
		"MypageController/GachaObj/EventPopup:EventGachaPopupController",
		"MypageController/GachaObj/NormalPopup:GachaPopupController",
		"GachaBgColorChanger.ScrollSnap=MypageController/GachaObj/Scroll",
		"EventGachaController.ScrollSnap=MypageController/GachaObj/Scroll",
		"LimitedGachaController.ScrollSnap=MypageController/GachaObj/Scroll",
		"GachaController.ScrollSnap=MypageController/GachaObj/Scroll",
		"EventGachaController.BgChanger=MypageController/GachaObj",
		"LimitedGachaController.BgChanger=MypageController/GachaObj",
		"GachaController.BgChanger=MypageController/GachaObj",
		"-MypageController/GachaObj/Event/SingleResultPopup:",
		"-MypageController/GachaObj/Event/FiveResultPopup:",
		"-MypageController/GachaObj/Event/GachaItemList:",
		"EventGachaPopupController.ItemGetSinglePopup=MypageController/GachaObj/Event/SingleResultPopup",
		"EventGachaPopupController.ItemGetFivePopup=MypageController/GachaObj/Event/FiveResultPopup",
		"EventGachaPopupController.GachaItemListPopup=MypageController/GachaObj/Event/GachaItemList",
		"MypageController/GachaObj/Event/FiveItemList/1:",
		"MypageController/GachaObj/Event/FiveItemList/2:",
		"MypageController/GachaObj/Event/FiveItemList/3:",
		"MypageController/GachaObj/Event/FiveItemList/4:",
		"MypageController/GachaObj/Event/FiveItemList/5:",
		"-MypageController/GachaObj/Limited/SingleResultPopup:",
		"-MypageController/GachaObj/Limited/FiveResultPopup:",
		"-MypageController/GachaObj/Limited/GachaItemList:",
		"LimitedGachaPopupController.ItemGetSinglePopup=MypageController/GachaObj/Limited/SingleResultPopup",
		"LimitedGachaPopupController.ItemGetFivePopup=MypageController/GachaObj/Limited/FiveResultPopup",
		"LimitedGachaPopupController.GachaItemListPopup=MypageController/GachaObj/Limited/GachaItemList",
		"MypageController/GachaObj/Limited/FiveItemList/1:",
		"MypageController/GachaObj/Limited/FiveItemList/2:",
		"MypageController/GachaObj/Limited/FiveItemList/3:",
		"MypageController/GachaObj/Limited/FiveItemList/4:",
		"MypageController/GachaObj/Limited/FiveItemList/5:",
		"-MypageController/GachaObj/Normal/SingleResultPopup:",
		"-MypageController/GachaObj/Normal/FiveResultPopup:",
		"-MypageController/GachaObj/Normal/GachaItemList:",
		"GachaPopupController.ItemGetSinglePopup=MypageController/GachaObj/Normal/SingleResultPopup",
		"GachaPopupController.ItemGetFivePopup=MypageController/GachaObj/Normal/FiveResultPopup",
		"GachaPopupController.GachaItemListPopup=MypageController/GachaObj/Normal/GachaItemList",
		"MypageController/GachaObj/Normal/FiveItemList/1:",
		"MypageController/GachaObj/Normal/FiveItemList/2:",
		"MypageController/GachaObj/Normal/FiveItemList/3:",
		"MypageController/GachaObj/Normal/FiveItemList/4:",
		"MypageController/GachaObj/Normal/FiveItemList/5:",
		"-MypagePopupController/FirstCharaSelect:",
		"-MypagePopupController/FirstMissionCharange:",
		"MypageController/MypageObj:BgmSetter",
		"-MypageController/GachaObj:BgmSetter",
		"MypageController/GachaObj:BgmSetter.gacha=true",
	};

	/// <summary>
	/// The LevelUpPopup join points into CommonMenu's objects. This works because With puts both
	/// groups in the same table and joins run after all of them are built. Here the only
	/// HeaderController is the one under EventMenuSwitcher, so the plain "HeaderController." joins
	/// reach it.
	/// </summary>
	static readonly string[] Talk = {
		"TalkController",
		"-TalkController/GroupList:GroupListController",
		"-TalkController/FreeTalk:FreeTalkController",
		"-TalkController/StoryTalkList:StoryTalkListController",
		"-TalkController/StoryTalk:StoryTalkController",
		"-TalkController/EventList:EventListController",
		"-TalkController/EventStoryTalkList:EventStoryTalkListController",
		"-TalkController/EventStoryTalk:EventStoryTalkController",
		"TalkController/FreeTalk/ListImg/MessageBox/MessageBg/ThumbNailList:ThumbNailList",
		"TalkController/FreeTalk/ListMeImg/MessageBox/MessageBg/ThumbNailList:ThumbNailList",
		"TalkController/FreeTalk/Bg:",
		"-TalkController/FreeTalk/StampWrap:",
		"TalkController/EventStoryTalk/InputField/Text:TypingText",
		"-TalkController/GroupList/FreeTalkBadge:",
		"TalkController/GroupList/ScrollContents/FreeTalk:",
		"-TalkController/GroupList/ScrollContents/EventGroupList:",
		"-TalkController/GroupList/ScrollContents/PastEventListRow:",
		"GroupListController.EventGroupList=TalkController/GroupList/ScrollContents/EventGroupList",
		"GroupListController.PastEventListRow=TalkController/GroupList/ScrollContents/PastEventListRow",
		"GroupListController.FreeTalk=TalkController/FreeTalk",
		"FreeTalkController.TabThumb=#5",
		"FreeTalkController.Lines=#5",
		"FreeTalkController.TabBadges=#5",
		"FreeTalkController.TabImgColor=#5",
		"FreeTalkController.TabImgMono=#5",
		"StoryTalkListController.StoryTalk=TalkController/StoryTalk",
		"TalkPopupController",
		"-TalkPopupController/HintPopup:HintPopupController",
		"-TalkPopupController/CallPopup:CallPopupController",
		"-TalkPopupController/ReplyImagePopup:ReplyImagePopupController",
		"-TalkPopupController/SharePopup:SharePopupController",
		"-TalkPopupController/FinishPopup:",
		"-TalkPopupController/EventFinishPopup:",
		"EventStoryTalkController.CallPopup=TalkPopupController/CallPopup",
		"EventPopupController",
		"-EventPopupController/EventTalkStartPopup:EventTalkStartPopupController",
		"-EventPopupController/EventNotEnoughPopup:EventNotEnoughPopup",
		"-EventPopupController/EventTalkFinishPopup:EventTalkFinishPopup",
		"FreeTalkGainListController",
		"TalkController/FreeTalk/FreeTalkBgChange:FreeTalkBgChangeController",
		"FreeTalkBgChangeController.Bg=TalkController/FreeTalk/Bg",
		"TalkController/FreeTalk/Screenshot:ScreenshotUtill",
		"EventMenuSwitcher",
		"EventMenuSwitcher/Header:HeaderController",
		"-EventMenuSwitcher/EventHeader:EventHeaderController",
		"-EventMenuSwitcher/EventGemHeader:EventGemHeaderController",
		"HeaderController.LvBgImage=#6",
		"HeaderController.FreeTicket=#3",
		"EventHeaderController.LvBgImage=#6",
		"EventGemHeaderController.LvBgImage=#6",
		"-EventPopupController/EventWebInformationPopup:EventWebInfoPopup",
		"EventPopupController/EventWebInformationPopup/WebViewObject:",
		"EventPopupController.WebViewObject=EventPopupController/EventWebInformationPopup/WebViewObject",
		"-TalkPopupController/FirstFreeTalkPopup:",
		"HeaderController.LevelUpPopup=CommonMenuPopupAdapter/LevelUpPopup",
		"GroupListController.StoryTalk=TalkController/StoryTalk",
		"BgmSetter",
		"BgmSetter.msg=true",
		"TalkController/FreeTalk/Content:",
		"FreeTalkBgChangeController.FreeTalkScrollContents=TalkController/FreeTalk/Content",
	};

	/// <summary>
	/// The "sprite" joins set art on Images the fields already hold. Each of the six portrait
	/// fields must hold an Image by the time its join runs.
	/// </summary>
	static readonly string[] Story = {
		"StoryController",
		"StoryUIController",
		"StoryPopupController",
		"-StoryPopupController/StoryFinish:StoryFinish",
		"-StoryPopupController/Log:",
		"-StoryPopupController/RewardPopup:",
		"-StoryController/Select:",
		"-StoryUIController/Setting:",
		"StoryController.Setting=StoryUIController/Setting",
		"StoryController.CharaCenterImg=sprite empty",
		"StoryController.CharaCenterPrevImg=sprite empty",
		"StoryController.CharaLeftImg=sprite empty_left",
		"StoryController.CharaLeftPrevImg=sprite empty_left",
		"StoryController.CharaRightImg=sprite empty_right",
		"StoryController.CharaRightPrevImg=sprite empty_right",
	};

	static readonly string[] EventMap = {
		"EventMapController",
		"EventMapSetting",
		"EventMapPopupController",
		"EventMapHeaderController",
		"EventMapFooterController",
		"EventMapTimer",
		"EventLimitStory",
		"@MapCell:EventMapCell",
		"EventMapSetting.MapCell=@MapCell",
		"-EventMapPopupController/NormalRewardPopup:EventMapNormalRewardPopupController",
		"-EventMapPopupController/TalkPopup:EventMapTalkPopupController",
		"-EventMapPopupController/GachaPopup:EventMapGachaPopupController",
		"-EventMapPopupController/NoGachaItemPopup:EventMapNoGachaItemPopupController",
		"-EventMapPopupController/NoGemPopup:",
		"-EventMapPopupController/PresentCountdownPopup:PresentCountdownPopupController",
		"-EventMapPopupController/PresentPopup:PresentPopupController",
		"-EventMapPopupController/EventWebInformationPopup:EventMapWebInfoPopup",
		"EventMapPopupController/EventWebInformationPopup/WebViewObject:",
		"EventMapPopupController.WebViewObject=EventMapPopupController/EventWebInformationPopup/WebViewObject",
		"-EventMapPopupController/NormalPopup:EventMapNormalPopupController",
		"-EventMapPopupController/AppealAndRewardPopup:EventMapAppealRewardPopupController",
		"-EventMapPopupController/TalkAppealAndRewardPopup:EventMapTalkAppealAndRewardPopupController",
	};

	/// <summary>
	/// Like Story, but with the event controllers and only the finish popup.
	/// </summary>
	static readonly string[] EventStory = {
		"EventStoryController",
		"EventStoryUIController",
		"EventStoryPopupController",
		"-EventStoryPopupController/StoryFinish:EventStoryFinish",
	};

	/// <summary>
	/// This must run before the first Host.LoadScene, as Program does, so that each scene name has
	/// its builder.
	/// </summary>
	public static void Register()
	{
		Scene("Splash", Splash);
		Scene("Movie", Movie);
		Scene("Top", Top);
		Scene("Download", Download);
		Scene("LoginBonus", LoginBonus);
		// The prefab groups come first, so their root objects exist before the scene's own
		// entries; within a table, objects are made in order.
		Scene("Mypage", With(CommonPopups, CommonMenu, Mypage));
		Scene("Talk", With(CommonPopups, CommonMenu, Talk));
		Scene("Story", Story);
		// EventMap gets CommonPopups only; a CommonMenuPopupAdapter object exists only in Mypage
		// and Talk.
		Scene("EventMap", With(CommonPopups, EventMap));
		Scene("EventStory", EventStory);
	}

	// A scene's own entries after the prefabs it holds.
	static string[] With(params string[][] groups)
	{
		List<string> entries = new List<string>();
		// Entries are concatenated, duplicates included. A repeated path reuses its object rather
		// than making a second one.
		foreach (string[] group in groups) entries.AddRange(group);
		return entries.ToArray();
	}

	// Each entry is one object: "A+B" is a root object, named B, holding the behaviours A and B in that order;
	// "Path/Of/Object:A+B" is the object at that path (under an earlier entry's object where the path starts
	// with its name) holding A and B, or none. A leading "-" makes the object start inactive, as a popup does; a
	// leading "@" makes it a prefab, outside the scene. "Owner.field=Entry" joins the field of the first Owner
	// behaviour to the object of that entry (its name or path; "@name" for a prefab), or to the component of the
	// field's type on it, as the scene file's reference would; "Owner.field=#N" fills an array field with N blank
	// elements (art and texts named "field#1" ..., or child objects named as the field: "Owner/field#2" is the second);
	// "Owner.field=A,B" fills an array field with those entries' objects (or components); "Owner.field=sprite NAME"
	// gives the Image of that field the scene's art named NAME; "Owner.field=6" sets a number (or text) field.
	// "Entry:Owner.field=..." names the owner by its entry, where several hold that behaviour.
	static void Scene(string name, params string[] entries)
	{
		// Each run of this builder starts from an empty table of objects. It makes two passes:
		// every object first, then every join, so a join may name any entry wherever it sits in
		// the table.
		Host.RegisterScene(name, () => {
			Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
			foreach (string entry in entries)
			{
				// Joins wait for the second pass.
				if (entry.Contains("=")) continue;
				// Only a leading "@" marks a prefab. A prefab entry is always made active, since
				// "-" is looked for only as the entry's first character.
				bool prefab = entry.StartsWith("@");
				// TrimStart drops any mix of leading "-" and "@".
				string body = entry.TrimStart('-', '@');
				int colon = body.IndexOf(':');
				// "Path:A+B" gives A then B, and "Path:" gives no behaviours. RemoveEmptyEntries
				// also drops the empty name a doubled "+" would leave.
				string[] behaviours = (colon < 0 ? body : body.Substring(colon + 1)).Split('+', StringSplitOptions.RemoveEmptyEntries);
				// With no colon, the object is named after its last behaviour:
				// "CachingLoadAssetBundle+TopSceneController" makes an object called
				// TopSceneController.
				string path = colon < 0 ? behaviours[behaviours.Length - 1] : body.Substring(0, colon);
				string[] parts = path.Split('/');
				GameObject parent;
				// If an earlier entry made the path's first part, the rest of the path is found
				// under that object; "TopSceneController/Top" finds "Top" under
				// TopSceneController. Otherwise TryGetValue leaves parent null, and a new root of
				// that name (or the named prefab) is made.
				GameObject obj = objects.TryGetValue(parts[0], out parent) ? parent.transform.Find(path.Substring(parts[0].Length).TrimStart('/')).gameObject
					: prefab ? Host.Asset(parts[0]) : new GameObject(parts[0]);
				// A nested path whose first part no earlier entry made is looked up under the root
				// just created.
				if (parent == null && parts.Length > 1) obj = obj.transform.Find(path.Substring(parts[0].Length + 1)).gameObject;
				// The last entry for an object decides whether it starts active.
				obj.SetActive(!entry.StartsWith("-"));
				foreach (string behaviour in behaviours)
				{
					// An unknown behaviour name is reported and skipped, so the rest of the scene
					// still builds.
					Type type = FindType(behaviour);
					if (type == null) Console.WriteLine("[error] no behaviour " + behaviour);
					else obj.AddComponent(type);
				}
				// A prefab is keyed both with its "@" (for joins) and without it, so later
				// "ProductList/..." paths nest under it like any other entry.
				objects[(prefab ? "@" : "") + path] = obj;
				if (prefab) objects[path] = obj;
			}
			foreach (string entry in entries)
			{
				// Joins run in table order, so a later join on the same field overwrites an
				// earlier one.
				if (entry.Contains("=")) Join(entry, objects);
			}
		});
	}

	// "Owner.field=5" sets a number (or text) field; "Path:Owner.field=..." is the Owner behaviour of the entry at Path.
	static void Join(string entry, Dictionary<string, GameObject> objects)
	{
		// Only the text before the first "=" and the text between it and any second "=" are used,
		// so a value cannot contain "=".
		string[] sides = entry.Split('=');
		// The last dot splits owner from field. Traced on
		// "BgmPlayer:UnityEngine.AudioSource.loop", colon is 9, the field is "loop", and the owner
		// type is "UnityEngine.AudioSource". Without a colon, colon is -1 and the owner name
		// starts at the beginning of the entry.
		int dot = sides[0].LastIndexOf('.');
		int colon = sides[0].IndexOf(':');
		Type ownerType = FindType(sides[0].Substring(colon + 1, dot - colon - 1));
		Component owner = null;
		// The owner is the first object, in the dictionary's enumeration, that holds the type. A
		// prefab appears twice in the dictionary, but both keys lead to the same object.
		foreach (GameObject obj in objects.Values)
		{
			if (owner == null && ownerType != null && Host.Holds(obj, ownerType)) owner = (Component)obj.GetComponent(ownerType);
		}
		// "Path:Owner.field" overrides that search. The path must be an entry's exact key, or the
		// dictionary indexer throws.
		if (colon > 0 && ownerType != null) owner = (Component)objects[sides[0].Substring(0, colon)].GetComponent(ownerType);
		FieldInfo field = null;
		// Climbing base types finds a field declared, even privately, on an ancestor of the
		// owner's class.
		for (Type t = ownerType; t != null && field == null; t = t.BaseType)
		{
			field = t.GetField(sides[0].Substring(dot + 1), Members | BindingFlags.DeclaredOnly);
		}
		GameObject target = null;
		// Number, bool or text values are converted from the string:
		// "CommonPopupManager/ShopPopup/CandyShop:ShopNonProductPopup.ItemKind=6" stores 6 on the
		// CandyShop copy only, not the TikectShop one.
		if (owner != null && field != null && (field.FieldType.IsPrimitive || field.FieldType == typeof(string)))
		{
			field.SetValue(owner, Convert.ChangeType(sides[1], field.FieldType));
			return;
		}
		if (owner != null && field != null && field.FieldType.IsArray && sides[1].StartsWith("#"))
		{
			// "#N" makes a new N-element array of the field's element type.
			Array array = Array.CreateInstance(field.FieldType.GetElementType(), int.Parse(sides[1].Substring(1)));
			Type element = array.GetType().GetElementType();
			// Object or component elements each get the plain field name. Other elements are
			// numbered from 1: "FreeTicket=#3" names them "FreeTicket#1" to "FreeTicket#3" unless
			// the elements are objects.
			bool child = element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element);
			for (int i = 0; i < array.Length; i++)
			{
				string name = field.Name + (child ? "" : "#" + (i + 1));
				// String elements are the names themselves. Anything else comes from Host.Blank,
				// made against the owner's object.
				array.SetValue(element == typeof(string) ? name : Host.Blank(element, name, owner.gameObject), i);
			}
			field.SetValue(owner, array);
			return;
		}
		// Only a value with a comma arrives here, so a list has at least two names.
		if (owner != null && field != null && field.FieldType.IsArray && sides[1].Contains(","))
		{
			string[] names = sides[1].Split(',');
			Array array = Array.CreateInstance(field.FieldType.GetElementType(), names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				// Each name must be an entry key, or the indexer throws.
				GameObject element = objects[names[i]];
				// A GameObject[] field takes the objects. Any other array type takes each object's
				// component of the element type, such as each ColorButton for
				// FavColorPopup.Colors.
				array.SetValue(field.FieldType == typeof(GameObject[]) ? element : element.GetComponent(field.FieldType.GetElementType()), i);
			}
			field.SetValue(owner, array);
			return;
		}
		// The field must already hold an Image. The art's name is everything after "sprite ":
		// "sprite empty_left" gives "empty_left".
		if (owner != null && field != null && sides[1].StartsWith("sprite "))
		{
			((Image)field.GetValue(owner)).sprite = (Sprite)Host.Blank(typeof(Sprite), sides[1].Substring(7), owner.gameObject);
			return;
		}
		// The last form needs the value to be an entry's key. A missing owner, field or target is
		// reported and the scene goes on.
		if (owner == null || field == null || !objects.TryGetValue(sides[1], out target))
		{
			Console.WriteLine("[error] no join " + entry);
			return;
		}
		// This is whatever the field held before the join, taken as an object or as a component's
		// object. It is kept so it can be removed below.
		GameObject blank = field.GetValue(owner) as GameObject ?? (field.GetValue(owner) as Component)?.gameObject;
		// A GameObject field takes the entry's object; any other field takes that object's
		// component of the field's type.
		object value = field.FieldType == typeof(GameObject) ? (object)target : target.GetComponent(field.FieldType);
		field.SetValue(owner, value);
		// The blank object that stood in for the field goes, as the scene never held it.
		if (blank != null && blank != target && blank.transform.parent == owner.transform) UnityEngine.Object.Destroy(blank);
	}

	/// <summary>
	/// Assembly.GetType needs the full name, namespace included. The game's assembly is searched
	/// before UnityEngine's, so a game type shadows a same-named engine type. An unknown name
	/// yields null for the caller to report.
	/// </summary>
	static Type FindType(string name)
	{
		return game.GetType(name) ?? typeof(UnityEngine.Object).Assembly.GetType(name);
	}

	// One line of input.
	public static void Press(string line)
	{
		line = line.Trim();
		// Blank lines do nothing.
		if (line.Length == 0) return;
		// The line splits at its first space: "Owner.method 3" becomes the call "Owner.method"
		// with the argument "3".
		int space = line.IndexOf(' ');
		string call = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? null : line.Substring(space + 1).Trim();
		// The whole line is compared, so "pause" followed by anything else is not a pause.
		if (line == "pause" || line == "resume")
		{
			Host.Pause(line == "pause");
			return;
		}
		if (call == "tap" || call == "type")
		{
			// A "tap" or "type" with nothing after it passes an empty path, which Touch reports as
			// nothing shown.
			Touch(call, argument ?? "");
			return;
		}
		// The type name lies between the last "/" before the last dot and that dot. So
		// "A/B/ColorButton.method" gives the type ColorButton at path "A/B", and
		// "SocketIO.SocketIOComponent.method" keeps its namespace. A call without a dot has no
		// type and ends at the "no live" report.
		int dot = call.LastIndexOf('.');
		int slash = dot < 0 ? -1 : call.LastIndexOf('/', dot);
		Type type = dot < 0 ? null : FindType(call.Substring(slash + 1, dot - slash - 1));
		UnityEngine.Object target = null;
		// "Path/To/Object/Behaviour.method": the button bound to the behaviour on that object (a list cell's).
		GameObject at = slash < 0 || type == null ? null : Host.At(call.Substring(0, slash));
		// With a path, only an active object there that holds the type will do. There is no
		// fallback search when it fails, because the search below runs only for calls without a
		// path.
		if (at != null && at.activeInHierarchy && Host.Holds(at, type)) target = at.GetComponent(type);
		else if (type != null && slash < 0)
		{
			// Without a path, the first non-null instance FindObjectsOfType returns is used. With
			// several live instances, that call's order decides which one.
			foreach (UnityEngine.Object candidate in UnityEngine.Object.FindObjectsOfType(type))
			{
				if (candidate != null) { target = candidate; break; }
			}
		}
		if (target == null) { Console.WriteLine("[error] no live " + call); return; }
		string methodName = call.Substring(dot + 1);
		// Only public instance methods, inherited ones included, are matched. Name and arity must
		// both fit: no parameter for a bare call, and exactly one when an argument follows.
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			ParameterInfo[] parameters = method.GetParameters();
			if (method.Name != methodName || parameters.Length != (argument == null ? 0 : 1)) continue;
			try
			{
				// An object argument (a button bound with a scene object) is named by its path.
				object[] values = argument == null ? new object[0]
					: new object[] { parameters[0].ParameterType == typeof(GameObject) ? Host.At(argument) : Convert.ChangeType(argument, parameters[0].ParameterType) };
				// Invoke wraps an exception thrown inside the method, which is why the handler
				// reports the inner one. A failed argument conversion is thrown before Invoke,
				// unwrapped.
				method.Invoke(target, values);
			}
			catch (Exception e)
			{
				Exception inner = e.InnerException ?? e;
				Console.WriteLine("[error] " + inner.GetType().Name + ": " + inner.Message + " at " + call);
			}
			// The first method that matches name and arity ends the search even if it failed, so
			// no other one-parameter overload is tried.
			return;
		}
		// No public method of that name takes that many arguments.
		Console.WriteLine("[error] no method " + call);
	}

	// A finger on what is shown at a path: a tap on its Button, or a value typed into its field.
	static void Touch(string how, string argument)
	{
		// For "tap" the whole argument is the path. For "type" the path ends at the first space
		// and the rest is the value, so a path cannot contain a space.
		int space = argument.IndexOf(' ');
		string path = how == "tap" || space < 0 ? argument : argument.Substring(0, space);
		GameObject obj = Host.At(path);
		// A missing object or one hidden by an inactive ancestor cannot be touched.
		if (obj == null || !obj.activeInHierarchy)
		{
			Console.WriteLine("[error] nothing shown at " + path);
			return;
		}
		if (how == "tap")
		{
			Button button = obj.GetComponent<Button>();
			// A tap runs the Button's onClick listeners only while it is interactable.
			if (button.interactable) button.onClick.Invoke();
			else Console.WriteLine("[error] not interactable: " + path);
			return;
		}
		// "type Path" with no value types an empty string, clearing the field.
		string value = space < 0 ? "" : argument.Substring(space + 1);
		// A Slider takes the value as a number parsed with the invariant culture, so "0.5" works
		// in any locale. Anything else is treated as an InputField and gets the text as it stands.
		if (Host.Holds(obj, typeof(Slider))) obj.GetComponent<Slider>().value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		else obj.GetComponent<InputField>().text = value;
	}
}
