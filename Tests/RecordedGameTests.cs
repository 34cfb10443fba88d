/*
 * Checks that files made by RecordedGameFile are read back by RecordedGame. The tests cover the
 * fields of a full team game, the second team found behind each extension's gap, and free-for-all
 * detection when no team block is written. They also cover version names, game type and rules, and
 * the refusal of broken files. Each test writes into its own temporary folder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using Torsario.Age3XRecRenamer.Model;
using Xunit;

namespace Torsario.Age3XRecRenamer.Tests
{
    public class RecordedGameTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private readonly string _folder = RecordedGameFile.NewFolder();

        public void Dispose()
        {
            // The delete is recursive because each test leaves its recorded game files here.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReadsRecordedGameThroughController()
        {
            var settings = RecordedGameFile.Game(4, false);
            // These overrides give players 1 and 2 values the defaults never have, so the asserts
            // can tell them apart: handicap 1.1, clan CL, civ 19, type 1.
            settings["gameplayer1handicap"] = 1.1f;
            settings["gameplayer2clan"] = "CL";
            settings["gameplayer2civ"] = 19;
            settings["gameplayer2type"] = 1;
            string file = RecordedGameFile.Write(Path.Combine(_folder, "g.age3Yrec"), settings,
                new[] { 1, 3 }, new[] { 2, 4 });

            // Goes through Controller.Main instead of the RecordedGame constructor, so the
            // controller's opening path is covered too.
            RecordedGame rg = new Controller.Main().OpenRecordedGame(file);

            // The default version string of Write is expected to read as TAD 1.00.
            Assert.Equal("TAD 1.00", rg.GameVersion);
            Assert.Equal("Test game", rg.GameName);
            Assert.Equal(4, rg.GameNumPlayers);
            Assert.False(rg.GameFreeForAll);
            Assert.Equal(1234, rg.GameHostTime);
            Assert.Equal("RM_Texas", rg.GameMapName);
            Assert.False(rg.GameIsCustomMap);
            Assert.Equal("texas", rg.GameFileName);
            // Numeric settings come back as names: starting age 1 as Colonial Age, difficulty 2 as
            // Moderate, speed 1 as Medium.
            Assert.Equal("Colonial Age", rg.GameStartingAge);
            Assert.Equal("Moderate", rg.GameDifficulty);
            Assert.Equal("Medium", rg.GameSpeed);
            Assert.False(rg.GamehandicapMode);
            Assert.False(rg.GameAllowCheats);
            Assert.Equal("Team 1", rg.Team1Name);
            // Team members come back padded with zeros to four entries, so {1, 3} reads as {1, 3,
            // 0, 0}.
            Assert.Equal(new[] { 1, 3, 0, 0 }, rg.Team1Members);
            Assert.Equal("Team 2", rg.Team2Name);
            Assert.Equal(new[] { 2, 4, 0, 0 }, rg.Team2Members);

            RecordedGame.PlayerInfo p1 = rg.GetPlayerInfo(1);
            Assert.Equal(1.1f, p1.handicap);
            Assert.Equal("Team 1", p1.team);
            Assert.Equal("Spanish", p1.civ);
            Assert.Equal("Human", p1.type);
            Assert.Equal("1500", p1.powerRating);
            Assert.Equal("100", p1.totalXp);
            Assert.Equal("50%", p1.winRatio);
            Assert.Equal(10, p1.hcLevel);
            Assert.Equal("Home1", p1.homeCityName);
            Assert.Equal("Explorer1", p1.explorerName);
            RecordedGame.PlayerInfo p2 = rg.GetPlayerInfo(2);
            // A clan is expected as a bracketed prefix of the player's name.
            Assert.Equal("[CL] P2", p2.name);
            Assert.Equal("Team 2", p2.team);
            Assert.Equal("Japanese", p2.civ);
            Assert.Equal("Computer", p2.type);
        }

        [Theory]
        [InlineData(".age3rec")]
        [InlineData(".age3Xrec")]
        [InlineData(".age3Yrec")]
        public void FindsSecondTeamAfterEachExpansionsGap(string extension)
        {
            // Three players split two and one, so the position of team 2 depends on team 1's
            // length as well as on the gap.
            string file = RecordedGameFile.Write(Path.Combine(_folder, "g" + extension),
                RecordedGameFile.Game(3, false), new[] { 1, 2 }, new[] { 3 });

            RecordedGame rg = new RecordedGame(file);

            Assert.Equal("Team 2", rg.Team2Name);
            Assert.Equal(new[] { 3, 0, 0, 0 }, rg.Team2Members);
        }

        [Fact]
        public void TeamGameWithoutTeamBlockIsFreeForAll()
        {
            // The settings say the game is not free-for-all, yet with no team block written the
            // reader is expected to report free-for-all.
            string file = RecordedGameFile.Write(Path.Combine(_folder, "g.age3Yrec"),
                RecordedGameFile.Game(2, false));

            RecordedGame rg = new RecordedGame(file);

            Assert.True(rg.GameFreeForAll);
            Assert.Equal("[Free For All]", rg.GetPlayerInfo(2).team);
        }

        [Theory]
        [InlineData(".age3rec", "xxxxxxxxx4.0107.0803.3365", "AOE 1.12")]
        [InlineData(".age3Xrec", "xxxxxxxxxx5.0107.0803.0458", "TWC 1.04")]
        [InlineData(".age3Yrec", "xxxxxxxxxx9.9999", "9.9999")]
        public void VersionIsNamedByPatch(string extension, string version, string expected)
        {
            // A version that matches no known patch is expected back as its trailing part, 9.9999
            // in the last case.
            string file = RecordedGameFile.Write(Path.Combine(_folder, "g" + extension),
                RecordedGameFile.Game(2, true), version: version);

            Assert.Equal(expected, new RecordedGame(file).GameVersion);
        }

        [Theory]
        [InlineData(0, 0, false, "Supremacy", "Classic")]
        [InlineData(0, 0, true, "Supremacy", "Standard")]
        [InlineData(0, 20, true, "Treaty", "20 min. Treaty")]
        [InlineData(1, 20, true, "Treaty", "Classic")]
        [InlineData(1, 0, false, "Deathmatch", "Classic")]
        [InlineData(7, 0, false, "Unknown", "Classic")]
        public void GameTypeAndRules(int mode, int noRush, bool tradeMonopoly, string type, string rules)
        {
            // gamenorush and gametrademonopoly are added only here, since Game does not set them.
            var settings = RecordedGameFile.Game(2, true);
            settings["gamemodetype"] = mode;
            settings["gamenorush"] = noRush;
            settings["gametrademonopoly"] = tradeMonopoly;
            string file = RecordedGameFile.Write(Path.Combine(_folder, "g.age3Xrec"), settings);

            RecordedGame rg = new RecordedGame(file);

            // As the cases show, mode 0 with 20 minutes of no-rush and trade monopoly is Treaty
            // with rules 20 min. Treaty, while mode 1 with the same values is Treaty with Classic
            // rules; mode 7 is Unknown.
            Assert.Equal(type, rg.GameType);
            Assert.Equal(rules, rg.GameRules);
        }

        [Fact]
        public void RefusesWrongExtensionBadHeaderAndShortFile()
        {
            string good = RecordedGameFile.Write(Path.Combine(_folder, "g.age3Yrec"), RecordedGameFile.Game(2, true));
            // Each broken file starts from the bytes of one good file and changes just one thing.
            byte[] bytes = File.ReadAllBytes(good);

            string wrongExtension = Path.Combine(_folder, "g.rec");
            File.WriteAllBytes(wrongExtension, bytes);
            Assert.Throws<ArgumentException>(() => new RecordedGame(wrongExtension));

            string badHeader = Path.Combine(_folder, "bad.age3Yrec");
            // Only the first header byte changes, so the file no longer starts with l33t.
            bytes[0] = (byte)'x';
            File.WriteAllBytes(badHeader, bytes);
            Assert.Throws<ArgumentException>(() => new RecordedGame(badHeader));

            string shortFile = Path.Combine(_folder, "short.age3Yrec");
            // The header byte is restored so that only the length check can fail: a declared
            // length of 1000000 is far more than the data in the file.
            bytes[0] = (byte)'l';
            Array.Copy(BitConverter.GetBytes(1000000), 0, bytes, 4, 4);
            File.WriteAllBytes(shortFile, bytes);
            Assert.Throws<ArgumentException>(() => new RecordedGame(shortFile));
        }
    }
}
