/*
 * Shape of the mypage reply; LitJson matches these field names to JSON keys.
 */
using UnityEngine;

public class MyPage {
	public UserAlbumData[] user_album_data;
	public UserItemData[] user_item_data;
	public UserStatus[] user_status;
	public TEpisode[] episodes;
}
