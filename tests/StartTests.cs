/*
 * Builds games from data.json in the test output folder and checks the starting state of each
 * challenge, the mission targets over every adjustment, and the files shipped beside the exe. New
 * here is also the factory that the engine tests use.
 */
using System;
using System.IO;
using System.Linq;
using System.Media;
using GenesisBoard;
using Xunit;

namespace GenesisBoard.Tests
{
    public class StartTests
    {
        public static string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static Engine New(string difficulty = "standard")
        {
            var e = new Engine(Path.Combine(Dir, "data.json")); e.Start(1, difficulty, "solo"); return e;
        }

        [Fact]
        public void EachChallengeStartsAtTheChurchWithFiveCardsAndItsTurnLimit()
        {
            // Each challenge name is paired with its turn limit.
            foreach (var c in new[] { Tuple.Create("pilgrim", 36), Tuple.Create("standard", 30), Tuple.Create("watchman", 24) })
            {
                var e = New(c.Item1);
                Assert.Equal(5, e.S.hand.Count);
                Assert.Equal(new[] { 0, 0, 0 }, e.S.positions);
                Assert.Equal(c.Item2, e.S.limit);
                // Validate must accept the fresh state without throwing.
                e.Validate(e.S);
            }
            // An unknown challenge name makes Start throw.
            Assert.Throws<Exception>(() => New("legend"));
        }

        [Fact]
        public void EveryMissionTargetStaysInRangeUnderEveryAdjustment()
        {
            foreach (var difficulty in new[] { "pilgrim", "standard", "watchman" })
            {
                // Preview changes no state, so one game serves every case of this challenge.
                var e = New(difficulty);
                for (int place = 0; place < 6; place++)
                    for (int mission = 0; mission < 2; mission++)
                        foreach (int relay in new[] { 0, 2 })
                            for (int interference = 0; interference < 2; interference++)
                            {
                                // Places 1, 3 and 4 are set complete and place 2 is swept over 0
                                // and 2, then the place under test takes the mission index as its
                                // progress.
                                e.S.progress = new[] { 0, 2, relay, 2, 2, 0 }; e.S.progress[place] = mission;
                                e.S.positions[0] = place; e.S.interference = interference;
                                var m = e.D.locations[place].missions[mission];
                                int target = e.Preview(m.skills[0], -1, false, false).target;
                                // Every target must stay between 6 and 13.
                                Assert.InRange(target, 6, 13);
                            }
            }
        }

        [Fact]
        public void TheRulesShipBesideTheExe()
        {
            Assert.True(File.Exists(Path.Combine(Dir, "GenesisBoard.exe")));
            Assert.Contains("Source Keys", File.ReadAllText(Path.Combine(Dir, "RULES.txt")));
        }

        [Fact]
        public void TheDiceSoundLoads()
        {
            // Load throws if the wav file is missing or unreadable, which fails the test.
            using (var player = new SoundPlayer(Path.Combine(Dir, "assets", "dice-roll.wav"))) player.Load();
        }
    }
}
