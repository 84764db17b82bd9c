using SQLite;
using System;

namespace WelveVo.Data
{
    public class QuarevikDB
    {
        private static QuarevikDB _Instance;

        public static QuarevikDB Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new QuarevikDB();
                }
                return _Instance;
            }
        }

        public static SQLiteAsyncConnection _connection;

        public SQLiteAsyncConnection GetConnection()
        {
            // Returns null while the path is null or empty, and tries again on each later call
            // until a path is set.
            if (_connection == null && !String.IsNullOrEmpty(Config.QUAREVIK_DB_PATH))
            {
                // Without FullMutex sqlite-net locks the connection around each call, so the
                // concurrent InsertAll transactions of going offline do not interleave.
                _connection = new SQLiteAsyncConnection(Config.QUAREVIK_DB_PATH, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            }

            return _connection;
        }
    }
}
