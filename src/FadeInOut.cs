using UnityEngine;
using UnityEngine.SceneManagement;

public class FadeInOut : MonoBehaviour {

    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

    /// <summary>
    /// アニメーション終了時の処理。
    /// </summary>
    public void onAnimetionDidFinished()
    {
		// Removes the whole fade object, so each instance plays only once.
		GameObject.Destroy(this.gameObject);
    }
}
