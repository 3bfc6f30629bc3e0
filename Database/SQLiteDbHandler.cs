/*
 * Base for database helpers sharing one SQLiteConnection. It runs SQL text that returns no rows,
 * groups statements between BeginTransaction and CommitTransaction, and reads typed column values
 * with defaults for NULL. Text written through escStr has single quotes doubled, and
 * getStringField turns them back.
 */
using System;
using System.Data.SQLite;

namespace BellaRia.Database
{
    public class SQLiteDbHandler
    {
        protected SQLiteConnection m_dbConnection;
        protected DateTime lastUpdate;

        public SQLiteDbHandler(SQLiteConnection dbConnection)
        {
            this.m_dbConnection = dbConnection;
        }

        protected void ExecuteNonQuery(string sql)
        {
            // The connection has to be open already; the statement runs on it directly.
            SQLiteCommand cmd = new SQLiteCommand(sql, m_dbConnection);
            cmd.ExecuteNonQuery();
        }

        public void BeginTransaction()
        {
            string sql = "BEGIN TRANSACTION";
            ExecuteNonQuery(sql);
        }

        public void CommitTransaction()
        {
            string sql = "COMMIT";
            ExecuteNonQuery(sql);
        }


        protected string escStr(string source)
        {

            if (source != null)
            {
                // Doubles single quotes for use inside a SQL string literal: O'Hare becomes
                // O''Hare. null becomes "".
                return (source.Replace("'", "''"));
            }
            else
                return "";
        }
        protected string getStringField(SQLiteDataReader reader, string fieldName)
        {
            object obj = reader[fieldName];
            // NULL comes back as DBNull, whose text is "". Each '' in the stored text becomes '
            // again.
            if (obj != null)
                return obj.ToString().Replace("''", "'");
            else return "";
        }
        /// <summary>
        /// A stored NULL comes back as DBNull, not null, and is read as 0 like a missing value.
        /// </summary>
        protected int getIntField(SQLiteDataReader reader, string fieldName)
        {
            object obj = reader[fieldName];
            if (obj != null && obj != DBNull.Value)
                return int.Parse (obj.ToString());
            else return 0;
        }
        protected double getDoubleField(SQLiteDataReader reader, string fieldName)
        {
            object obj = reader[fieldName];
            // Parsed from the value's text form with the current culture's rules.
            if (obj != null && obj != DBNull.Value)
                return double.Parse(obj.ToString());
            else return 0.0;
        }
        protected DateTime getDateTimeField(SQLiteDataReader reader, string fieldName)
        {
            object obj = reader[fieldName];
            // A NULL column gives DateTime.MinValue.
            if (obj != null && obj != DBNull.Value)
                return DateTime.Parse(obj.ToString());
            else return DateTime.MinValue;
        }
    }
}
