/*
 * Exercises the Engine's turn rules through its public calls on fresh solo games, setting
 * positions, hand, deck and counters directly on e.S before each action. A mission test takes two
 * steps: Test rolls and leaves a pending result in the "rolled" phase, then Settle applies it and
 * returns to "ready". Relic plays and outcome checks therefore sit between or after those two
 * calls. The helpers fix the hand or the difficulty so that a roll's outcome is known whatever the
 * die shows.
 */
using System;
using System.Linq;
using GenesisBoard;
using Xunit;

namespace GenesisBoard.Tests
{
    public class EngineTests
    {
        static Engine New(string difficulty = "standard") { return StartTests.New(difficulty); }
        // Puts a card in the hand, sending the card it replaces back to the deck.
        static void Hold(Engine e, int card)
        {
            if (e.S.hand.Contains(card)) return;
            // The card is taken out of both the deck and the discard so it is not held twice, and
            // hand[0] is the card swapped out.
            e.S.deck.Remove(card); e.S.discard.Remove(card); e.S.deck.Add(e.S.hand[0]); e.S.hand[0] = card;
        }
        // Watchman with interference puts the Church's first target at 9, out of reach of Mara's d8 in Grit.
        static void CertainSetback(Engine e) { e.S.difficulty = "watchman"; e.S.interference = 1; e.Test(2, -1, false, false); }
        /// <summary>
        /// Moves cards 52 and 53 from the deck into the relics list, so Relic can play either
        /// without drawing it.
        /// </summary>
        static Engine WithJokers() { var e = New(); e.S.deck.Remove(52); e.S.deck.Remove(53); e.S.relics = new[] { 52, 53 }.ToList(); return e; }
        // Ace of Lore (+3), a Supply (+2) and Mara's ability (+3) reach the Church's target of 7 on any roll.
        static void CertainSuccess(Engine e) { Hold(e, 0); e.Test(0, 0, true, true); }

        [Fact]
        public void MoveCostsAnActionAndTheLinksRiskAndRefusesAnUnlinkedPlace()
        {
            var e = New(); e.S.positions[0] = 1;
            e.Move(3);
            // One move uses one of the turn's two actions and adds one trace for the link from
            // place 1 to place 3.
            Assert.Equal(3, e.S.positions[0]); Assert.Equal(1, e.S.actions); Assert.Equal(1, e.S.trace);
            // Place 4 is not linked to 3, and the refused move leaves the position and the actions
            // as they were.
            Assert.Throws<Exception>(() => e.Move(4));
            Assert.Equal(3, e.S.positions[0]); Assert.Equal(1, e.S.actions);
        }

        [Fact]
        public void PreviewTestAndSettleApplyTheMissionOutcome()
        {
            var e = New(); Hold(e, 0);
            var p = e.Preview(0, 0, true, true);
            // The bonus of 8 is the card's 3, the Supply's 2 and the ability's 3.
            Assert.Equal(10, p.sides); Assert.Equal(8, p.bonus); Assert.Equal(7, p.target);
            e.Test(0, 0, true, true);
            Assert.Equal("rolled", e.S.phase); Assert.Equal(1, e.S.actions); Assert.Equal(2, e.S.supplies);
            Assert.Contains(0, e.S.discard); Assert.True(e.S.used[0]);
            // The pending total is the die roll plus the same bonus that Preview reported.
            Assert.Equal(e.S.pending.roll + 8, e.S.pending.total);
            e.Settle();
            // Settling refills the hand to five after the played card went to the discard, and a
            // success leaves integrity at 12.
            Assert.Equal("ready", e.S.phase); Assert.Equal(1, e.S.progress[0]); Assert.Equal(5, e.S.hand.Count);
            Assert.Equal(12, e.S.integrity);
        }

        [Fact]
        public void TwoSuccessesCompleteAPlaceAndGiveItsReward()
        {
            // Place 1 already holds one success, so a success on this test is its second.
            var e = New(); e.S.positions[0] = 1; e.S.progress[1] = 1; e.S.inspiration = 1; Hold(e, 25);
            e.Test(1, 25, true, false); e.Settle();
            Assert.Equal(2, e.S.progress[1]); Assert.Equal(1, e.Keys());
            // The supplies and the stats[0][1] value of 8 count the place's reward on top of the
            // Supply spent on the test.
            Assert.Equal(6, e.S.supplies); Assert.Equal(8, e.S.stats[0][1]);
        }

        [Fact]
        public void MissionTestRefusals()
        {
            var e = New();
            // Each call here breaks one precondition of an otherwise valid request, and none of
            // them changes the phase.
            Assert.Throws<Exception>(() => e.Preview(1, -1, false, false));
            // Picks the first card below 52 that is not in the hand.
            Assert.Throws<Exception>(() => e.Preview(0, Enumerable.Range(0, 52).First(c => !e.S.hand.Contains(c)), false, false));
            Assert.Throws<Exception>(() => e.Preview(2, -1, false, true));
            e.S.supplies = 0; Assert.Throws<Exception>(() => e.Preview(0, -1, true, false));
            e.S.positions[0] = 5; Assert.Throws<Exception>(() => e.Preview(3, -1, false, false));
            e.S.positions[0] = 0; e.S.used[0] = true; Assert.Throws<Exception>(() => e.Preview(0, -1, false, true));
            // After Test the phase stays "rolled" until Settle, so a second test, a move and
            // ending the turn are all refused.
            e.Test(0, -1, false, false);
            Assert.Throws<Exception>(() => e.Test(0, -1, false, false));
            Assert.Throws<Exception>(() => e.Move(1));
            Assert.Throws<Exception>(() => e.End());
        }

