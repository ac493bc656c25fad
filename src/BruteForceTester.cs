using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MSU
{
    /// <summary>
    /// Tries every mine layout of one group of closed border cells (pistils) against the mine
    /// counts of the opened cells around them (petals). The search runs once; later calls give
    /// the stored answer.
    /// </summary>
    public class BruteForceTester
    {
        /// <summary>
        /// Larger groups are not searched. BruteForceGroup.GetPossiblePattern packs one layout into
        /// a ulong, so this never passes 64.
        /// </summary>
        public const int MAX_PISTILS = 48;

        /// <summary>
        /// The rule "exactly Count mines among Pistils", for one opened border cell.
        /// </summary>
        public class PetalInfo
        {
            public List<Point> Pistils { get; set; }
            public int Count { get; set; }
        }

        List<PetalInfo> Petals;
        bool Light;
        bool? Searched = null;
        // Whether each pistil was a mine, or a blank, in some layout found.
        bool[] SeenMine;
        bool[] SeenBlank;
        // Every layout found, one value per pistil; not kept in light mode.
        List<bool[]> Layouts = new List<bool[]>();

        public List<Point> PistilList { get; private set; }

        /// <summary>
        /// A light tester keeps no layouts and stops once no pistil can be fixed any more.
        /// </summary>
        public BruteForceTester(List<PetalInfo> petals, bool light)
        {
            this.Petals = petals;
            this.Light = light;
            this.PistilList = petals.SelectMany(p => p.Pistils).Distinct().ToList();
        }

        /// <summary>
        /// False, without searching, when the group is larger than MAX_PISTILS.
        /// </summary>
        public bool BruteForce()
        {
            if (this.Searched == null)
            {
                this.Searched = this.PistilList.Count <= MAX_PISTILS;
                if (this.Searched.Value)
                {
                    Search();
                }
            }
            return this.Searched.Value;
        }

        void Search()
        {
            var size = this.PistilList.Count;
            this.SeenMine = new bool[size];
            this.SeenBlank = new bool[size];
            var index = this.PistilList.Select((p, i) => new { p, i }).ToDictionary(pi => pi.p, pi => pi.i);
            // For each pistil, the petals that hold it.
            var petalsOf = Enumerable.Range(0, size).Select(i => new List<int>()).ToArray();
            foreach (var ip in Enumerable.Range(0, this.Petals.Count))
            {
                foreach (var pistil in this.Petals[ip].Pistils)
                {
                    petalsOf[index[pistil]].Add(ip);
                }
            }
            var minesLeft = this.Petals.Select(p => p.Count).ToArray();
            var cellsLeft = this.Petals.Select(p => p.Pistils.Count).ToArray();
            var layout = new bool[size];

            // Sets pistil i and returns false as soon as a petal cannot be met any more; the
            // counts are changed either way, so unset must follow.
            bool set(int i, bool mine)
            {
                var ok = true;
                foreach (var ip in petalsOf[i])
                {
                    cellsLeft[ip]--;
                    if (mine) minesLeft[ip]--;
                    ok &= 0 <= minesLeft[ip] && minesLeft[ip] <= cellsLeft[ip];
                }
                return ok;
            }
            void unset(int i, bool mine)
            {
                foreach (var ip in petalsOf[i])
                {
                    cellsLeft[ip]++;
                    if (mine) minesLeft[ip]++;
                }
            }
            // Returns true when the search may stop: in light mode, once every pistil has been
            // seen both ways.
            bool search(int i)
            {
                if (i == size)
                {
                    foreach (var j in Enumerable.Range(0, size))
                    {
                        if (layout[j]) this.SeenMine[j] = true; else this.SeenBlank[j] = true;
                    }
                    if (!this.Light)
                    {
                        this.Layouts.Add((bool[])layout.Clone());
                        return false;
                    }
                    return this.SeenMine.All(s => s) && this.SeenBlank.All(s => s);
                }
                foreach (var mine in new[] { false, true })
                {
                    layout[i] = mine;
                    var stop = set(i, mine) && search(i + 1);
                    unset(i, mine);
                    if (stop) return true;
                }
                return false;
            }
            search(0);
        }

        /// <summary>
        /// The pistils with the same value in every layout, mines and blanks.
        /// </summary>
        public List<Point> GetFixedPistils()
        {
            return GetFixedPistils(true).Concat(GetFixedPistils(false)).ToList();
        }

        /// <summary>
        /// The pistils that are a mine (true) or a blank (false) in every layout.
        /// </summary>
        public List<Point> GetFixedPistils(bool mine)
        {
            if (!BruteForce()) return new List<Point>();
            return this.PistilList.Where((p, i) => this.SeenMine[i] == mine && this.SeenBlank[i] != mine).ToList();
        }

        /// <summary>
        /// Every pistil mapped to its value in each layout; null when point is not in this group,
        /// when the group was not searched, or in light mode.
        /// </summary>
        public Dictionary<Point, bool[]> GetPossiblePistils(Point point)
        {
            if (this.Light || !this.PistilList.Contains(point) || !BruteForce()) return null;
            return Enumerable.Range(0, this.PistilList.Count).ToDictionary(i => this.PistilList[i], i => this.Layouts.Select(l => l[i]).ToArray());
        }
    }
}
