/*
 * Tests Controller.Rename on generated files. The tests cover renaming into the same folder with
 * and without deleting the original, and the name built for a free-for-all game with invalid
 * characters. They also cover the failure for an unknown field and the empty name for a missing
 * file.
 */
using System;
using System.IO;
using Xunit;

namespace Torsario.Age3XRecRenamer.Tests
{
    public class RenameTests : IDisposable
    {
        /// <summary>
        /// The default field order, with all fields enabled unless a test passes its own order.
        /// </summary>
        private static readonly string[] Fields = { "Teams", "Map", "Mode" };
        private readonly string _folder = RecordedGameFile.NewFolder();
        private readonly Controller.Rename _rename = new Controller.Rename();

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void RenamesCopyInItsOwnFolderKeepingOrDeletingTheOriginal()
        {
            string file = RecordedGameFile.Write(Path.Combine(_folder, "game.age3Yrec"),
                RecordedGameFile.Game(4, false), new[] { 1, 3 }, new[] { 2, 4 });
            // The new name keeps the extension and lands in the file's own folder.
            string renamed = Path.Combine(_folder, "P1+P3_vs_P2+P4_texas_Supremacy.age3Yrec");

            _rename.RenameRecordedGames(new[] { file }, "", "_", "+", "_vs_", "", false, false,
                Fields, new[] { true, true, true });
            Assert.True(File.Exists(renamed));
            Assert.True(File.Exists(file));

            // Renaming again to the same name fails with a plain Exception while the earlier copy
            // exists.
            Exception e = Assert.Throws<Exception>(() => _rename.RenameRecordedGames(new[] { file },
                "", "_", "+", "_vs_", "", false, false, Fields, new[] { true, true, true }));
            Assert.Contains("already contains a file named", e.Message);

            File.Delete(renamed);
            // The same call with deleteOldFile set to true: the copy is made and the original is
            // removed.
            _rename.RenameRecordedGames(new[] { file }, "", "_", "+", "_vs_", "", false, true,
                Fields, new[] { true, true, true });
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FreeForAllNameJoinsEveryPlayerAndStripsInvalidCharacters()
        {
            string file = RecordedGameFile.Write(Path.Combine(_folder, "ffa.age3Xrec"), RecordedGameFile.Game(3, true));

            // Trace: the characters :, <, | and ? are dropped, so the prefix becomes ab and the
            // suffix becomes empty. Map is off. Each free-for-all player stands alone, joined by
            // vs, with civs included.
            string name = _rename.BuildNewFileName(file, "a:b<", "_", "+", "|vs|", "?", true,
                new[] { "Mode", "Map", "Teams" }, new[] { true, false, true });

            Assert.Equal("ab" + "Supremacy_P1(Spanish)vsP2(British)vsP3(French)", name);
        }

        [Fact]
        public void UnknownFieldFailsAndMissingFileGivesNoName()
        {
            string file = RecordedGameFile.Write(Path.Combine(_folder, "ffa.age3Xrec"), RecordedGameFile.Game(2, true));

            Assert.Throws<Exception>(() => _rename.BuildNewFileName(file, "", "_", "+", "_vs_", "", false,
                new[] { "Date" }, new[] { true }));
            // A file that does not exist gives an empty name, not an exception.
            Assert.Equal("", _rename.BuildNewFileName(Path.Combine(_folder, "none.age3Xrec"), "", "_", "+",
                "_vs_", "", false, Fields, new[] { true, true, true }));
        }
    }
}
