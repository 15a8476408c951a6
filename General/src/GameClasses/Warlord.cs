/*
 * Models one army general or navy admiral: clamped stats, assigned soldiers or ships, and the
 * current order with its target country. A leader is built from a network packet or a
 * comma-separated string, or created fresh with the next free ID. Units move between the leader
 * and the owning country's Eco pools. DoAction applies the current order once, adjusting skill or
 * morale, taking land or starting a fight, and then ages the leader by one.
 */
using System;
using System.Linq;
using System.ComponentModel;
using General.Utils;
using PacketTypes.Packets.InGame;

namespace General.GameClasses
{
    public class Warlord : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the highest ID seen so far and is shared by all instances. Leaders from a packet raise
        /// it; new ones and those loaded from a string take the next value, so IDs never repeat.
        /// </summary>
        public static int LastID;
        ///  <summary>
        ///  Мапится на звание
        ///  </summary>
        public GenType Type;
        
        public int ID;
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        public int Age { get; set; }
        /// <summary>
        /// Ссылка на страну
        /// </summary>
        public Country country { get; set; }
        /// <summary>
        /// Скорость передвижения генерала/кораблей + влияние на завоевание
        /// </summary>
        private int _speed;
        /// <summary>
        /// Speed, Skill and Morale are clamped to 1..100, so assigning 120 stores 100 and assigning
        /// 0 stores 1.
        /// </summary>
        public int Speed { get { return _speed; } set { if (value > 100) _speed = 100; else if (value < 1) _speed = 1; else _speed = value; } }     
        private int _skill;
        public int Skill { get { return _skill; } set { if (value > 100) _skill = 100; else if (value < 1) _skill = 1; else _skill = value; } }       
        /// <summary>
        /// Мораль военачальника
        /// </summary>
        private int _morale;
        public int Morale { get { return _morale; } set { if (value > 100) _morale = 100; else if (value < 1) _morale = 1; else _morale = value; } }
        public int Target { get; set;}

		private OrdersType _action;
        public OrdersType Action
        {
            get { return _action; }
            set
            {
                _action = value;
                // Orders is text derived from Action, so its change notice is raised here.
                OnPropertyChanged("Orders");
            }
        }
        
        public string Orders { get
        {
            switch (Action)
            {
                // The Attack text appends the target country's name, and any order without a case
                // falls back to the enum name.
                case OrdersType.Attack: return LangRes.Lang.Attack + " " + genUtils.GetCountryName(Target);
                case OrdersType.Dawdle: return LangRes.Lang.Dawdle;
                case OrdersType.Defend: return LangRes.Lang.Defend;
                case OrdersType.Explore: return LangRes.Lang.Explore;
                case OrdersType.Rest: return LangRes.Lang.Rest;
                case OrdersType.Study: return LangRes.Lang.Study;
                default: return Action.ToString();
            }
        }
        }

        /// <summary>
        /// Capture size grows with speed and a little less than linearly with units, with each ship
        /// counting as ten. For example, coefficient 1, Speed 50 and 100 soldiers give 1 × 2 ×
        /// 100^0.95 ≈ 158.8, truncated to 158; 10 ships give the same.
        /// </summary>
        public int CaptureSquare
        {
            get
            {
                if (Type == GenType.General)
                    return (int)(country.science.WarTech.Coeff * (1 + Speed * 0.02) * Math.Pow(Units, 0.95));
                else
                    return (int)(country.science.Navy.Coeff * (1 + Speed * 0.02) * Math.Pow(Units * 10, 0.95));
            }
        }
        

        private int _soldiers;
        public int Soldiers { get { return _soldiers; }
            set
            {
                // Negative counts are stored as 0, so subtracting more than the leader holds
                // bottoms out at zero.
                if (value < 0)
                    _soldiers = 0;
                else
                    _soldiers = value;
                OnPropertyChanged("Soldiers");
            }
        }

        private int _ships;
        public int Ships
        {
            get { return _ships; }
            set
            {
                if (value < 0)
                    _ships = 0;
                else
                    _ships = value;
                OnPropertyChanged("Ships");
            }
        }

        /// <summary>
        /// Units reads or writes whichever count matches Type, so Type must be set before Units.
        /// Writing through Units changes the backing field directly and raises no PropertyChanged.
        /// </summary>
        public int Units
        {
            get
            {
                if (Type == GenType.Admiral)
                    return _ships;
                else
                    return _soldiers;
            }
            set
            {
                if (value < 0)
                {
                    Units = 0;
                    return;
                }
                if (Type == GenType.Admiral)
                    _ships = value;
                else
                    _soldiers = value;
            }
        }

        private Warlord() { }

