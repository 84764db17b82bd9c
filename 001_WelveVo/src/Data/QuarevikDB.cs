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
                _connection = new SQLiteAsyncConnection(Config.QUAREVIK_DB_PATH);
            }

            return _connection;
        }
    }
}
