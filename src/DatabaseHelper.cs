/*
 * Stores chat logs per character in the t_chat_log table of a local SQLite file opened in Awake,
 * so no method here may run before Awake. Queries are built as strings: ids are concatenated as
 * integers and text passes through EscapeLiteral.
 */
using UnityEngine;

public class DatabaseHelper : MonoBehaviour {

	private SqliteDatabase sqlDB;

	void Awake () {

		sqlDB = new SqliteDatabase ("mydata.db");
	}

	void Update () {
	
	}

	public bool DeleteDB(){
		return this.DeleteDB (0);
	}

	/// <summary>
	/// Id 0 means all characters and clears the whole table; the result is true whenever the
	/// statement returns.
	/// </summary>
	public bool DeleteDB(int charaId){
		string str = string.Empty;
		if (charaId == 0) {
			str = "delete from t_chat_log";
		} else {
			str = "delete from t_chat_log where chara_id = " + charaId;
		}
		sqlDB.ExecuteNonQuery( str );

		return true;
	}

	public bool InsertDB(int charaId, string chatLog, string replyTime, bool isMe){
		int i = 0;
		if (isMe) {
			i = 1;
		}

		// isMe is stored as 1 or 0, and text has its quotes doubled, so it's becomes 'it''s'; null
		// is stored as an empty string.
		string sql = "insert into t_chat_log(chara_id, is_me, chat_log, reply_time) values(" + charaId + ", " + i + ", '" + EscapeLiteral(chatLog) + "', '" + EscapeLiteral(replyTime) + "')";

		sqlDB.ExecuteNonQuery( sql );

		return true;
	}

	private static string EscapeLiteral(string value){
		if (value == null) {
			return string.Empty;
		}
		return value.Replace ("'", "''");
	}
	
	public DataTable findByCharaId(int charaId){
		// Returns the newest 100 rows, ordered by chat_log_id descending.
		string sql = "select * from t_chat_log where chara_id = " + charaId + " order by chat_log_id desc limit 100";
		DataTable dt = sqlDB.ExecuteQuery (sql);
		return dt;
	}

	public DataTable countUnreadByCharaId(int charaId){
		// The result is a single-row table whose count column holds the number of unread rows.
		string sql = "select count(*) as count from t_chat_log where chara_id = " + charaId + " and is_read = 0";
		DataTable dt = sqlDB.ExecuteQuery (sql);
		return dt;
	}
	
	public DataTable updateReadedByCharaId(int charaId){
		string sql = "update t_chat_log set is_read = 1 where chara_id = " + charaId;
		DataTable dt = sqlDB.ExecuteQuery (sql);
		return dt;
	}
}
