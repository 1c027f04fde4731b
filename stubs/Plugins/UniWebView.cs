// Stand-in for the UniWebView 2.x plug-in (in-app web view): loads the page over the same HTTP (WWW) and draws
// nothing; a page's message arrives as its uniwebview:// URL through ReceiveMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
    {
        this.top = top; this.left = left; this.bottom = bottom; this.right = right;
    }
}

public struct UniWebViewMessage
{
    public string rawMessage, path;
    public Dictionary<string, string> args;

    // "uniwebview://path?key=value&..." with URL-encoded parts.
    public UniWebViewMessage(string rawMessage)
    {
        this.rawMessage = rawMessage;
        args = new Dictionary<string, string>();
        string rest = rawMessage ?? "";
        int scheme = rest.IndexOf("://", StringComparison.Ordinal);
        if (scheme >= 0) rest = rest.Substring(scheme + 3);
        int q = rest.IndexOf('?');
        path = WebUtility.UrlDecode(q < 0 ? rest : rest.Substring(0, q)).TrimEnd('/');
        if (q < 0) return;
        foreach (string pair in rest.Substring(q + 1).Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            args[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
    }
}

public class UniWebView : MonoBehaviour
{
#pragma warning disable CS0067 // no JavaScript runs here
    public event Action<UniWebView, string> OnEvalJavaScriptFinished;
#pragma warning restore CS0067
    public event Action<UniWebView, bool, string> OnLoadComplete;
    public event Action<UniWebView, UniWebViewMessage> OnReceivedMessage;

    public string url;
    public UniWebViewEdgeInsets insets { get; set; } = new UniWebViewEdgeInsets(0, 0, 0, 0);

    // A copy (Instantiate) does not take the handlers the code added.
    internal override void OnCloned() { OnLoadComplete = null; OnReceivedMessage = null; }

    public void Load() { StartCoroutine(LoadPage(url)); }

    IEnumerator LoadPage(string pageUrl)
    {
        WWW www = new WWW(pageUrl);
        yield return www;
        bool success = string.IsNullOrEmpty(www.error);
        if (success) Engine.Line("[webview] " + pageUrl);
        OnLoadComplete?.Invoke(this, success, www.error);
    }

    // How a link in the page reaches the game: the page's uniwebview:// URL.
    public void ReceiveMessage(string rawUrl)
    {
        OnReceivedMessage?.Invoke(this, new UniWebViewMessage(rawUrl));
    }

    // Nothing is drawn: showing and hiding finish at once.
    public void Show() { }
    public void Show(bool fade, UniWebViewTransitionEdge edge, float duration, Action finishAction = null) { finishAction?.Invoke(); }
    public void Hide() { }
    public void Hide(bool fade, UniWebViewTransitionEdge edge, float duration, Action finishAction = null) { finishAction?.Invoke(); }

    public void SetTransparentBackground(bool transparent) { }
    public void SetShowSpinnerWhenLoading(bool show) { }
}
