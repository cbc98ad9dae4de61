using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ChkBoxCtrl {
    static class Program {
        //Get the C:\ruby\scite\SciTEGlobal.properties full path.
        public static string globalProps = @"C:\ruby\scite\SciTEGlobal.properties";

        //Pop up a message alert box to user with default messages based on SciTE startup script problems.
        public static void ProcessSciteStartupErrors(String errType, int errNum, string var) {
            // The order of the entries is the errNum contract for callers (0 to 5). Entry 4 is
            // formatted on every call, and a null var inserts nothing.
            string[] msgAry = {
                "  Application was started from an editor buffer that does not belong to\n"
               +"  a Ruby code file.\n\n"
               +"  Application will be aborted.",
                
                "  Application was started from a SciTE buffer using invalid\n"
               +"  SciTEGlobal.properties file arguments.\n\n"
               +"You should see the following entry in the SciTEGlobal.properties file for the command number assigned to this application - currently command 3:\n\n"
               +"command.3.*=\\\\fileserver.example\\FormsProgramming\\Shared Code\\Calc Tools\\ChkBoxCtrl.exe \"$(FilePath)\" \"$(SelectionStartColumn)\" \"$(SelectionEndColumn)\" \"$(SelectionStartLine)\" \"$(SelectionEndLine)\" \"0\"\n\n"
               +"Whitespace is required between arguments.\n\n"
               +"You can not invoke this application from SciTE, use instead as a stand alone application where you can first copy your selection to the Clipboard.\n\n"
               +"Application will be aborted.",
                
                "  Application could not locate the C:\\ruby\\scite\\SciTEGlobal.properties\n"
               +"  file which is needed to read the tab size value.\n\n"
               +"You can not invoke this application from SciTE, use instead as a stand alone application where you can first copy your selection to the Clipboard.\n\n"
               +"Application will be aborted.",
     
                "  Application could not locate the tab size value from\n"
               +"  C:\\ruby\\scite\\SciTEGlobal.properties.\n\n"
               +" You can not invoke this application from SciTE, use instead as a stand\n" 
               +" alone application where you first copy your selection to the Clipboard.\n\n" 
               +" Application will be aborted.",

                string.Format(
                "  Tab size value from C:\\ruby\\scite\\SciTEGlobal.properties {0}"
                +" -  Application will default to a tab size value of 8.\n\n"
                +" If this default tab size does not retrieve the selected text correctly use\n"
                +" this application as a stand alone tool where you can copy your\n"
                +" selection to the Clipboard."
                , var),
                "  Application was started from Visual Studio Code editor buffer and is\n"
               +"  missing the \"RC\" second parameter to indicate Read Clipboard.\n\n"
               +"  Application will be aborted."
            };

            // Only an errType of exactly "Error" gets the error icon; any other text gets the
            // warning icon.
            MessageBox.Show(
                               msgAry[errNum]
                               , errType
                               , MessageBoxButtons.OK
                               , errType == "Error" ? MessageBoxIcon.Error : MessageBoxIcon.Warning
                           );
        }

        //Read the SciTEGlobal file for a valid tab size value returned as an integer.
        public static int GetTabSize(String file) {
            String line; 
            bool indentStartFound = false;
            // 0 means no tab size was found.
            int tabsize = 0;

            try {
                using (var sr = new StreamReader(file)) {

                    while ((line = sr.ReadLine()) != null) { //Read all throw the SciTEGlobal file.
                        // Removing whitespace and uppercasing makes "# Indentation" match as
                        // "#INDENTATION" and "tabsize = 4" match as "TABSIZE=4".
                        line = Regex.Replace(line.ToUpper(), @"[\n\r\t ]", ""); //Strip out all \n,\r,\t,spaces, convert to UPPERCASE. The older technique of [ \n\r\t]+" doesn't work.
                        
                        // The heading must come before the tab size line. Tab size lines that
                        // appear before it are skipped.
                        if (Regex.IsMatch(line, @"^#INDENTATION$")) { //Looking for an indentation heading.
                            indentStartFound = true;
                        } else if (Regex.IsMatch(line, @"^#~?TABSIZE=")) { //Looking for a commented out tab size heading.
                            if (indentStartFound) { //Found the indentation heading so it doesn't matter what the tabsize heading is, use the default value.
                                // A commented-out tab size after the heading ends the search with
                                // a warning and the default of 8.
                                ProcessSciteStartupErrors("Warning", 4, "is\n  commented out ");
                                tabsize = 8; 
                                break; //Dead end, did not find the tab size assignment, default to 8.
                            }
                        } else if (Regex.IsMatch(line, @"^TABSIZE=\d+$")) { //Looking for assignment of the tab size value to use.
                            if (indentStartFound) { //If there is an indentation start heading
                                // The pattern above already allows only digits, so TryParse fails
                                // only when the value overflows Int32; it then leaves 0, which the
                                // next check turns into the default of 8.
                                Int32.TryParse(line.Split('=')[1], out tabsize); //Read the tab size value from the SciTEGlobal.properties file.

                                if (tabsize == 0) {
                                    ProcessSciteStartupErrors("Warning", 4, "is set\n  to 0");
                                    tabsize = 8;
                                }

                                break; //Signal the while loop to end since the correct indentation started heading and the tab size value were both found.
                            }
                        }
                    }
                }
                
            } catch (IOException e) {
                MessageBox.Show(e.ToString(), "File could not be read.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            } catch (Exception e) {
                MessageBox.Show(e.ToString());
            }

            // Returns 0 when the file can't be read, has no indentation heading, or has no tab
            // size line after it. ProcessArgs treats 0 as error 3.
            return tabsize;
        }

        //Read the SciTEGlobal.properties file for the correct command invocation arguments string.
        public static bool GoodArgs(String file) {
            string line;
            // Stays false when the file can't be read or no line matches.
            bool passed = false;

            try {
                using (var sr = new StreamReader(file)) {
                    
                    while ((line = sr.ReadLine()) != null) { //Read all the lines from the SciTEGlobal.properties file.
                        //  x  command\.\d+\.\*=   x  .+\\   x ChkBoxCtrl\.exe   x  \s+   x  "\$\(FilePath\)"  x  \s+  x  "\$\(SelectionStartColumn\)"  x  \s+  x  "\$\(SelectionEndColumn\)"  x   \s+  x  "\$\(SelectionStartLine\)"  x  \s+  x  "\$\(SelectionEndLine\)"  x  \s+  x  "0"  x  \s*$ 
                        if (Regex.IsMatch(line, @"^command\.\d+\.\*=.+\\ChkBoxCtrl\.exe\s+""\$\(FilePath\)""\s+""\$\(SelectionStartColumn\)""\s+""\$\(SelectionEndColumn\)""\s+""\$\(SelectionStartLine\)""\s+""\$\(SelectionEndLine\)""\s+""0""\s*$")) {

                            // The loop keeps reading after a match, so any one matching line
                            // anywhere in the file is enough. The command number may be any
                            // digits, and the exe path must end in a backslash.
                            passed = true; //SciTEGlobal.properties file was read and the arguments appear to be correct, authorize further processing.
                        }
                    }
                }
                
            } catch (IOException e) {
                MessageBox.Show(e.ToString(), "File could not be read.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            } catch (Exception e) {
                MessageBox.Show(e.ToString());
            }

            return passed;
        }

        //Inspect the invocation arguments.
        public static bool ProcessArgs(String[] args) {
            bool launch = false;

            // Exactly one argument means stand-alone use. Any other count, including none, goes
            // down the SciTE path below.
            if (args.Length == 1 ) { //Handles the stand alone Check Box Tool single argument version.
                if (Regex.IsMatch(args[0].ToLower(), @".+\.(rb|rbw)$")) {
                    launch = true; //File is a Ruby Command file, authorize further processing.
                } else {
                    ProcessSciteStartupErrors("Error", 0, null);
                }

            } else if (File.Exists(globalProps)) { //Handles the SciTE file in the sixth argument version.
                if (GoodArgs(globalProps)) { //Reads the SciTEGlobal.properties file and verifyies the arguments are the ones generated by the invocationg SciTE buffer.
                    // This path accepts only .rbw, while the single argument path also accepts
                    // .rb.
                    if (Regex.IsMatch(args[0].ToLower(), @".+\.rbw$")) {
                        int tabSize = GetTabSize(globalProps);

                        if (tabSize > 0) {
                            // Overwrites the sixth argument, the "0" placeholder from the SciTE
                            // command line, with the tab size. This needs at least six arguments
                            // and changes the caller's array in place.
                            args[5] = tabSize.ToString();
                            launch = true;  //File is a Ruby Command file, and a valid SciTEGlobal.properties file exists, authorize further processing.
                        } else {
                            ProcessSciteStartupErrors("Error", 3, null); //There is a problem getting the tab size value from the SciTEGlobal.properties file.
                        }
                    } else {
                            ProcessSciteStartupErrors("Error", 0, null); //Arguments are not Ruby Command file type. 
                    }
                } else {
                    ProcessSciteStartupErrors("Error", 1, null); //Not a stand alone call; and no valid arguments to indicate it was the SciTE buffer.
                }
            } else {
                    ProcessSciteStartupErrors("Error", 2, null); //Missing the SciTEGlobal.properties file.
            }

            return launch;
        }

        /// The main entry point for the application.
        [STAThread]
        static void Main(string[] args) {
            // SetCompatibleTextRenderingDefault must run before any window is created, so both
            // calls stay ahead of the message box.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MessageBox.Show(
                                 "The JavaScript version of Check Box Control is not yet available."
                                 , "Check Box Control: Coming soon to a computer near you..."
                                 , MessageBoxButtons.OK
                                 , MessageBoxIcon.Information
                            );

                    Application.Exit();
        }
    }
}
