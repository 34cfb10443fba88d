/*
 * Reads a recorded game file and exposes its game settings, teams and per-player details. The
 * constructor picks the expansion from the file extension and inflates the file into memory with
 * Decompress. It then reads the version string at a fixed offset and the settings list that
 * follows it, storing each key with a boxed float, int, bool or string value. For team games,
 * BuildTeams scans the raw bytes for a fixed pattern and reads two team records from there,
 * falling back to free-for-all when the pattern is absent. The properties and GetPlayerInfo then
 * read _settings on each call and turn stored codes into display text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;

namespace Torsario.Age3XRecRenamer.Model
{
    public class RecordedGame
    {
        #region Fields

        /// <summary>
        /// Byte count of the fixed file signature that Decompress checks before anything else.
        /// </summary>
        private readonly int _headerSize = 4;
        /// <summary>
        /// Byte count of the little-endian uncompressed length that follows the signature.
        /// </summary>
        private readonly int _lengthSize = 4;
        /// <summary>
        /// Expected first four bytes of the file; Decompress compares them one by one and rejects
        /// the file on the first mismatch.
        /// </summary>
        private readonly byte[] _recHeader = new byte[] { 0x6c, 0x33, 0x33, 0x74 };
        /// <summary>
        /// Indexed directly by a player's stored civ number, so positions with no name hold
        /// "Unknown" to keep later entries at their indices; GetPlayerInfo throws if the number
        /// falls outside the 22 entries.
        /// </summary>
        private readonly string[] _civilizations = new string[] {"Unknown", "Spanish", "British", "French", "Portuguese", "Dutch", "Russians", "Germans",
                                                                "Ottomans", "Unknown", "Unknown", "Unknown", "Unknown", "Unknown", "Unknown", "Iroquois",
                                                                "Sioux", "Aztecs", "Unknown", "Japanese", "Chinese", "Indian"};
        /// <summary>
        /// Shared by all instances and filled once by the static constructor; maps a raw version
        /// string to a short label.
        /// </summary>
        private static Dictionary<string, string> _patches;
        /// <summary>
        /// Built once by ReadGameSettings; values are boxed, so each property's unboxing cast must
        /// match the type the file stored for that key.
        /// </summary>
        private Dictionary<string, object> _settings;
        private string _team1Name;
        private string _team2Name;
        /// <summary>
        /// Team member ids as read by BuildTeams; capacity 4, and BuildTeams rejects any stored
        /// count above that. Unused slots stay 0.
        /// </summary>
        private int[] _team1Members = new int[4];
        private int[] _team2Members = new int[4];
        private string _gameVersion;
        private GameExpansion _gameExpansion;
        #endregion

        #region Constructor

        static RecordedGame()
        {
            // Exact-match lookup table: GameVersion replaces a version only when the whole trimmed
            // string is a key here, otherwise it returns the raw string.
            _patches = new Dictionary<string, string>();
            _patches.Add("4.0105.1007.3243", "AOE 1.01");
            _patches.Add("4.0105.1115.3250", "AOE 1.02");
            _patches.Add("4.0105.1209.3252", "AOE 1.03");
            _patches.Add("4.0106.0111.3262", "AOE 1.04");
            _patches.Add("4.0106.0221.3285", "AOE 1.05");
            _patches.Add("4.0106.0405.3294", "AOE 1.06");
            _patches.Add("4.0106.0510.3311", "AOE 1.07");
            _patches.Add("4.0106.0719.3329", "AOE 1.08");
            _patches.Add("4.0106.0831.3341", "AOE 1.09");
            _patches.Add("4.0106.1215.3348", "AOE 1.10");
            _patches.Add("4.0107.0220.3353", "AOE 1.11");
            _patches.Add("4.0107.0803.3365", "AOE 1.12");
            _patches.Add("5.0106.0906.0424", "TWC 1.00");
            _patches.Add("5.0106.1031.0428", "TWC 1.01");
            _patches.Add("5.0106.1215.0436", "TWC 1.02");
            _patches.Add("5.0107.0220.0441", "TWC 1.03");
            _patches.Add("5.0107.0803.0458", "TWC 1.04");
            _patches.Add("6.0107.0912.0014", "TAD 1.00");
        }

        private RecordedGame()
        {
        }

        public RecordedGame(string fileName)
        {
            // The comparison ignores case, so ".AGE3REC" also matches; this choice later drives
            // the version prefix length and team layout offsets.
            if (fileName.EndsWith(".age3rec", true, null))
            {
                _gameExpansion = GameExpansion.None;
            }
            else if (fileName.EndsWith(".age3Xrec", true, null))
            {
                _gameExpansion = GameExpansion.TheWarChiefs;
            }
            else if (fileName.EndsWith(".age3Yrec", true, null))
            {
                _gameExpansion = GameExpansion.TheAsianDynasties;
            }
            else
            {
                // Any other extension is refused before the file is opened.
                throw new ArgumentException("Invalid file type", "fileName");
            }

            // Everything after this works on the inflated bytes, never on the file stream.
            byte[] data = Decompress(fileName);

            using (MemoryStream ms = new MemoryStream(data))
            {
                // Order matters: ReadGameVersion seeks to an absolute offset, and ReadGameSettings
                // continues from wherever the version string ended.
                _gameVersion = ReadGameVersion(ms);
                _settings = ReadGameSettings(ms);

                // A missing "gamefreeforall" key throws here; BuildTeams may later flip the value
                // to true.
                if (!(bool)_settings["gamefreeforall"])
                {
                    // Receives both the array (for pattern scanning) and the stream (for reading
                    // at absolute offsets).
                    BuildTeams(data, ms);
                }
            }
        }

        #endregion

        #region Properties

        public string GameVersion
        {
            get
            {
                // Number of leading characters dropped from the stored version text, chosen by
                // expansion.
                int prefixLength;

                switch (_gameExpansion)
                {
                    case GameExpansion.None:
                        prefixLength = 9;
                        break;
                    case GameExpansion.TheWarChiefs:
                        prefixLength = 10;
                        break;
                    case GameExpansion.TheAsianDynasties:
                        prefixLength = 10;
                        break;
                    default:
                        prefixLength = 0;
                        break;
                }

                // For example, with prefix 10 a stored string of 10 leading characters plus
                // "5.0106.1215.0436" becomes "5.0106.1215.0436", which maps to "TWC 1.02". A
                // stored string shorter than the prefix makes Substring throw.
                string version = _gameVersion.Substring(prefixLength);

                if (_patches.ContainsKey(version))
                {
                    version = _patches[version];
                }

                return version;
            }
        }

        public string GameName
        {
            get
            {
                return (string)_settings["gamename"];
            }
        }

        public int GameNumPlayers
        {
            get
            {
                return (int)_settings["gamenumplayers"];
            }
        }

        public bool GameFreeForAll
        {
            get
            {
                return (bool)_settings["gamefreeforall"];
            }
        }

        public int GameHostTime
        {
            get
            {
                return (int)_settings["gamehosttime"];
            }
        }

        public string GameType
        {
            get
            {
                string gameType;
                int numberOfMinutes;

                // Older recordings may lack the treaty key, so absence is treated as 0 minutes.
                if (_settings.ContainsKey("gamenorush"))
                {
                    numberOfMinutes = (int)_settings["gamenorush"];
                }
                else
                {
                    numberOfMinutes = 0;
                }

                // Any positive treaty length overrides the mode, so a game with gamemodetype 1 and
                // gamenorush 20 reports "Treaty" here.
                if (numberOfMinutes > 0)
                {
                    gameType = "Treaty";
                }
                else
                {
                    switch ((int)_settings["gamemodetype"])
                    {
                        case 0:
                            gameType = "Supremacy";
                            break;
                        case 1:
                            gameType = "Deathmatch";
                            break;
                        default:
                            gameType = "Unknown";
                            break;
                    }
                }

                return gameType;
            }
        }

        /// <summary>
        /// Checks in a different order from GameType: mode 1 wins first, so gamemodetype 1 with
        /// gamenorush 20 gives "Classic" here while GameType gives "Treaty".
        /// </summary>
        public string GameRules
        {
            get
            {
                string gameRules;
                int gameType = (int)_settings["gamemodetype"];

                if (gameType == 1)
                {
                    gameRules = "Classic";
                }
                else
                {
                    int numberOfMinutes;

                    if (_settings.ContainsKey("gamenorush"))
                    {
                        numberOfMinutes = (int)_settings["gamenorush"];
                    }
                    else
                    {
                        numberOfMinutes = 0;
                    }

                    if (numberOfMinutes > 0)
                    {
                        // For example, gamenorush 40 gives "40 min. Treaty".
                        gameRules = string.Format("{0} min. Treaty", numberOfMinutes);
                    }
                    else if (_settings.ContainsKey("gametrademonopoly") && (bool)_settings["gametrademonopoly"])
                    {
                        gameRules = "Standard";
                    }
                    else
                    {
                        gameRules = "Classic";
                    }
                }

                return gameRules;
            }
        }

        public string GameMapName
        {
            get
            {
                return (string)_settings["gamemapname"];
            }
        }

        public bool GameIsCustomMap
        {
            get
            {
                return (bool)_settings["gameiscustommap"];
            }
        }

        public string GameFileName
        {
            get
            {
                return (string)_settings["gamefilename"];
            }
        }

        public string GameStartingAge
        {
            get
            {
                string startingAge;

                // The nomad flag takes precedence, so gamestartingage is not read at all when it
                // is set.
                if ((bool)_settings["gamenomadstart"])
                {
                    startingAge = "Nomad";
                }
                else
                {
                    switch ((int)_settings["gamestartingage"])
                    {
                        case 0:
                            startingAge = "Discovery Age";
                            break;
                        case 1:
                            startingAge = "Colonial Age";
                            break;
                        case 2:
                            startingAge = "Fortress Age";
                            break;
                        case 3:
                            startingAge = "Industrial Age";
                            break;
                        case 4:
                            startingAge = "Post-Industrial Age";
                            break;
                        case 5:
                            startingAge = "Imperial Age";
                            break;
                        case 6:
                            startingAge = "Post-Imperial Age";
                            break;
                        default:
                            startingAge = "Unknown Age";
                            break;
                    }
                }

                return startingAge;
            }
        }

        public string GameDifficulty
        {
            get
            {
                string gameDifficulty;

                switch ((int)_settings["gamedifficulty"])
                {
                    case 0:
                        gameDifficulty = "Sandbox";
                        break;
                    case 1:
                        gameDifficulty = "Easy";
                        break;
                    case 2:
                        gameDifficulty = "Moderate";
                        break;
                    case 3:
                        gameDifficulty = "Hard";
                        break;
                    case 4:
                        gameDifficulty = "Expert";
                        break;
                    default:
                        gameDifficulty = "Unknown";
                        break;
                }

                return gameDifficulty;
            }
        }

        public string GameSpeed
        {
            get
            {
                string gameSpeed;

                switch ((int)_settings["gamespeed"])
                {
                    case 0:
                        gameSpeed = "Slow";
                        break;
                    case 1:
                        gameSpeed = "Medium";
                        break;
                    case 2:
                        gameSpeed = "Fast";
                        break;
                    default:
                        gameSpeed = "Unknown";
                        break;
                }

                return gameSpeed;
            }
        }

        public bool GamehandicapMode
        {
            get
            {
                bool result;

                // The setting is stored as an int; any non-zero value counts as enabled.
                if ((int)_settings["gamehandicapmode"] != 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }
        }

        public bool GameAllowCheats
        {
            get
            {
                return (bool)_settings["gameallowcheats"];
            }
        }

        /// <summary>
        /// Null for free-for-all games, because BuildTeams does not run or finds no team data.
        /// </summary>
        public string Team1Name
        {
            get
            {
                return _team1Name;
            }
        }

        public int[] Team1Members
        {
            get
            {
                return _team1Members;
            }
        }

        public string Team2Name
        {
            get
            {
                return _team2Name;
            }
        }

        public int[] Team2Members
        {
            get
            {
                return _team2Members;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads keys named "gameplayer" + id + suffix, such as "gameplayer3name" for id 3; any
        /// absent key throws KeyNotFoundException.
        /// </summary>
        public PlayerInfo GetPlayerInfo(int playerId)
        {
            PlayerInfo pi = new PlayerInfo();
            string baseProperty = "gameplayer" + playerId.ToString();
            string playerName = (string)_settings[baseProperty + "name"];
            string clan = (string)_settings[baseProperty + "clan"];

            // A clan "ABC" with name "Bob" gives "[ABC] Bob"; an empty clan leaves just "Bob".
            if (clan != "")
            {
                pi.name = "[" + clan + "] " + playerName;
            }
            else
            {
                pi.name = playerName;
            }

            // Relies on the team arrays already filled by the constructor.
            pi.team = GetPlayerTeamName(playerId);
            pi.civ = _civilizations[(int)_settings[baseProperty + "civ"]];
            // Only 0 is "Human"; every other value is reported as "Computer".
            pi.type = ((int)_settings[baseProperty + "type"]) == 0 ? "Human" : "Computer";
            // The unboxing cast succeeds only if the file stored this key with type code 1, which
            // ReadSettingValue returns as a float.
            pi.handicap = (float)_settings[baseProperty + "handicap"];
            pi.powerRating = (string)_settings[baseProperty + "powerrating"];
            pi.totalXp = (string)_settings[baseProperty + "totalxp"];
            pi.winRatio = (string)_settings[baseProperty + "winratio"];
            pi.hcLevel = (int)_settings[baseProperty + "hclevel"];
            pi.homeCityName = (string)_settings[baseProperty + "homecityname"];
            pi.explorerName = (string)_settings[baseProperty + "explorername"];

            return pi;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// File layout read here: 4 signature bytes, a 4-byte little-endian uncompressed length, 2
        /// bytes that are skipped, then a deflate stream.
        /// </summary>
        private byte[] Decompress(string fileName)
        {
            byte[] lengthArray;
            int uncompressedLength;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] headerArray = new byte[_headerSize];

                // A file shorter than the signature is rejected rather than compared against a
                // partial buffer.
                if (fs.Read(headerArray, 0, _headerSize) != _headerSize)
                {
                    throw new ArgumentException("Invalid header size", "fileName");
                }

                for (int i = 0; i < _headerSize; i++)
                {
                    if (headerArray[i] != _recHeader[i])
                    {
                        throw new ArgumentException("Invalid header", "fileName");
                    }
                }

                lengthArray = new byte[_lengthSize];

                if (fs.Read(lengthArray, 0, _lengthSize) != _lengthSize)
                {
                    throw new ArgumentException("Invalid length", "fileName");
                }

                uncompressedLength = BitConverter.ToInt32(lengthArray, 0);

                // Negative lengths would make the copy loop end at once and return an empty array,
                // so they are refused here.
                if (uncompressedLength < 0)
                {
                    throw new ArgumentException("Invalid length", "fileName");
                }

                // DeflateStream decodes raw deflate data, so these two bytes are consumed before
                // the decoder is attached and never reach it.
                fs.ReadByte();
                fs.ReadByte();

                using (DeflateStream decompress = new DeflateStream(fs, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    // Reads are capped at the bytes still owed; for example, a length of 200000 is
                    // read as 81920, 81920 and 36160 bytes.
                    byte[] buffer = new byte[81920];
                    int remaining = uncompressedLength;
                    int read;

                    // The loop ends either when the promised length is reached or the decoder
                    // returns 0; any compressed data beyond the promised length is not read.
                    while (remaining > 0 && (read = decompress.Read(buffer, 0, Math.Min(buffer.Length, remaining))) > 0)
                    {
                        output.Write(buffer, 0, read);
                        remaining -= read;
                    }

                    // A non-zero remainder means the stream ran out early, so truncated data is an
                    // error rather than a short array.
                    if (remaining != 0)
                    {
                        throw new ArgumentException("Recorded game file size mismatch", "fileName");
                    }

                    return output.ToArray();
                }
            }
        }

        private string ReadGameVersion(Stream s)
        {
            // The version string is read at a fixed absolute offset in the inflated data,
            // independent of the current position.
            s.Seek(267, SeekOrigin.Begin);

            return ReadUnicodeString(s);
        }

        /// <summary>
        /// Expects the stream positioned just after the version string. Skips 16 bytes, scans
        /// forward to the first 0x4d byte, skips 15 more bytes and then 4, and reads key/value
        /// pairs from there.
        /// </summary>
        private Dictionary<string, object> ReadGameSettings(Stream s)
        {
            Dictionary<string, object> settings = new Dictionary<string, object>();
            const byte settingsDelimiter = 0x4d;
            byte[] buffer = new byte[16];
            int currentByte;

            if (s.Read(buffer, 0, 16) != 16)
            {
                throw new ArgumentException("Error reading recorded game file", "s");
            }

            do
            {
                // ReadByte returns -1 at end of stream, which stops the scan without a match.
                currentByte = s.ReadByte();
            } while ((currentByte >= 0) && (currentByte != settingsDelimiter));

            if (currentByte != settingsDelimiter)
            {
                throw new ArgumentException("Could not find settings delimiter", "s");
            }

            if (s.Read(buffer, 0, 15) != 15)
            {
                throw new ArgumentException("Error reading recorded game file", "s");
            }

            if (s.Read(buffer, 0, 4) != 4)
            {
                throw new ArgumentException("Error reading recorded game file", "s");
            }

            // The list has no count; it ends at the first key with zero length. A repeated key
            // keeps the later value because the indexer overwrites.
            while (true)
            {
                string key = ReadUnicodeString(s);

                if (key == "")
                {
                    break;
                }

                object value = ReadSettingValue(s);

                settings[key] = value;
            }

            return settings;
        }

        /// <summary>
        /// Each value is a 4-byte little-endian type code followed by its payload; an unrecognised
        /// code throws, since the payload size would be unknown and later keys could not be
        /// located.
        /// </summary>
        private object ReadSettingValue(Stream s)
        {
            byte[] recSettingTypeArray = new byte[4];

            if (s.Read(recSettingTypeArray, 0, 4) != 4)
            {
                throw new ArgumentException("Error retrieving setting type", "s");
            }

            int settingType = BitConverter.ToInt32(recSettingTypeArray, 0);

            switch (settingType)
            {
                case 1: //Single
                    return ReadFloat(s);
                case 2: // Int
                    return ReadInt32(s);
                case 5: // Boolean
                    return ReadBool(s);
                case 9: // Unicode string
                    return ReadUnicodeString(s);
                default:
                    throw new ArgumentException("Unknown type found in recorded game file", "s");
            }
        }

        /// <summary>
        /// Rebuilds the 4 little-endian bytes as a double bit by bit, then narrows it back to
        /// float.
        /// </summary>
        private float ReadFloat(Stream s)
        {
            byte[] floatArray = new byte[4];

            if (s.Read(floatArray, 0, 4) != 4)
            {
                throw new ArgumentException("Error retrieving Float from recorded game file", "s");
            }

            /* Single is encoded in IEEE 754 32-bit (Convert it to a Double 64-bit type)

            The IEEE 754 Float 32 layout:

            sign (1 bit): 
               1=negative, 0=positive

             exponent (8 bits): 
               E=0, no implicit bits, exponent = -127
               E=1..254, 1 implicit bit, exponent = E-127
               E=255, infinity or NaN

             mantissa (23 bits): 
               E=0, 23 bits, fraction = 0.b1b2...b23
               E=1..254, 24 bits, fraction = 1.b1b2...b23
               E=255, infinity or NaN (b1=1 implies NaN)

            The IEEE 754 Float 64 layout:

            sign (1 bit): 
               1=negative, 0=positive

             exponent (11 bits): 
               E=0, no implicit bits, exponent = -1023
               E=1..2046, 1 implicit bit, exponent = E-1023
               E=2047, infinity or NaN

             mantissa (52 bits): 
               E=0, 52 bits, fraction = 0.b1b2...b52
               E=1..2046, 53 bits, fraction = 1.b1b2...b52
               E=2047, infinity or NaN (b1=1 implies NaN)
            */

            int s_F = (floatArray[3] & 0x80) == 0x80 ? 1 : 0;
            // Unbiased exponent from the 8 bits spanning bytes 3 and 2; for 1.0f, stored as 00 00
            // 80 3F, this is 127 - 127 = 0.
            int e_F = (((floatArray[3] & 0x7F) << 1) | ((floatArray[2] & 0x80) >> 7)) - 0x7f;
            // The 23 fraction bits with the implicit leading 1 left out.
            int m_F = (floatArray[2] & 0x7F) << 16 | (floatArray[1] << 8) | floatArray[0];
            double result;

            // A stored exponent of 0 gives -127 here; with a zero fraction that is signed zero.
            if (e_F == -0x7f && m_F == 0)
            {
                if (s_F == 1)
                {
                    result = -0.0d;
                }
                else
                {
                    result = 0.0d;
                }
            }
            else if (e_F == -0x7f)
            {
                // A stored exponent of 0 with a non-zero fraction is a denormal, which this
                // conversion refuses instead of converting.
                throw new ArgumentException("Cannot handle denormalized numbers", "s");
            }
            else if (e_F == 0x80)
            {
                if (m_F == 0 && s_F == 1)
                {
                    result = Double.NegativeInfinity;
                }
                else if (m_F == 0)
                {
                    result = Double.PositiveInfinity;
                }
                else
                {
                    result = Double.NaN;
                }
            }
            else
            {
                byte[] dbytes = new byte[8];

                // Re-biases for double; for 1.0f this is 0 + 1023 = 0x3FF.
                int e_B = e_F + 0x3ff;

                // Sign plus the top 7 of the 11 exponent bits; for 1.0f this byte is 0x3F.
                dbytes[7] = (byte)(s_F << 7 | (e_B >> 4));
                // The 52-bit double mantissa is the 23-bit float mantissa shifted left by 29. The
                // top 4 bits land in byte 6, the next 8 in byte 5, the next 8 in byte 4 and the
                // last 3 in byte 3, and the remaining low bytes are zero, so no precision is lost.
                dbytes[6] = (byte)((e_B & 0x0F) << 4 | (m_F >> 19));
                dbytes[5] = (byte)((m_F >> 11) & 0xFF);
                dbytes[4] = (byte)((m_F >> 3) & 0xFF);

                // The low 3 fraction bits go into the top of this byte; for 1.0f bytes 6 to 0 are
                // F0 00 ... 00, giving the double 0x3FF0000000000000, which is 1.0.
                dbytes[3] = (byte)((m_F << 5) & 0xE0);
                dbytes[2] = 0x00;
                dbytes[1] = 0x00;
                dbytes[0] = 0x00;

                result = BitConverter.ToDouble(dbytes, 0);
            }

            return (float)result;
        }

        private bool ReadBool(Stream s)
        {
            // One byte per boolean; end of stream is the only failure, and any non-zero byte reads
            // as true.
            int intB = s.ReadByte();

            if (intB < 0)
            {
                throw new ArgumentException("Error retrieving Boolean from recorded game file", "s");
            }
            else if (intB == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private int ReadInt32(Stream s)
        {
            byte[] int32Array = new byte[4];

            if (s.Read(int32Array, 0, 4) != 4)
            {
                throw new ArgumentException("Error retrieving Int32 from recorded game file", "s");
            }

            // BitConverter follows machine byte order, which matches this little-endian file on
            // little-endian hosts.
            return BitConverter.ToInt32(int32Array, 0);
        }

        /// <summary>
        /// Strings are stored as a 4-byte character count followed by that many UTF-16
        /// little-endian code units.
        /// </summary>
        private string ReadUnicodeString(Stream s)
        {
            byte[] recStringLengthArray = new byte[4];

            if (s.Read(recStringLengthArray, 0, 4) != 4)
            {
                throw new ArgumentException("Error retrieving string length", "s");
            }

            // The count is widened to long before doubling, so a huge stored count cannot
            // overflow; for example, a count of 5 means 10 bytes.
            long stringLength = (long)BitConverter.ToInt32(recStringLengthArray, 0) * 2;

            // A length past the end of the stream is refused before any buffer is allocated; a
            // negative count falls through and yields an empty string.
            if (stringLength > s.Length - s.Position)
            {
                throw new ArgumentException("Error retrieving string from recorded game file", "s");
            }

            int realStringLength = (int)stringLength;
            string str = "";

            // Zero length returns the empty string, which ReadGameSettings uses as its end marker.
            if (realStringLength > 0)
            {
                byte[] recStringArray = new byte[realStringLength];

                if (s.Read(recStringArray, 0, realStringLength) != realStringLength)
                {
                    throw new ArgumentException("Error retrieving string from recorded game file", "s");
                }

                using (MemoryStream ms = new MemoryStream(recStringArray))
                {
                    using (StreamReader sr = new StreamReader(ms, Encoding.Unicode))
                    {
                        str = sr.ReadToEnd();
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Reads two team records: the first at the pattern offset from FindTeamsOffset, the second
        /// at a distance computed from the first record and the expansion.
        /// </summary>
        private void BuildTeams(byte[] data, MemoryStream ms)
        {
            int teamHeaderOffset;

            switch (_gameExpansion)
            {
                case GameExpansion.None:
                    // Per-expansion byte gap between the end of team 1's member list and team 2's
                    // record, as used in the seek below.
                    teamHeaderOffset = 76;
                    break;
                case GameExpansion.TheWarChiefs:
                    teamHeaderOffset = 94;
                    break;
                case GameExpansion.TheAsianDynasties:
                    teamHeaderOffset = 135;
                    break;
                default:
                    throw new System.InvalidOperationException();
            }

            int teamOffset = FindTeamsOffset(data);

            if (teamOffset > 0)
            {
                ms.Seek(teamOffset, SeekOrigin.Begin);
                _team1Name = ReadUnicodeString(ms);

                int numOfTeamMembers = ReadInt32(ms);

                // Guards the fixed 4-slot array, so a count of 5 throws instead of overrunning it.
                if (numOfTeamMembers < 0 || numOfTeamMembers > _team1Members.Length)
                {
                    throw new ArgumentException("Invalid number of team members", "data");
                }

                for (int i = 0; i < numOfTeamMembers; i++)
                {
                    _team1Members[i] = ReadInt32(ms);
                }

                // Absolute seek past team 1's name bytes and members; for example, a 6-character
                // name with 2 members in a TWC file lands at teamOffset + 4 + 12 + 8 + 94 =
                // teamOffset + 118.
                ms.Seek(teamOffset + 4 + _team1Name.Length * 2 + numOfTeamMembers * 4 + teamHeaderOffset, SeekOrigin.Begin);

                if (_gameExpansion == GameExpansion.None)
                {
                    // Base-game files carry 14 extra bytes before the second team record.
                    ms.Seek(14, SeekOrigin.Current);
                }

                _team2Name = ReadUnicodeString(ms);
                numOfTeamMembers = ReadInt32(ms);

                if (numOfTeamMembers < 0 || numOfTeamMembers > _team2Members.Length)
                {
                    throw new ArgumentException("Invalid number of team members", "data");
                }

                for (int i = 0; i < numOfTeamMembers; i++)
                {
                    _team2Members[i] = ReadInt32(ms);
                }
            }
            else
            {
                // Without team data the game is reclassified, so GameFreeForAll and GetPlayerInfo
                // then report it as free-for-all.
                _settings["gamefreeforall"] = true;
            }
        }

        /// <summary>
        /// Linear search for the first match of a fixed 12-byte pattern; on a hit the result points
        /// 24 bytes past the match start, and on no hit it is -1.
        /// </summary>
        private int FindTeamsOffset(byte[] data)
        {
            int teamOffset = -1;
            byte[] scanData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x03, 0x00, 0x00, 0x00, 0x00, 0x01, 0x54, 0x45 };
            int scanPatternLength = scanData.Length;
            int scanLimit = data.Length - scanPatternLength;

            for (int i = 0; i < scanLimit; i++)
            {
                bool found = true;

                for (int j = 0; j < scanPatternLength; j++)
                {
                    if (scanData[j] != data[i + j])
                    {
                        found = false;
                        break;
                    }
                }

                if (found == true)
                {
                    teamOffset = i;
                    break;
                }
            }

            // A match at index 0 is left as 0, which BuildTeams treats the same as no match.
            if (teamOffset > 0)
            {
                teamOffset = teamOffset + 24;
            }

            return teamOffset;
        }

        private string GetPlayerTeamName(int playerId)
        {
            string teamName;

            if ((bool)_settings["gamefreeforall"])
            {
                teamName = "[Free For All]";
            }
            else
            {
                // Membership is decided only from team 1; any id not found there is assigned to
                // team 2.
                int result = Array.IndexOf(_team1Members, playerId);

                if (result >= 0)
                {
                    teamName = _team1Name;
                }
                else
                {
                    teamName = _team2Name;
                }
            }

            return teamName;
        }
        #endregion

        #region Enumerations

        /// <summary>
        /// Chosen once from the file extension; selects the version prefix length and the team
        /// record offsets.
        /// </summary>
        private enum GameExpansion
        {
            None = 0,
            TheWarChiefs = 1,
            TheAsianDynasties = 2
        }

        #endregion

        #region Structures

        /// <summary>
        /// Display-ready values for one player, filled by GetPlayerInfo from the "gameplayer" keys,
        /// with the name already prefixed by the clan tag when one is set.
        /// </summary>
        public struct PlayerInfo
        {
            public string name;
            public string team;
            public string civ;
            public string type;
            public float handicap;
            public string powerRating;
            public string totalXp;
            public string winRatio;
            public int hcLevel;
            public string homeCityName;
            public string explorerName;
        }

        #endregion

    }
}
