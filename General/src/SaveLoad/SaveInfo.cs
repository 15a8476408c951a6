/*
 * Maps a saved-game record to a LINQ to SQL table and links it one-to-one with its SaveData row.
 * The Data setter keeps both sides of the link in step: it detaches the previous SaveData, points
 * the new one's Info back at this record and copies its ID into DataID. The constructor assigns a
 * fresh SaveData through that setter, so a new record always starts already linked.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace General.SaveLoad
{
    [Table]
    public class SaveInfo
    {
        private int? dataID;
        private EntityRef<SaveData> dataRef;

        public SaveInfo()
        {
            // The EntityRef must exist before the Data setter below reads dataRef.Entity.
            dataRef = new EntityRef<SaveData>();
            Data = new SaveData();
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column(CanBeNull = false)]
        public bool IsAuto { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column(CanBeNull = false)]
        public DateTime Date { get; set; }

        [Column(Storage = "dataID", DbType = "Int")]
        public int? DataID
        {
            get { return dataID; }
            set { dataID = value; }
        }

        /// <summary>
        /// Rows are joined on this record's ID matching the SaveData's InfoID.
        /// </summary>
        [Association(Name = "FK_Info_Data", Storage = "dataRef",
            ThisKey = "ID", OtherKey = "InfoID")]
        public SaveData Data
        {
            get
            {
                return dataRef.Entity;
            }
            set
            {
                SaveData previousValue = dataRef.Entity;
                // The HasLoadedOrAssignedValue check lets the first assignment run even when it
                // passes the same reference or null.
                if (previousValue != value || !dataRef.HasLoadedOrAssignedValue)
                {
                    if (previousValue != null)
                    {
                        // The old entity is cleared first so the detached SaveData no longer
                        // points back at this record.
                        dataRef.Entity = null;
                        previousValue.Info = null;
                    }
                    dataRef.Entity = value;

                    if (value != null)
                    {
                        value.Info = this;
                        // The ID is copied once at assignment, so later changes to value.ID do not
                        // reach DataID.
                        dataID = value.ID;
                    }
                    else
                    {
                        dataID = default(int?);
                    }
                }
            }
        }
    }
}
