/*
 * Loads remote images as Unity sprites and keeps them in the shared AppUtil.ImageDataPool
 * dictionary, keyed by the full image URL. Each public getter builds a base URL, either a fixed
 * HttpHost constant or an event folder from MakeEventResUrl, and looks up base plus file name in
 * the pool. A hit calls back at once; a miss starts GetImageProgress as a coroutine on this
 * component. That coroutine downloads the file, writes the bytes under the temporary cache folder,
 * builds the sprite, pools it and calls back. The getters read the pool without a null check, so
 * it must already exist, as Awake ensures.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
namespace Api
{
    public class ResRequest: MonoBehaviour
	{
		/// <summary>
		/// Receives whether the image loaded and the sprite, which is null on failure.
		/// </summary>
		public delegate void CallBackSprite(bool isSuccess, Sprite sp);
		/// <summary>
		/// Receives whether the text loaded and the text, which is empty on failure.
		/// </summary>
		public delegate void CallBackString(bool isSuccess, string str);

		/// <summary>
		/// Creates the pool only when it is absent, so sprites already pooled survive when several
		/// ResRequest components wake or one is recreated.
		/// </summary>
		private void Awake(){
			if( null == AppUtil.ImageDataPool ){
				AppUtil.ImageDataPool = new Dictionary<string, Sprite>();
			}
		}

		/// <summary>
		/// The pool key is the base URL plus the file name, the same string that GetImageProgress
		/// downloads and stores under. On a hit the callback runs synchronously before this method
		/// returns. On a miss it runs later from the coroutine, and not at all if this component's
		/// GameObject is disabled or destroyed first. A miss does not check whether a download for
		/// the same key is already running.
		/// </summary>
		public void GetProductCoin(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_PRODUCT_COIN+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_PRODUCT_COIN + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_PRODUCT_COIN, thumImageName, callback));
			}
		}
		/// <summary>
		/// Same lookup-or-download steps as GetProductCoin, with the group icon base.
		/// </summary>
		public void GetGroupIcon(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_GROUP_ICON+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_GROUP_ICON + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_GROUP_ICON, thumImageName, callback));
			}
		}
		/// <summary>
		/// Event images live under a per-event folder; for event id 7 this looks up IMAGE_BASE +
		/// event/7/talk/appeal_images/ followed by the file name.
		/// </summary>
		public void GetEventAppealImage(string thumImageName, string eventMasterId,CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "talk/appeal_images/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		/// <summary>
		/// Plain, mypage and talk banners each use their own base, so the same file name is pooled
		/// separately for each kind.
		/// </summary>
		public void GetBannerImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_BANNER+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_BANNER + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_BANNER, thumImageName, callback));
			}
		}
		public void GetMypageBannerImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_BANNER_MYPAGE+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_BANNER_MYPAGE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_BANNER_MYPAGE, thumImageName, callback));
			}
		}
		public void GetTalkBannerImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_BANNER_TALK+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_BANNER_TALK + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_BANNER_TALK, thumImageName, callback));
			}
		}
		/// <summary>
		/// Shares the IMAGE_TALK base with GetReplyImage, so a sprite loaded by either one is
		/// returned by the other for the same file name.
		/// </summary>
		public void GetThumbnailImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_TALK + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_TALK + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_TALK, thumImageName, callback));
			}
		}
		/// <summary>
		/// Identical in pool key and download URL to GetThumbnailImage.
		/// </summary>
		public void GetReplyImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_TALK + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_TALK + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_TALK, thumImageName, callback));
			}
		}
		/// <summary>
		/// Uses the separate IMAGE_TALK_THUM base, so thumbnails are pooled and cached apart from
		/// full talk images with the same file name.
		/// </summary>
		public void GetReplyThumbImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_TALK_THUM + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_TALK_THUM + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_TALK_THUM, thumImageName, callback));
			}
		}
		/// <summary>
		/// Main and sample gacha images use separate bases, so each is pooled and cached in its own
		/// folder.
		/// </summary>
		public void GetGachaMainImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_GATCHA+ thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_GATCHA + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_GATCHA, thumImageName, callback));
			}
		}
		public void GetGachaSampleImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_GATCHA_SAMPLE + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_GATCHA_SAMPLE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_GATCHA_SAMPLE, thumImageName, callback));
			}
		}

		/// <summary>
		/// Limited gacha images use their own bases, apart from the regular gacha images above.
		/// </summary>
		public void GetLimitedGachaMainImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_LIMITED_GATCHA+ thumImageName) ){
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_LIMITED_GATCHA + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_LIMITED_GATCHA, thumImageName, callback));
			}
		}
		public void GetLimitedGachaSampleImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_LIMITED_GATCHA_SAMPLE + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_LIMITED_GATCHA_SAMPLE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_LIMITED_GATCHA_SAMPLE, thumImageName, callback));
			}
		}
		/// <summary>
		/// Gacha item thumbnails come from IMAGE_ITEM_GATCHA; the event variant further down uses
		/// the event item/gacha/ folder instead.
		/// </summary>
		public void GetItemThumbnailImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_ITEM_GATCHA + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_GATCHA + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_ITEM_GATCHA, thumImageName, callback));
			}
		}
		/// <summary>
		/// Takes the file name as imageName but otherwise follows the same pool-then-download
		/// steps.
		/// </summary>
		public void GetStampImage(string imageName, CallBackSprite callback){
			if ( AppUtil.ImageDataPool.ContainsKey (HttpHost.IMAGE_ITEM_STAMP + imageName)) {
				callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_STAMP + imageName]);
			} else {
				StartCoroutine (GetImageProgress (HttpHost.IMAGE_ITEM_STAMP, imageName, callback));
			}
		}
		public void GetChangeThumbnailImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_ITEM_CHANGE + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_CHANGE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_ITEM_CHANGE, thumImageName, callback));
			}
		}

		public void GetAvatarImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_ITEM_AVATAR_ASSET_BANDLE + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_AVATAR_ASSET_BANDLE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_ITEM_AVATAR_ASSET_BANDLE, thumImageName, callback));
			}
		}

		public void GetProfAvatarImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_ITEM_PROFILE + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_PROFILE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_ITEM_PROFILE, thumImageName, callback));
			}
		}

		/// <summary>
		/// Album thumbnails and full album images use separate bases, so loading one never pools
		/// the other.
		/// </summary>
		public void GetAlbumThumbnailImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_STILL_THUM + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_STILL_THUM + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_STILL_THUM, thumImageName, callback));
			}
		}
		public void GetAlbumImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_STILL_IMG + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_STILL_IMG + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_STILL_IMG, thumImageName, callback));
			}
		}
		public void GetSampleStillImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_STILL_SAMPLE + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_STILL_SAMPLE + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_STILL_SAMPLE, thumImageName, callback));
			}
		}

		public void GetSpecialSaleImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_BANNER_SPECIAL + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_BANNER_SPECIAL + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_BANNER_SPECIAL, thumImageName, callback));
			}
		}

		public void GetFreetalkBgThumbImage(string thumImageName, CallBackSprite callback){
			if( AppUtil.ImageDataPool.ContainsKey(HttpHost.IMAGE_ITEM_BG_FREETALK_THUM + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [HttpHost.IMAGE_ITEM_BG_FREETALK_THUM + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (HttpHost.IMAGE_ITEM_BG_FREETALK_THUM, thumImageName, callback));
			}
		}



		/// <summary>
		/// Builds an event's image folder URL from IMAGE_BASE, then event/, the event id, a slash
		/// and the category path. Every category passed in ends with a slash, so appending a file
		/// name gives a full URL. For id 12 and gacha/ the result is IMAGE_BASE + event/12/gacha/;
		/// an empty id yields event//gacha/.
		/// </summary>
		private string MakeEventResUrl(string eventMasterId, string categoryUrl){
			string url = HttpHost.IMAGE_BASE + "event/" + eventMasterId +"/" + categoryUrl;

			return url;
		}


		/// <summary>
		/// Images of different events never share pool keys, because the event id is part of the
		/// base URL.
		/// </summary>
		public void GetEventGachaMainImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "gacha/");

			if( AppUtil.ImageDataPool.ContainsKey(url+ thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		/// <summary>
		/// Event counterpart of GetItemThumbnailImage, keyed under the event's item/gacha/ folder.
		/// </summary>
		public void GetEventItemThumbnailImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "item/gacha/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		/// <summary>
		/// Event album thumbnails and full images sit in the still/thum/ and still/image/
		/// subfolders of the event folder.
		/// </summary>
		public void GetEventAlbumThumbnailImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "still/thum/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventAlbumImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "still/image/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventReplyImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "talk/images/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		/// <summary>
		/// This folder is nested inside talk/images/, so on disk its thumb folder lies inside the
		/// folder created for GetEventReplyImage.
		/// </summary>
		public void GetEventReplyThumbImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "talk/images/thumb/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventGroupIcon(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "talk/icon/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}

		/// <summary>
		/// The file name is fixed as the event id plus .png, so for event 12 this fetches
		/// event/12/talk/header/12.png.
		/// </summary>
		public void GetEventHeader(string eventMasterId, CallBackSprite callback){
			string imageName = eventMasterId + ".png";
			string url = MakeEventResUrl (eventMasterId, "talk/header/");
			if( AppUtil.ImageDataPool.ContainsKey(url + imageName) ){
				 callback (true, AppUtil.ImageDataPool [url + imageName]);
			}else{
				StartCoroutine(GetImageProgress (url, imageName, callback));
			}
		}
		/// <summary>
		/// Same id-named .png convention as GetEventHeader, in the list_banner folder.
		/// </summary>
		public void GetEventTalkListBanner(string eventMasterId, CallBackSprite callback){
			string imageName = eventMasterId + ".png";
			string url = MakeEventResUrl (eventMasterId, "talk/list_banner/");
			if( AppUtil.ImageDataPool.ContainsKey(url + imageName) ){
				 callback (true, AppUtil.ImageDataPool [url + imageName]);
			}else{
				StartCoroutine(GetImageProgress (url, imageName, callback));
			}
		}

		/// <summary>
		/// Same id-named .png convention, in the popup_banner folder.
		/// </summary>
		public void GetEventTalkPopupBanner(string eventMasterId, CallBackSprite callback){
			string imageName = eventMasterId + ".png";
			string url = MakeEventResUrl (eventMasterId, "talk/popup_banner/");
			if( AppUtil.ImageDataPool.ContainsKey(url + imageName) ){
				 callback (true, AppUtil.ImageDataPool [url + imageName]);
			}else{
				StartCoroutine(GetImageProgress (url, imageName, callback));
			}
		}
		public void GetEventStampImage(string imageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "item/stamp/");
			if ( AppUtil.ImageDataPool.ContainsKey(url + imageName) ) {
				callback (true, AppUtil.ImageDataPool [url + imageName]);
			} else {
				StartCoroutine (GetImageProgress (url, imageName, callback));
			}
		}
		public void GetEventChangeThumbnailImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "item/change/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventGachaSampleImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "gacha/sample/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}

		/// <summary>
		/// The map images below follow the same event-folder steps, each with its own subfolder
		/// under map/.
		/// </summary>
		public void GetEventMapBottomBanner(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/bottom_banner/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventMapGachaBanner(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/gacha_banner/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventMapTalkAppealImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/talk_appeal/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventMapStoryAppealImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/story_appeal/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventMapDecoPartsImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/decoparts/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}
		public void GetEventMapGachaCharaImage(string thumImageName, string eventMasterId, CallBackSprite callback){
			string url = MakeEventResUrl (eventMasterId, "map/gacha_mapicon/");

			if( AppUtil.ImageDataPool.ContainsKey(url + thumImageName) ){
				callback (true, AppUtil.ImageDataPool [url + thumImageName]);
			}else{
				StartCoroutine(GetImageProgress (url, thumImageName, callback));
			}
		}


		/// <summary>
		/// Downloads url + thumImageName, mirrors the URL's folders under
		/// Application.temporaryCachePath, and pools the resulting sprite under url +
		/// thumImageName.
		/// </summary>
		IEnumerator GetImageProgress(string url, string thumImageName, CallBackSprite callback)
		{
			bool isSaved = false;
			string[] dir = url.Split ("/" [0]);
			string savePath = Application.temporaryCachePath + "/";
			for (int i = 0; i < dir.Length; i++) {
				// Only the pieces from index 4 on that are not empty become folders, so in that
				// example b and c are created under the cache folder. Each level is created if
				// missing before the next one is nested inside it.
				if (i >= 4 && dir [i].CompareTo(string.Empty) != 0) {
					savePath = savePath + "/" + dir [i];
					if (!Directory.Exists (savePath)) {
						Directory.CreateDirectory (savePath);
					}
				}
			}

			// The local file goes into the deepest folder created above and keeps the requested
			// file name.
			string path = string.Format ("{0}/{1}", savePath, thumImageName);
			string uri = url;

			// The using block disposes the request after the sprite and bytes have been taken, on
			// both success and failure.
			using(WWW www = new WWW(uri + thumImageName))
			{
				yield return www;
				if(www.error == null)
				{
					Texture2D texture = www.texture;
					// The rectangle covers the whole texture, and the pivot is its centre.
					Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					// Removes every .jpg and .png occurrence from the name, so banner.png becomes
					// banner.
					sprite.name = thumImageName.Replace (".jpg", string.Empty).Replace (".png", string.Empty);

						

					if( !isSaved ){
						// Writes the raw downloaded bytes and replaces any earlier file at that
						// path; an IO exception here stops the coroutine before any callback runs.
						System.IO.File.WriteAllBytes (path, www.bytes);
					}
					// Add would throw on a duplicate key, so the new sprite is pooled only when no
					// other download stored this key in the meantime; the first sprite stored for
					// a key stays in the pool.
					if( AppUtil.ImageDataPool.ContainsKey(url+ thumImageName) ){
						 callback (true, AppUtil.ImageDataPool [url + thumImageName]);
					}else{
						AppUtil.ImageDataPool.Add (url + thumImageName, sprite);
					}

					callback (true, sprite);
				}
				else
				{
					// On failure nothing is pooled or written, so the next request for the same
					// image downloads it again.
					Debug.LogError ("wwwErr: " + www.error + " -- " + www.url );
					callback (false, null);
				}
			}
		}

		/// <summary>
		/// Fetches a URL as text and passes the text to the callback, or an empty string when the
		/// request fails.
		/// </summary>
		IEnumerator GetTextProgress(string url, CallBackString callback)
		{
			using(WWW www = new WWW(url))
			{
				yield return www;
				if(www.error == null)
				{
					Debug.Log ("err " + www.url);
					Debug.Log ("err null");
					callback (true, www.text);
				}
				else
				{
					Debug.Log ("err " + www.error );
					Debug.Log ("err " + www.url );
					callback (false, string.Empty);
				}
			}
		}
	}
}
