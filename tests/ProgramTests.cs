/*
 * Tests of the program's jobs through its own Main, run as a child process of the launcher that
 * stands in for the running SOLIDWORKS (or alone), and of the rules the catalog rests on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace RenvaLix.Tests
{
    public class ProgramTests
    {
        static readonly Type Program = Type.GetType("RenvaLix.Program, RenvaLix", true);
        /// <summary>
        /// Resolved four directories above the test assembly's folder, so it depends on where the
        /// build puts the test output.
        /// </summary>
        static readonly string Template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "Part.prtdot");

        /// <summary>
        /// Calls a private static method of Program; out arguments come back in args.
        /// </summary>
        static object Call(string name, params object[] args)
        {
            // Invoke writes out parameters back into the args array, which is how the Radii test
            // reads its two results.
            return Program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// Runs the program, or the launcher that runs it, as a child process with its input
        /// redirected, and returns its exit code and what it printed.
        /// </summary>
        static int Run(string exe, out string output, params string[] args)
        {
            string line = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\"";
            foreach (string a in args)
            {
                line += " \"" + a + "\"";
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", line);
            start.UseShellExecute = false;
            // Input is redirected but never written, so the child gets a pipe instead of the test
            // runner's console.
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                // All output is read before WaitForExit so that the child cannot stall on a full
                // pipe; carriage returns are dropped so that assertions written with \n also match
                // Windows line endings.
                output = p.StandardOutput.ReadToEnd().Replace("\r", "");
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a folder no
            // other run uses.
            string dir = Path.Combine(Path.GetTempPath(), "renvalix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The --list lines under one library and type, as size and description.
        /// </summary>
        static Dictionary<string, string> Listed(string libraryAndType)
        {
            string output;
            Run("RenvaLix.exe", out output, "--list");
            Dictionary<string, string> sizes = new Dictionary<string, string>();
            foreach (string line in output.Split('\n'))
            {
                // The trailing backslash keeps a type whose name only starts with the given text
                // from matching.
                if (line.StartsWith(libraryAndType + "\\", StringComparison.Ordinal))
                {
                    // Size and description are separated by two spaces, e.g. "Valreto EN\SHS EN
                    // 10219\40 x 40 x 3  SHS 40x40x3" gives "40 x 40 x 3" mapped to "SHS 40x40x3";
                    // a repeated size makes Add throw.
                    string[] parts = line.Substring(libraryAndType.Length + 1).Split(new string[] { "  " }, StringSplitOptions.None);
                    sizes.Add(parts[0], parts[1]);
                }
            }
            return sizes;
        }

        [Fact]
        public void ListPrintsEveryCatalogSectionEnBeforeAsme()
        {
            string output;
            Assert.Equal(0, Run("RenvaLix.exe", out output, "--list"));
            string[] lines = output.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // --list must print exactly one line beyond the catalog's entries.
            Assert.Equal(((System.Collections.ICollection)Call("Catalog")).Count, lines.Length - 1);
            Assert.Contains("Valreto EN\\SHS EN 10219\\40 x 40 x 3  SHS 40x40x3", lines);
            int lastEn = 0;
            int firstAsme = 0;
            for (int i = lines.Length - 1; i > 0; i--)
            {
                lastEn = lastEn == 0 && lines[i].StartsWith("Valreto EN\\", StringComparison.Ordinal) ? i : lastEn;
                firstAsme = lines[i].StartsWith("Valreto ASME\\", StringComparison.Ordinal) ? i : firstAsme;
            }
            Assert.True(lastEn > 0 && lastEn < firstAsme);
        }

        [Fact]
        public void BuildsEnFlatBarsThenSkipsThemUnlessOverwrite()
        {
            string dir = NewFolder();
            Dictionary<string, string> bars = Listed("Valreto EN\\Flat bar EN 10058");
            string output;
            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--library", "EN", "--only", "fl", dir));
            string type = Path.Combine(dir, "Valreto EN", "Flat bar EN 10058");
            // Exactly one file per listed size, and nothing else in the type folder.
            Assert.Equal(bars.Count, Directory.GetFiles(type).Length);
            foreach (KeyValuePair<string, string> bar in bars)
            {
                string part = File.ReadAllText(Path.Combine(type, bar.Key + ".sldlfp"));
                Assert.Contains("Contour closed", part);
                Assert.DoesNotContain("Contour open", part);
                // The trailing \n makes the description match in full, not as a prefix of a longer
                // one.
                Assert.Contains("Property Description = " + bar.Value + "\n", part);
            }

            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--library", "EN", "--only", "fl", dir));
            // Without --overwrite, the second run must count every existing file and write none.
            Assert.Contains("0 profiles written, " + bars.Count + " already there, 0 failed.", output);

            string first = Path.Combine(type, "15 x 3.sldlfp");
            // Emptying the file proves that --overwrite really rewrites it, since the description
            // is checked again below.
            File.WriteAllText(first, "");
            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--library", "EN", "--only", "fl", "--overwrite", dir));
            Assert.Contains(bars.Count + " profiles written, 0 already there, 0 failed.", output);
            Assert.Contains("Property Description = FL 15x3", File.ReadAllText(first));
        }

        [Fact]
        public void LibraryAndOnlyChooseTheSections()
        {
            string dir = NewFolder();
            string output;
            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--library", "ASME", "--only", "hss", dir));
            Assert.Equal(new string[] { Path.Combine(dir, "Valreto ASME") }, Directory.GetDirectories(dir));
            string[] types = Directory.GetDirectories(Path.Combine(dir, "Valreto ASME"));
            Array.Sort(types);
            // Sorting removes any dependence on the file system's order; "hss" has to select both
            // HSS types.
            Assert.Equal(new string[] { "HSS rectangular", "HSS square" }, Array.ConvertAll(types, Path.GetFileName));
            foreach (string file in Directory.GetFiles(dir, "*.sldlfp", SearchOption.AllDirectories))
            {
                Assert.DoesNotContain("Contour open", File.ReadAllText(file));
            }
            // 4 x 2 x 1/4: outer corner radius 2t, inner t, both arcs centred 1/4 in inside the corner.
            string tube = File.ReadAllText(Path.Combine(dir, "Valreto ASME", "HSS rectangular", "4 x 2 x 0.25.sldlfp"));
            // Values are centre, start, end and direction in metres: half-width 2 in = 0.0508 and
            // half-height 1 in = 0.0254, and the centre (0.0381, -0.0127) lies 0.0127 (2t) inside
            // both, so the outer arc runs from the bottom face to the side face.
            Assert.Contains("Arc 0.0381 -0.0127 0 0.0381 -0.0254 0 0.0508 -0.0127 0 1", tube);
            // The inner arc shares the centre with radius t = 0.00635, so it ends on the inner
            // faces at y -0.01905 and x 0.04445.
            Assert.Contains("Arc 0.0381 -0.0127 0 0.0381 -0.01905 0 0.04445 -0.0127 0 1", tube);

            string en = NewFolder();
            // The options are given in a different order here and must still select only the EN
            // library.
            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--only", "shs", "--library", "EN", en));
            Assert.Equal(new string[] { Path.Combine(en, "Valreto EN") }, Directory.GetDirectories(en));
            Assert.Contains("Property Standard = EN 10219-2", File.ReadAllText(Path.Combine(en, "Valreto EN", "SHS EN 10219", "40 x 40 x 3.sldlfp")));
        }

        [Fact]
        public void FolderAndTemplateComeFromSolidworksPreferences()
        {
            string dir = NewFolder();
            string output;
            // No output folder is given, so the folder comes from preference 29; the missing first
            // entry has to be passed over in favour of the existing one.
            Assert.Equal(0, Run("Launcher.exe", out output, "--default-template", Template, "--profile-folders", Path.Combine(dir, "missing") + ";" + dir, "--library", "EN", "--only", "rd"));
            Assert.Contains("Writing to: " + dir, output);
            Assert.True(File.Exists(Path.Combine(dir, "Valreto EN", "Round bar EN 10060", "25.sldlfp")));

            string none = NewFolder();
            // Without a default template preference the run exits 3 before writing anything.
            Assert.Equal(3, Run("Launcher.exe", out output, "--library", "EN", "--only", "rd", none));
            Assert.Contains("No default part template is set", output);
            Assert.Empty(Directory.GetFileSystemEntries(none));
        }

        [Fact]
        public void TemplateWithoutReferencePlaneFailsEverySection()
        {
            string dir = NewFolder();
            string template = Path.Combine(dir, "origin-only.prtdot");
            File.WriteAllText(template, "Origin Origin\n");
            string output;
            // Exit code 1 reports failed sections; the template is given by --template instead of
            // the preference.
            Assert.Equal(1, Run("Launcher.exe", out output, "--template", template, "--library", "EN", "--only", "sq", dir));
            Assert.Contains("  FAILED Square bar EN 10059\\8: no reference plane in the template", output);
            // Every one of the 18 EN square bar sizes fails.
            Assert.Contains("0 profiles written, 0 already there, 18 failed.", output);
            Assert.Empty(Directory.GetFiles(dir, "*.sldlfp", SearchOption.AllDirectories));
        }

        [Fact]
        public void WithoutSolidworksRunningExitsTwo()
        {
            string output;
            // Run without the launcher, Marshal.GetActiveObject is not patched, so the program
            // finds no SOLIDWORKS and exits 2.
            Assert.Equal(2, Run("RenvaLix.exe", out output, "--library", "EN", NewFolder()));
            Assert.Contains("SOLIDWORKS is not running.", output);
        }

        [Fact]
        public void NamesFollowTheRulesInTheirComments()
        {
            Assert.Equal("3", Call("N", 3.0));
            Assert.Equal("2.5", Call("N", 2.5));
            Assert.Equal("21.3", Call("N", 21.3));
            Assert.Equal("0.083", Call("D", 0.083));
            Assert.Equal("2.5", Call("D", 2.5));
            // D keeps at most three decimals, so 0.1875 rounds to 0.188.
            Assert.Equal("0.188", Call("D", 0.1875));
            Assert.Equal("1/2", Call("Frac", 0.5));
            Assert.Equal("1-1/4", Call("Frac", 1.25));
            // Frac goes to the nearest sixteenth: 5.563 is closest to 5.5625, giving 5-9/16.
            Assert.Equal("5-9/16", Call("Frac", 5.563));
            Assert.Equal("3/8", Call("Frac", 0.375));
            Assert.Equal("2", Call("Frac", 2.0));
        }

        [Fact]
        public void RadiiStepUpAboveSixAndTenKeepingTheWall()
        {
            // Each case is wall, outer radius, inner radius: a 5 wall gives 2t and t, 8 gives 2.5t
            // and 1.5t, 12 gives 3t and 2t, so outer minus inner always equals the wall.
            double[][] cases = new double[][] { new double[] { 5, 10, 5 }, new double[] { 8, 20, 12 }, new double[] { 12, 36, 24 } };
            foreach (double[] c in cases)
            {
                // The two 0.0 slots are the out parameters, filled in by Invoke.
                object[] args = new object[] { c[0], 0.0, 0.0 };
                Call("Radii", args);
                Assert.Equal(c[1], (double)args[1], 9);
                Assert.Equal(c[2], (double)args[2], 9);
                Assert.Equal(c[0], (double)args[1] - (double)args[2], 9);
            }
        }
    }
}
