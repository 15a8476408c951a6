/*
 * Keeps a square grid of cells, each owned by a numbered country, with 0 meaning unowned or water.
 * For each country it also keeps a list of its border cells and a cell count. The generating
 * constructor and GenerateOnRealMap seed one cell per country and grow the countries in turns over
 * the free cells. BalanceTerritory then trades cells between neighbours toward an equal land
 * quota, and GenerateWater carves water out of oversized countries. Every capture goes through the
 * border helpers, which keep Borders in step with matrix; the loaded-map path instead builds the
 * lists with InitCountries and CalcBorders. TakeArea reuses the same helpers to move cells between
 * countries in play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using General.Utils;

namespace General.GameClasses
{
    public class World
    {
        /// <summary>
        /// Shared by all instances. The generation loops throw "Stop generation" once it turns
        /// false, their callers catch that to abandon the run, and Draw stops re-queuing redraws.
        /// </summary>
        public static bool Generating = false;

        public int size { get; private set; } // Размер карты = size x size
        public int countriesNum { get; private set; } // Кол-во стран
        public PointState[,] matrix { get; private set; } // Карта
        public Country[] Countries { get; private set; } // Страны
        /// <summary>
        /// Index 0 is normally null. GenerateWater fills it for a while with the advancing water
        /// front, and CatchPoint skips appending when the attacker's list is null.
        /// </summary>
        public List<TPoint>[] Borders; // Массив объектов List<TPoint>, в которых хранятся списки точек-границ для стран (это массив границ для всех стран)
        public double WaterPercent { get; private set; }
        /// <summary>
        /// During growth, index 0 counts free cells, starting at size * size; GrowCountries runs
        /// until it reaches 0.
        /// </summary>
        private int[] TerrAmount; // Массив, что хранит кол-во квадратиков для стран (для Балансинга и дальнейшей его относительной оценки при рассчетах)
        private int _waterAmount; // Кол-во воды
        private int _landAmount; // Кол-во земли

        /// <summary>
        /// Millisecond ranges from 0 to 999, so only a thousand different seeds can occur.
        /// </summary>
        private Random rand = new Random(DateTime.Now.Millisecond); // Для случайных координат

        /// <summary>
        /// The setter also flips drawing. Turning visualisation off sets drawing to true, which
        /// makes Draw return at once; turning it on clears drawing so the next Draw can queue a
        /// redraw.
        /// </summary>
        public static bool IsVizualize
        {
            get { return AppSettings.IsVizualizedGeneration; }
            set
            {
                drawing = !value;
                AppSettings.IsVizualizedGeneration = value;
            }
        }

        private System.Windows.Controls.Canvas MapCanvas;
        /// <summary>
        /// True while a redraw is queued on the canvas dispatcher, so at most one is pending at a
        /// time.
        /// </summary>
        private static bool drawing = false;

        /// <summary>
        /// Builds a world from a saved byte map, and Countries gets cNum + 1 entries including
        /// index 0. Borders and TerrAmount are not allocated here, so InitCountries has to run
        /// before any border or count method is used.
        /// </summary>
        public World(int Size, byte[] mapMatrix, int cNum)
        {
            // Each constructor replaces whatever Game.world held with the new instance.
            Game.world = this;
            countriesNum = cNum;
            size = Size;
            matrix = new PointState[Size, Size];
            Countries = new Country[cNum + 1];
            for (int i = 0; i < Countries.Length; i++)
                Countries[i] = new Country(i);

            // Инициализируем всех
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    matrix[i, j] = new PointState { point = new TPoint { x = i, y = j } };

            SetMap(mapMatrix);
        }

        /// <summary>
        /// Allocates the grid but leaves every cell null and Countries unfilled, so cells must be
        /// assigned before SetMap or any other method reads them.
        /// </summary>
        public World(int Size)
        {
            Game.world = this;
            size = Size;
            matrix = new PointState[Size, Size];
            Countries = new Country[2];
        }

        /// <summary>
        /// Generates a random map where WaterAmount is a percentage. For example, size 100 and 30
        /// give 100 * 100 * 30 / 100 = 3000 water cells and 7000 land cells; the multiplication
        /// comes before the division, so integer truncation happens only once.
        /// </summary>
        public World(int Size, int CountriesNum, int WaterAmount, Canvas MapCnv)
        {
            Game.world = this;
            size = Size;
            countriesNum = CountriesNum;
            MapCanvas = MapCnv;
            Borders = new List<TPoint>[countriesNum + 1];
            TerrAmount = new int[countriesNum + 1];
            TerrAmount[0] = size * size;
            Countries = new Country[countriesNum + 1];
            matrix = new PointState[Size, Size];
            WaterPercent = (double)WaterAmount / 100;
            _waterAmount = size * size * WaterAmount / 100;
            _landAmount = size * size - _waterAmount;


            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    PointState p = new PointState
                    {
                        CurOwner = 0,
                        isSeaPoint = false,
                        lastOwner = 0,
                        point = new TPoint { x = i, y = j }
                    };

                    matrix[i, j] = p;
                }

            // Set before Draw, because Draw does nothing while Generating is false.
            Generating = true;
            try
            {
                Draw();
                GenerateMap();
                // GenerateMap hands the whole grid to countries, and GenerateWater then takes
                // water back out of the countries above the quota.
                if (WaterPercent > 0)
                    GenerateWater();

                // Every capture during generation records a lastOwner, so clearing them leaves the
                // finished map with no recorded previous owners.
                for (int i = 0; i < size; i++)
                    for (int j = 0; j < size; j++)
                        matrix[i, j].lastOwner = 0;
            }
            catch
            {
                // A "Stop generation" exception lands here. Generating is already false in that
                // case, because that is what made the loop throw.
                return;
            }
            Generating = false;

        }


        /// <summary>
        /// Prepares country objects and empty border lists for a loaded map. Index 0 of both arrays
        /// stays null, TerrAmount stays all zero, and the border lists stay empty until CalcBorders
        /// fills them.
        /// </summary>
        public void InitCountries(int n)
        {
            countriesNum = n;
            Countries = new Country[n + 1];
            Borders = new List<TPoint>[countriesNum + 1];
            TerrAmount = new int[countriesNum + 1];

            for (var i = 1; i <= n; i++)
            {
                Borders[i] = new List<TPoint>(size * size);
                Countries[i] = new Country(i) { Border = Borders[i] };
            }
        }

        /// <summary>
        /// Compares each cell only with its left (i - 1) and upper (j - 1) neighbour, which still
        /// visits every adjacent pair exactly once. Both cells of a differing pair are added, and a
        /// cell on the grid edge is not a border cell just for being on the edge.
        /// </summary>
        public void CalcBorders()
        {
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    if (i > 0 && matrix[i, j].CurOwner != matrix[i - 1, j].CurOwner)
                    {
                        AddBorderPoint(matrix[i, j].point, matrix[i, j].CurOwner);
                        AddBorderPoint(matrix[i - 1, j].point, matrix[i - 1, j].CurOwner);
                    }
                    if (j > 0 && matrix[i, j].CurOwner != matrix[i, j - 1].CurOwner)
                    {
                        AddBorderPoint(matrix[i, j].point, matrix[i, j].CurOwner);
                        AddBorderPoint(matrix[i, j - 1].point, matrix[i, j - 1].CurOwner);
                    }
                }
        }

        /// <summary>
        /// Owner 0 has no border list, so its cells are skipped. Contains is a linear scan; it
        /// keeps a cell with several differing neighbours from being listed twice.
        /// </summary>
        void AddBorderPoint(TPoint p, int ID)
        {
            if (ID == 0)
                return;

            if (!Borders[ID].Contains(p))
                Borders[ID].Add(p);
        }

        /// <summary>
        /// Sets the land total that BalanceTerritory and GenerateWater divide among countries;
        /// water is whatever remains of size * size.
        /// </summary>
        public void SetLandAmount(int x)
        {
            _landAmount = x;
            _waterAmount = size * size - _landAmount;
        }

        /// <summary>
        /// Redistributes the cells of an already loaded map among countriesCount new countries,
        /// keeping each cell's isSeaPoint flag. Returns false if generation was stopped or a growth
        /// step threw, and true otherwise.
        /// </summary>
        public bool GenerateOnRealMap(int countriesCount, Canvas cnv)
        {
            Generating = true;
            MapCanvas = cnv;
            countriesNum = countriesCount;
            Borders = new List<TPoint>[countriesNum + 1];
            Countries = new Country[countriesNum + 1];
            TerrAmount = new int[countriesNum + 1];
            TerrAmount[0] = size * size;

            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    if (!Generating)
                        return false;
                    matrix[i, j].CurOwner = 0;
                }

            for (int i = 1; i <= countriesNum; i++)
                Borders[i] = new List<TPoint>(size * size);
            int k = 1;
            // Retries random cells until each country has claimed a distinct free one, so
            // countriesNum must not exceed size * size.
            while (k <= countriesNum)
            {
                if (CatchFreePoint(k, rand.Next(size), rand.Next(size)))
                    k++;
            }

            try
            {
                Draw();
                // Countries grow over sea and land alike here. A sea cell lowers the free-cell
                // count but does not add to the country's land count.
                GrowCountries();
                BalanceTerritory();
            }
            catch
            {
                return false;
            }


            // Hands every sea cell back to owner 0. CatchPoint removes the cell from its former
            // country's border list and marks that country's adjacent cells as border, and
            // lastOwner keeps the former owner until the reset below.
            foreach (PointState point in matrix)
            {
                if (!Generating)
                    return false;
                if (point.isSeaPoint)
                    CatchPoint(0, point.CurOwner, point.point.x, point.point.y);
            }

            int waterPoints = 0;
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    matrix[i, j].lastOwner = 0;
                    if (matrix[i, j].isSeaPoint)
                        waterPoints++;
                }
            // A fraction from 0 to 1, in the same form as the constructor's WaterAmount / 100.
            WaterPercent = (double)waterPoints / (size * size);
            Generating = false;
            return true;
        }

        /// <summary>
        /// Resets the previous-owner mark that CatchPoint sets on every captured cell.
        /// </summary>
        public void clearLastOwners()
        {
            foreach (PointState point in matrix)
            {
                point.lastOwner = 0;
            }
        }

        /// <summary>
        /// Growth runs in turns: each pass gives every still-growing country one attempt to take a
        /// free neighbour. In this loop cells only ever turn from free to owned, so a country that
        /// once finds no free neighbour is not tried again.
        /// </summary>
        void GrowCountries()
        {
            bool[] canGrow = new bool[countriesNum + 1];
            for (int i = 0; i <= countriesNum; i++)
                canGrow[i] = true;
            while (TerrAmount[0] > 0)
                for (int i = 1; i <= countriesNum; i++)
                {
                    if (!Generating)
                        throw new Exception("Stop generation");
                    if (canGrow[i])
                        canGrow[i] = GrowCountryFrom(i);
                }
        }

        /// <summary>
        /// Handles each country above the integer quota (for example 7000 land over 3 countries
        /// gives 2333). It starts a water front at the last cell of that country's border list and
        /// turns cells into water until the country's count falls below the quota. If the front
        /// stalls, i-- cancels the loop's increment, so the same country is retried with a new seed
        /// from its updated border list. Afterwards every owner-0 cell, including leftover free
        /// cells, becomes sea.
        /// </summary>
        void GenerateWater()
        {
            int landPerCountry = _landAmount / countriesNum;
            for (int i = 1; i <= countriesNum; i++)
            {
                if (TerrAmount[i] > landPerCountry)
                {
                    // The seed is a cell of country i, not of owner 0. It fails IsBorderPoint for
                    // owner 0, so the first capture made from it removes it from the front.
                    Borders[0] = new List<TPoint> { Borders[i][Borders[i].Count - 1] };
                    while (TerrAmount[i] >= landPerCountry)
                    {
                        if (!Generating)
                            throw new Exception("Stop generation");
                        if (!GrowWaterInCountry(i))
                        {
                            i--;
                            break;
                        }
                    }
                    // Back to null so that CatchPoint stops appending to the water front.
                    Borders[0] = null;
                }
            }
            foreach (PointState point in matrix)
            {
                if (point.CurOwner == 0)
                    point.isSeaPoint = true;
            }
        }

        /// <summary>
        /// Queues a full map redraw on the canvas's dispatcher. The queued callback clears drawing
        /// and calls Draw again, so redraws repeat back to back while Generating stays true and
        /// stop by themselves afterwards.
        /// </summary>
        void Draw()
        {

            if (drawing || MapCanvas == null || !Generating)
                return;
            drawing = true;

            MapCanvas.Dispatcher.BeginInvoke(() =>
            {
                WorldDrawer.DrawMap(MapCanvas, this, false, false, false);
                drawing = false;
                this.Draw();
            });
        }

        /// <summary>
        /// Same seeding and growth as GenerateOnRealMap, on a grid whose cells all start free and
        /// not sea.
        /// </summary>
        void GenerateMap()
        {
            for (int i = 1; i <= countriesNum; i++)
                Borders[i] = new List<TPoint>(size * size);
            int k = 1;
            while (k <= countriesNum)
            {
                if (CatchFreePoint(k, rand.Next(size), rand.Next(size)))
                    k++;
            }
            GrowCountries();
            BalanceTerritory();
        }

        /// <summary>
        /// Called at the start of BalanceTerritory, which needs the Countries[i] objects to look up
        /// neighbours.
        /// </summary>
        void CreateCountries()
        {
            for (int i = 1; i <= countriesNum; i++)
            {
                Countries[i] = new Country(i) { Border = Borders[i] };
            }
        }

        /// <summary>
        /// During growth, entry 0 holds the number of free cells left.
        /// </summary>
        public int LandCount(int ID)
        {
            return TerrAmount[ID];
        }

        /// <summary>
        /// Moves cells between neighbouring countries until every country reaches landPerCountry,
        /// the integer quota _landAmount / countriesNum widened to double (7000 / 3 gives 2333).
        /// Each pass sums in lastCount the total gap to the quota, and curCount keeps the previous
        /// pass's sum. j counts passes whose sum did not fall, and the loop gives up once j passes
        /// countriesNum. The first comparison always counts, since curCount is 0 after the first
        /// swap.
        /// </summary>
        void BalanceTerritory()
        {
            CreateCountries();
            double lastCount = 0;
            double curCount = 100000;
            double landPerCountry = _landAmount / countriesNum;
            int j = 0;
            int unBalancedCount = 1;
            while (unBalancedCount > 0)
            {
                if (curCount <= lastCount) j++;
                if (j > countriesNum)
                {
                    break;
                }
                curCount = lastCount;
                lastCount = 0;
                unBalancedCount = 0;
                for (int i = 1; i <= countriesNum; i++)
                {
                    if (!Generating)
                        throw new Exception("Stop generation");
                    
                    // A country at or above the quota lets its smallest neighbour take cells from
                    // it, until it is back at the quota or that neighbour is no longer smaller.
                    // smallest starts as i itself, so nothing happens when no neighbour is
                    // smaller, and such countries never count as unbalanced.
                    if (TerrAmount[i] >= landPerCountry)
                    {
                        lastCount += TerrAmount[i] - landPerCountry;
                        Countries[i].UpdateNeighbors(this);
                        int smallest = i;
                        for (int k = 0; k < Countries[i].Neighbors.Count; k++)
                            if (TerrAmount[smallest] > TerrAmount[Countries[i].Neighbors[k]])
                                smallest = Countries[i].Neighbors[k];
                        if (i == smallest)
                            continue;
                        while (TerrAmount[i] > landPerCountry && TerrAmount[smallest] < TerrAmount[i])
                        {
                            if (!GrowCountry(smallest, i))
                                break;
                        }



                    }
                    else
                    {
                        // A country below the quota takes cells from its largest land or sea
                        // neighbour, until it reaches the quota or that neighbour stops being
                        // larger. largest starts at index 0, the free-cell count that growth
                        // brought down to 0, so any neighbour with land replaces it.
                        unBalancedCount++;
                        lastCount += landPerCountry - TerrAmount[i];

                        Countries[i].UpdateNeighbors(this);
                        int largest = 0;
                        for (int k = 0; k < Countries[i].Neighbors.Count; k++)
                            if (TerrAmount[largest] < TerrAmount[Countries[i].Neighbors[k]])
                                largest = Countries[i].Neighbors[k];
                        for (int k = 0; k < Countries[i].SeaNeighbors.Count; k++)
                        {
                            if (TerrAmount[largest] < TerrAmount[Countries[i].SeaNeighbors[k]])
                                largest = Countries[i].SeaNeighbors[k];
                        }
                        if (i == largest)
                            continue;
                        while (TerrAmount[i] < landPerCountry && TerrAmount[largest] > TerrAmount[i])
                        {
                            if (!GrowCountry(i, largest))
                                break;
                        }



                    }

                }
            }
        }

        /// <summary>
        /// Tries the front's cells in order and stops at the first capture, which lowers the
        /// country's land count by one.
        /// </summary>
        bool GrowWaterInCountry(int defID)
        {
            for (int k = 0; k < Borders[0].Count; k++)
            {
                if (TryWaterGrow(k, defID))
                {
                    TerrAmount[defID]--;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets attID take one cell of defID next to its border, and returns false when none of
        /// attID's border cells touches defID. The counts move only for a land cell. That check
        /// reads the last border entry, where CatchPoint appends the captured cell if it is a
        /// border cell.
        /// </summary>
        bool GrowCountry(int attID, int defID)
        {
            for (int k = 0; k < Borders[attID].Count; k++)
            {
                if (TryBorderGrow(k, attID, defID))
                {
                    if (!matrix[Borders[attID].Last().x, Borders[attID].Last().y].isSeaPoint)
                    {
                        TerrAmount[attID]++;
                        TerrAmount[defID]--;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like GrowCountry but against free cells. The free-cell count drops even for a sea
        /// cell, which adds nothing to the country's land.
        /// </summary>
        bool GrowCountryFrom(int attID)
        {
            for (int k = 0; k < Borders[attID].Count; k++)
            {
                if (TryBorderGrow(k, attID))
                {
                    if (!matrix[Borders[attID].Last().x, Borders[attID].Last().y].isSeaPoint)
                        TerrAmount[attID]++;
                    TerrAmount[0]--;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Neighbours are tried in a fixed order: +x, +y, -x, -y.
        /// </summary>
        bool TryBorderGrow(int idx, int attID, int defID)
        {
            if (BorderHor(idx, attID, defID, 1))
                return true;
            if (BorderVer(idx, attID, defID, 1))
                return true;
            if (BorderHor(idx, attID, defID, -1))
                return true;
            if (BorderVer(idx, attID, defID, -1))
                return true;

            return false;
        }

        /// <summary>
        /// Here angle is idx divided by the country's border length, and wf = (1 - cos(8π·angle)) /
        /// 2 swings between 0 and 1 four times as angle goes from 0 to 1. For example, idx 0 gives
        /// wf 0, and angle 0.125 gives cos(π) = -1 and wf 1. With probability wf the front first
        /// tries to jump two cells, without checking who owns the cell in between. Otherwise, or if
        /// no jump fits, it takes a direct neighbour.
        /// </summary>
        bool TryWaterGrow(int idx, int defID)
        {
            var angle = (double)idx / Borders[defID].Count;
            var wf = (-Math.Cos(Math.PI * 8 * angle) + 1) / 2;
            if (rand.NextDouble() < wf)
            {
                if (BorderVer(idx, 0, defID, -2))
                    return true;
                if (BorderHor(idx, 0, defID, -2))
                    return true;
                if (BorderVer(idx, 0, defID, 2))
                    return true;
                if (BorderHor(idx, 0, defID, 2))
                    return true;
            }

            if (BorderHor(idx, 0, defID, 1))
                return true;
            if (BorderVer(idx, 0, defID, 1))
                return true;
            if (BorderHor(idx, 0, defID, -1))
                return true;
            if (BorderVer(idx, 0, defID, -1))
                return true;

            return false;
        }

        /// <summary>
        /// Free-cell version, with the same direction order as the two-owner TryBorderGrow.
        /// </summary>
        bool TryBorderGrow(int idx, int attID)
        {
            if (BorderHor(idx, attID, 1))
                return true;
            if (BorderVer(idx, attID, 1))
                return true;
            if (BorderHor(idx, attID, -1))
                return true;
            if (BorderVer(idx, attID, -1))
                return true;

            return false;
        }

        /// <summary>
        /// Captures the cell dir columns away from border entry idx if defID owns it. y does not
        /// change, so only x needs the range check. After CatchPoint, entry idx is dropped if it
        /// has become interior.
        /// </summary>
        bool BorderHor(int idx, int attID, int defID, int dir)
        {
            int newx = Borders[attID][idx].x + dir;
            int newy = Borders[attID][idx].y;

            if (newx >= 0 && newx < size && matrix[newx, newy].CurOwner == defID)
            {
                CatchPoint(attID, defID, newx, newy);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        bool BorderVer(int idx, int attID, int defID, int dir)
        {
            int newx = Borders[attID][idx].x;
            int newy = Borders[attID][idx].y + dir;
            if (newy >= 0 && newy < size && matrix[newx, newy].CurOwner == defID)
            {
                CatchPoint(attID, defID, newx, newy);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Claims a free cell directly without CatchPoint, since owner 0 has no list to update, and
        /// lastOwner is left as it was. The new cell is appended, then the new cell and entry idx
        /// are both rechecked. idx is below the new last index, so removing the last entry first
        /// does not shift it.
        /// </summary>
        bool BorderHor(int idx, int attID, int dir)
        {
            if (Borders[attID][idx].x + dir >= 0 && Borders[attID][idx].x + dir < size && matrix[Borders[attID][idx].x + dir, Borders[attID][idx].y].CurOwner == 0)
            {
                matrix[Borders[attID][idx].x + dir, Borders[attID][idx].y].CurOwner = (byte)attID;
                this.Borders[attID].Add(matrix[Borders[attID][idx].x + dir, Borders[attID][idx].y].point);
                CheckBorderPoint(attID, Borders[attID].Count - 1);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        bool BorderVer(int idx, int attID, int dir)
        {
            if (Borders[attID][idx].y + dir >= 0 && Borders[attID][idx].y + dir < size && matrix[Borders[attID][idx].x, Borders[attID][idx].y + dir].CurOwner == 0)
            {
                matrix[Borders[attID][idx].x, Borders[attID][idx].y + dir].CurOwner = (byte)attID;
                this.Borders[attID].Add(matrix[Borders[attID][idx].x, Borders[attID][idx].y + dir].point);
                CheckBorderPoint(attID, Borders[attID].Count - 1);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes entry idx once the cell has no 4-neighbour with another owner; later entries
        /// shift down by one.
        /// </summary>
        void CheckBorderPoint(int ID, int idx)
        {
            if (!IsBorderPoint(ID, Borders[ID][idx].x, Borders[ID][idx].y))
                Borders[ID].RemoveAt(idx);
        }

        /// <summary>
        /// After defID loses (x, y), its cells next to that spot now touch another owner, so they
        /// join its border list if they are not in it already.
        /// </summary>
        void CheckForBorder(int defID, int x, int y)
        {
            if (x > 0 && matrix[x - 1, y].CurOwner == defID && !Borders[defID].Contains(matrix[x - 1, y].point))
                Borders[defID].Add(matrix[x - 1, y].point);

            if (x < size - 1 && matrix[x + 1, y].CurOwner == defID && !Borders[defID].Contains(matrix[x + 1, y].point))
                Borders[defID].Add(matrix[x + 1, y].point);

            if (y > 0 && matrix[x, y - 1].CurOwner == defID && !Borders[defID].Contains(matrix[x, y - 1].point))
                Borders[defID].Add(matrix[x, y - 1].point);

            if (y < size - 1 && matrix[x, y + 1].CurOwner == defID && !Borders[defID].Contains(matrix[x, y + 1].point))
                Borders[defID].Add(matrix[x, y + 1].point);
        }

        /// <summary>
        /// Seeds a country at a free cell. Only the free-cell count changes here, not the country's
        /// own count.
        /// </summary>
        bool CatchFreePoint(int AttID, int x, int y)
        {
            if (matrix[x, y].CurOwner != 0)
                return false;

            matrix[x, y].CurOwner = (byte)AttID;
            this.Borders[AttID].Add(matrix[x, y].point);
            TerrAmount[0]--;
            return true;
        }

        /// <summary>
        /// A cell is a border cell of ID when ID owns it and at least one in-grid 4-neighbour has
        /// another owner. The grid edge alone does not count, so (0, 0) is interior when ID owns
        /// both its right and its lower neighbour.
        /// </summary>
        bool IsBorderPoint(int ID, int x, int y)
        {
            if (matrix[x, y].CurOwner != ID)
                return false;

            if (x > 0 && matrix[x - 1, y].CurOwner != ID)
                return true;

            if (x < size - 1 && matrix[x + 1, y].CurOwner != ID)
                return true;

            if (y > 0 && matrix[x, y - 1].CurOwner != ID)
                return true;

            if (y < size - 1 && matrix[x, y + 1].CurOwner != ID)
                return true;

            return false;
        }

        /// <summary>
        /// Moves up to count cells of defID that touch attID's border over to attID, but only cells
        /// whose isSeaPoint equals isSeaFight, and returns how many moved. The border list is
        /// walked from the end, so appends by CatchPoint and removals at k leave lower indices
        /// valid. A pass with no capture ends the call with a partial result, and TerrAmount is not
        /// changed here.
        /// </summary>
        public int TakeArea(int attID, int defID, int count, bool isSeaFight)
        {
            int p = 0;
            while (p < count)
            {
                int pnt_count = 0;
                for (int k = this.Borders[attID].Count - 1; k >= 0 && p < count; k--)
                {
                    if (CatchHor(k, attID, defID, 1, isSeaFight))
                    {
                        p++; pnt_count++;
                        // The capture may have removed entry k; if k now lies past the end, the
                        // call returns with what it has taken so far.
                        if (p >= count || k >= Borders[attID].Count)
                            return p;
                    }

                    if (CatchVer(k, attID, defID, 1, isSeaFight))
                    {
                        p++; pnt_count++;
                        if (p >= count || k >= Borders[attID].Count)
                            return p;
                    }

                    if (CatchHor(k, attID, defID, -1, isSeaFight))
                    {
                        p++; pnt_count++;
                        if (p >= count || k >= Borders[attID].Count)
                            return p;
                    }

                    if (CatchVer(k, attID, defID, -1, isSeaFight))
                    {
                        p++; pnt_count++;
                        if (p >= count || k >= Borders[attID].Count)
                            return p;
                    }

                    // After all four directions have been tried, k is dropped if it no longer
                    // touches another owner.
                    if (!IsBorderPoint(attID, Borders[attID][k].x, Borders[attID][k].y))
                        Borders[attID].RemoveAt(k);
                }
                if (pnt_count == 0)
                    return p;
            }
            return count;
        }

        /// <summary>
        /// The same capture as BorderHor, plus the sea/land match that TakeArea needs.
        /// </summary>
        bool CatchHor(int idx, int attID, int defID, int dir, bool isSeaFight)
        {
            if (Borders[attID][idx].x + dir >= 0 && Borders[attID][idx].x + dir < size && matrix[Borders[attID][idx].x + dir, Borders[attID][idx].y].CurOwner == defID &&
                    matrix[Borders[attID][idx].x + dir, Borders[attID][idx].y].isSeaPoint == isSeaFight)
            {
                int newx = Borders[attID][idx].x + dir;
                int newy = Borders[attID][idx].y;

                CatchPoint(attID, defID, newx, newy);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        bool CatchVer(int idx, int attID, int defID, int dir, bool isSeaFight)
        {
            if (Borders[attID][idx].y + dir >= 0 && Borders[attID][idx].y + dir < size && matrix[Borders[attID][idx].x, Borders[attID][idx].y + dir].CurOwner == defID &&
                    matrix[Borders[attID][idx].x, Borders[attID][idx].y + dir].isSeaPoint == isSeaFight)
            {
                int newx = Borders[attID][idx].x;
                int newy = Borders[attID][idx].y + dir;

                CatchPoint(attID, defID, newx, newy);
                CheckBorderPoint(attID, idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Core capture: sets the new owner and records the old one in lastOwner, and both are
        /// stored as bytes, so IDs must be 0 to 255. The cell joins attID's list only when attID
        /// has a list and the cell touches another owner. The loser drops the cell and gains the
        /// cells beside it as border.
        /// </summary>
        void CatchPoint(int attID, int defID, int x, int y)
        {
            matrix[x, y].CurOwner = (byte)attID;
            matrix[x, y].lastOwner = (byte)defID;
            if (Borders[attID] != null && IsBorderPoint(attID, x, y))
                this.Borders[attID].Add(matrix[x, y].point);

            if (defID != 0)
            {
                Borders[defID].Remove(matrix[x, y].point);
                CheckForBorder(defID, x, y);
            }
        }

        /// <summary>
        /// Reads owners row by row from map[i * size + j], so map needs size * size bytes. Values
        /// of 128 and above mark sea and carry owner cell - 128, and 0 is sea with no owner: 131
        /// gives a sea cell of owner 3, and 5 gives a land cell of owner 5. lastOwner keeps the
        /// previous owner only when it changed, and is 0 otherwise.
        /// </summary>
        public void SetMap(byte[] map)
        {
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    byte cell = map[i * size + j];
                    matrix[i, j].isSeaPoint = (cell >= 128) || (cell == 0);
                    matrix[i, j].lastOwner = matrix[i, j].CurOwner;
                    matrix[i, j].CurOwner = (byte)(cell >= 128 ? cell - 128 : cell);
                    if (matrix[i, j].lastOwner == matrix[i, j].CurOwner)
                        matrix[i, j].lastOwner = 0;
                }
        }
    }
}
