/*
 * Sends character-state updates to the server and applies the reply to shared singletons. Every
 * public overload fills its missing arguments with empty strings and funnels into the
 * eight-argument CharaUpdate, which starts the CharaUpdateProgress coroutine. That coroutine posts
 * a form to Url.CHARA. On success it stores the parsed t_user_chara in Chara.instance.Status and
 * the level-up flag in LevelUpController, then reports through the callback. Coroutines need this
 * component to be attached and active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api {
    public class CharaAPI : MonoBehaviour {

        /// <summary>
        /// Receives true only after the reply is parsed and shared state is updated, and false when
        /// the request reports an error.
        /// </summary>
        public delegate void CallBack(bool isSuccess);

        /// <summary>
        /// Takes the user and character from Me.instance and sends only uuid, user_id and chara_id.
        /// </summary>
        public void CharaUpdate(CallBack callback) {
            CharaUpdate(Me.instance.getUserId(), Me.instance.getCharaId(), "", "", "", "", "", callback);
        }

        public void CharaUpdate(string loversLevel, CallBack callback) {
            CharaUpdate(Me.instance.getUserId(), Me.instance.getCharaId(), loversLevel, "", "", "", "", callback);
        }

        public void CharaUpdate(string userId, string charaId, CallBack callback) {
            CharaUpdate(userId, charaId, "", "", "", "", "", callback);
        }

        public void CharaUpdate(string userId, string charaId, string loversLevel, CallBack callback) {
            CharaUpdate(userId, charaId, loversLevel, "", "", "", "", callback);
        }

        /// <summary>
        /// The callback runs later from the coroutine, never before this method returns.
        /// </summary>
        public void CharaUpdate(string userId, string charaId, string loversLevel, string loversPoint, string itemIds, string change, string background_ft, CallBack callback) {
            StartCoroutine(CharaUpdateProgress(userId, charaId, loversLevel, loversPoint, itemIds, change, background_ft, callback));
        }

        /// <summary>
        /// Sends an absolute total, not a delta. If the stored point value is "120" and
        /// addLoversPoint is 30, lovers_point goes out as "150". int.Parse throws on a non-numeric
        /// stored value before any request starts.
        /// </summary>
        public void AddLoversPoint(int addLoversPoint, CallBack callback) {
            int beforeLPoint = int.Parse(Chara.instance.getLoversPoint());
            int afterLPoint = beforeLPoint + addLoversPoint;

            CharaUpdate(Me.instance.getUserId(), Me.instance.getCharaId(), "", afterLPoint.ToString(), "", "", "", callback);
        }

        /// <summary>
        /// Sends change "1" with the item list. ChangeFreetalkBg sends the same fields and also
        /// sets background_ft to "1".
        /// </summary>
        public void ChangeCharaItem(string itemIds, CallBack callback) {
            CharaUpdate(Me.instance.getUserId(), Me.instance.getCharaId(), "", "", itemIds, "1", "", callback);
        }

        public void ChangeFreetalkBg(string itemIds, CallBack callback) {
            CharaUpdate(Me.instance.getUserId(), Me.instance.getCharaId(), "", "", itemIds, "1", "1", callback);
        }

        /// <summary>
        /// Fields with empty-string arguments are left out of the form, so the server sees only the
        /// fields the caller set, plus uuid, which is always added.
        /// </summary>
        IEnumerator CharaUpdateProgress(string userId, string charaId, string loversLevel, string loversPoint, string itemIds, string change, string background_ft, CallBack callback) {
            WWWForm form = new WWWForm ();
            form.AddField ("uuid", Me.instance.getUuId ());
            if (userId != "") {
                form.AddField ("user_id", userId);
            }
            if (charaId != "") {
                form.AddField ("chara_id", charaId);
            }
            if (loversLevel != "") {
                form.AddField ("lovers_level", loversLevel);
            }
            if (loversPoint != "") {
                form.AddField ("lovers_point", loversPoint);
            }
            if (itemIds != "") {
                form.AddField ("item_ids", itemIds);
            }
            if (change != "") {
                form.AddField ("change", change);
            }
            if (background_ft != "") {
                form.AddField ("background_ft", background_ft);
            }
            WWW www = new WWW(Url.CHARA, form);

            // Suspends the coroutine until the request finishes.
            yield return www;

            if (www.error == null) {
                Debug.Log(www.text);

                // If the JSON fails to parse, the exception ends the coroutine here and the
                // callback is not called.
                CharaData charaData = LitJson.JsonMapper.ToObject<CharaData>(www.text);
                // Replaces the shared status with the server's array.
                Chara.instance.Status = charaData.t_user_chara;

                LevelUpController.isGetLevelUpTalk = charaData.is_get_level_up_talk;

                callback (true);
            } else {
                callback (false);
            }
        }

        /// <summary>
        /// LitJson maps JSON keys to these fields by name, so the field names must match the
        /// response keys.
        /// </summary>
        private class CharaData {
            public Status[] t_user_chara;
            public string is_get_level_up_talk;
        }

    }
}
