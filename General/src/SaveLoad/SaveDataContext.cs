/*
 * LINQ to SQL context over a local database file, exposing four tables for save info, save data,
 * saved countries and records.
 */
using System.Data.Linq;

namespace General.SaveLoad
{
    public class SaveDataContext : DataContext
    {
        /// <summary>
        /// The isostore: prefix places the database file in the app's isolated storage.
        /// </summary>
        private const string ConnectionString = "isostore:/SaveDB.sdf";
        public SaveDataContext() : base(ConnectionString)
        {

        }

        public Table<SaveInfo> SaveInfos
        {
            get { return GetTable<SaveInfo>(); }
        }

        public Table<SaveData> SaveDatas
        {
            get { return GetTable<SaveData>(); }
        }

        public Table<SavedCountry> Countries
        {
            get { return GetTable<SavedCountry>(); }
        }

        public Table<Record> Records
        {
            get { return GetTable<Record>(); }
        }
    }
}
