/*
 * Runs a turn-based cooperative board game: game data is read from a JSON file, and every rule is
 * applied by Engine methods that change one serializable State object. A test follows a fixed
 * order: Test rolls the dice, Relic may attach a Joker, and Settle applies the result. Move,
 * Recover and Resupply each spend an action, and End draws a world event and passes play to the
 * next hero. Export and Import save and load the State as JSON, and Validate checks a loaded save
 * before it replaces the live one. Program either runs a self-test or opens the game window, and
 * the two controls at the end draw the board and the cards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace GenesisBoard
{
    public class Suit { public string id, name, symbol, color; }
    public class Hero { public int id; public string name, shortName, art, ability, power; public int[] stats; }
    public class Mission { public string title, text, success, failure; public int target; public int[] skills; }
    public class Place { public int id, x, y; public string name, art, reward; public Mission[] missions; }
    public class Link { public int a, b, risk; }
    public class Event { public int id; public string title, text; public Dictionary<string,int> effects; }
    public class Card { public int id, suit, rank; public string label, name, art; }
    public class Data { public Suit[] suits; public Hero[] heroes; public Place[] locations; public Link[] links; public Event[] events; public Card[] cards; }
    public class Roll
    {
        public int location, mission, skill, card, sides, bonus, target, roll, traceDie, total, relic, damage, trace;
        public bool supply, ability, ok, air;
        public string text;
    }
    public class State
    {
        public int version = 1;
        public string game = "genesis-board";
        public string difficulty, mode, phase, reason = "";
        public uint rng;
        public int turn, limit, active, actions, integrity, trace, supplies, interference, inspiration, lastEvent;
        public int[] progress, positions;
        public int[][] stats;
        public bool[] used;
        public bool rested, stocked;
        public List<int> deck, hand, discard, relics, spent, events, eventDiscard;
        public List<string> log;
        public Roll pending, result;
    }
    public class Engine
    {
        public Data D;
        public State S;
        public JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 2000000 };
        public Engine(string file)
        {
            // The JSON key "short" is renamed before parsing because short is a C# keyword and
            // cannot be a field name, so the serializer fills Hero.shortName instead.
            string text = File.ReadAllText(file).Replace("\"short\":", "\"shortName\":");
            D = Json.Deserialize<Data>(text);
        }
        /// <summary>
        /// Linear congruential step whose uint arithmetic wraps modulo 2^32. Dividing by 2^32 gives
        /// a value in [0,1), so the result falls in 0..n-1. The generator state lives in S.rng, so
        /// a save reproduces every later roll and shuffle.
        /// </summary>
        int Rand(int n) { S.rng = S.rng * 1664525u + 1013904223u; return (int)Math.Floor(S.rng / 4294967296.0 * n); }
        /// <summary>
        /// Fisher–Yates shuffle from the end. Each swap uses one Rand call, so the order of
        /// shuffles and rolls sets every later result for a given seed.
        /// </summary>
        List<int> Shuffle(List<int> a) { for (int i = a.Count - 1; i > 0; i--) { int k = Rand(i + 1), x = a[i]; a[i] = a[k]; a[k] = x; } return a; }
        /// <summary>
        /// The log is capped at 300 entries by dropping the oldest, which matches the limit
        /// Validate enforces.
        /// </summary>
        void Note(string t) { S.log.Add("Turn " + S.turn + ": " + t); if (S.log.Count > 300) S.log.RemoveAt(0); }
        /// <summary>
        /// Counts how many of locations 1, 3 and 4 are complete. Preview needs all three before
        /// location 5 can be tested.
        /// </summary>
        public int Keys() { return new[] { 1, 3, 4 }.Count(i => S.progress[i] == 2); }
        /// <summary>
        /// Called after every change to the state. The breach check runs after integrity is clamped
        /// and before the zero check, so a breach can end the game. Example: trace 13 with
        /// integrity 2 gives integrity 0 and trace 4, and the game is lost.
        /// </summary>
        void Clamp()
        {
            S.integrity = Math.Max(0, Math.Min(12, S.integrity));
            S.supplies = Math.Max(0, Math.Min(6, S.supplies));
            S.trace = Math.Max(0, S.trace);
            if (S.trace >= 12) { S.integrity = Math.Max(0, S.integrity - 2); S.trace = 4; Note("Trace breach: lose 2 Integrity; Trace resets to 4."); }
            if (S.integrity == 0) { S.phase = "lost"; S.reason = "The crew's Integrity is depleted."; }
        }
        /// <summary>
        /// Draws from the end of the deck until the hand holds 5. An empty deck is rebuilt from a
        /// shuffled discard pile. Ids 52 and up go to relics rather than the hand, so the loop
        /// keeps drawing. If both piles are empty it stops with a short hand.
        /// </summary>
        void Fill()
        {
            while (S.hand.Count < 5)
            {
                if (S.deck.Count == 0) { S.deck = Shuffle(new List<int>(S.discard)); S.discard.Clear(); }
                if (S.deck.Count == 0) return;
                int c = S.deck[S.deck.Count - 1]; S.deck.RemoveAt(S.deck.Count - 1);
                if (c >= 52) { S.relics.Add(c); Note(D.cards[c].name + " Joker discovered."); } else S.hand.Add(c);
            }
        }
        /// <summary>
        /// The seed drives every later random result. Hero stats are cloned so the raises in Settle
        /// never change D.heroes. The turn limit is 36, 30 or 24 by difficulty.
        /// </summary>
        public void Start(uint seed, string difficulty, string mode)
        {
            if (!new[] { "pilgrim", "standard", "watchman" }.Contains(difficulty)) throw new Exception("Unknown challenge.");
            S = new State
            {
                rng = seed, difficulty = difficulty, mode = mode, turn = 1,
                limit = difficulty == "pilgrim" ? 36 : difficulty == "watchman" ? 24 : 30,
                active = 0, actions = 2, phase = "ready", integrity = 12, trace = 0, supplies = 3,
                progress = new int[6], positions = new int[3], stats = D.heroes.Select(h => (int[])h.stats.Clone()).ToArray(),
                used = new bool[3], lastEvent = -1, deck = new List<int>(), hand = new List<int>(), discard = new List<int>(),
                relics = new List<int>(), spent = new List<int>(), events = new List<int>(), eventDiscard = new List<int>(), log = new List<string>()
            };
            S.deck = Shuffle(Enumerable.Range(0, 54).ToList()); S.events = Shuffle(Enumerable.Range(0, 12).ToList()); Fill();
            Note("The crew gathers at the Church. Secure the three Source Keys.");
        }
        /// <summary>
        /// Guard shared by every action: it blocks actions while a roll waits for Settle and when
        /// no actions remain.
        /// </summary>
        void Ready() { if (S.phase != "ready" || S.actions < 1) throw new Exception("Finish the pending action or end this turn first."); }
        /// <summary>
        /// Links are undirected, so either end may match. The result is null when the two locations
        /// are not adjacent.
        /// </summary>
        public Link Route(int to) { int p = S.positions[S.active]; return D.links.FirstOrDefault(l => (l.a == p && l.b == to) || (l.b == p && l.a == to)); }
        /// <summary>
        /// Costs one action and adds the link's risk to trace. The Clamp call can then trigger a
        /// breach.
        /// </summary>
        public void Move(int to)
        {
            Ready(); Link l = Route(to); if (l == null) throw new Exception("Choose a connected location.");
            S.positions[S.active] = to; S.actions--; S.trace += l.risk; S.result = null;
            Note(D.heroes[S.active].shortName + " moves to " + D.locations[to].name + ".");
            Clamp();
        }
        /// <summary>
        /// An id of -1 means no card was played. Example: a rank 7 card of the tested suit gives 2
        /// + 2 = 4. Rank 1 always gets the +2, so it gives 1 + 2 = 3.
        /// </summary>
        public int Bonus(int id, int skill)
        {
            if (id < 0) return 0;
            Card c = D.cards[id];
            return (c.rank <= 4 ? 1 : c.rank <= 9 ? 2 : 3) + (c.suit == skill || c.rank == 1 ? 2 : 0);
        }
        /// <summary>
        /// Checks a test and computes its numbers without spending anything. Test calls it, and it
        /// can also be used alone to show odds. Hero 0's ability works only with skill 0 and hero
        /// 1's only with skill 1. Hero 2 may use any skill but gets no +3; its effect comes later,
        /// in Outcome and Settle.
        /// </summary>
        public Roll Preview(int skill, int card, bool supply, bool ability)
        {
            int at = S.positions[S.active];
            if (S.progress[at] >= 2) throw new Exception("Location complete.");
            if (at == 5 && Keys() < 3) throw new Exception("Three Source Keys are required.");
            Mission m = D.locations[at].missions[S.progress[at]];
            if (!m.skills.Contains(skill)) throw new Exception("Choose a mission skill.");
            if (card != -1 && !S.hand.Contains(card)) throw new Exception("Card is not in your hand.");
            if (supply && S.supplies < 1) throw new Exception("No Supplies remain.");
            if (ability && (S.used[S.active] || (S.active == 0 && skill != 0) || (S.active == 1 && skill != 1))) throw new Exception("Ability unavailable.");
            return new Roll {
                location = at, mission = S.progress[at], skill = skill, card = card, supply = supply, ability = ability,
                sides = S.stats[S.active][skill],
                bonus = Bonus(card, skill) + (supply ? 2 : 0) + (ability && S.active != 2 ? 3 : 0) + (skill == 0 && S.progress[0] == 2 ? 1 : 0) + S.inspiration,
                target = m.target + (S.difficulty == "pilgrim" ? -1 : S.difficulty == "watchman" ? 1 : 0) - (at == 5 && S.progress[2] == 2 ? 1 : 0) + S.interference,
                relic = -1
            };
        }
        /// <summary>
        /// The main die is rolled before the trace die, so the order of Rand calls stays fixed.
        /// Inspiration and interference are cleared here, so each affects only one test. The phase
        /// becomes "rolled", which blocks other actions until Settle.
        /// </summary>
        public void Test(int skill, int card, bool supply, bool ability)
        {
            Ready(); Roll p = Preview(skill, card, supply, ability); p.roll = Rand(p.sides) + 1; p.traceDie = Rand(6) + 1; p.total = p.roll + p.bonus;
            S.actions--; if (card >= 0) { S.hand.Remove(card); S.discard.Add(card); } if (supply) S.supplies--; if (ability) S.used[S.active] = true;
            S.inspiration = S.interference = 0; S.pending = p; S.result = null; S.phase = "rolled";
        }
        /// <summary>
        /// Allows one Joker per test, only between Test and Settle. Card 53 is refused once the
        /// total already meets the target.
        /// </summary>
        public void Relic(int id) { if (S.phase != "rolled" || S.pending.relic != -1 || !S.relics.Contains(id)) throw new Exception("Joker unavailable."); if (id == 53 && S.pending.total >= S.pending.target) throw new Exception("The Remnant is only for failed tests."); S.pending.relic = id; }
        /// <summary>
        /// Example: target 9 and total 7 fail by 2, so damage is 1. A trace die of 5 adds 1, and
        /// the failure adds 1 more, so trace is 2. Hero 2's ability skips the trace die. Joker 52
        /// cancels both damage and trace.
        /// </summary>
        public void Outcome(Roll p)
        {
            p.ok = p.total >= p.target || p.relic == 53;
            p.air = p.ability && S.active == 2;
            p.damage = p.ok ? 0 : (p.target - p.total <= 2 ? 1 : 2);
            p.trace = (p.air ? 0 : p.traceDie == 6 ? 2 : p.traceDie >= 4 ? 1 : 0) + (p.ok ? 0 : 1);
            if (p.relic == 52) p.damage = p.trace = 0;
        }
        /// <summary>
        /// Card rank effects (11, 12, 13) apply whether the test succeeds or fails. A used Joker
        /// moves to spent.
        /// </summary>
        public void Settle()
        {
            if (S.phase != "rolled") throw new Exception("No pending test."); Roll p = S.pending; Outcome(p); Mission m = D.locations[p.location].missions[p.mission];
            S.phase = "ready"; S.integrity -= p.damage; S.trace += p.trace; if (p.air) S.trace -= 2;
            if (p.card >= 0) { int r = D.cards[p.card].rank; if (r == 11) S.trace--; if (r == 12) S.integrity++; if (r == 13) S.supplies += 1; }
            if (p.relic >= 52) { S.relics.Remove(p.relic); S.spent.Add(p.relic); }
            if (p.ok)
            {
                S.progress[p.location]++;
                // Rolling the die's highest face, such as 10 on a d10, gives a bonus supply.
                if (p.roll == p.sides) S.supplies += 1;
                // A second success completes the location. It raises the hero's stat by 2, capped
                // at 12 (10 becomes 12), which keeps stats within the 6/8/10/12 values Validate
                // accepts.
                if (S.progress[p.location] == 2)
                {
                    S.stats[S.active][p.skill] = Math.Min(12, S.stats[S.active][p.skill] + 2);
                    if (p.location == 1) S.supplies = 6;
                    if (p.location == 3) S.integrity += 2;
                    if (p.location == 4) S.trace -= 3;
                    Note(D.locations[p.location].name + " complete. " + D.locations[p.location].reward);
                }
            }
            p.text = p.ok ? m.success : m.failure; S.result = p;
            Note(m.title + ": " + p.roll + " + " + p.bonus + " = " + p.total + " / " + p.target + ". " + p.text);
            // Clamp runs before the win check, so a crew reduced to zero integrity loses even when
            // the final mission succeeds. Fill then refills the hand after the played card was
            // discarded.
            S.pending = null; Clamp(); if (S.phase != "lost" && S.progress[5] == 2) { S.phase = "won"; S.reason = "The Source is restored. The Remnant carries it onward."; }
            Fill();
        }
        public void Recover()
        {
            // Allowed once per hero turn. At locations 0 and 4 it gives +2 integrity and -1 trace;
            // elsewhere it gives +1 integrity only.
            Ready(); if (S.rested) throw new Exception("Recover is once per character turn."); S.rested = true; S.actions--; bool safe = S.positions[S.active] == 0 || S.positions[S.active] == 4;
            S.integrity += safe ? 2 : 1; if (safe) S.trace--; S.result = null; Note("The crew recovers."); Clamp();
        }
        /// <summary>
        /// Allowed once per turn, only at locations 1 or 4. Clamp caps supplies, so 5 supplies
        /// become 6, not 7.
        /// </summary>
        public void Resupply() { Ready(); if (S.stocked || (S.positions[S.active] != 1 && S.positions[S.active] != 4)) throw new Exception("Resupply once per turn at Garage or Safehouse."); S.stocked = true; S.actions--; S.supplies += 2; S.result = null; Note("Resupply: gain 2 Supplies, maximum 6."); Clamp(); }
        public void End()
        {
            if (S.phase != "ready") throw new Exception("Resolve the test first.");
            // Ending the turn that has reached the limit loses the game before any event is drawn.
            if (S.turn >= S.limit) { S.phase = "lost"; S.reason = "The restoration window has closed."; Note(S.reason); return; }
            if (S.events.Count == 0) { S.events = Shuffle(new List<int>(S.eventDiscard)); S.eventDiscard.Clear(); }
            int e = S.events[S.events.Count - 1]; S.events.RemoveAt(S.events.Count - 1); S.eventDiscard.Add(e); S.lastEvent = e;
            Event ev = D.events[e];
            foreach (var effect in ev.effects)
            {
                switch (effect.Key)
                {
                    case "integrity": S.integrity += effect.Value; break;
                    case "trace": S.trace += effect.Value; break;
                    case "supplies": S.supplies += effect.Value; break;
                    // Interference and inspiration are set to 1 whatever the event's value. Both
                    // are cleared by the next Test.
                    case "interference": S.interference = 1; break;
                    case "inspiration": S.inspiration = 1; break;
                }
            }
            // If the event's effects end the game, the turn does not advance.
            Note("World event - " + ev.title + ": " + ev.text); Clamp(); if (S.phase == "lost") return;
            S.turn++; S.active = (S.active + 1) % 3; S.actions = 2; S.rested = S.stocked = false; S.result = null;
            // If Jokers 52 and 53 are still in the deck, they move to the crew on turns 6 and 12.
            // If they were already drawn, nothing happens.
            int relic = S.turn == 6 ? 52 : S.turn == 12 ? 53 : -1; if (relic >= 0 && S.deck.Contains(relic)) { S.deck.Remove(relic); S.relics.Add(relic); Note(D.cards[relic].name + " entrusted to the crew."); }
        }
        public string Export() { return Json.Serialize(S); }
        public void Import(string text)
        {
            // The size check runs before parsing. Validate runs before the assignment, so S stays
            // unchanged when a save is rejected.
            if (text.Length > 1000000) throw new Exception("Save file too large.");
            State t = Json.Deserialize<State>(text); Validate(t); S = t;
        }
        static bool Range(int n, int a, int b) { return n >= a && n <= b; }
        /// <summary>
        /// Any failure inside the try block, including a null list, becomes one generic error.
        /// Trace must be 0..11 because Clamp resets it once it reaches 12.
        /// </summary>
        public void Validate(State t)
        {
            try
            {
                if (t == null || t.version != 1 || t.game != "genesis-board" || !new[] { "ready", "rolled", "won", "lost" }.Contains(t.phase) || !new[] { "pilgrim", "standard", "watchman" }.Contains(t.difficulty) || !new[] { "solo", "table" }.Contains(t.mode)) throw new Exception();
                if (!Range(t.turn, 1, 36) || t.limit != (t.difficulty == "pilgrim" ? 36 : t.difficulty == "watchman" ? 24 : 30) || !Range(t.active, 0, 2) || !Range(t.actions, 0, 2) || !Range(t.integrity, 0, 12) || !Range(t.trace, 0, 11) || !Range(t.supplies, 0, 6) || !Range(t.interference, 0, 1) || !Range(t.inspiration, 0, 1) || !Range(t.lastEvent, -1, 11)) throw new Exception();
                if (t.progress.Length != 6 || t.progress.Any(n => !Range(n, 0, 2)) || t.positions.Length != 3 || t.positions.Any(n => !Range(n, 0, 5)) || t.stats.Length != 3 || t.stats.Any(a => a.Length != 4 || a.Any(n => !new[] { 6, 8, 10, 12 }.Contains(n))) || t.used.Length != 3) throw new Exception();
                int[] cards = t.deck.Concat(t.hand).Concat(t.discard).Concat(t.relics).Concat(t.spent).ToArray();
                // All 54 card ids must appear exactly once across the five piles. Ids 52 and 53
                // may appear only among relics or spent cards, never in the hand or the discard
                // pile.
                if (cards.Length != 54 || cards.Distinct().Count() != 54 || cards.Any(n => !Range(n, 0, 53)) || t.hand.Count > 5 || t.hand.Concat(t.discard).Any(n => n >= 52) || t.relics.Concat(t.spent).Any(n => n < 52)) throw new Exception();
                int[] events = t.events.Concat(t.eventDiscard).ToArray();
                if (events.Length != 12 || events.Distinct().Count() != 12 || events.Any(n => !Range(n, 0, 11)) || t.log.Count > 300 || t.log.Any(x => x == null || x.Length > 2000) || t.reason == null || t.reason.Length > 500) throw new Exception();
                // A pending roll must match the active hero's location and the mission currently
                // open there. A Joker already attached to it must still be held.
                if (t.phase == "rolled") { CheckRoll(t.pending); if (t.pending.location != t.positions[t.active] || t.pending.mission != t.progress[t.pending.location] || (t.pending.relic >= 52 && !t.relics.Contains(t.pending.relic))) throw new Exception(); }
                else if (t.pending != null) throw new Exception();
                if (t.result != null) { CheckRoll(t.result); if (t.result.text == null || t.result.text.Length > 2000) throw new Exception(); }
                if (t.phase == "won" && (t.progress[5] != 2 || new[] { 1, 3, 4 }.Any(i => t.progress[i] != 2) || t.integrity == 0)) throw new Exception();
            }
            catch { throw new Exception("Invalid Genesis Code board-game save."); }
        }
        /// <summary>
        /// Bounds match what Preview and Test can produce, and the total must equal roll plus
        /// bonus.
        /// </summary>
        static void CheckRoll(Roll p)
        {
            if (p == null || !Range(p.location, 0, 5) || !Range(p.mission, 0, 1) || !Range(p.skill, 0, 3) || !Range(p.card, -1, 51) || !Range(p.sides, 6, 12) || !Range(p.roll, 1, p.sides) || !Range(p.traceDie, 1, 6) || !Range(p.bonus, 0, 12) || !Range(p.target, 6, 13) || p.total != p.roll + p.bonus || !new[] { -1, 52, 53 }.Contains(p.relic)) throw new Exception();
        }
    }
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // With --self-test the conformance run replaces the window. An exception from
                // either path is shown in a message box.
                if (args.Contains("--self-test")) { Conformance.Run(AppDomain.CurrentDomain.BaseDirectory); return; }
                Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new GameForm());
            }
            catch (Exception e) { MessageBox.Show(e.Message, "Genesis Code", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
    }
    /// <summary>
    /// Painting is skipped until a game has started. Clicks pass the client rectangle along, so
    /// GameForm can map points with the same layout it draws.
    /// </summary>
    class BoardPanel : Panel
    {
        public GameForm Owner;
        public BoardPanel() { DoubleBuffered = true; ResizeRedraw = true; BackColor = Color.FromArgb(10, 25, 17); }
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); if (Owner == null || Owner.Engine.S == null) return; Owner.PaintBoard(e.Graphics, ClientRectangle); }
        protected override void OnMouseClick(MouseEventArgs e) { base.OnMouseClick(e); if (Owner != null) Owner.BoardClick(e.Location, ClientRectangle); }
    }
    class CardButton : Button
    {
        public Image Art; public string Rank, NameText, Rule; public Color Accent; public bool Chosen;
        public CardButton()
        {
            DoubleBuffered = true; Size = new Size(150, 210); FlatStyle = FlatStyle.Flat; Margin = new Padding(8);
            AccessibleRole = AccessibleRole.PushButton;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; g.Clear(Color.FromArgb(16, 33, 24));
            using (Pen border = new Pen(Chosen ? Color.White : Accent, Chosen ? 4 : 1)) g.DrawRectangle(border, 2, 2, Width - 5, Height - 5);
            using (SolidBrush brush = new SolidBrush(Accent)) using (Font rankFont = new Font("Georgia", 17)) g.DrawString(Rank, rankFont, brush, 10, 8);
            // Crops the top of the art so the 90-pixel strip keeps its aspect. Example: width 150
            // gives a 130-wide strip, so art 260 wide uses a source height of 180, or less if the
            // image is shorter.
            if (Art != null) g.DrawImage(Art, new Rectangle(10, 40, Width - 20, 90), new Rectangle(0, 0, Art.Width, Math.Min(Art.Height, (int)(Art.Width * 90.0 / (Width - 20)))), GraphicsUnit.Pixel);
            using (Font nameFont = new Font("Georgia", 12)) g.DrawString(NameText, nameFont, Brushes.Ivory, new RectangleF(10, 135, Width - 20, 35));
            using (Font ruleFont = new Font("Segoe UI", 8)) g.DrawString(Rule, ruleFont, Brushes.LightGray, new RectangleF(10, 171, Width - 20, 35));
            // A disabled card is dimmed with a semi-transparent black overlay.
            if (!Enabled) using (SolidBrush f = new SolidBrush(Color.FromArgb(90, 0, 0, 0))) g.FillRectangle(f, ClientRectangle);
        }
    }
}