        public Warlord(Country c, WarlordInfo warlordInfo)
        {
			country = c;
			Morale = warlordInfo.Morale;
			Age = warlordInfo.Age;
			Speed = warlordInfo.Speed;
			Skill = warlordInfo.Skill;
			ID = warlordInfo.Id;
			// Keeps LastID at the largest loaded ID so that Warlord(Country) does not hand out one
			// already used.
			if (LastID < ID) LastID = ID;
			Target = warlordInfo.TargetId;
			Name = warlordInfo.Name;
			// Only Admiral and General are copied, and any other value leaves Type at its default;
			// Action below follows the same rule.
			switch (warlordInfo.type)
			{
				case GenType.Admiral:
					Type = GenType.Admiral;
					break;
				case GenType.General:
					Type = GenType.General;
					break;
			}
            // This is assigned after Type because Units routes to ships or soldiers by Type.
            Units = warlordInfo.Units;
            switch (warlordInfo.Order)
            {
                case OrdersType.Attack:
                    Action = OrdersType.Attack;
                    break;
                case OrdersType.Dawdle:
                    Action = OrdersType.Dawdle;
                    break;
                case OrdersType.Defend:
                    Action = OrdersType.Defend;
                    break;
                case OrdersType.Explore:
                    Action = OrdersType.Explore;
                    break;
                case OrdersType.Rest:
                    Action = OrdersType.Rest;
                    break;
                case OrdersType.Study:
                    Action = OrdersType.Study;
                    break;
            }
			
        }

        public Warlord(Country c)
        {
            this.ID = ++LastID;
            country = c;
            // Morale is written to the field directly, and starting at 100 makes DoSomething
            // choose Study.
            _morale = 100;
            DoSomething();
        }


        public Warlord(Country c, string Info)
        {
            this.ID = ++LastID;
            country = c;
            // The fields are a type flag ("A" means admiral, anything else general), name index,
            // age, morale, skill, speed, units, order as its enum number, and target ID. A short
            // string or a non-numeric field throws.
            string[] infoSplits = Info.Split(',');
            if (infoSplits[0] == "A")
                this.Type = GenType.Admiral;
            else
                this.Type = GenType.General;
            this.Name = genUtils.GetGeneralName(int.Parse(infoSplits[1]));
            this.Age = int.Parse(infoSplits[2]);
            this.Morale = int.Parse(infoSplits[3]);
            this.Skill = int.Parse(infoSplits[4]);
            this.Speed = int.Parse(infoSplits[5]);
            this.Units = int.Parse(infoSplits[6]);
            this.Action = (OrdersType)int.Parse(infoSplits[7]);
            this.Target = int.Parse(infoSplits[8]);
        }


        /// <summary>
        /// Sets the default order for new leaders and after Dawdle: below 90 morale the leader
        /// rests, otherwise it studies.
        /// </summary>
        public void DoSomething()
        {
            if (Morale < 90)
                Action = OrdersType.Rest;
            else
                Action = OrdersType.Study;
        }

        public void GetUnits(int n)
        {
            if (Type == GenType.General)
            {
                // A request larger than the free pool is ignored entirely rather than partly
                // filled.
                if (n > country.Eco.FreeSoldiers)
                    return;
                Soldiers += n;
                country.Eco.FreeSoldiers -= n;
            }
            else
            {
                if (n > country.Eco.FreeShips)
                    return;
                Ships += n;
                country.Eco.FreeShips -= n;
            }
        }

        /// <summary>
        /// Moves the whole free pool of the matching kind to the leader and empties it; FreeUnits
        /// does the reverse.
        /// </summary>
        public void GetAllUnits()
        {
            if (Type == GenType.General)
            {
                Soldiers += country.Eco.FreeSoldiers;
                country.Eco.FreeSoldiers = 0;
            }
            else
            {
                Ships += country.Eco.FreeShips;
                country.Eco.FreeShips = 0;
            }
        }

        public void FreeUnits()
        {
            if (Type == GenType.General)
            {
                country.Eco.FreeSoldiers += Soldiers;
                Soldiers = 0;
            }
            else
            {
                country.Eco.FreeShips += Ships;
                Ships = 0;
            }
        }


        public void DoAction()
        {
            switch (Action)
            {
                case OrdersType.Study:
                    // Integer division makes gains shrink with age. At 35 a study turn adds 4
                    // skill, while from 80 on it removes skill, never below 1.
                    this.Skill += 7 - Age / 10;
                    Morale--;
                    // Because Skill is clamped, reaching the cap lands exactly on 100 and switches
                    // the leader to Rest.
                    if (Skill == 100)
                        Action = OrdersType.Rest;
                    break;
                case OrdersType.Rest:
                    // At age 35, resting adds 11 - 3 = 8 morale.
                    this.Morale += 11 - Age / 10;
                    break;
                case OrdersType.Explore:
                    // The requested area comes from CaptureSquare, so speed, units and naval tech
                    // all scale exploration.
                    Game.world.TakeArea(this.country.ID, 0, this.CaptureSquare, true);
                    this.Morale -= 2;
                    break;
                case OrdersType.Defend:
                    // Reassigning passes the current value through the clamp, which leaves morale
                    // unchanged.
                    this.Morale = this.Morale;
                    break;
                case OrdersType.Dawdle:
                    Morale--;
                    DoSomething();
                    break;
                case OrdersType.Attack:
                    // An attack without units costs 2 morale and becomes Dawdle, which costs one
                    // more on the next call and then picks Rest or Study.
                    if (Units == 0)
                    {
                        Morale -= 2;
                        Action = OrdersType.Dawdle;
                    }
                    else
                    {
                        // Target indexes Game.world.Countries directly, so it must be a valid
                        // country ID.
                        Fight.Calculate(this, Game.world.Countries[Target]);
                    }
                    break;
            }
            // Every call ages the leader by one, whatever the order.
            Age++;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }

        }


        
    }
}
