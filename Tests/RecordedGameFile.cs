/*
 * Builds recorded game files for the tests. Game makes a settings dictionary of typed values.
 * Write puts that dictionary after a fixed header, adds the two team blocks when they are given,
 * then deflates the whole buffer behind a small file header. Every string goes through WriteString
 * as a character count followed by UTF-16 bytes. The gap before the second team depends on the
 * path's extension, so the same settings can give three different layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Torsario.Age3XRecRenamer.Tests
{
    // Writes recorded game files in the layout that RecordedGame reads.
    internal static class RecordedGameFile
    {
        /// <summary>
        /// Written byte for byte between the zero padding and the first team's name.
        /// </summary>
        private static readonly byte[] TeamPattern = { 0, 0, 0, 0, 3, 0, 0, 0, 0, 1, 0x54, 0x45 };

        // The settings of a game with the given number of players, named P1, P2, ...
        public static Dictionary<string, object> Game(int players, bool freeForAll)
        {
            // A value's runtime type picks its type code in Write, so an int here must stay an int
            // and a float a float: 1234 is written with code 2 because it is an int.
            var settings = new Dictionary<string, object>
            {
                { "gamename", "Test game" }, { "gamenumplayers", players }, { "gamefreeforall", freeForAll },
                { "gamehosttime", 1234 }, { "gamemodetype", 0 }, { "gamemapname", "RM_Texas" },
                { "gameiscustommap", false }, { "gamefilename", "texas" }, { "gamenomadstart", false },
                { "gamestartingage", 1 }, { "gamedifficulty", 2 }, { "gamespeed", 1 },
                { "gamehandicapmode", 0 }, { "gameallowcheats", false },
            };
            // Player n gets civ id n, so the civ names the tests expect follow from the player
            // numbers; for example, P3 gets civ 3.
            for (int n = 1; n <= players; n++)
            {
                string p = "gameplayer" + n;
                settings[p + "name"] = "P" + n;
                settings[p + "clan"] = "";
                settings[p + "civ"] = n;
                settings[p + "type"] = 0;
                settings[p + "handicap"] = 1f;
                settings[p + "powerrating"] = "1500";
                settings[p + "totalxp"] = "100";
                settings[p + "winratio"] = "50%";
                settings[p + "hclevel"] = 10;
                settings[p + "homecityname"] = "Home" + n;
                settings[p + "explorername"] = "Explorer" + n;
            }
            return settings;
        }

        // Writes the file; team1 and team2, when given, are the member ids of a team game.
        public static string Write(string path, Dictionary<string, object> settings,
            int[] team1 = null, int[] team2 = null, string version = "xxxxxxxxxx6.0107.0912.0014")
        {
            var data = new MemoryStream();
            var w = new BinaryWriter(data);
            // The version string follows 267 zero bytes; the settings start after 16 zero bytes,
            // one 0x4D byte and 19 more zero bytes.
            w.Write(new byte[267]);
            WriteString(w, version);
            w.Write(new byte[16]);
            w.Write((byte)0x4D);
            w.Write(new byte[19]);
            foreach (var setting in settings)
            {
                WriteString(w, setting.Key);
                object value = setting.Value;
                // Each setting is written as its key, an int type code, then the value: 1 float, 2
                // int, 5 bool, 9 string; any other type fails the string cast with
                // InvalidCastException.
                if (value is float) { w.Write(1); w.Write((float)value); }
                else if (value is int) { w.Write(2); w.Write((int)value); }
                else if (value is bool) { w.Write(5); w.Write((bool)value); }
                else { w.Write(9); WriteString(w, (string)value); }
            }
            // A zero int closes the settings list.
            w.Write(0);
            if (team1 != null)
            {
                w.Write(new byte[8]);
                // The 8 zero bytes are already written, and the 12 pattern bytes and 12 zero bytes
                // that follow add 24 more, so teamStart lands exactly on the first team's name.
                long teamStart = data.Position + 24;
                w.Write(TeamPattern);
                w.Write(new byte[12]);
                WriteTeam(w, "Team 1", team1);
                // Per-extension gap; for g.age3Xrec with team1 {1, 2}, Position becomes teamStart
                // + 4 + 12 + 8 + 94 = teamStart + 118.
                int gap = path.EndsWith(".age3rec") ? 76 + 14 : path.EndsWith(".age3Xrec") ? 94 : 135;
                // Writing past the end of a MemoryStream fills the skipped bytes with zeros, and
                // BinaryWriter writes straight through to data, so team 2 starts at the new
                // Position.
                data.Position = teamStart + 4 + 2 * "Team 1".Length + 4 * team1.Length + gap;
                WriteTeam(w, "Team 2", team2);
            }
            w.Write(new byte[32]);

            byte[] raw = data.ToArray();
            using (var file = new FileStream(path, FileMode.Create))
            {
                // File header: the four ASCII bytes l33t, the uncompressed length as a 4-byte int,
                // two fixed bytes, then the deflated buffer.
                file.Write(Encoding.ASCII.GetBytes("l33t"), 0, 4);
                file.Write(BitConverter.GetBytes(raw.Length), 0, 4);
                file.WriteByte(0x78);
                file.WriteByte(0x9C);
                // Disposing the DeflateStream flushes its last block and also closes file, so
                // nothing can be written to file after this block.
                using (var deflate = new DeflateStream(file, CompressionMode.Compress))
                {
                    deflate.Write(raw, 0, raw.Length);
                }
            }
            return path;
        }

        // A new empty folder for a test's files.
        public static string NewFolder()
        {
            // A GUID in N format keeps the folders of separate tests and runs apart.
            string folder = Path.Combine(Path.GetTempPath(), "rectest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void WriteTeam(BinaryWriter w, string name, int[] members)
        {
            WriteString(w, name);
            w.Write(members.Length);
            foreach (int id in members)
            {
                w.Write(id);
            }
        }

        /// <summary>
        /// The length is a character count, not a byte count: Team 1 is written as 6 followed by 12
        /// bytes.
        /// </summary>
        private static void WriteString(BinaryWriter w, string s)
        {
            w.Write(s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
