using UnityEngine;
using System.Collections;
using System.IO;

namespace Api{
public class MovieRequest : MonoBehaviour
{
	public float progress;

	public delegate void CallBack(bool isSuccess, string path);//成否、画像のパス
	public bool isDownLoadComplate = false;
	
	void Awake()
	{

	}
	
	public void GetMovie(string thumImageName, CallBack callback)
	{
		isDownLoadComplate = false;
		StartCoroutine(GetImageProgress("http://game.example/movie/", thumImageName, callback) );
	}
	

	private IEnumerator GetImageProgress(string url, string thumImageName, CallBack callback)
	{
		bool isSaved = false;
		// For the URL GetMovie passes, the split gives five parts and only index 4 is checked.
		// That part is empty, so savePath stays the cache root plus a slash.
		string[] dir = url.Split('/');
		string savePath = Application.temporaryCachePath + "/";
		for(int i = 0; i < dir.Length; i++) {
			if(i >= 4 && dir[i].CompareTo(string.Empty) != 0) {
				savePath = savePath + dir[i];
				if (Directory.Exists (savePath) == false) 
				{
					Directory.CreateDirectory(savePath);
				}
			}
		}
		
		string path = string.Format("{0}/{1}", savePath, thumImageName);
		string fileUrl = url;
		if (File.Exists (path)) {
			isSaved = true;
			fileUrl = "file://" + savePath + "/";
		}
		
		using(WWW www = new WWW (fileUrl + thumImageName))
		{
		    Debug.Log("WWW :: " + www.url);
			Debug.Log("WWW :: " + www.error);
			while (www.isDone == false)
			{
				Debug.Log("MOVIE PROGRESS :: " + www.progress);
				progress = www.progress;

				yield return null;
			}

			yield return www;
			
			isDownLoadComplate = true;
			
			if (www.error == null)
			{
				if(!isSaved)
					File.WriteAllBytes(path,www.bytes);

				callback(true, path);
				
			}		
			else
			{
				Debug.Log("wwwErr: " + www.error + " -- " + www.url);
				callback(false, null);
				
			}
			
		}
	}
	
}
}
