/*
 * Carries one country's state for a turn as XML: year, country, time left, a turn-done flag,
 * economy, science, leaders, neighbours, events, map and killed country IDs. Parse reads XmlData
 * into the fields through the Parse methods of EconomicInfo, ScienceInfo, WarlordInfo, Neighbour
 * and GameEvent. Build does the reverse through their Build methods and hands the tree to the base
 * class. Each helper class maps one child element, so a change to an element's layout must be made
 * in both its Parse and its Build. The map is packed by Utils.EncodeMap and unpacked by
 * Utils.DecodeMap using the size stored beside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace PacketTypes.Packets.InGame
{
    public class TurnResultPacket : XmlPacket
    {
        /// <summary>
        /// The root element name; RecognizeSignature expects it right after the opening angle
        /// bracket.
        /// </summary>
        protected static string Signature { get { return "turn"; } }

        /// <summary>
        /// Written only when true, and read as false when the attribute is missing.
        /// </summary>
        public bool IsTurnDone;

        public int Year;
        public int CountryId;
        /// <summary>
        /// Given to Utils.DecodeMap along with the map text, and sent as the map element's size
        /// attribute.
        /// </summary>
        public int mapSize;
        public int timeLeft;
        /// <summary>
        /// The initializers give every packet, from either constructor, non-null parts to fill or
        /// to parse into.
        /// </summary>
        public EconomicInfo Eco = new EconomicInfo();
        public ScienceInfo SciInfo = new ScienceInfo();
        public List<WarlordInfo> Warlords = new List<WarlordInfo>();
        public List<Neighbour> Neighbours = new List<Neighbour>();
        public List<GameEvent> Events = new List<GameEvent>();
        /// <summary>
        /// Country IDs, sent as a comma-separated list in the killed element's data attribute.
        /// </summary>
        public List<int> KilledCountries = new List<int>();
        public byte[] Map;

        public TurnResultPacket(byte[] data) : base(data) { }
        public TurnResultPacket()
        {
            Eco = new EconomicInfo();
            SciInfo = new ScienceInfo();
            Warlords = new List<WarlordInfo>();
            KilledCountries = new List<int>();
            Neighbours = new List<Neighbour>();
        }

        /// <summary>
        /// Always false for this packet type, never null.
        /// </summary>
        public override bool? IsClientPacket { get { return false; } }


        public static bool RecognizeSignature(string sign)
        {

            // For a header such as "<turn year" this returns true; the ten characters PacketParser
            // passes are enough to hold "<turn".
            return sign.StartsWith("<" + Signature);
        }

        public override void Parse()
        {
            // Must run first: every read below goes through XmlData, which this method does not
            // set.
            base.Parse();

            XAttribute xaCountry = XmlData.Attribute("country");
            // Root attributes are optional; a missing one leaves its field as it was, so a reused
            // packet can keep an old value.
            if (xaCountry != null) CountryId = Convert.ToInt32(xaCountry.Value);

            XAttribute xaYear = XmlData.Attribute("year");
            if (xaYear != null) Year = Convert.ToInt32(xaYear.Value);

            XAttribute xaTime = XmlData.Attribute("time");
            if (xaTime != null) timeLeft = Convert.ToInt32(xaTime.Value);

            XAttribute xaTurnDone = XmlData.Attribute("TurnDone");
            // Convert.ToBoolean accepts true or false in any letter case, which covers the value
            // Build writes.
            IsTurnDone = xaTurnDone != null && Convert.ToBoolean(xaTurnDone.Value);

            // Science, economy and the three lists are rebuilt from scratch, so nothing from an
            // earlier parse survives. The sci, eco, gens, neibs, events and map elements must be
            // present; only killed and the root attributes may be missing.
            SciInfo = new ScienceInfo();
            SciInfo.Parse(XmlData.Element("sci"));

            Eco = new EconomicInfo();
            Eco.Parse(XmlData.Element("eco"));

            Warlords = new List<WarlordInfo>();

            // Each child of gens becomes one WarlordInfo, in document order, and its element name
            // decides admiral or general.
            foreach (XElement xeChild in XmlData.Element("gens").Elements())
            {
                WarlordInfo wi = new WarlordInfo();
                wi.Parse(xeChild);
                Warlords.Add(wi);
            }

            Neighbours = new List<Neighbour>();
            foreach (XElement xeChild in XmlData.Element("neibs").Elements())
            {
                Neighbour neib = new Neighbour();
                neib.Parse(xeChild);
                Neighbours.Add(neib);
            }

            Events = new List<GameEvent>();
            // Events keep the order of their elements, one GameEvent per child.
            foreach (XElement xeChild in XmlData.Element("events").Elements())
            {
                GameEvent g = new GameEvent();
                g.Parse(xeChild);
                Events.Add(g);
            }

            // With no killed element the previous list is kept rather than cleared. A data value
            // of "3,7" gives the list [3, 7].
            if(XmlData.Element("killed") != null)
            {
                KilledCountries = new List<int>();
                string[] kids = XmlData.Element("killed").Attribute("data").Value.Split(',');
                foreach (string kid in kids)
                {
                    KilledCountries.Add(Convert.ToInt32(kid));
                }
            }

            // The size is read before the map text because DecodeMap takes it as an argument.
            mapSize = Convert.ToInt32(XmlData.Element("map").Attribute("size").Value);
            Map = Utils.DecodeMap(XmlData.Element("map").Value, mapSize);
        }

        public override byte[] Build()
        {
            // The tree is assembled only while XmlData is null. A packet that already holds XML,
            // such as one just parsed, is sent unchanged, and later edits to its fields are not
            // written.
            if (XmlData == null)
            {
                XmlData = new XElement(Signature,
                    new XAttribute("year", Year),
                    new XAttribute("time", timeLeft),
                    new XAttribute("country", CountryId)
                    );

                // Omitted when false; Parse reads a missing attribute as false, so both forms read
                // back the same.
                if (IsTurnDone)
                    XmlData.Add(new XAttribute("TurnDone", this.IsTurnDone));

                // Child order is free, since Parse finds each element by name.
                XmlData.Add(Eco.Build());
                XmlData.Add(SciInfo.Build());

                XElement gens = new XElement("gens");
                foreach (WarlordInfo wi in Warlords)
                {
                    gens.Add(wi.Build());
                }
                XmlData.Add(gens);

                XElement neibs = new XElement("neibs");
                foreach (Neighbour n in Neighbours)
                {
                    neibs.Add(n.Build());
                }
                XmlData.Add(neibs);

                XElement xeEvents = new XElement("events");
                foreach (GameEvent evt in Events)
                {
                    xeEvents.Add(evt.Build());
                }
                XmlData.Add(xeEvents);

                // The size travels as an attribute and the encoded map as the element's text.
                XmlData.Add(new XElement("map", 
                    new XAttribute("size", this.mapSize),
                    Utils.EncodeMap(this.Map)));

                // Nothing is written for a null or empty list, and Parse then keeps whatever list
                // the receiving packet had.
                if (KilledCountries != null && KilledCountries.Count > 0)
                {
                    XElement xeKilled = new XElement("killed");
                    // For [3, 7] the fold gives "3,7,", and the Remove below drops the last comma
                    // to leave "3,7". A count above zero guarantees there is a character to
                    // remove.
                    string killedList = KilledCountries.Aggregate("", (current, killedCountry) => current + (killedCountry + ","));
                    killedList = killedList.Remove(killedList.Length - 1);
                    xeKilled.Add(new XAttribute("data", killedList));
                    this.XmlData.Add(xeKilled);
                }
            }

            return base.Build();
        }
    }

    /// <summary>
    /// Economy counts in the eco element, one short attribute per field.
    /// </summary>
    public class EconomicInfo
    {
        public int Scientists;
        public int Soldiers;
        public int Ships;
        public int Peasants;
        public int Money;

        public void Parse(XElement data)
        {
            // Each attribute is optional, and a missing one leaves its field unchanged.
            XAttribute xaSci = data.Attribute("sci");
            if (xaSci != null) Scientists = Convert.ToInt32(xaSci.Value);

            XAttribute xaSol = data.Attribute("sol");
            if (xaSol != null) Soldiers = Convert.ToInt32(xaSol.Value);

            XAttribute xaShip = data.Attribute("ship");
            if (xaShip != null) Ships = Convert.ToInt32(xaShip.Value);

            XAttribute xaPea = data.Attribute("pea");
            if (xaPea != null) Peasants = Convert.ToInt32(xaPea.Value);

            XAttribute xaMon = data.Attribute("mon");
            if (xaMon != null) Money = Convert.ToInt32(xaMon.Value);
        }

        public XElement Build()
        {
            // All five attributes are always written, so a value built here parses back to the
            // same numbers.
            return new XElement("eco",
                new XAttribute("sci", Scientists),
                new XAttribute("sol", Soldiers),
                new XAttribute("ship", Ships),
                new XAttribute("pea", Peasants),
                new XAttribute("mon", Money)
                );
        }
    }

    /// <summary>
    /// Eight science branches, each with four integers and one factor. In every array, index 0
    /// comes from the lvl attribute, 1 from busy, 2 from need and 3 from ready.
    /// </summary>
    public class ScienceInfo
    {
        /// <summary>
        /// Read from and written to the free attribute.
        /// </summary>
        public int FreeScientists;
        public int[] PopDensInfo = new int[4];
        public int[] PopGrowInfo = new int[4];
        public int[] FinanceInfo = new int[4];
        public int[] AgriculInfo = new int[4];
        public int[] FisheryInfo = new int[4];
        public int[] WartechInfo = new int[4];
        public int[] NavtechInfo = new int[4];
        public int[] SciPotnInfo = new int[4];

        public double PopDensKoef;
        public double PopGrowKoef;
        public double FinanceKoef;
        public double AgriculKoef;
        public double FisheryKoef;
        public double WartechKoef;
        public double NavtechKoef;
        public double SciPotnKoef;

        public void Parse(XElement data)
        {
            XAttribute xaFree = data.Attribute("free");
            if (xaFree != null) FreeScientists = Convert.ToInt32(xaFree.Value);

            // Each of lvl, busy, need and ready holds eight underscore-separated integers in the
            // fixed order PopDens, PopGrow, Finance, Agricul, Fishery, Wartech, Navtech, SciPotn.
            // For example, lvl "1_2_3_4_5_6_7_8" sets PopDensInfo[0] to 1 and SciPotnInfo[0] to 8.
            // Fewer than eight parts throw IndexOutOfRangeException, and extra parts are ignored.
            XAttribute xaLvl = data.Attribute("lvl");
            if (xaLvl != null)
            {
                string[] arrValues = xaLvl.Value.Split('_');
                PopDensInfo[0] = Convert.ToInt32(arrValues[0]);
                PopGrowInfo[0] = Convert.ToInt32(arrValues[1]);
                FinanceInfo[0] = Convert.ToInt32(arrValues[2]);
                AgriculInfo[0] = Convert.ToInt32(arrValues[3]);
                FisheryInfo[0] = Convert.ToInt32(arrValues[4]);
                WartechInfo[0] = Convert.ToInt32(arrValues[5]);
                NavtechInfo[0] = Convert.ToInt32(arrValues[6]);
                SciPotnInfo[0] = Convert.ToInt32(arrValues[7]);
            }

            XAttribute xaBusy = data.Attribute("busy");
            if (xaBusy != null)
            {
                string[] arrValues = xaBusy.Value.Split('_');
                PopDensInfo[1] = Convert.ToInt32(arrValues[0]);
                PopGrowInfo[1] = Convert.ToInt32(arrValues[1]);
                FinanceInfo[1] = Convert.ToInt32(arrValues[2]);
                AgriculInfo[1] = Convert.ToInt32(arrValues[3]);
                FisheryInfo[1] = Convert.ToInt32(arrValues[4]);
                WartechInfo[1] = Convert.ToInt32(arrValues[5]);
                NavtechInfo[1] = Convert.ToInt32(arrValues[6]);
                SciPotnInfo[1] = Convert.ToInt32(arrValues[7]);
            }

            XAttribute xaNeed = data.Attribute("need");
            if (xaNeed != null)
            {
                string[] arrValues = xaNeed.Value.Split('_');
                PopDensInfo[2] = Convert.ToInt32(arrValues[0]);
                PopGrowInfo[2] = Convert.ToInt32(arrValues[1]);
                FinanceInfo[2] = Convert.ToInt32(arrValues[2]);
                AgriculInfo[2] = Convert.ToInt32(arrValues[3]);
                FisheryInfo[2] = Convert.ToInt32(arrValues[4]);
                WartechInfo[2] = Convert.ToInt32(arrValues[5]);
                NavtechInfo[2] = Convert.ToInt32(arrValues[6]);
                SciPotnInfo[2] = Convert.ToInt32(arrValues[7]);
            }

            XAttribute xaReady = data.Attribute("ready");
            if (xaReady != null)
            {
                string[] arrValues = xaReady.Value.Split('_');
                PopDensInfo[3] = Convert.ToInt32(arrValues[0]);
                PopGrowInfo[3] = Convert.ToInt32(arrValues[1]);
                FinanceInfo[3] = Convert.ToInt32(arrValues[2]);
                AgriculInfo[3] = Convert.ToInt32(arrValues[3]);
                FisheryInfo[3] = Convert.ToInt32(arrValues[4]);
                WartechInfo[3] = Convert.ToInt32(arrValues[5]);
                NavtechInfo[3] = Convert.ToInt32(arrValues[6]);
                SciPotnInfo[3] = Convert.ToInt32(arrValues[7]);
            }

            XAttribute xaKoefs = data.Attribute("koefs");
            if (xaKoefs != null)
            {
                // We're dealing with doubles. To avoid problems use "." symbol
                NumberFormatInfo numFormat = new NumberFormatInfo() { NumberDecimalSeparator = "." };
                // The split on underscores comes first, so a comma inside a value cannot break the
                // split.
                string[] arrValues = xaKoefs.Value.Split('_');
                // Commas are turned into points before parsing, so "1,5" and "1.5" both read as
                // 1.5 whatever the device culture.
                PopDensKoef = Convert.ToDouble(arrValues[0].Replace(',', '.'), numFormat);
                PopGrowKoef = Convert.ToDouble(arrValues[1].Replace(',', '.'), numFormat);
                FinanceKoef = Convert.ToDouble(arrValues[2].Replace(',', '.'), numFormat);
                AgriculKoef = Convert.ToDouble(arrValues[3].Replace(',', '.'), numFormat);
                FisheryKoef = Convert.ToDouble(arrValues[4].Replace(',', '.'), numFormat);
                WartechKoef = Convert.ToDouble(arrValues[5].Replace(',', '.'), numFormat);
                NavtechKoef = Convert.ToDouble(arrValues[6].Replace(',', '.'), numFormat);
                SciPotnKoef = Convert.ToDouble(arrValues[7].Replace(',', '.'), numFormat);
            }
        }

        public XElement Build()
        {
            // The value order must match Parse. The factors are joined with the default
            // double-to-string conversion, which follows the current culture; Parse accepts either
            // decimal separator.
            return new XElement("sci",
                new XAttribute("free", FreeScientists),
                new XAttribute("lvl", PopDensInfo[0] + "_" + PopGrowInfo[0] + "_" + FinanceInfo[0] + "_" + AgriculInfo[0] + "_" + FisheryInfo[0] + "_" + WartechInfo[0] + "_" + NavtechInfo[0] + "_" + SciPotnInfo[0]),
                new XAttribute("busy", PopDensInfo[1] + "_" + PopGrowInfo[1] + "_" + FinanceInfo[1] + "_" + AgriculInfo[1] + "_" + FisheryInfo[1] + "_" + WartechInfo[1] + "_" + NavtechInfo[1] + "_" + SciPotnInfo[1]),
                new XAttribute("need", PopDensInfo[2] + "_" + PopGrowInfo[2] + "_" + FinanceInfo[2] + "_" + AgriculInfo[2] + "_" + FisheryInfo[2] + "_" + WartechInfo[2] + "_" + NavtechInfo[2] + "_" + SciPotnInfo[2]),
                new XAttribute("ready", PopDensInfo[3] + "_" + PopGrowInfo[3] + "_" + FinanceInfo[3] + "_" + AgriculInfo[3] + "_" + FisheryInfo[3] + "_" + WartechInfo[3] + "_" + NavtechInfo[3] + "_" + SciPotnInfo[3]),
                new XAttribute("koefs", PopDensKoef + "_" + PopGrowKoef + "_" + FinanceKoef + "_" + AgriculKoef + "_" + FisheryKoef + "_" + WartechKoef + "_" + NavtechKoef + "_" + SciPotnKoef)
            );
        }
    }

    /// <summary>
    /// One army or navy leader as an element named a for an admiral or g for a general, with a
    /// comma-separated data attribute and order and name attributes.
    /// </summary>
    public class WarlordInfo
    {
        public GenType type;
        public int Id;
        public int Age;
        public int Morale;
        public int Skill;
        public int Speed;
        public int Units;
        public int TargetId;
        public OrdersType Order;
        public string Name;

        public void Parse(XElement data)
        {
            // Any element name other than a counts as a general.
            if (data.Name == "a")
                type = GenType.Admiral;
            else
                type = GenType.General;

            XAttribute xaData = data.Attribute("data");
            if (xaData != null)
            {
                // Seven values in fixed order: Id, Age, Morale, Skill, Speed, Units, TargetId. For
                // data "4,30,80,5,2,100,0", Units is 100 and TargetId is 0.
                string[] arrData = xaData.Value.Split(',');
                Id = Convert.ToInt32(arrData[0]);
                Age = Convert.ToInt32(arrData[1]);
                Morale = Convert.ToInt32(arrData[2]);
                Skill = Convert.ToInt32(arrData[3]);
                Speed = Convert.ToInt32(arrData[4]);
                Units = Convert.ToInt32(arrData[5]);
                TargetId = Convert.ToInt32(arrData[6]);
            }

            XAttribute xaOrder = data.Attribute("order");
            if (xaOrder != null)
            {
                // Letter case is ignored, so "rest" and "Rest" both give OrdersType.Rest; an
                // unknown name throws ArgumentException.
                Order = (OrdersType)Enum.Parse(typeof(OrdersType), xaOrder.Value, true);
            }

            XAttribute xaName = data.Attribute("name");
            if (xaName != null)
            {
                Name = xaName.Value;
            }
        }

        public XElement Build()
        {
            string sName = type == GenType.Admiral ? "a" : "g";

            // The order is written by its enum name, which Parse reads back.
            return new XElement(sName,
                new XAttribute("data", Id + "," + Age + "," + Morale + "," + Skill + "," + Speed + "," + Units + "," + TargetId),
                new XAttribute("order", Order),
                new XAttribute("name", Name)
                );
        }
    }

    /// <summary>
    /// One neighbouring country as an n element with an id, 1-or-0 land and sea flags, and ter and
    /// pop counts.
    /// </summary>
    public class Neighbour
    {
        public bool isLandNeib = false;
        public bool isSeaNeib = false;

        public int ID;
        public int Terrytory;
        public int Population;

        public void Parse(XElement data)
        {
            XAttribute xaId = data.Attribute("id");
            if (xaId != null) ID = Convert.ToInt32(xaId.Value);

            XAttribute xaLand = data.Attribute("land");
            // Only exactly "1" sets the flag; any other value reads as false, and a missing
            // attribute leaves the default false.
            if (xaLand != null) isLandNeib = xaLand.Value == "1";

            XAttribute xaSea = data.Attribute("sea");
            if (xaSea != null) isSeaNeib = xaSea.Value == "1";

            XAttribute xaTerry = data.Attribute("ter");
            if (xaTerry != null) Terrytory = Convert.ToInt32(xaTerry.Value);

            XAttribute xaPop = data.Attribute("pop");
            if (xaPop != null) Population = Convert.ToInt32(xaPop.Value);
        }

        public XElement Build()
        {
            // The flags are written as "1" and "0", so Parse's comparison with "1" reads them back
            // unchanged.
            return new XElement("n",
                new XAttribute("land", this.isLandNeib ? "1" : "0"),
                new XAttribute("sea", this.isSeaNeib ? "1" : "0"),
                new XAttribute("id", this.ID),
                new XAttribute("ter", this.Terrytory),
                new XAttribute("pop", this.Population));
        }
    }
}
