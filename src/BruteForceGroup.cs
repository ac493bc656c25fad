using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Drawing;

namespace MSU
{
    public class BruteForceGroup
    {
        /// <summary>
        /// A separate Panel built from parentPanel. The easy-clue opening in the constructor runs
        /// against this panel, and mine lookups read from it.
        /// </summary>
        Panel ShadowPanel;
        List<BruteForceTester> TesterList;
        /// <summary>
        /// Holds the points the constructor has decided can be opened. Supplied points that are
        /// already open on the shadow panel are dropped before deduction starts.
        /// </summary>
        public List<Point> PreOpenedList { get; private set; }
        List<Point> HullList;

        /// <summary>
        /// Alternates easy openings with tester enumeration. Only when a preOpenedList argument is
        /// passed does it also brute-force testers and feed their fixed points back in, repeating
        /// until a pass adds nothing.
        /// </summary>
        public BruteForceGroup(Panel parentPanel, bool light, List<Point> preOpenedList = null)
        {
            this.ShadowPanel = new Panel(parentPanel);
            this.HullList = this.ShadowPanel.EnumHulls().ToList();

            this.PreOpenedList = preOpenedList == null ? new List<Point>() : preOpenedList.Where(p => !this.ShadowPanel[p].Opened).ToList();

            // Runs the action and compares list sizes before and after. This works because both
            // actions only append points that are not yet present. It logs just the new points,
            // sorted by Y then X, and returns whether any were added.
            Func<string, Action, bool> preopenAndLog = (caption, preopen) =>
            {
                var prevPreOpenedList = this.PreOpenedList.ToList();
                preopen();
                if (this.PreOpenedList.Count == prevPreOpenedList.Count) return false;
                var increasedPreopenedList = this.PreOpenedList.Except(prevPreOpenedList).OrderBy(v => v.Y).ThenBy(x => x.X);
                ConsoleLog.WriteLine($"{caption} {string.Concat(increasedPreopenedList.Select(p => $"({p.X},{p.Y})"))}");
                return true;
            };
            List<BruteForceTester> testerList = new List<BruteForceTester>();
            List<List<Point>> prevTesterPistils;
            do
            {
                preopenAndLog("Preopened Easy", () =>
                {
                    List<Point> addPreOpens;
                    do
                    {
                        // The false pass and then the true pass of OpenAllEasyClue are applied in
                        // turn. Only new points from the true pass decide whether to loop again.
                        this.PreOpenedList.AddRange(this.ShadowPanel.OpenAllEasyClue(false, this.HullList).Except(this.PreOpenedList));
                        addPreOpens = this.ShadowPanel.OpenAllEasyClue(true, this.HullList).Except(this.PreOpenedList).ToList();
                        this.PreOpenedList.AddRange(addPreOpens);
                    } while (addPreOpens.Any());
                });
                // Snapshot of the previous testers' pistil lists, so the hard pass below
                // brute-forces only groups whose pistil sequence changed since the last round.
                prevTesterPistils = testerList.Select(t => t.PistilList).ToList();
                // Testers with the most pistils come first. TesterList keeps this order, so
                // GetFirstFixedPoint searches larger groups first.
                testerList = this.EnumTesters(light).OrderByDescending(t => t.PistilList.Count).ToList();
            } while (preOpenedList != null && preopenAndLog("Preopened Hard", () =>
            {
                // The loop condition checks the preOpenedList parameter, not the property. With a
                // null argument the hard pass never runs and the outer loop runs once.
                foreach (var tester in testerList)
                {
                    if (!prevTesterPistils.Any(pl => pl.SequenceEqual(tester.PistilList)) && tester.BruteForce())
                    {
                        this.PreOpenedList.AddRange(tester.GetFixedPistils().Except(this.PreOpenedList));
                    }
                }
            }));
            this.TesterList = testerList;

            // Diagnostic output only. For each solvable tester it prints the patterns of its first
            // pistil when there are at least four, one 0/1 column per pattern for each point.
            foreach (var tester in this.TesterList.Where(t => t.BruteForce()))
            {
                var patterns = tester.GetPossiblePistils(tester.PistilList.First());
                if (patterns != null && patterns.Any())
                {
                    if (patterns.First().Value.Length >= 4)
                    {
                        ConsoleLog.WriteLine($"◆◆◆ Possible {patterns.First().Value.Length}");
                        foreach (var kvp in patterns.OrderBy(pd => pd.Key.Y).ThenBy(pd => pd.Key.X))
                        {
                            ConsoleLog.WriteLine($" ({kvp.Key.X:D2},{kvp.Key.Y:D2}) " + string.Join(" ", kvp.Value.Select(m => m ? "1" : "0")));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Candidates are unopened neighbours of hulls that are not already preopened. Each hull
        /// contributes a petal: the candidates adjacent to it. Petals join a group when they share
        /// at least two points with any petal already in it, until no more join. For example,
        /// A={p1,p2}, B={p2,p3}, C={p2,p3,p4} gives the groups {A} and {B,C}.
        /// </summary>
        IEnumerable<BruteForceTester> EnumTesters(bool light)
        {
            var allPistils = this.HullList.SelectMany(h => this.ShadowPanel.EnumNeighborPos(h).Where(hh => !this.ShadowPanel[hh].Opened)).Distinct().Except(this.PreOpenedList).ToList();
            var remainPetals = this.HullList.Select(h => allPistils.Where(pi => IsAdjacent(h, pi)).ToList()).ToList();
            while (remainPetals.Any())
            {
                var petalForTest = new List<List<Point>> { remainPetals.First() };
                remainPetals.RemoveAt(0);
                for (; ; )
                {
                    var patelsForAdd = remainPetals.Where(rp => petalForTest.Any(pt => 2 <= rp.Intersect(pt).Count())).ToList();
                    if (!patelsForAdd.Any())
                    {
                        break;
                    }
                    petalForTest.AddRange(patelsForAdd);
                    remainPetals.RemoveAll(p => patelsForAdd.Contains(p));
                }
                // A hull with no candidate neighbours yields an empty group, which produces no
                // tester.
                if (petalForTest.SelectMany(pe => pe).Distinct().ToList().Any())
                {
                    var petalInfoList = petalForTest.Select(pe => new BruteForceTester.PetalInfo
                    {
                        Pistils = pe,
                        Count = pe.Where(pi => this.ShadowPanel[pi].Mine).Count()
                    }).ToList();
                    // Count is each petal's mine total, read from the shadow panel.
                    yield return new BruteForceTester(petalInfoList, light);
                }
            }
        }
        /// <summary>
        /// True when both axes differ by at most one, which includes a == b.
        /// </summary>
        internal static bool IsAdjacent(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) <= 1 && Math.Abs(a.Y - b.Y) <= 1;
        }
        /// <summary>
        /// Returns the first fixed point from the first solvable tester that has one, preferring a
        /// mine over a blank. Mines must lie above row TrueHeight-1 and blanks above TrueHeight-2.
        /// With TrueHeight 16, that allows rows up to 14 and 13.
        /// </summary>
        public Point? GetFirstFixedPoint(bool forMine = true, bool forBlank = true)
        {
            foreach (var tester in this.TesterList.Where(t => t.BruteForce()))
            {
                Func<bool, Point?> getFixedPoint = (mine) =>
                {
                    var fps = tester.GetFixedPistils(mine).Where(p => p.Y < this.ShadowPanel.TrueHeight - (mine ? 1 : 2)).Take(1).ToList();
                    return fps.Any() ? (Point?)fps.First() : null;
                };
                Point? fixedPoint = null;
                if (forMine)
                {
                    fixedPoint = getFixedPoint(true);
                }
                if (forBlank && fixedPoint == null)
                {
                    fixedPoint = getFixedPoint(false);
                }
                if (fixedPoint != null)
                {
                    return fixedPoint;
                }
            }
            return null;
        }
        /// <summary>
        /// Extends the seed by chaining testers. It takes a solvable tester sharing points (knots)
        /// with the current dictionary and uses it once. For every pattern index agreeing on all
        /// knots, it writes that pattern's other points, so a later matching index overwrites
        /// earlier ones. It stops when no tester shares a point or a tester yields no patterns.
        /// </summary>
        public Dictionary<Point, bool> GetFixedPattern(Dictionary<Point, bool> seedPattern)
        {
            var testerList = this.TesterList.Where(t => t.BruteForce()).ToList();
            var patternDict = new Dictionary<Point, bool>(seedPattern);
            for (; ; )
            {
                BruteForceTester tester = null;
                List<Point> knots = null;
                foreach (var t in testerList)
                {
                    knots = patternDict.Select(p => p.Key).Intersect(t.PistilList).ToList();
                    if (knots.Any())
                    {
                        tester = t;
                        break;
                    }
                }
                if (tester == null)
                {
                    break;
                }
                testerList.Remove(tester);
                var patternForJoin = tester.GetPossiblePistils(knots.First());
                if(patternForJoin == null|| patternForJoin.Any()==false)
                {
                    break;
                }
                // The shortest pattern array bounds the index, keeping every kv.Value[idxP] in
                // range.
                var count = patternForJoin.Min(pj => pj.Value.Length);
                foreach (var idxP in Enumerable.Range(0, count))
                {
                    if (knots.All(k => patternDict[k] == patternForJoin[k][idxP]))
                    {
                        foreach (var kv in patternForJoin.Where(kv => !knots.Contains(kv.Key)))
                        {
                            patternDict[kv.Key] = kv.Value[idxP];
                        }
                    }
                }
            }
            return patternDict;
        }
        /// <summary>
        /// Picks the smallest pattern dictionary among solvable testers containing point. It packs
        /// each pattern index into a ulong, one bit per point, with the first enumerated point
        /// ending in the highest bit. Duplicate patterns are then removed. Fewer than two distinct
        /// patterns returns null.
        /// </summary>
        public Dictionary<Point, bool[]> GetPossiblePattern(Point point)
        {
            var patternDict = this.TesterList.Where(t => t.PistilList.Contains(point) && t.BruteForce()).Select(t => t.GetPossiblePistils(point)).Where(p => p != null).OrderBy(p => p.Count).FirstOrDefault();
            if (patternDict == null) return null;
            var pistilList = new List<Point>();
            ulong[] pattermMineD = null;
            foreach (var p in patternDict)
            {
                // Inserting at the front reverses the order, so pistilList[0] is the point held in
                // the lowest bit.
                pistilList.Insert(0, p.Key);
                if (pattermMineD == null) pattermMineD = Enumerable.Repeat(0ul, p.Value.Length).ToArray();
                foreach (var i in Enumerable.Range(0, pattermMineD.Length))
                {
                    pattermMineD[i] *= 2;
                    pattermMineD[i] += p.Value[i] ? 1ul : 0ul;
                }
            }
            var pattermMines = (pattermMineD ?? new ulong[0]).Distinct().ToArray();
            if (pattermMines.Length < 2)
            {
                return null;
            }
            // Decoding reads the low bit and then halves every value, so keys must be produced in
            // pistilList order. Example: a=1, b=0 packs as 2; b reads 0, then a reads 1.
            return Enumerable.Range(0, pistilList.Count).ToDictionary(ip => pistilList[ip], ip =>
            {
                var pattern = pattermMines.Select(m => m % 2 == 1).ToArray();
                foreach (var i in Enumerable.Range(0, pattermMines.Length))
                {
                    pattermMines[i] /= 2;
                }
                return pattern;
            });
        }
        public List<Point> GetAllClue()
        {
            // Fixed pistils from every solvable tester plus the preopened points, without
            // duplicates, ordered by Y then X.
            return this.TesterList.Where(t => t.BruteForce()).SelectMany(t => t.GetFixedPistils()).Concat(this.PreOpenedList).Distinct().OrderBy(c => c.Y).ThenBy(c => c.X).ToList();
        }
    }
}
