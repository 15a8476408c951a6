/*
 * Encodes one player's actions for a turn as XML: purchases, the scientist allocation, and orders
 * for, purchases of and dismissals of gens identified by id. Parse runs the base parse, then fills
 * the fields from XmlData, passing the eco and sci elements and each w and buy child to helper
 * classes. Build does the reverse only while XmlData is still null, then calls the base Build.
 * Each helper maps one element to public fields and back, so its Parse and Build must agree on
 * element and attribute names.
 */
using System;
using System.Collections.Generic;
using PacketTypes;
using System.Xml.Linq;

namespace PacketTypes.Packets.InGame
{
    public class TurnActionsPacket : XmlPacket
    {
        /// <summary>
        /// The same name is the root element Build writes and the text RecognizeSignature expects
        /// after a '&lt;'.
        /// </summary>
        protected static string Signature { get { return "actions"; } }
        public TurnActionsPacket(Byte[] data) : base(data) { }

        /// <summary>
        /// Creates every helper and list so Build can run on a fresh packet. The byte constructor
        /// assigns none of these itself.
        /// </summary>
        public TurnActionsPacket()
        {
            Eco = new BoughtsInfo();
            GenOrders = new List<GenOrder>();
            NewGens = new List<NewGenInfo>();
            SciSetups = new ScienceSetups();
            FiredGens = new List<Int32>();
        }
        
        public static Boolean RecognizeSignature(String sign) { return sign.StartsWith("<" + Signature); }

        public override Boolean? IsClientPacket { get { return true; } }

        public ScienceSetups SciSetups;
        public BoughtsInfo Eco;
        public List<GenOrder> GenOrders;
        public List<NewGenInfo> NewGens;
        public List<Int32> FiredGens;

        /// <summary>
        /// Разбор пакета от клиента с действиями пользователя за текущий ход
        /// </summary>
        public override void Parse()
        {
            // XmlData must hold sci, eco and gens children. If one is missing, Element returns
            // null and the helper Parse or the gens loops throw NullReferenceException.
            base.Parse();

            // New objects replace earlier ones, so attributes missing from the XML leave fields at
            // zero instead of keeping older values.
            SciSetups = new ScienceSetups();
            SciSetups.Parse(XmlData.Element("sci"));

            Eco = new BoughtsInfo();
            Eco.Parse(XmlData.Element("eco"));

            var gensRoot = XmlData.Element("gens");

            GenOrders = new List<GenOrder>();
            GenOrder newGenOrder;
            // Children are gathered per kind, so w, buy and fire entries may be interleaved in any
            // order. Order is kept only within each kind.
            foreach (var genNode in gensRoot.Elements("w"))
            {
                newGenOrder = new GenOrder();
                newGenOrder.Parse(genNode);
                GenOrders.Add(newGenOrder);
            }

            NewGens = new List<NewGenInfo>();
            NewGenInfo newGenInfo;
            foreach (var buyNode in gensRoot.Elements("buy"))
            {
                newGenInfo = new NewGenInfo();
                newGenInfo.Parse(buyNode);
                NewGens.Add(newGenInfo);
            }

            FiredGens = new List<Int32>();
            Int32 genId;
            foreach (var fired in gensRoot.Elements("fire"))
            {
                // A fire element without an id throws NullReferenceException, and a non-numeric id
                // throws FormatException.
                genId = Convert.ToInt32(fired.Attribute("id").Value);
                FiredGens.Add(genId);
            }
        }

        public override Byte[] Build()
        {
            // Built once. After Parse or an earlier Build has set XmlData, later edits to the
            // fields are not sent.
            if (XmlData == null)
            {
                XmlData = new XElement(Signature);
                // Build writes eco before sci while Parse reads sci first. This does no harm,
                // because Parse looks each element up by name.
                XmlData.Add(Eco.Build());
                XmlData.Add(SciSetups.Build());

                var gensRoot = new XElement("gens");

                foreach (var order in GenOrders)
                    gensRoot.Add(order.Build());

                foreach (var newGen in NewGens)
                    gensRoot.Add(newGen.Build());

                // Dismissed ids become fire elements with an id attribute, which is the form the
                // fire loop in Parse reads.
                foreach (var genId in FiredGens)
                    gensRoot.Add(new XElement("fire", new XAttribute("id", genId)));

                XmlData.Add(gensRoot);
            }
            return base.Build();
        }
    }

    /// <summary>
    /// Counts bought this turn, kept in the sci, sol and ship attributes of the eco element.
    /// </summary>
    public class BoughtsInfo
    {
        public Int32 ScientistsBought;
        public Int32 SoldiersBought;
        public Int32 ShipsBought;

        /// <summary>
        /// Each attribute is optional. A missing one leaves its field unchanged, which means zero
        /// on the fresh instance that TurnActionsPacket.Parse creates.
        /// </summary>
        public void Parse(XElement data)
        {
            var attribute = data.Attribute("sci");
            if (attribute != null)
                ScientistsBought = Convert.ToInt32(attribute.Value);

            attribute = data.Attribute("sol");
            if (attribute != null)
                SoldiersBought = Convert.ToInt32(attribute.Value);

            attribute = data.Attribute("ship");
            if (attribute != null)
                ShipsBought = Convert.ToInt32(attribute.Value);
        }

