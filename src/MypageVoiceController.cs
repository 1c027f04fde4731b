/*
 * Builds the list of lines the selected character can say on the my page and picks one to show
 * and, when asked, to play. Every rebuild puts one time-of-day line for the character at index 0,
 * then appends each equipped voice item, keeping TextList and FileNameList index-aligned. The
 * picking methods share Rand and alreadyPlayOnce, so after the first pick each new pick differs
 * from the last one whenever there are two or more entries. Audio comes from an asset bundle named
 * by the file entry and is handed to VoicePlayer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MypageVoiceController : MonoBehaviour
{
    /// <summary>
    /// Each time-of-day table holds one line per character, indexed by character id minus one; the
    /// file table of the same slot names that line's audio at the same index.
    /// </summary>
    string[] CHARA_VOICE_TEXT_MORNING =
    {
        "なーに寝ぼけた顔してんだよ。オレが目ーさましてやろーか？デコだしてめーつぶれ、ほら！",
        "おはようございます。今日もとってもかわいいですね。…え？いつも言ってる？だっていっつもかわいいんですもん！",
        "おはよう小ねずみちゃん、ははっ、まだ眠そうだね。そういう顔もそそられるけど。目覚めのキスが必要かな？",
        "ああ…アンタか。おはよう。…ずいぶん斬新な髪型だな。ん？もしかして、寝癖だったか…？直してやるから、こっちに来い。",
        "何…？朝からうるさいな。おかげで目が覚めちゃっただろ。あーはいはい、わかったよ。…おはよ。",
    };
    string[] CHARA_VOICE_TEXT_NOON =
    {
        "あーめんどくせー、勉強とか性に合わねーんだよなー。な、このままどっか遊びに行こうぜ？",
        "おなかすいちゃいました〜。よかったら一緒にお昼食べませんか？おかず、分けっこしましょう！",
        "あ～もうこんな時間か。ねえ、二人で学校……抜け出さない？いいじゃん、たまにはさ？ね？",
        "今日の弁当？アンタの好きなオムライスと……ふっ、アンタ……犬みたいだな。すぐ寄ってくる。",
        "なにボーっとしてんの…ほら、もうちょっとだから頑張りなよ。ま、ボクは頑張らないけど。",
    };
    string[] CHARA_VOICE_TEXT_NIGHT =
    {
        "お疲れ。ま、お前にしてはよく頑張ったんじゃねーの？たまには褒めてやるぜ。",
        "お帰りなさい！今日も1日よく頑張りましたね。ご褒美に…そうですね…何してほしいですか？",
        "お帰り～。お風呂にする〜？ご飯にする〜？それともオレ？ははっ、照れちゃってかーわいい！",
        "お疲れ。なぁ、今夜、散歩しないか？いや、星がすごく綺麗に見える場所、見つけたんだ。",
        "なに。なんか用？…そんな顔するなよ。ほんとはアンタのこと、待ってたよ。…お帰り。",
    };
    string[] CHARA_VOICE_TEXT_MIDNIGHT =
    {
        "ZZZ…zzz…お前は…俺が……守ってやる…ZZZ…",
        "ふふ、ずいぶん夜更かしさんですね？このまま朝まで、一緒にいましょっか？",
        "こんな時間にふたりっきり…なんて、他のヤツらには内緒だよ？",
        "眠れないのか？それなら、アンタが眠るまで側に…ん？余計に眠れない？どうしてだ…？",
        "こんな遅くに、どーしたの？眠れないっていうなら付き合ってあげてもいいけど。",
    };
    string[] CHARA_VOICE_FILE_MORNING =
    {
        "01_093", "02_082", "03_092", "04_084", "05_085",
    };
    string[] CHARA_VOICE_FILE_NOON =
    {
        "01_094", "02_083", "03_093", "04_085", "05_086",
    };
    string[] CHARA_VOICE_FILE_NIGHT =
    {
        "01_095", "02_084", "03_094", "04_086", "05_087",
    };
    string[] CHARA_VOICE_FILE_MIDNIGHT =
    {
        "01_096", "02_085", "03_095", "04_087", "05_088",
    };

    /// <summary>
    /// Only the first instance to wake is kept here; later instances leave it unchanged.
    /// </summary>
    public static MypageVoiceController Instance;

    public Text VoiceText;
    public Animator AvatarTap;

    public List<string> TextList;
    public List<string> FileNameList;
    /// <summary>
    /// Index of the entry last chosen, shared by TextList and FileNameList.
    /// </summary>
    private int Rand = 0;
    /// <summary>
    /// Stays true for the life of this component, across list rebuilds too, so after a rebuild
    /// resets Rand to 0 the next pick avoids index 0 when two or more entries exist.
    /// </summary>
    private bool alreadyPlayOnce = false;
    private bool canLoad = false;

    private TItem[] items;

    private CachingLoadAssetBundle cachingLoadAssetBundle;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        // A new loader component is added rather than looked up, so this controller does not need
        // one already attached.
        cachingLoadAssetBundle = base.gameObject.AddComponent<CachingLoadAssetBundle>();
    }

    /// <summary>
    /// Rebuilds the lists for the current character and at once plays and shows one entry; the
    /// three methods below rebuild the same way and differ only in what they do afterwards.
    /// </summary>
    public void MakeVoiceList()
    {
        TextList = new List<string>();
        FileNameList = new List<string>();
        Rand = 0;

        AddTimeVoiceAndText();

        // Character ids are 1-based strings, so id "2" reads Status[1].
        items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
        for (int i = 0; i < items.Length; i++)
        {
            // Only items of kind "3" that are currently set add a line, appended after the
            // time-of-day entry.
            if (items[i].item_kind.Equals("3") && items[i].is_set.Equals("1"))
            {
                // From API version 4 the spoken text comes from voice_text; older versions reuse
                // the item description.
                if (IsAPIVersionOver4())
                {
                    TextList.Add(items[i].voice_text);
                }
                else
                {
                    TextList.Add(items[i].description);
                }
                FileNameList.Add(items[i].file_name);
            }
        }
        PlayVoiceAndShowText();
    }

    public void MakeVoiceTextList()
    {
        TextList = new List<string>();
        FileNameList = new List<string>();
        Rand = 0;

        AddTimeVoiceAndText();

        items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("3") && items[i].is_set.Equals("1"))
            {
                if (IsAPIVersionOver4())
                {
                    TextList.Add(items[i].voice_text);
                }
                else
                {
                    TextList.Add(items[i].description);
                }
                FileNameList.Add(items[i].file_name);
            }
        }
        ShowText();
    }

    public void UpdateVoiceList()
    {
        TextList = new List<string>();
        FileNameList = new List<string>();
        Rand = 0;

        AddTimeVoiceAndText();

        items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("3") && items[i].is_set.Equals("1"))
            {
                if (IsAPIVersionOver4())
                {
                    TextList.Add(items[i].voice_text);
                }
                else
                {
                    TextList.Add(items[i].description);
                }
                FileNameList.Add(items[i].file_name);
            }
        }
    }

    public void UpdateVoiceListForCharaChange()
    {
        TextList = new List<string>();
        FileNameList = new List<string>();
        Rand = 0;

        AddTimeVoiceAndText();

        items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("3") && items[i].is_set.Equals("1"))
            {
                if (IsAPIVersionOver4())
                {
                    TextList.Add(items[i].voice_text);
                }
                else
                {
                    TextList.Add(items[i].description);
                }
                FileNameList.Add(items[i].file_name);
            }
        }
        // Rand was just reset to 0, so this shows the time-of-day line without a random pick or
        // any audio.
        VoiceText.text = TextList[Rand];
    }

    private bool IsAPIVersionOver4()
    {
        // The version string is parsed as an integer, so "4" or "10" gives true and "3" false.
        if (int.Parse(AppConfig.GetApiVersion()) >= 4)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void AddTimeVoiceAndText () {
        int charaId = int.Parse (Me.instance.getCharaId ()) - 1;
        DateTime t = DateTime.Now;
        // Hours map to slots: 5–10 morning, 11–16 noon, 17–22 night, and 23 through 4 midnight;
        // for example 16:59 has Hour 16 and gets the noon line.
        if (t.Hour >= 5 && t.Hour <= 10) {
            TextList.Add (CHARA_VOICE_TEXT_MORNING[charaId]);
            FileNameList.Add (CHARA_VOICE_FILE_MORNING[charaId]);
        } else if (t.Hour >= 11 && t.Hour <= 16) {
            TextList.Add (CHARA_VOICE_TEXT_NOON[charaId]);
            FileNameList.Add (CHARA_VOICE_FILE_NOON[charaId]);
        } else if (t.Hour >= 17 && t.Hour <= 22) {
            TextList.Add (CHARA_VOICE_TEXT_NIGHT[charaId]);
            FileNameList.Add (CHARA_VOICE_FILE_NIGHT[charaId]);
        } else if (t.Hour >= 23 || t.Hour <= 4) {
            TextList.Add (CHARA_VOICE_TEXT_MIDNIGHT[charaId]);
            FileNameList.Add (CHARA_VOICE_FILE_MIDNIGHT[charaId]);
        } else {
            TextList.Add (CHARA_VOICE_TEXT_MORNING[charaId]);
            FileNameList.Add (CHARA_VOICE_FILE_MORNING[charaId]);
        }
    }

    public void PlayVoiceAndShowText()
    {
        System.Random rand = new System.Random();

        if (alreadyPlayOnce)
        {
            // 選択しなおしは１つのみ登録の場合は同じ声
            if (TextList.Count <= 1)
            {
                Rand = 0;
            }
            else // 選択しなおしは２つ以上登録の場合は違う声
            {
                int preRand = Rand;
                // Draws until the index changes; with three entries and previous index 1, it keeps
                // drawing until it gets 0 or 2.
                while (preRand == Rand)
                {
                    Rand = rand.Next(TextList.Count);
                }
            }
        }
        else
        {
            alreadyPlayOnce = true;
            // The first pick may be any index, including the time-of-day entry at 0.
            Rand = rand.Next(TextList.Count);
        }

        // If either entry is null, nothing is shown or loaded, but the avatar animation below
        // still fires.
        if (FileNameList[Rand] != null && TextList[Rand] != null)
        {
            VoiceText.text = TextList[Rand];

            string url = "http://game.example/assets/voice/" + FileNameList[Rand];
            // Voice bundles are requested with a fixed version of 1, unlike the event artwork,
            // which asks AssetBundleManager for its version.
            int version = 1;

            // 使用Asset Bundle
            cachingLoadAssetBundle.LoadAssetBundle(url, FileNameList[Rand], version, (isSuccess, bundle) =>
            {
                if (isSuccess) {
                    // 從bundle取得聲音原始檔
                    VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(FileNameList[Rand]));
                    bundle = null;
                }
            });
        }
        AvatarTap.SetTrigger("AvatarTap");
    }

    /// <summary>
    /// Same selection as PlayVoiceAndShowText, but it only updates the text, with no audio or
    /// avatar trigger.
    /// </summary>
    public void ShowText()
    {
        System.Random rand = new System.Random();

        if (alreadyPlayOnce)
        {
            // 選択しなおしは１つのみ登録の場合は同じ声
            if (TextList.Count <= 1)
            {
                Rand = 0;
            }
            else // 選択しなおしは２つ以上登録の場合は違う声
            {
                int preRand = Rand;
                while (preRand == Rand)
                {
                    Rand = rand.Next(TextList.Count);
                }
            }
        }
        else
        {
            alreadyPlayOnce = true;
            Rand = rand.Next(TextList.Count);
        }

        VoiceText.text = TextList[Rand];
    }
}
