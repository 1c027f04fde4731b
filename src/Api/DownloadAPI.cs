/*
 * Fetches the download listing for the current uuid from Url.DOWNLOAD. It passes the parsed
 * Downloads object to the callback, or false and null when the request reports an error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api {
    public class DownloadAPI : MonoBehaviour {
        public delegate void CallBack(bool isSuccess, Downloads downloads);

        public void RequestAll(CallBack callback) {
            StartCoroutine(RequestProgress(Me.instance.getUuId(), callback));
        }

        IEnumerator RequestProgress(string uuId, CallBack callback) {

            WWWForm form = new WWWForm ();
            // With an empty uuid the form is posted with no fields.
            if (uuId != "") {
                form.AddField ("uuid", uuId);
            }
            WWW www = new WWW(Url.DOWNLOAD, form);

            yield return www;

            if (www.error == null) {
                Debug.Log(www.text);

                Downloads downloads = LitJson.JsonMapper.ToObject<Downloads>(www.text);

                callback(true, downloads);
            } else {
                callback (false, null);
            }
        }
    }
}