        public XElement Build()
        {
            return new XElement("eco", new XAttribute("sci", ScientistsBought)
                                          , new XAttribute("sol", SoldiersBought)
                                          , new XAttribute("ship", ShipsBought));   
        }
    }

    /// <summary>
    /// Scientist allocation: a free count plus eight per-project counts packed into one
    /// comma-separated data attribute.
    /// </summary>
    public class ScienceSetups
    {
        public Int32 FreeScientists, 
                     PopDensScientists,
                     PopGrowScientists, 
                     FinanceScientists,
                     AgriculScientists,
                     FisheryScientists,
                     WartechScientists,
                     NavtechScientists,
                     ScienceScientists;

        public void Parse(XElement data)
        {
            var freeScis = data.Attribute("free");
            if (freeScis != null)
                FreeScientists = Convert.ToInt32(freeScis.Value);

            var sciInProjs = data.Attribute("data");
            if (sciInProjs != null)
            {
                // Positions are fixed and follow the order Build joins them. For example,
                // data="1,2,0,0,0,0,0,5" gives PopDens 1, PopGrow 2 and Science 5. Fewer than
                // eight parts throws IndexOutOfRangeException, and parts past the eighth are
                // ignored.
                string[] scis = sciInProjs.Value.Split(',');
                PopDensScientists = Convert.ToInt32(scis[0]);
                PopGrowScientists = Convert.ToInt32(scis[1]);
                FinanceScientists = Convert.ToInt32(scis[2]);
                AgriculScientists = Convert.ToInt32(scis[3]);
                FisheryScientists = Convert.ToInt32(scis[4]);
                WartechScientists = Convert.ToInt32(scis[5]);
                NavtechScientists = Convert.ToInt32(scis[6]);
                ScienceScientists = Convert.ToInt32(scis[7]);
            }
        }

        public XElement Build()
        {
            return new XElement("sci", new XAttribute("free", FreeScientists),
                                       new XAttribute("data", PopDensScientists + "," +
                                                              PopGrowScientists + "," +
                                                              FinanceScientists + "," +
                                                              AgriculScientists + "," +
                                                              FisheryScientists + "," +
                                                              WartechScientists + "," +
                                                              NavtechScientists + "," +
                                                              ScienceScientists));
        }
    }

    public enum OrdersType
    {
        Study,
        Rest,
        Defend,
        Attack,
        Explore,
        Dawdle
    }

    /// <summary>
    /// One order for the gen with id genId, written as a w element.
    /// </summary>
    public class GenOrder
    {
        public Int32 genId;
        public Int32 units;
        public OrdersType order;
        public Int32 targetId;

        public void Parse(XElement data)
        {
            var gen = data.Attribute("id");
            if (gen != null)
                genId = Convert.ToInt32(gen.Value);

            var units = data.Attribute("units");
            if (units != null)
                this.units = Convert.ToInt32(units.Value);

            var order = data.Attribute("order");
            // Names match without regard to case, so order="attack" gives Attack. A numeric string
            // such as "3" is accepted too, and an unknown name throws ArgumentException.
            if (order != null)
                this.order = (OrdersType)Enum.Parse(typeof(OrdersType), order.Value, true);

            var target = data.Attribute("target");
            if (target != null)
                targetId = Convert.ToInt32(target.Value);
        }

        public XElement Build()
        {
            // id and order are always written. The order is written by enum name, which Parse
            // reads back.
            var data = new XElement("w", new XAttribute("id", genId)
                                       , new XAttribute("order", order));

            // A zero or negative units or targetId is left out, so after a round trip through
            // Parse it reads as zero.
            if (units > 0) data.Add(new XAttribute("units", units));
            
            if (targetId > 0) data.Add(new XAttribute("target", targetId));
            
            return data;
        }
    }

    public enum GenType
    {
        General,
        Admiral
    }

    /// <summary>
    /// A gen bought this turn, written as a buy element with its stats packed into one attribute.
    /// </summary>
    public class NewGenInfo
    {
        public Int32 id;
        public GenType type;
        public Int32 age;
        public Int32 speed;
        public Int32 skill;
        public String Name;

        public void Parse(XElement data)
        {
            var id = data.Attribute("id");
            if (id != null)
                this.id = Convert.ToInt32(id.Value);

            var type = data.Attribute("type");
            if (type != null)
                this.type = (GenType)Enum.Parse(typeof(GenType), type.Value, true);

            var stat = data.Attribute("stat");
            if (stat != null)
            {
                // With fewer than three comma-separated parts, the fixed indexing throws
                // IndexOutOfRangeException.
                string[] tmp = stat.Value.Split(',');
                //0-возраст,1-скорость,2-умение
                age = Convert.ToInt32(tmp[0]);
                speed = Convert.ToInt32(tmp[1]);
                skill = Convert.ToInt32(tmp[2]);
            }

            var name = data.Attribute("name");
            if (name != null)
                Name = name.Value;
        }

        public XElement Build()
        {
            // Name must be set before Build, because XAttribute throws ArgumentNullException on a
            // null value.
            return new XElement("buy"
                 , new XAttribute("id", id)
                 , new XAttribute("stat", age + "," + speed + "," + skill)
                 , new XAttribute("type", type)
                 , new XAttribute("name", Name));
        }
    }
}
