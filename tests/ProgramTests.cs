/*
 * Tests the launcher's argument checks and its reading of a tab size from a properties file. Each
 * test points the static Program.globalProps at a temp or missing file, since it is shared by
 * every test, then calls a Program method through Boxes. It asserts both the return value and the
 * captions of any message boxes that were shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ChkBoxCtrl {
    public class ProgramTests {
        /// <summary>
        /// GoodArgsNeedsTheSciteCommandLine shows that dropping the final quoted 0 from this line
        /// makes GoodArgs reject the file.
        /// </summary>
        const string Command = @"command.3.*=\\fileserver.example\Calc Tools\ChkBoxCtrl.exe ""$(FilePath)"" ""$(SelectionStartColumn)"" ""$(SelectionEndColumn)"" ""$(SelectionStartLine)"" ""$(SelectionEndLine)"" ""0""";
        const string TabSize4 = "# Indentation\ntabsize=4";

        //Runs the call, closing each message box it opens; returns the captions of those boxes.
        static List<string> Boxes(Action call) {
            var captions = new List<string>();
            // A modal message box still pumps the UI message loop, so this Windows Forms timer
            // keeps ticking and closes the box while call is blocked.
            using (var timer = new Timer { Interval = 100 }) {
                timer.Tick += (s, e) => {
                    // ToList takes a copy because Close removes the form from OpenForms while the
                    // loop is running.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList()) {
                        captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                call();
            }
            return captions;
        }

        static string Props(string text) {
            // Writes the text to a new temp file and returns its path, for GetTabSize, GoodArgs or
            // globalProps to read.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void MainShowsComingSoonNotice() {
            // Main is not public, so it is found and invoked by reflection.
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var captions = Boxes(() => main.Invoke(null, new object[] { new string[0] }));
            Application.DoEvents(); //Takes the quit that Main's Application.Exit leaves for the next box.
            Assert.Equal(new[] { "Check Box Control: Coming soon to a computer near you..." }, captions);
        }

        [Fact]
        public void SingleArgumentMustBeRubyFile() {
            bool launch = true;
            // The extension check ignores case, so .RBW passes with no box.
            Assert.Empty(Boxes(() => launch = Program.ProcessArgs(new[] { @"C:\code\app.RBW" })));
            Assert.True(launch);
            Assert.Equal(new[] { "Error" }, Boxes(() => launch = Program.ProcessArgs(new[] { "app.txt" })));
            Assert.False(launch);
        }

        [Fact]
        public void SciteArgumentsGetTabSizeFromProperties() {
            Program.globalProps = Props(Command + "\n" + TabSize4);
            var args = new[] { "app.rbw", "1", "2", "3", "4", "0" };
            bool launch = false;
            Assert.Empty(Boxes(() => launch = Program.ProcessArgs(args)));
            Assert.True(launch);
            // ProcessArgs replaces the sixth argument, "0", with the tab size read from the
            // properties file.
            Assert.Equal("4", args[5]);
        }

        [Theory]
        [InlineData(null, "app.rbw")]
        [InlineData(TabSize4, "app.rbw")]
        [InlineData(Command + "\n" + TabSize4, "app.rb")]
        [InlineData(Command, "app.rbw")]
        public void BadSciteInvocationIsRefused(string props, string file) {
            // The four cases are: a missing file, a tab size but no command line, an .rb file, and
            // a command line with no tab size.
            Program.globalProps = props == null ? "missing.properties" : Props(props);
            bool launch = true;
            Assert.Equal(new[] { "Error" }, Boxes(() => launch = Program.ProcessArgs(new[] { file, "1", "2", "3", "4", "0" })));
            Assert.False(launch);
        }

        [Fact]
        public void TabSizeIsReadUnderIndentationHeading() {
            int tabSize = 0;
            // Heading and key match ignoring case and spaces, and a tabsize line above the heading
            // is skipped, so 3 is read.
            Assert.Empty(Boxes(() => tabSize = Program.GetTabSize(Props("tabsize=2\n  # INDENTATION\n Tab Size = 3\n"))));
            Assert.Equal(3, tabSize);
        }

        [Theory]
        [InlineData("# Indentation\n#~tabsize=4", 8, "Warning")]
        [InlineData("# Indentation\ntabsize=0", 8, "Warning")]
        [InlineData("tabsize=4\n# Indentation", 0, null)]
        public void TabSizeCommentedOutZeroOrMissing(string props, int expected, string box) {
            int tabSize = -1;
            // A tab size that is commented out or zero warns and falls back to 8. A tab size found
            // only above the heading yields 0 with no box.
            Assert.Equal(box == null ? new string[0] : new[] { box }, Boxes(() => tabSize = Program.GetTabSize(Props(props))));
            Assert.Equal(expected, tabSize);
        }

        [Fact]
        public void GoodArgsNeedsTheSciteCommandLine() {
            Assert.True(Program.GoodArgs(Props("x=1\n" + Command + "\n")));
            Assert.False(Program.GoodArgs(Props(Command.Replace(@" ""0""", ""))));
        }
    }
}
