/*
 * Wraps one save endpoint for two calls. insert posts uuid, episode_id, story_id and save=1 and
 * reports only success, while RequestAll posts the uuid alone and parses the reply as a TSave
 * array. Both start a coroutine, wait for WWW and report false, with null data, on a network
 * error.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace Api{
public class TSaveAPI : MonoBehaviour {
	public delegate void CallBack(bool isSuccess);
	public delegate void CallBackTSave(bool isSuccess,TSave[] news);
	
	public void RequestAll(Me me, CallBackTSave callback)
	{
		StartCoroutine(RequestNewsProgress(me, callback));
	}

    public void insert(Me me, string episode_id, string story_id , CallBack callback)
    {
        StartCoroutine(insertProgress(me, episode_id, story_id, callback));
    }
    private IEnumerator insertProgress(Me me, string episode_id, string story_id, CallBack callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("uuid", me.getUuId());
        form.AddField("episode_id", episode_id);
        form.AddField("story_id", story_id);
        // This field is the only form difference from the list request, which posts to the same
        // endpoint without it.
        form.AddField("save", "1");
        WWW www = new WWW("http://game.example/api/6/t_save.php", form);
        yield return www;

        if (www.error == null)
        {
            Debug.Log("TNewsAPI: " + www.text);

            callback(true);
        }
        else
        {
            Debug.Log("RequestNewsProgress: " + www.text);
            Debug.Log("RequestNewsProgress: " + www + " URL: " + www.url);
            callback(false);
        }
	}
	
	private IEnumerator RequestNewsProgress(Me me, CallBackTSave callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("uuid", me.getUuId());

		WWW www = new WWW("http://game.example/api/6/t_save.php", form);
		yield return www;
		
		if(www.error == null)
		{
			Debug.Log("TNewsAPI: " + www.text);
			
			// The reply must be a JSON array; LitJson maps its keys to TSave fields by name.
			TSave[] news = JsonMapper.ToObject<TSave[]>(www.text);
			
			callback(true,news);
		} 
		else
		{
			Debug.Log("RequestNewsProgress: " + www.text);
			Debug.Log("RequestNewsProgress: " + www + " URL: " + www.url);
			callback(false,null);
		}
	}



}
}