        [Fact]
        public void JokersRemnantOnlyOnASetbackShroudCancelsAndOnePerRoll()
        {
            var e = WithJokers();
            CertainSuccess(e);
            // Card 53 may not be played after a success.
            Assert.Throws<Exception>(() => e.Relic(53));

            e = WithJokers();
            CertainSetback(e); e.Relic(53);
            // Only one joker may be played on a roll.
            Assert.Throws<Exception>(() => e.Relic(52));
            e.Settle();
            // With card 53 the setback still counts one progress and costs no integrity, and the
            // card moves to spent.
            Assert.Equal(1, e.S.progress[0]); Assert.Equal(12, e.S.integrity); Assert.Contains(53, e.S.spent);

            e = WithJokers();
            CertainSetback(e); e.Relic(52); e.Settle();
            // Card 52 cancels the setback entirely: no progress, no integrity loss and trace stays
            // at 0.
            Assert.Equal(0, e.S.progress[0]); Assert.Equal(12, e.S.integrity); Assert.Equal(0, e.S.trace); Assert.Contains(52, e.S.spent);
        }

        [Fact]
        public void RecoverAndResupplyOncePerTurnWhereTheyApply()
        {
            var e = New(); e.S.integrity = 8; e.S.trace = 3;
            Assert.Throws<Exception>(() => e.Resupply());
            e.Recover();
            // At the Church, recovery gives 2 integrity and removes one trace, while Resupply is
            // refused there.
            Assert.Equal(10, e.S.integrity); Assert.Equal(2, e.S.trace); Assert.Equal(1, e.S.actions);
            Assert.Throws<Exception>(() => e.Recover());

            e = New(); e.S.integrity = 8; e.S.trace = 3; e.S.positions[0] = 1;
            e.Recover();
            // At place 1, recovery gives only 1 integrity and leaves trace alone.
            Assert.Equal(9, e.S.integrity); Assert.Equal(3, e.S.trace);
            e.Resupply();
            Assert.Equal(5, e.S.supplies); Assert.Equal(0, e.S.actions);
            // The refusal comes from the once-per-turn rule, not from running out of actions.
            e.S.actions = 2; Assert.Throws<Exception>(() => e.Resupply());
        }

        [Fact]
        public void EndTurnAppliesTheEventPassesTheTurnAndLosesAtTheLimit()
        {
            var e = New(); e.S.integrity = 10; e.S.trace = 2; e.S.actions = 0;
            // Putting event 5 last makes it the event End applies, as lastEvent confirms.
            e.S.events.Remove(5); e.S.events.Add(5);
            e.End();
            Assert.Equal(5, e.S.lastEvent); Assert.Equal(11, e.S.integrity); Assert.Equal(1, e.S.trace);
            // The turn passes to the second crew member, who has two fresh actions.
            Assert.Equal(2, e.S.turn); Assert.Equal(1, e.S.active); Assert.Equal(2, e.S.actions);

            // By turn 5, End brings card 52 back into the relics and out of the deck.
            e = New(); e.S.turn = 5; e.S.relics.Remove(52); if (!e.S.deck.Contains(52)) e.S.deck.Insert(0, 52);
            e.End();
            Assert.Contains(52, e.S.relics); Assert.DoesNotContain(52, e.S.deck);

            e = New(); e.S.turn = 30;
            e.End();
            // Ending turn 30 at the standard limit of 30 loses without advancing the turn.
            Assert.Equal("lost", e.S.phase); Assert.Equal(30, e.S.turn);
        }

        [Fact]
        public void WinAndLoss()
        {
            // Places 1, 3 and 4 are complete and place 5 needs one more success, which this test
            // gives.
            var e = New(); e.S.progress = new[] { 0, 2, 0, 2, 2, 1 }; e.S.positions[0] = 5; Hold(e, 12);
            e.Test(0, 12, true, true); e.Settle();
            Assert.Equal("won", e.S.phase);

            e = New(); e.S.integrity = 1;
            // With 1 integrity, the loss from a setback ends the game.
            CertainSetback(e); e.Settle();
            Assert.Equal("lost", e.S.phase);

            e = New(); e.S.positions[0] = 1; e.S.trace = 11;
            e.Move(3);
            // The move pushes trace past 11, which costs 2 integrity and brings trace down to 4.
            Assert.Equal(10, e.S.integrity); Assert.Equal(4, e.S.trace);
        }

        [Fact]
        public void JournalKeepsTheNewest300Entries()
        {
            var e = New(); e.S.log = Enumerable.Range(0, 300).Select(i => "entry " + i).ToList();
            e.Recover();
            // With the journal full at 300, the new entry drops entry 0, so the count stays at 300
            // and the newest entry is last.
            Assert.Equal(300, e.S.log.Count); Assert.Equal("entry 1", e.S.log[0]); Assert.EndsWith("The crew recovers.", e.S.log[299]);
        }

        [Fact]
        public void ImportTakesBackAnExportAndRefusesABadSaveKeepingTheGame()
        {
            var e = New(); e.Move(1);
            string save = e.Export();
            var other = New("watchman"); other.Import(save);
            // Importing into a game of another difficulty and exporting again must give back the
            // exact save text.
            Assert.Equal(save, other.Export());

            // The three bad saves are a hand whose first card repeats the second, a different game
            // id, and a save padded with a million spaces.
            foreach (string bad in new[] { save.Replace("\"hand\":[" + e.S.hand[0], "\"hand\":[" + e.S.hand[1]), save.Replace("genesis-board", "other-game"), save + new string(' ', 1000000) })
            {
                Assert.Throws<Exception>(() => e.Import(bad));
                Assert.Equal(save, e.Export());
            }
        }
    }
}
