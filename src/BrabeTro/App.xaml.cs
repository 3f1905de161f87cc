/*
 * Reads the command-line options at startup, then either shows a help box and exits or builds the
 * main window and hands it the parsed settings. The lambdas in the option set write into local
 * variables, and only values that were actually supplied are copied onto the window, so the
 * window's own fields keep their values for anything omitted. A parse error ends the application
 * with code 1, and help ends it with code 0.
 */
using System;
using System.Linq;
using System.Windows;
using Mono.Options;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Resolves referenced assemblies through Costura before any window is made.
        /// </summary>
        static App()
        {
            Costura.AssemblyLoader.Attach();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // default parameter values
            string input = "";
            // An empty string means the option was not given; each of these is applied below only
            // when its length is non-zero.
            string outputPath = "";
            string format = "";
            string compression = "";
            // -1 lies outside the 0.0 to 1.0 range and marks quality as not given, so passing -1
            // explicitly has the same effect as leaving it out.
            double quality = -1;
            bool shouldShowHelp = false;
            bool shouldShowCopy = false;

            // parse parameters from command line
            var p = new OptionSet()
            {
                { "i|input=", "source workspace .sws file(s)", i => input = i },
                { "o|output=", "destination folder to output converted files", o => outputPath = o },
                { "f|format=", "output format (aperio, bigtif, tif or easyzoom)",  f => format = f },
                { "c|compression=", "compression type (jpeg or none)", c => compression = c },
                { "q|quality=", "quality level, 0.0 lowest fidelity, 1.0 highest fidelity (greatest file size)", (double q) => quality = q },
                { "y|copy", "enable copy workspace button",  y => shouldShowCopy = y != null },
                { "h|help", "show this message and exit", h => shouldShowHelp = h != null }
            };
            // Mono.Options accepts -, -- and / prefixes, which is why the help text can show
            // /name=value; a value that cannot be converted, such as a non-numeric quality, raises
            // OptionException.
            try
            {
                p.Parse(e.Args);
            }
            catch (OptionException ex)
            {
                Console.WriteLine(ex.Message);
                this.Shutdown(1);
                // Shutdown does not end this handler, so this return is what keeps a window from
                // being built.
                return;
            }

            // show help dialog if -h or --help is passed
            if( shouldShowHelp )
            {
                // Every {0} becomes Environment.NewLine in the Format call below, so {0}{0} leaves
                // a blank line.
                string helpText = "Usage: LorreVia.exe /input=\"workspace .sws file\" /output=\"destination folder\" /format=\"output format\" /compression=\"compression type\" /quality=\"value\" /copy /help {0}{0}";
                helpText += "Example:{0}";
                helpText += "LorreVia.exe /input=\"C:\\MyScan1.sws;C:\\MyScan2.sws\" /output=\"C:\\Conversions\" /compression=\"jpeg\" /quality=\"0.8\"{0}{0}";
                helpText += "Parameter details:{0}";
                helpText += "/input, the source workspace .sws file(s) separated by semi-colon ';'{0}";
                helpText += "/output, the output directory for converted files{0}";
                helpText += "/format, one of \"aperio\", \"bigtif\", \"tif\", \"easyzoom\"{0}";
                helpText += "/compression, one of \"jpeg\", \"none\"{0}";
                helpText += "/quality, value from 0.0 (lowest fidelity) to 1.0 (highest fidelity){0}";
                helpText += "/copy, enable workspace copy button in user interface{0}";
                helpText += "/help, show this message and exit";

                MessageBox.Show(String.Format(helpText, Environment.NewLine));
                this.Shutdown(0);
                return;
            }

            MainWindow mw = new MainWindow();
            if (input.Length > 0)
            {
                char[] charSeparators = new char[] { ';' };
                // For example, "C:\\a.sws;C:\\b.sws" gives two names, while a trailing or doubled
                // ';' adds empty entries that are passed on as they are.
                string[] filenamesToLoad = input.Split(charSeparators);
                mw.filenamesToLoad = filenamesToLoad;
            }
            // Unlike the settings below, this is always assigned, so the button stays off unless
            // -y or --copy was given.
            mw.showCopyButton = shouldShowCopy;
            if( outputPath.Length > 0 ) { mw._outputPath = outputPath; }
            if( format.Length > 0 ) { mw._format = FormatItem.StringToEnum(format); }
            if( compression.Length > 0 ) { mw._compression = CompressionItem.StringToEnum(compression); }
            if( quality != -1 ) { mw._quality = quality; }
            mw.Show();
        }
    }
}
