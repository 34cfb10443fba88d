/*
 * Drives the Rename form as a user would: it fills text boxes, check boxes and the field list,
 * clicks buttons and reads the proposed new name. Controls are looked up by Name through Find. A
 * dialog that blocks in a modal loop is handled by scheduling the action with RunWhileModal before
 * the blocking call. All tests share Settings.Default and the user.config files behind it, so the
 * constructor clears them and the assembly turns off parallel test runs. Most tests work on a form
 * that Show opens without blocking.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torsario.Age3XRecRenamer.View.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torsario.Age3XRecRenamer.Tests
{
    public class RenameFormTests : IDisposable
    {
        private readonly string _folder = RecordedGameFile.NewFolder();
        /// <summary>
        /// One team game, P1 and P3 against P2 and P4 on texas, used by every test.
        /// </summary>
        private readonly string _file;

        public RenameFormTests()
        {
            // Starts as on a first run: the settings that the tests saved are deleted.
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Looks one level under each company folder for settings folders whose names start
            // with the test assembly's name and an underscore, and deletes each one recursively.
            foreach (string company in Directory.GetDirectories(data))
            {
                foreach (string folder in Directory.GetDirectories(company, "Torsario.Age3XRecRenamer.Tests_*"))
                {
                    Directory.Delete(folder, true);
                }
            }
            // Reload drops any values Settings.Default already holds in memory, so the defaults
            // apply even after an earlier test in this process saved others.
            Settings.Default.Reload();
            _file = RecordedGameFile.Write(Path.Combine(_folder, "game.age3Yrec"),
                RecordedGameFile.Game(4, false), new[] { 1, 3 }, new[] { 2, 4 });
        }

        public void Dispose()
        {
            // Only the recorded game folder is removed here; saved settings stay until the next
            // constructor clears them.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartOpensDialogOnTheFileWithItsNewName()
        {
            string fileName = null, newName = null;
            bool renameEnabled = false;
            // Scheduled first, because the entry point's ShowDialog does not return until the
            // action clicks the close button.
            RunWhileModal(() =>
            {
                // Single fails unless exactly one Rename form is open.
                Form form = Application.OpenForms.OfType<View.Rename>().Single();
                fileName = Find<TextBox>(form, "fileNameTextBox").Text;
                newName = Find<TextBox>(form, "newNameTextBox").Text;
                renameEnabled = Find<Button>(form, "renameButton").Enabled;
                Find<Button>(form, "closeButton").PerformClick();
            });

            // Calls the view assembly's Main with the file as its only argument, as a command line
            // would.
            typeof(View.Rename).Assembly.EntryPoint.Invoke(null, new object[] { new[] { _file } });

            Assert.Equal(_file, fileName);
            // With the default separators and fields, the teams are joined with + and _vs_,
            // followed by the map and then the mode, all joined with _.
            Assert.Equal("P1+P3_vs_P2+P4_texas_Supremacy", newName);
            Assert.True(renameEnabled);
            // A path that does not exist gives an empty new name and a disabled rename button.
            using (var form = Show(_file + ".missing"))
            {
                Assert.Equal("", Find<TextBox>(form, "newNameTextBox").Text);
                Assert.False(Find<Button>(form, "renameButton").Enabled);
            }
        }

        [Fact]
        public void OpenShowsPickedFiles()
        {
            using (var form = Show(""))
            {
                // Types two names into the open dialog and clicks its Open button.
                RunWhileModal(() =>
                {
                    // The test expects the open dialog to be a managed Form, the last one opened,
                    // with an editable combo box for names and a button labelled Open.
                    Form dialog = Application.OpenForms.Cast<Form>().Last();
                    // Two quoted copies of the same path select two files.
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown)
                        .Text = "\"" + _file + "\" \"" + _file + "\"";
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                });

                // Opens the dialog modally; the click returns once the timer's action has pressed
                // Open.
                Find<Button>(form, "openFileButton").PerformClick();

                // With more than one file, both boxes show [Multiple files] instead of a name, and
                // renaming stays enabled.
                Assert.Equal("[Multiple files]", Find<TextBox>(form, "fileNameTextBox").Text);
                Assert.Equal("[Multiple files]", Find<TextBox>(form, "newNameTextBox").Text);
                Assert.True(Find<Button>(form, "renameButton").Enabled);
            }
        }

        [Fact]
        public void PreviewFollowsTextBoxesAndCivilization()
        {
            using (var form = Show(_file))
            {
                // Each text change is expected to refresh the preview at once, with no button
                // click.
                Find<TextBox>(form, "prefixTextBox").Text = "pre-";
                Find<TextBox>(form, "fieldSeparatorTextBox").Text = ".";
                Find<TextBox>(form, "playerSeparatorTextBox").Text = "&";
                Find<TextBox>(form, "teamSeparatorTextBox").Text = "-";
                Find<TextBox>(form, "suffixTextBox").Text = "-post";
                Find<CheckBox>(form, "includeCivCheckBox").Checked = true;

                // Trace: the prefix pre-, then players joined by &, each with its civ in brackets,
                // the teams joined by -, the fields by ., then the suffix -post.
                Assert.Equal("pre-P1(Spanish)&P3(French)-P2(British)&P4(Portuguese).texas.Supremacy-post",
                    Find<TextBox>(form, "newNameTextBox").Text);
            }
        }

        [Fact]
        public void FieldsMoveAndTurnOff()
        {
            using (var form = Show(_file))
            {
                var list = Find<CheckedListBox>(form, "fieldsListBox");
                var up = Find<Button>(form, "moveUpButton");
                var down = Find<Button>(form, "moveDownButton");

                // The default order is Teams, Map, Mode; the first item cannot move up and the
                // last cannot move down.
                list.SelectedIndex = 0;
                Assert.False(up.Enabled);
                Assert.True(down.Enabled);
                // Teams moves below Map, giving Map, Teams, Mode.
                down.PerformClick();
                Assert.Equal("texas_P1+P3_vs_P2+P4_Supremacy", Find<TextBox>(form, "newNameTextBox").Text);

                // Index 2 is Mode; moving it up gives Map, Mode, Teams, and unchecking Map, now
                // first, leaves Mode then Teams.
                list.SelectedIndex = 2;
                Assert.True(up.Enabled);
                Assert.False(down.Enabled);
                up.PerformClick();
                list.SetItemChecked(0, false);
                Assert.Equal("Supremacy_P1+P3_vs_P2+P4", Find<TextBox>(form, "newNameTextBox").Text);
            }
        }

        [Fact]
        public void InvalidCharacterMarksTheBoxAndKeepsIt()
        {
            using (var form = Show(_file))
            {
                var prefix = Find<TextBox>(form, "prefixTextBox");
                prefix.Text = "a:b";
                var e = new CancelEventArgs();

                // Validating is raised only on a focus change, so the protected OnValidating is
                // called through reflection with an event argument the test can inspect.
                typeof(Control).GetMethod("OnValidating", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(prefix, new object[] { e });

                // The error provider is a private field, read by reflection to check the message
                // set on the prefix box.
                var errors = (ErrorProvider)typeof(View.Rename).GetField("invalidCharacterErrorProvider",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // A cancelled Validating keeps the focus in the box, so the invalid text stays
                // there to be corrected.
                Assert.True(e.Cancel);
                Assert.Contains("cannot contain", errors.GetError(prefix));
            }
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndShownAgain()
        {
            var form = Show(_file);
            Find<TextBox>(form, "prefixTextBox").Text = "pre-";
            Find<TextBox>(form, "teamSeparatorTextBox").Text = "-v-";
            Find<CheckBox>(form, "includeCivCheckBox").Checked = true;
            Find<CheckBox>(form, "deleteOldFileCheckBox").Checked = true;
            var list = Find<CheckedListBox>(form, "fieldsListBox");
            // Moves Mode above Map, giving Teams, Mode, Map; Teams is then unchecked.
            list.SelectedIndex = 2;
            Find<Button>(form, "moveUpButton").PerformClick();
            list.SetItemChecked(0, false);
            // Closing the form is expected to save the settings.
            form.Close();

            // Reload makes the next read come from the saved user.config, so the second form sees
            // what was written rather than cached values.
            Settings.Default.Reload();

            using (form = Show(_file))
            {
                Assert.Equal("pre-", Find<TextBox>(form, "prefixTextBox").Text);
                Assert.Equal("-v-", Find<TextBox>(form, "teamSeparatorTextBox").Text);
                Assert.True(Find<CheckBox>(form, "includeCivCheckBox").Checked);
                Assert.True(Find<CheckBox>(form, "deleteOldFileCheckBox").Checked);
                Assert.Equal(new object[] { "Teams", "Mode", "Map" },
                    Find<CheckedListBox>(form, "fieldsListBox").Items.Cast<object>().ToArray());
                // Teams is unchecked, so only Mode and Map remain, joined by the default _ after
                // the prefix.
                Assert.Equal("pre-Supremacy_texas", Find<TextBox>(form, "newNameTextBox").Text);
            }
        }

        private static View.Rename Show(string fileName)
        {
            // Show returns at once, unlike ShowDialog, so the test can work on the form; the
            // caller disposes it.
            var form = new View.Rename(fileName);
            form.Show();
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too; Single throws unless exactly one control has the
            // name.
            return (T)form.Controls.Find(name, true).Single();
        }

        // Runs the action once the next modal loop is running.
        private static void RunWhileModal(Action action)
        {
            // A Windows Forms timer ticks on the UI thread from whichever message loop is running,
            // a modal form's own loop included, so the action runs inside that loop after about
            // 200 ms.
            var timer = new Timer { Interval = 200 };
            // Disposing the timer on its first tick stops it, so the action runs only once.
            timer.Tick += (s, e) => { timer.Dispose(); action(); };
            timer.Start();
        }
    }
}
