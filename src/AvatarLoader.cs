/*
 * Loads avatar body and closed-eyes part sprites from asset bundles into two Image objects. On
 * enable, after the prologue, it shows the character's first item of kind "2" that is flagged as
 * set, or falls back to the base body image and the default closed-eyes part. Every load goes
 * through one CachingLoadAssetBundle, takes the sprite named like the bundle, drops the bundle
 * reference and calls AppUtil.ReleaseMemory. Instance points at the first AvatarLoader awakened.
 */
using Api;
using UnityEngine;
using UnityEngine.UI;

public class AvatarLoader : MonoBehaviour
{
    public static AvatarLoader Instance;

    private CachingLoadAssetBundle cachingLoadAssetBundle;

    public GameObject Avatar;
    public GameObject EyesClose;
    public Sprite Empty;

    private void Awake()
    {
        if (Instance == null)
        {
            // Keeps the first instance only; later loaders still work on their own objects but are
            // not reachable through Instance.
            Instance = this;
        }
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
    }

    private void OnEnable()
    {
        SetDefaultAvatar();
    }

    //初期化時のみ使う
    public void SetDefaultAvatar()
    {
        //プロローグ流した時点で判定してるからこっちではもう設定しない
        if (MypageController.FinishPrologue)
        {
            bool isSetted = false;
            // The character id is converted with an offset of one, so id "2" reads Status[1].
            var items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
            for (int i = 0; i < items.Length; i++)
            {
                // The break stops the scan at the first item that is both of kind "2" and set.
                if (items[i].item_kind.Equals("2"))
                {
                    if (items[i].is_set.Equals("1"))
                    {
                        isSetted = true;
                        SetAvatarImg(items[i]);
                        break;
                    }
                }
            }
            if (!isSetted)
            {
                // No equipped item was found, so the base body image is shown instead.
                SetNakedImg();
            }
        }
    }

    public void SetAvatarImg(CharaItem item)
    {
        // An item with no file name changes nothing, and the previous sprites stay in place.
        if (item.file_name.isNotNullOrNotEmpty())
        {
            SetData(Avatar, item);
            SetAvatarEyesImg(item);
        }
    }

    public void SetAvatarEyesImg(CharaItem item)
    {
        // Items with no eyes part set EyesClose to the Empty sprite so a previous item's eyes do
        // not remain.
        if (item.t_item_avatar.parts_file.isNotNullOrNotEmpty())
        {
            SetPartsData(EyesClose, item);
        }
        else
        {
            EyesClose.GetComponent<Image>().sprite = Empty;
        }
    }

    public void SetNakedImg()
    {
        SetData(Avatar, Chara.instance.getNakedFile(Me.instance.getCharaId()));
        // The default closed-eyes part name is the character id plus a fixed suffix, loaded from
        // the "eyes" parts folder.
        SetPartsData(EyesClose, Me.instance.getCharaId() + "ae_1close", "eyes");
    }

    //便利メソッド
    public void SetData(GameObject obj, string fileName)
    {
        if (fileName != null)
        {
            // The string overloads use a fixed cache version of 4, while the CharaItem overloads
            // take the version from the item's data.
            cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/item/avatar/assetbundle/" + fileName, fileName, 4, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    // The sprite inside the bundle is looked up by the bundle's own file name.
                    obj.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>(fileName);
                    //多分アセットバンドルは一個ものだから破棄する
                    bundle = null;
                    AppUtil.ReleaseMemory();
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    public void SetData(GameObject obj, CharaItem item)
    {
        if (item.file_name != null)
        {
            var fileName = item.file_name;
            // int.Parse throws if the version text is not a number, before any load starts.
            var version = int.Parse(item.t_item_avatar.version);
            cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/item/avatar/assetbundle/" + fileName, fileName, version, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    obj.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>(fileName);
                    //多分アセットバンドルは一個ものだから破棄する
                    bundle = null;
                    AppUtil.ReleaseMemory();
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    public void SetPartsData(GameObject obj, string fileName, string typeName)
    {
        if (fileName != null)
        {
            cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/item/parts/" + typeName + "/" + fileName, fileName, 4, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    obj.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>(fileName);
                    //多分アセットバンドルは一個ものだから破棄する
                    bundle = null;
                    AppUtil.ReleaseMemory();
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    public void SetPartsData(GameObject obj, CharaItem item)
    {
        if (item.t_item_avatar.parts_file != null)
        {
            var typeName = item.t_item_avatar.type_name;
            var fileName = item.t_item_avatar.parts_file;
            var version = int.Parse(item.t_item_avatar.version);
            // The parts address combines the type_name folder with the file name, while the cache
            // key is the file name alone.
            cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/item/parts/" + typeName + "/" + fileName, fileName, version, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    obj.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>(fileName);
                    //多分アセットバンドルは一個ものだから破棄する
                    bundle = null;
                    AppUtil.ReleaseMemory();
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }
}
