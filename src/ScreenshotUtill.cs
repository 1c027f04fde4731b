/*
 * Saves a screenshot to the Android gallery under a fresh GUID name. After a successful save, it
 * offers a share popup; accepting registers a share item with the fixed message and the saved
 * image path. The save handler unsubscribes itself before anything else, so it fires once per
 * subscription. The iOS handlers use the same pattern with IOSCamera: a successful save leads to
 * an album image pick, and OnImage registers the picked image with the message.
 */
using UnityEngine;

public class ScreenshotUtill : MonoBehaviour
{

    string SHARE_MESSAGE = "GAOトークで自由な会話をたのしもう！\n#GAOトーク #Bダリ #ビーストダーリン";
	string imageUri = string.Empty;

    public void saveScreenshot()
    {

        FabricUtil.OnScreenshotFreeTalk();

        // Returns before any save while the tutorial value is below 4; the call above still runs
        // first.
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
        {
            //チュートリアル終了出ない場合は何もしない
            return;
        }

        // A new GUID on each call gives every screenshot a distinct file name.
        System.Guid id = System.Guid.NewGuid();
        string str = id.ToString();

        // The handler is added on each call and removed when it runs, so repeated saves do not
        // stack handlers.
        SA_Singleton<AndroidCamera>.instance.OnImageSaved += OnImageSavedAndroid;
        SA_Singleton<AndroidCamera>.instance.SaveScreenshotToGallery(str);

        DontDestroyOnLoad(FindObjectOfType<SA_ScreenShotMaker>());


    }

	/*
	 * イメージ保存後の実行関数(Android)
	 */
	void OnImageSavedAndroid(GallerySaveResult result) {
		Debug.Log ("OnImageSaved");
		SA_Singleton<AndroidCamera>.instance.OnImageSaved -= OnImageSavedAndroid;
		if (result.IsSucceeded) {
			imageUri = result.imagePath;
            PopupManager.instance.ShowSelect("Twitter投稿", "スクリーンショットを保存しました。\nTwitterに投稿すると、一日一回プレゼントがもらえるよ♪\n投稿しますか？", "いいえ", "はい", delegate (bool isSuccess) {
                if (isSuccess)
                {
                    //はいのとき
                    UserStatusManager.instance.addShareItem(SHARE_MESSAGE, imageUri, null);
                }
            });
			Debug.Log ("Image saved to gallery \nPath: " + result.imagePath);
		} else {
			Debug.Log ("Image save to gallery failed");
		}
	}

	/*
	 * イメージ保存後の実行関数(Ios)
	 */
	void OnImageSavedIOS(ISN_Result result) {
		IOSCamera.OnImageSaved -= OnImageSavedIOS;
		if (result.IsSucceeded) {
			
			PopupManager.instance.ShowSelect("Twitter投稿", "スクリーンショットを保存しました。\nTwitterに投稿すると、一日一回プレゼントがもらえるよ♪\n投稿しますか？", "いいえ", "はい", delegate (bool isSuccess) {
				if (isSuccess)
				{
					//はいのとき
					ISN_Singleton<IOSCamera>.Instance.PickImage (ISN_ImageSource.Album);
				}
			});
		} else {
			IOSMessage.Create ("保存失敗", "画像の保存に失敗しました");
		}
	}

	/*
		 * 画像データ取得とTwitter投稿のためのシェアアイテム登録処理(ios)
		 */
	private void OnImage(IOSImagePickResult result) {
		if (result.IsSucceeded) {
			// Passes the picked image as the third argument, where the Android path passes null
			// and relies on the saved path instead.
			UserStatusManager.instance.addShareItem (SHARE_MESSAGE, imageUri, result.Image);
			Debug.Log ("IOSImagePickResult IsSucceeded");
		}
		IOSCamera.OnImagePicked -= OnImage;
	}

}
