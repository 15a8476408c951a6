/*
 * Maps one saved country row for LINQ to SQL. Each property marked as a column becomes a table
 * field. The Data association ties the row to its parent SaveData, and its setter keeps both sides
 * of that link in step. The parent's Countries collection, the private key field and the cached
 * entity all change together, so code can assign Data and let SubmitChanges write the right
 * foreign key.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace General.SaveLoad
{
    /// <summary>
    /// This class will be used to build database for country classes, and saving operations
    /// </summary>
    [Table]
    public class SavedCountry
    {
        /// <summary>
        /// The database assigns the key on insert, so a new row's ID has no meaning until
        /// SubmitChanges has run.
        /// </summary>
        [Column(IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// This is separate from the generated ID, which only identifies the row within the table.
        /// </summary>
        [Column(CanBeNull = false)]
        public int cID
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as an int rather than a bool, so whatever saves and loads this row has to convert
        /// the value both ways.
        /// </summary>
        [Column(CanBeNull = false)]
        public int IsRuledByAI
        {
            get;
            set;
        }

        [Column(CanBeNull = true)]
        public string RulerName
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int Peasants
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int FreeSoldiers
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int FreeScientists
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int FreeShips
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public long Money
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int KilledBy
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public int CountriesKilled
        {
            get;
            set;
        }

        /// <summary>
        /// These string columns pack lists and level tables into text; the format is set by the
        /// code that writes them, not here.
        /// </summary>
        [Column(CanBeNull = false)]
        public string Warlords
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string SciLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string PopDenLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string PopGrLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string AgrLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string FishLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string FinLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string WarLvl
        {
            get;
            set;
        }

        [Column(CanBeNull = false)]
        public string NavLvl
        {
            get;
            set;
        }

        private int? dataID;
        /// <summary>
        /// Because Storage names the field, LINQ to SQL reads and writes dataID directly when
        /// loading and bypasses the property.
        /// </summary>
        [Column(Storage="dataID", DbType="Int")]
        public int? DataID 
        { 
            get 
            {
                return dataID;
            }
            set 
            {
                dataID = value; 
            } 
        }

        /// <summary>
        /// The EntityRef holds the related SaveData and records whether it has been loaded or
        /// assigned yet.
        /// </summary>
        private EntityRef<SaveData> dataRef =
            default(EntityRef<SaveData>);
        [Association(Name = "FK_Data_Counties",
            Storage = "dataRef", ThisKey = "DataID", OtherKey = "ID",
            IsForeignKey = true)]
        public SaveData Data
        {
            get
            {
                return dataRef.Entity;
            }
            set
            {
                SaveData previousValue = this.dataRef.Entity;
                // The HasLoadedOrAssignedValue check lets the first assignment go through even
                // when the value matches the unloaded default of null.
                if (((previousValue != value) 
                            || (this.dataRef.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the removal, so if Remove calls back
                        // into this setter, it finds nothing left to detach and stops.
                        this.dataRef.Entity = null;
                        previousValue.Countries.Remove(this);
                    }
                    this.dataRef.Entity = value;
                    if ((value != null))
                    {
                        // Adding to the new parent's collection keeps the one-to-many side in
                        // agreement with this reference.
                        value.Countries.Add(this);
                        this.dataID = value.ID;
                    }
                    else
                    {
                        // With no parent, the foreign key is set to null so the row is saved
                        // without a link.
                        this.dataID = default(Nullable<int>);
                    }
                }
            }
        }
    }
}
