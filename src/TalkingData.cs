/*
 * Holds per-talk values such as lovers points, reply time and question waits. [Serializable] lets
 * this class and both nested wait classes be serialized.
 */
using System;

[Serializable]
public class TalkingData
{
    public string user_id;
    /// <summary>
    /// item_id and the other counter and flag strings default to "0". user_id, chara_id, value,
    /// reply_time and both wait objects start null.
    /// </summary>
    public string item_id = "0";
    public string chara_id;
    public string lovers_level = "0";    //恋愛度
    public string episode_id = "0";
    public string is_add_point = "0";        //恋愛経験値を加算するか
    public string add_lovers_point = "0";
    public string value;
    public string reply_time;   //回答時間
    public QuestionWait questionWait;
    public EventQuestionWait eventQuestionWait;
    public string event_reply_id = "0";
    public string add_event_lovers_point = "0";
    public string is_event_add_point = "0";        //恋愛経験値を加算するか
    public string event_master_id = "0";

    [Serializable]
    public class QuestionWait
    {
        public int count;
        public string question_id = "0";
    }

    [Serializable]
    public class EventQuestionWait
    {
        public int count;
        public string question_id = "0";
    }
}
