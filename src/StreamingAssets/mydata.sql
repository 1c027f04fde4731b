-- Schema of the local chat log mydata.db (SqliteDatabase makes the file from this on first start): the columns
-- DatabaseHelper.cs writes and reads, FreeTalkController.cs and GroupListController.cs read.
CREATE TABLE t_chat_log (
    chat_log_id INTEGER PRIMARY KEY AUTOINCREMENT,
    chara_id    INTEGER NOT NULL,
    is_me       INTEGER NOT NULL DEFAULT 0,
    chat_log    TEXT    NOT NULL DEFAULT '',
    reply_time  TEXT    NOT NULL DEFAULT '',
    is_read     INTEGER NOT NULL DEFAULT 0
);
