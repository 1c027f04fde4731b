/*
 * Fetches splash data from the server and gives it to the caller. Request reads the uuid and
 * starts RequestProgress, which posts to splash.php, adds the uuid only when it isn't empty, and
 * waits without any time limit. The callback then gets either the mapped SplashData or false with
 * null.
 */
using UnityEngine;
using System.Collections;

namespace Api {
    public class SplashAPI : MonoBehaviour {

        public delegate void CallBack(bool isSuccess);

        public delegate void CallBackObjects(bool isSuccess, SplashData splashData);

        public void Request(CallBackObjects callback) {
            StartCoroutine(RequestProgress(Me.instance.getUuId(), callback));
        }

        IEnumerator RequestProgress(string uuId, CallBackObjects callback) {
            WWWForm form = new WWWForm();
            // An empty uuid leaves the form empty, but the request is still sent.
            if (uuId != string.Empty) {
                form.AddField("uuid", uuId);
            }
            WWW www = new WWW(Const.serverAddres + "api/16/splash.php", form);
            yield return www;

            if (www.error == null) {
                Debug.Log("CountDownAPI: " + www.text);

                SplashData splashData = LitJson.JsonMapper.ToObject<SplashData>(www.text);
                callback(true, splashData);
            } else {
                Debug.Log("RequestProgress: " + www + " URL: " + www.url);
                callback(false, null);
            }
        }
    }
}
