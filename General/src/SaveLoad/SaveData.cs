/*
 * Maps a saved game's main record to a LINQ to SQL table. It stores scalar game state and the
 * matrix file name, holds a link to one SaveInfo through InfoID, and owns SavedCountry rows
 * matched on their DataID. The Info setter and the EntitySet callbacks keep the back-references on
 * the related objects consistent with this record, so assigning or adding on one side updates the
 * other.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using General.GameClasses;

namespace General.SaveLoad
{
    [Table]
    public class SaveData
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }
        /// <summary>
        /// This is the backing store for the InfoID column, and it is null while no SaveInfo is
        /// linked.
        /// </summary>
        private int? infoID;       

        private EntityRef<SaveInfo> infoRef;

        private EntitySet<SavedCountry> countriesRef;

        public SaveData()
        {
            // LINQ to SQL calls these callbacks whenever a country enters or leaves Countries, so
            // each SavedCountry's Data always points at its owning record.
            countriesRef = new EntitySet<SavedCountry>(
                c => this.OnCountryAdded(c),
                c => this.OnCountryRemoved(c)
                );
        }

        [Column(Storage = "infoID", DbType = "Int")]
        public Nullable<int> InfoID
        {
            get { return this.infoID; }
            set { this.infoID = value; }
        }
        
        [Column(CanBeNull = false)]
        public int SaveCount { get; set; }

        [Column(CanBeNull = false)]
        public string MatrixFile { get; set; }

        [Column(CanBeNull = false)]
        public int WorldSize { get; set; }

        [Column(CanBeNull = false)]
        public int CurYear { get; set; }

        [Column(CanBeNull = false)]
        public int CurTurn { get; set; }
        
        [Column(CanBeNull = false)]
        public int CountriesNum { get; set; }

        [Column(CanBeNull = false)]
        public int Difficulty { get; set; }

        [Association(Name = "FK_Info_Data", 
            Storage = "infoRef", ThisKey = "InfoID", OtherKey = "ID", IsForeignKey = true)]
        public SaveInfo Info
        {
            get { return this.infoRef.Entity; }
            set
            {
                SaveInfo previousValue = this.infoRef.Entity;
                // The setter does nothing when the same SaveInfo is assigned again after the
                // reference has already been loaded or set.
                if (((previousValue != value)
                            || (this.infoRef.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        // The old SaveInfo is detached first and its Data cleared, so it no longer
                        // claims this record.
                        this.infoRef.Entity = null;
                        previousValue.Data = null;
                    }
                    this.infoRef.Entity = value;
                    if ((value != null))
                    {
                        value.Data = this;
                        // The foreign key is copied from the new entity, and assigning null clears
                        // it, so the InfoID column always matches the linked object.
                        this.infoID = value.ID;
                    }
                    else
                    {
                        this.infoID = default(Nullable<int>);
                    }
                }
            }
        }

        [Association(Name = "FK_Data_Counties", Storage = "countriesRef", ThisKey = "ID", OtherKey = "DataID")]
        public EntitySet<SavedCountry> Countries
        {
            get { return this.countriesRef; }            
        }
        private void OnCountryAdded(SavedCountry c)
        {
            c.Data = this;
        }

        private void OnCountryRemoved(SavedCountry c)
        {
            c.Data = null;
        }

    }
}
