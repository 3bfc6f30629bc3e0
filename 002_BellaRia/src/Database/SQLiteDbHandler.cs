/*
 * Base for database classes that share one SQLiteConnection supplied by the caller. Subclasses run
 * SQL text through ExecuteNonQuery and read columns through typed getters that return 0, "" or
 * DateTime.MinValue for null columns. BeginTransaction and CommitTransaction send plain SQL
 * statements, so they must be paired on the same connection.
 */
using System;
using System.Data.SQLite;

namespace BellaRia.Database
{
    public class SQLiteDbHandler
    {
        protected SQLiteConnection m_dbConnection;
        protected DateTime lastUpdate;


        public SQLiteDbHandler(SQLiteConnection dbConnection) {
            this.m_dbConnection = dbConnection;
        }

        /// <summary>
        /// Runs raw SQL on the shared connection, which must already be open.
        /// </summary>
        protected void ExecuteNonQuery(string sql) {
            SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
            command.ExecuteNonQuery();
        }

        public void BeginTransaction() {
            string sql = "BEGIN TRANSACTION";
            ExecuteNonQuery(sql);
        }
        public void CommitTransaction() {
            string sql = "COMMIT";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Doubles single quotes for use inside SQL string literals: it's becomes it''s; null
        /// becomes "".
        /// </summary>
        protected string escStr(string source) {
            if (source != null) {
                source = source.Replace("'", "''");
            } else {
                source = "";
            }
                return source;
        }

        protected string getStringField(SQLiteDataReader reader, string fieldName) {
            string str = "";
            object field = reader[fieldName];
            if (field != null) {
                // Turns any doubled quote in the stored text back into one; a DBNull column gives
                // "" through ToString.
                str = field.ToString().Replace("''", "'");
            }
            return str;
        }

        protected int getIntField(SQLiteDataReader reader, string fieldName) {
            int value = 0;
            object field = reader[fieldName];
            if (field != null && field != DBNull.Value) {
                // Parses the column's text form, so a REAL value such as 3.5 would not parse as an
                // int.
                value = int.Parse(field.ToString());
            }
            return value;
        }

        protected double getDoubleField(SQLiteDataReader reader, string fieldName) {
            double value = 0;
            object field = reader[fieldName];
            if (field != null && field != DBNull.Value) {
                value = double.Parse(field.ToString());
            }
            return value;
        }

        protected DateTime getDateTimeField(SQLiteDataReader reader, string fieldName) {
            DateTime value = DateTime.MinValue;
            object field = reader[fieldName];
            if (field != null && field != DBNull.Value) {
                value = DateTime.Parse(field.ToString());
            }
            return value;
        }
    }
}
