/*
 * Connects to a running SOLIDWORKS instance, settles the output folder, library choice and part
 * template, then builds one profile file for each catalog section that is not already on disk.
 * Main parses the arguments and fills any missing values from Connect, DefaultFolder, AskLibrary
 * and the default-template preference, in that order. It then walks the list from Catalog, which
 * calls AddAsme for the inch sections, filters it by Kind and library, and passes each remaining
 * section to Build. Build's result is counted into the summary and the exit code. The catalog
 * holds every dimension in millimetres, converting inch sizes through Inch, and names sections
 * with N, D and Frac. The remaining helpers are sketch and document utilities over the SOLIDWORKS
 * API.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace RenvaLix
{
    // Command-line tool: builds Valreto weldment profile libraries inside a
    // running SOLIDWORKS through the SOLIDWORKS COM API.
    internal static partial class Program
    {
        /// <summary>
        /// En and Asme serve both as library folder names under the output folder and as the values
        /// Main compares Section.Library against; changing one renames its folder and the name
        /// shown in the closing hint.
        /// </summary>
        const string En = "Valreto EN";
        const string Asme = "Valreto ASME";
        /// <summary>
        /// Millimetres per inch; every inch-sized catalog entry is multiplied by this, so all
        /// Section dimensions end up in millimetres.
        /// </summary>
        const double Inch = 25.4;
        /// <summary>
        /// Preference index passed to GetUserPreferenceStringValue in DefaultFolder, which treats
        /// the returned string as a semicolon-separated folder list.
        /// </summary>
        const int WeldmentProfilePaths = 29;

        /// <summary>
        /// The running object table and a bind context are needed only when --pid selects one
        /// SOLIDWORKS process among several.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable rot);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx ctx);

        /// <summary>
        /// The COM calls into SOLIDWORKS are made from this single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Console.WriteLine("Valreto profile libraries for SOLIDWORKS weldments (valreto.com)");

            // A null here means the option was not given, and each is filled later from
            // SOLIDWORKS, the console or a default. A pid of 0 means attaching to whichever
            // instance GetActiveObject returns.
            string folder = null;
            string only = null;
            string template = null;
            string choice = null;
            int pid = 0;
            bool overwrite = false;

            // Options that take a value consume the next argument through ++i, and only when one
            // exists. Any argument not matched becomes the output folder, so if several are given
            // the last one wins.
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--pid" && i + 1 < args.Length)
                {
                    pid = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (a == "--only" && i + 1 < args.Length)
                {
                    only = args[++i];
                }
                else if (a == "--overwrite")
                {
                    overwrite = true;
                }
                else if (a == "--template" && i + 1 < args.Length)
                {
                    template = args[++i];
                }
                else if (a == "--library" && i + 1 < args.Length)
                {
                    choice = args[++i];
                }
                else if (a == "--list")
                {
                    // --list prints the catalog and exits at once without connecting to
                    // SOLIDWORKS, ignoring any later arguments. Each line shows library\type\size,
                    // which is the relative path a profile would get, minus its extension.
                    foreach (Section s in Catalog())
                    {
                        Console.WriteLine(s.Library + "\\" + s.Type + "\\" + s.Size + "  " + s.Description);
                    }
                    return 0;
                }
                else
                {
                    folder = a;
                }
            }

            // Connecting comes before the folder and template are settled, because both defaults
            // are read from the SOLIDWORKS user preferences.
            SldWorks sw = Connect(pid);
            if (sw == null)
            {
                Console.WriteLine("SOLIDWORKS is not running. Start SOLIDWORKS, then run this program again.");
                Pause();
                return 2;
            }

            if (folder == null)
            {
                folder = DefaultFolder(sw);
            }

            if (choice == null)
            {
                choice = AskLibrary();
            }

            // Any choice other than EN or ASME selects both libraries. "EN" gives true/false,
            // "ASME" gives false/true, and "all" (AskLibrary's default) or something like "both"
            // gives true/true.
            bool wantEn = !string.Equals(choice, "ASME", StringComparison.OrdinalIgnoreCase);
            bool wantAsme = !string.Equals(choice, "EN", StringComparison.OrdinalIgnoreCase);

            Console.WriteLine("Writing to: " + folder);

            // An explicit --template skips the preference lookup but still has to exist on disk. A
            // failing preference call leaves the empty string, which ends the run with exit code
            // 3.
            if (template == null)
            {
                template = "";
                try { template = sw.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart) ?? ""; } catch { }
            }
            if (template.Length == 0 || !File.Exists(template))
            {
                Console.WriteLine("No default part template is set in SOLIDWORKS (Tools > Options > Default Templates).");
                Pause();
                return 3;
            }
            Console.WriteLine("Part template: " + template);

            int built = 0;
            int present = 0;
            int failed = 0;

            foreach (Section s in Catalog())
            {
                // --only matches Kind case-insensitively across both libraries. For example,
                // "--only fl" keeps the EN and ASME flat bars and nothing else.
                if (only != null && !string.Equals(only, s.Kind, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (s.Library == En && !wantEn)
                {
                    continue;
                }
                if (s.Library == Asme && !wantAsme)
                {
                    continue;
                }
                // The target path is folder\Library\Type\Size.sldlfp, so SHS 40x40x3 goes to
                // "<library>\SHS EN 10219\40 x 40 x 3.sldlfp". Size and Type strings therefore
                // have to stay valid file and folder names.
                string dir = Path.Combine(folder, s.Library, s.Type);
                string path = Path.Combine(dir, s.Size + ".sldlfp");
                // An existing file is counted as present and left alone unless --overwrite was
                // given, so a repeated run builds only what is missing.
                if (File.Exists(path) && !overwrite)
                {
                    present++;
                    continue;
                }
                // Directories are created only for sections about to be built. CreateDirectory
                // also creates the output folder and any missing parents, such as the fallback
                // folder under Documents.
                Directory.CreateDirectory(dir);
                // Build reports success with null and failure with a message. A failed section is
                // counted and printed, and the loop carries on with the next one.
                string err = Build(sw, template, s, path);
                if (err == null)
                {
                    built++;
                    Console.WriteLine("  " + s.Type + "\\" + s.Size);
                }
                else
                {
                    failed++;
                    Console.WriteLine("  FAILED " + s.Type + "\\" + s.Size + ": " + err);
                }
            }

            Console.WriteLine();
            Console.WriteLine(built + " profiles written, " + present + " already there, " + failed + " failed.");
            // With both libraries, the literal closes and reopens a quote in its middle, so the
            // printed line names each library inside its own quotes.
            string libs = wantEn && wantAsme ? "Valreto EN\" or \"Valreto ASME" : (wantEn ? En : Asme);
            Console.WriteLine("In SOLIDWORKS: Structural Member > Standard \"" + libs + "\". If it is not listed, add the folder");
            Console.WriteLine("  " + folder);
            Console.WriteLine("under Tools > Options > File Locations > Weldment Profiles.");
            Console.WriteLine("Cutting plans from these cut lists: CutOptimizer, https://valreto.com/?utm_source=profiles&utm_medium=tool");
            Pause();
            // Exit codes are 0 when nothing failed and 1 when at least one section failed. Earlier
            // returns give 2 when SOLIDWORKS is not running and 3 when there is no usable
            // template.
            return failed == 0 ? 0 : 1;
        }

        /// <summary>
        /// Returns "EN", "ASME" or "all" to match the comparisons in Main. An empty answer, any
        /// other key, or a non-interactive run all give "all".
        /// </summary>
        static string AskLibrary()
        {
            // A hidden window or redirected input keeps the default of both libraries.
            if (Environment.UserInteractive && !Console.IsInputRedirected)
            {
                Console.WriteLine("Which library?  1 = Valreto EN (metric, EN 10219 / EN 10058 ...)   2 = Valreto ASME (inch, pipe, HSS, bar)   3 = both");
                Console.Write("Enter 1, 2 or 3 [3]: ");
                string key = (Console.ReadLine() ?? "").Trim();
                if (key == "1")
                {
                    return "EN";
                }
                if (key == "2")
                {
                    return "ASME";
                }
            }
            return "all";
        }

        /// <summary>
        /// Waits for Enter only in an interactive session whose input is not redirected, so
        /// scripted runs are never blocked.
        /// </summary>
        static void Pause()
        {
            if (Environment.UserInteractive && !Console.IsInputRedirected)
            {
                Console.WriteLine("Press Enter to close.");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// With pid 0, GetActiveObject fetches the instance registered under the
        /// SldWorks.Application ProgID, and any failure, such as none running, gives null. With a
        /// pid, the running object table is searched for the moniker named "SolidWorks_PID_" plus
        /// that number, e.g. SolidWorks_PID_4712. Null is returned if no moniker matches or the
        /// object is not a SldWorks.
        /// </summary>
        static SldWorks Connect(int pid)
        {
            if (pid == 0)
            {
                try
                {
                    return (SldWorks)Marshal.GetActiveObject("SldWorks.Application");
                }
                catch
                {
                    return null;
                }
            }

            IRunningObjectTable rot;
            if (GetRunningObjectTable(0, out rot) != 0)
            {
                return null;
            }
            IBindCtx ctx;
            if (CreateBindCtx(0, out ctx) != 0)
            {
                return null;
            }
            IEnumMoniker en;
            rot.EnumRunning(out en);
            IMoniker[] mon = new IMoniker[1];
            // Next fetches one moniker per call and returns 0 while one was delivered, so the loop
            // stops at the end of the table.
            while (en.Next(1, mon, IntPtr.Zero) == 0)
            {
                string name;
                mon[0].GetDisplayName(ctx, null, out name);
                if (name == "SolidWorks_PID_" + pid.ToString(CultureInfo.InvariantCulture))
                {
                    object app;
                    rot.GetObject(mon[0], out app);
                    return app as SldWorks;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the configured entries in order, trimmed, skipping blanks and folders that do not
        /// exist. If none qualifies, or the preference cannot be read, the result is a "Weldment
        /// profiles" folder under the user's Documents, which need not exist yet.
        /// </summary>
        static string DefaultFolder(SldWorks sw)
        {
            string paths = "";
            try { paths = sw.GetUserPreferenceStringValue(WeldmentProfilePaths) ?? ""; } catch { }
            foreach (string one in paths.Split(';'))
            {
                string p = one.Trim();
                if (p.Length == 0 || !Directory.Exists(p))
                {
                    continue;
                }
                // Take the first configured folder we can write to.
                try
                {
                    // Any exception while writing or deleting the probe, such as access denied,
                    // moves on to the next entry. The probe is removed before the folder is
                    // returned, so no file is left behind.
                    string probe = Path.Combine(p, ".valreto-write-test");
                    File.WriteAllText(probe, "");
                    File.Delete(probe);
                    return p;
                }
                catch
                {
                    continue;
                }
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Weldment profiles");
        }

        /// <summary>
        /// Makes one profile part from the template: a sketch of the section centred on the origin
        /// of the first reference plane, the section's Description and Standard as file custom
        /// properties, saved to path. Returns null on success and a short message on failure. The
        /// document is closed in every case, and a failed one is never saved.
        /// </summary>
        static string Build(SldWorks sw, string template, Section s, string path)
        {
            ModelDoc2 doc = (ModelDoc2)sw.NewDocument(template, 0, 0, 0);
            if (doc == null)
            {
                return "no document from the template";
            }
            try
            {
                Feature plane = FirstPlane(doc);
                if (plane == null)
                {
                    return "no reference plane in the template";
                }
                plane.Select2(false, 0);
                SketchManager sm = doc.SketchManager;
                sm.InsertSketch(true);
                Sketch sketch = sm.ActiveSketch;

                // The catalog is in millimetres and the API takes metres.
                double b = s.B / 1000.0;
                double h = s.H / 1000.0;
                double t = s.T / 1000.0;
                if (s.Kind == "SHS" || s.Kind == "RHS" || s.Kind == "HSS")
                {
                    double ro = s.Ro;
                    double ri = s.Ri;
                    if (s.Kind != "HSS")
                    {
                        Radii(s.T, out ro, out ri);
                    }
                    RoundedRect(sm, b, h, ro / 1000.0);
                    RoundedRect(sm, b - 2.0 * t, h - 2.0 * t, ri / 1000.0);
                }
                else if (s.Kind == "CHS" || s.Kind == "PIPE")
                {
                    sm.CreateCircleByRadius(0, 0, 0, b / 2.0);
                    sm.CreateCircleByRadius(0, 0, 0, b / 2.0 - t);
                }
                else if (s.Kind == "FL" || s.Kind == "SQ")
                {
                    RoundedRect(sm, b, h, 0);
                }
                else if (s.Kind == "RD")
                {
                    sm.CreateCircleByRadius(0, 0, 0, b / 2.0);
                }
                sm.InsertSketch(true);
                string err = CheckClosed(sketch);
                if (err != null)
                {
                    return err;
                }

                CustomPropertyManager m = doc.Extension.get_CustomPropertyManager("");
                ClearProperties(m);
                m.Add3("Description", (int)swCustomInfoType_e.swCustomInfoText, s.Description, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
                m.Add3("Standard", (int)swCustomInfoType_e.swCustomInfoText, s.Standard, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);

                int errors = 0;
                int warnings = 0;
                if (!doc.Extension.SaveAs(path, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
                {
                    return "save failed, error " + errors.ToString(CultureInfo.InvariantCulture);
                }
                return null;
            }
            finally
            {
                sw.CloseDoc(doc.GetTitle());
            }
        }

        /// <summary>
        /// Deletes every custom property held by the manager, and a null manager does nothing.
        /// GetNames should give an object array of names; anything else, such as null, deletes
        /// nothing.
        /// </summary>
        static void ClearProperties(CustomPropertyManager m)
        {
            if (m == null)
            {
                return;
            }
            object names = m.GetNames();
            if (names is object[])
            {
                foreach (object n in (object[])names)
                {
                    m.Delete2((string)n);
                }
            }
        }

        // The first reference plane in the tree, whatever the template calls it.
        static Feature FirstPlane(ModelDoc2 doc)
        {
            // Walks the feature tree from FirstFeature through GetNextFeature and compares type
            // names, so the match does not depend on the plane's display name. Returns null when
            // no feature has that type.
            Feature f = (Feature)doc.FirstFeature();
            while (f != null)
            {
                if (f.GetTypeName2() == "RefPlane")
                {
                    return f;
                }
                f = (Feature)f.GetNextFeature();
            }
            return null;
        }

        static string CheckClosed(Sketch sketch)
        {
            // The sketch needs at least one contour, and every contour must be closed.
            object o = sketch.GetSketchContours();
            // A result that is not an object array, or an empty one, counts as having no contour.
            // The first open contour found ends the check with a message; null means the sketch
            // passed.
            if (!(o is object[]) || ((object[])o).Length == 0)
            {
                return "no closed contour";
            }
            foreach (object c in (object[])o)
            {
                if (!((SketchContour)c).IsClosed())
                {
                    return "open contour";
                }
            }
            return null;
        }

        /// <summary>
        /// Corner radii are multiples of the wall t, stepping up above 6 and 10: t = 5 gives ro 10
        /// and ri 5, t = 8 gives 20 and 12, t = 12 gives 36 and 24. In every branch ro minus ri
        /// equals t, so outer and inner corner arcs share a centre and the wall stays uniform
        /// around the bend.
        /// </summary>
        static void Radii(double t, out double ro, out double ri)
        {
            if (t <= 6.0)
            {
                ro = 2.0 * t; ri = 1.0 * t;
            }
            else if (t <= 10.0)
            {
                ro = 2.5 * t; ri = 1.5 * t;
            }
            else
            {
                ro = 3.0 * t; ri = 2.0 * t;
            }
        }

        // Rectangle centred on the origin, corners rounded to r when r > 0.
        static void RoundedRect(SketchManager sm, double w, double h, double r)
        {
            // Each side stops r short of the corners, and each arc is centred r inside a corner,
            // running counterclockwise (+1) from the end of one side to the start of the next, so
            // the eight segments close into one loop. For w 40, h 20, r 5: x = 20, y = 10, the
            // bottom side runs from -15 to 15, and the first arc is centred at (15, -5) from (15,
            // -10) to (20, -5). r must not exceed half the smaller side.
            double x = w / 2.0;
            double y = h / 2.0;
            if (r <= 0.0)
            {
                sm.CreateLine(-x, -y, 0, x, -y, 0);
                sm.CreateLine(x, -y, 0, x, y, 0);
                sm.CreateLine(x, y, 0, -x, y, 0);
                sm.CreateLine(-x, y, 0, -x, -y, 0);
                return;
            }
            sm.CreateLine(-x + r, -y, 0, x - r, -y, 0);
            sm.CreateArc(x - r, -y + r, 0, x - r, -y, 0, x, -y + r, 0, +1);
            sm.CreateLine(x, -y + r, 0, x, y - r, 0);
            sm.CreateArc(x - r, y - r, 0, x, y - r, 0, x - r, y, 0, +1);
            sm.CreateLine(x - r, y, 0, -x + r, y, 0);
            sm.CreateArc(-x + r, y - r, 0, -x + r, y, 0, -x, y - r, 0, +1);
            sm.CreateLine(-x, y - r, 0, -x, -y + r, 0);
            sm.CreateArc(-x + r, -y + r, 0, -x, -y + r, 0, -x + r, -y, 0, +1);
        }

        /// <summary>
        /// Up to two decimals with the invariant dot and trailing zeros dropped: 3 gives "3", 2.5
        /// gives "2.5", 21.3 gives "21.3". These strings name the EN sections and so become file
        /// names.
        /// </summary>
        static string N(double v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // --------------------------------------------------------------
        // The catalog

        static List<Section> Catalog()
        {
            // Builds a fresh list on each call: EN sections in table order first, then the ASME
            // ones from AddAsme. This order is the order in which Main builds profiles and --list
            // prints them. Each EN table pairs a size with its thicknesses, and every pair yields
            // one Section in millimetres.
            List<Section> list = new List<Section>();

            // Square HSS, EN 10219-2, widths 20-300 mm.
            object[] sqw = new object[] {
                20, new double[] {2, 2.5},
                25, new double[] {2, 2.5, 3},
                30, new double[] {2, 2.5, 3},
                35, new double[] {2, 3},
                40, new double[] {2, 2.5, 3, 4},
                50, new double[] {2, 2.5, 3, 4, 5},
                60, new double[] {2, 2.5, 3, 4, 5},
                70, new double[] {3, 4, 5},
                80, new double[] {3, 4, 5, 6},
                90, new double[] {3, 4, 5, 6},
                100, new double[] {3, 4, 5, 6, 8},
                120, new double[] {4, 5, 6, 8, 10},
                140, new double[] {4, 5, 6, 8, 10},
                150, new double[] {4, 5, 6, 8, 10},
                160, new double[] {4, 5, 6, 8, 10},
                180, new double[] {5, 6, 8, 10},
                200, new double[] {5, 6, 8, 10, 12},
                250, new double[] {6, 8, 10, 12},
                300, new double[] {6, 8, 10, 12}
            };
            for (int i = 0; i < sqw.Length; i += 2)
            {
                double side = Convert.ToDouble(sqw[i], CultureInfo.InvariantCulture);
                foreach (double t in (double[])sqw[i + 1])
                {
                    list.Add(new Section {
                        Library = En, Kind = "SHS", Type = "SHS EN 10219",
                        Standard = "EN 10219-2",
                        B = side, H = side, T = t,
                        Size = N(side) + " x " + N(side) + " x " + N(t),
                        Description = "SHS " + N(side) + "x" + N(side) + "x" + N(t)
                    });
                }
            }

            // Rectangular HSS, EN 10219-2.
            object[] rect = new object[] {
                "30x20", new double[] {2, 2.5, 3}, "40x20", new double[] {2, 2.5, 3},
                "40x30", new double[] {2, 2.5, 3}, "50x20", new double[] {2, 3},
                "50x25", new double[] {2, 2.5, 3}, "50x30", new double[] {2, 2.5, 3, 4},
                "60x20", new double[] {2, 3}, "60x30", new double[] {2, 2.5, 3, 4},
                "60x40", new double[] {2, 2.5, 3, 4}, "70x40", new double[] {3, 4},
                "70x50", new double[] {3, 4}, "80x40", new double[] {2, 2.5, 3, 4, 5},
                "80x50", new double[] {3, 4, 5}, "80x60", new double[] {3, 4, 5},
                "90x50", new double[] {3, 4, 5}, "100x40", new double[] {3, 4, 5},
                "100x50", new double[] {3, 4, 5, 6}, "100x60", new double[] {3, 4, 5, 6},
                "100x80", new double[] {3, 4, 5, 6}, "120x60", new double[] {3, 4, 5, 6},
                "120x80", new double[] {4, 5, 6, 8}, "140x80", new double[] {4, 5, 6, 8},
                "150x100", new double[] {4, 5, 6, 8, 10}, "160x80", new double[] {4, 5, 6, 8},
                "180x100", new double[] {4, 5, 6, 8, 10}, "200x100", new double[] {4, 5, 6, 8, 10},
                "200x120", new double[] {6, 8, 10}, "250x150", new double[] {6, 8, 10, 12},
                "300x200", new double[] {6, 8, 10, 12}
            };
            for (int i = 0; i < rect.Length; i += 2)
            {
                // Keys are width-x-height strings split on 'x', so "50x30" gives b 50 and h 30,
                // and Size "50 x 30 x 4" for t 4.
                string[] d = ((string)rect[i]).Split('x');
                double b = double.Parse(d[0], CultureInfo.InvariantCulture);
                double h = double.Parse(d[1], CultureInfo.InvariantCulture);
                foreach (double t in (double[])rect[i + 1])
                {
                    list.Add(new Section {
                        Library = En, Kind = "RHS", Type = "RHS EN 10219",
                        Standard = "EN 10219-2",
                        B = b, H = h, T = t,
                        Size = N(b) + " x " + N(h) + " x " + N(t),
                        Description = "RHS " + N(b) + "x" + N(h) + "x" + N(t)
                    });
                }
            }

            // Circular HSS, EN 10219-2.
            object[] chs = new object[] {
                21.3, new double[] {2, 2.6},
                26.9, new double[] {2, 2.6},
                33.7, new double[] {2, 2.6, 3.2},
                42.4, new double[] {2, 2.6, 3.2, 4},
                48.3, new double[] {2, 2.6, 3.2, 4, 5},
                60.3, new double[] {2, 2.6, 3.2, 4, 5},
                76.1, new double[] {2, 2.6, 3, 3.2, 4, 5},
                88.9, new double[] {3, 3.2, 4, 5, 6.3},
                101.6, new double[] {3.2, 4, 5, 6.3},
                114.3, new double[] {3, 3.2, 4, 5, 6.3},
                139.7, new double[] {4, 5, 6.3, 8},
                168.3, new double[] {4, 5, 6.3, 8, 10},
                219.1, new double[] {4.5, 5, 6.3, 8, 10},
                273, new double[] {5, 6.3, 8, 10},
                323.9, new double[] {6.3, 8, 10}
            };
            for (int i = 0; i < chs.Length; i += 2)
            {
                // The outside diameter goes into both B and H, while Size carries only diameter
                // and wall, e.g. "48.3 x 3.2".
                double dia = Convert.ToDouble(chs[i], CultureInfo.InvariantCulture);
                foreach (double t in (double[])chs[i + 1])
                {
                    list.Add(new Section {
                        Library = En, Kind = "CHS", Type = "CHS EN 10219", Standard = "EN 10219-2",
                        B = dia, H = dia, T = t,
                        Size = N(dia) + " x " + N(t),
                        Description = "CHS " + N(dia) + "x" + N(t)
                    });
                }
            }

            // Flat bar, EN 10058: thickness at most half the width, at least
            // 5 mm from 100 mm wide, at most 10 mm up to 30 mm wide.
            double[] widths = new double[] {15, 20, 25, 30, 35, 40, 45, 50, 60, 70, 80, 90, 100, 120, 140, 150, 160, 180, 200};
            double[] thicks = new double[] {3, 4, 5, 6, 8, 10, 12, 15, 20, 25, 30};
            // Traced through the filters: width 15 keeps 3 to 6 (half width 7.5), width 30 keeps 3
            // to 10 (capped at 10), and width 100 keeps 5 to 30. H and T both hold the thickness.
            foreach (double w in widths)
            {
                foreach (double t in thicks)
                {
                    if (t > w / 2.0)
                    {
                        continue;
                    }
                    if (w >= 100 && t < 5)
                    {
                        continue;
                    }
                    if (w <= 30 && t > 10)
                    {
                        continue;
                    }
                    list.Add(new Section {
                        Library = En, Kind = "FL", Type = "Flat bar EN 10058", Standard = "EN 10058",
                        B = w, H = t, T = t,
                        Size = N(w) + " x " + N(t),
                        Description = "FL " + N(w) + "x" + N(t)
                    });
                }
            }

            // Square bar EN 10059 and round bar EN 10060.
            foreach (double s in new double[] {8, 10, 12, 14, 16, 18, 20, 22, 25, 30, 35, 40, 45, 50, 60, 70, 80, 100})
            {
                // For bars, B, H and T all equal the nominal size, and Size is the bare number,
                // e.g. "25".
                list.Add(new Section {
                    Library = En, Kind = "SQ", Type = "Square bar EN 10059", Standard = "EN 10059",
                    B = s, H = s, T = s, Size = N(s), Description = "SQ " + N(s)
                });
            }
            foreach (double d in new double[] {6, 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 30, 32, 35, 40, 45, 50, 55, 60, 65, 70, 80, 90, 100, 110, 120, 130, 140, 150})
            {
                list.Add(new Section {
                    Library = En, Kind = "RD", Type = "Round bar EN 10060", Standard = "EN 10060",
                    B = d, H = d, T = d, Size = N(d), Description = "RD " + N(d)
                });
            }

            // The ASME sections are appended to the same list, so they always follow every EN
            // section.
            AddAsme(list);
            return list;
        }

        // ASME sections, sized in inches and stored in millimetres: pipe to
        // ASME B36.10M / B36.19M, ASTM A500 HSS, and ASTM A36 / A6 flat,
        // square and round bar.
        static void AddAsme(List<Section> list)
        {
            // nps and od are parallel arrays: index i gives the nominal size and its outside
            // diameter in inches, so i = 8 is NPS 2 with OD 2.375. Every wall row below needs
            // exactly one entry per index.
            double[] nps = new double[] {0.125, 0.25, 0.375, 0.5, 0.75, 1, 1.25, 1.5, 2, 2.5, 3, 3.5, 4, 5, 6, 8, 10, 12, 14, 16, 18, 20, 24};
            double[] od = new double[] {0.405, 0.54, 0.675, 0.84, 1.05, 1.315, 1.66, 1.9, 2.375, 2.875, 3.5, 4, 4.5, 5.563, 6.625, 8.625, 10.75, 12.75, 14, 16, 18, 20, 24};

            // Wall thickness in inches per schedule and size; 0 where the size is not made.
            object[] wall = new object[] {
                "Sch 5S", "ASME B36.19M", new double[] {0, 0, 0, 0.065, 0.065, 0.065, 0.065, 0.065, 0.065, 0.083, 0.083, 0.083, 0.083, 0.109, 0.109, 0.109, 0.134, 0.156, 0.156, 0.165, 0.165, 0.188, 0.218},
                "Sch 10S", "ASME B36.19M", new double[] {0.049, 0.065, 0.065, 0.083, 0.083, 0.109, 0.109, 0.109, 0.109, 0.120, 0.120, 0.120, 0.120, 0.134, 0.134, 0.148, 0.165, 0.180, 0.188, 0.188, 0.188, 0.218, 0.250},
                "Sch 40", "ASME B36.10M", new double[] {0.068, 0.088, 0.091, 0.109, 0.113, 0.133, 0.140, 0.145, 0.154, 0.203, 0.216, 0.226, 0.237, 0.258, 0.280, 0.322, 0.365, 0.406, 0.438, 0.500, 0.562, 0.594, 0.688},
                "Sch 80", "ASME B36.10M", new double[] {0.095, 0.119, 0.126, 0.147, 0.154, 0.179, 0.191, 0.200, 0.218, 0.276, 0.300, 0.318, 0.337, 0.375, 0.432, 0.500, 0.594, 0.688, 0.750, 0.844, 0.938, 1.031, 1.219},
                "Sch 160", "ASME B36.10M", new double[] {0, 0, 0, 0.188, 0.219, 0.250, 0.250, 0.281, 0.344, 0.375, 0.438, 0.000, 0.531, 0.625, 0.719, 0.906, 1.125, 1.312, 1.406, 1.594, 1.781, 1.969, 2.344},
                "STD", "ASME B36.10M", new double[] {0.068, 0.088, 0.091, 0.109, 0.113, 0.133, 0.140, 0.145, 0.154, 0.203, 0.216, 0.226, 0.237, 0.258, 0.280, 0.322, 0.365, 0.375, 0.375, 0.375, 0.375, 0.375, 0.375},
                "XS", "ASME B36.10M", new double[] {0.095, 0.119, 0.126, 0.147, 0.154, 0.179, 0.191, 0.200, 0.218, 0.276, 0.300, 0.318, 0.337, 0.375, 0.432, 0.500, 0.500, 0.500, 0.500, 0.500, 0.500, 0.500, 0.500},
                "XXS", "ASME B36.10M", new double[] {0, 0, 0, 0.294, 0.308, 0.358, 0.382, 0.400, 0.436, 0.552, 0.600, 0.000, 0.674, 0.750, 0.864, 0.875, 1.000, 1.000, 0.000, 0.000, 0.000, 0.000, 0.000}
            };
            // Rows are triples of schedule, standard and thickness array, so w steps by 3. For Sch
            // 40 at i = 8, wt is 0.154: B = H = 2.375 × 25.4 = 60.325 mm and T = 3.9116 mm. That
            // gives Size "NPS 2 (2.375 x 0.154)" and Description "PIPE 2 SCH 40".
            for (int w = 0; w < wall.Length; w += 3)
            {
                string sched = (string)wall[w];
                string spec = (string)wall[w + 1];
                double[] wt = (double[])wall[w + 2];
                for (int i = 0; i < nps.Length; i++)
                {
                    if (wt[i] <= 0)
                    {
                        continue;
                    }
                    // Type contains the schedule, so schedules with equal walls, such as Sch 40
                    // and STD, go into separate folders. The Replace only affects "Sch" names and
                    // leaves STD, XS and XXS as they are. NPS 0.125 shows as "0.125" in Size but
                    // as "1/8" in Description.
                    list.Add(new Section {
                        Library = Asme, Kind = "PIPE", Type = "Pipe " + sched, Standard = spec,
                        B = od[i] * Inch, H = od[i] * Inch, T = wt[i] * Inch,
                        Size = "NPS " + D(nps[i]) + " (" + od[i].ToString("0.000", CultureInfo.InvariantCulture) + " x " + wt[i].ToString("0.000", CultureInfo.InvariantCulture) + ")",
                        Description = "PIPE " + Frac(nps[i]) + " " + sched.Replace("Sch", "SCH")
                    });
                }
            }

            // HSS to ASTM A500, square and rectangular, 1/8 in to 5/8 in wall;
            // gauge tubes up to 3 in high.
            double[] hw = new double[] {1, 1.25, 1.5, 1.75, 2, 2.25, 2.5, 3, 3.5, 4, 4.5, 5, 5.5, 6, 7, 8, 9, 10, 12, 14, 16};
            double[][] hmap = new double[][] {
                new double[] {1.5, 1}, new double[] {2, 1}, new double[] {2.5, 1.5}, new double[] {3, 1},
                new double[] {3, 1.5}, new double[] {3, 2}, new double[] {4, 2}, new double[] {4, 3},
                new double[] {5, 2}, new double[] {5, 3}, new double[] {6, 2}, new double[] {6, 3},
                new double[] {6, 4}, new double[] {7, 4}, new double[] {7, 5}, new double[] {8, 2},
                new double[] {8, 3}, new double[] {8, 4}, new double[] {8, 6}, new double[] {10, 2},
                new double[] {10, 4}, new double[] {10, 5}, new double[] {10, 6}, new double[] {10, 8},
                new double[] {12, 2}, new double[] {12, 4}, new double[] {12, 6}, new double[] {12, 8},
                new double[] {14, 4}, new double[] {14, 6}, new double[] {14, 10}, new double[] {16, 4},
                new double[] {16, 8}, new double[] {16, 12}, new double[] {18, 6}, new double[] {20, 4},
                new double[] {20, 8}, new double[] {20, 12}
            };
            // Squares come first, built from hw with width equal to height, followed by the hmap
            // rectangles. Each hmap pair lists the larger side first, so hei is always the smaller
            // side that the filters below test, and the exact equality that sets sq holds for the
            // squares.
            List<double[]> rects = new List<double[]>();
            foreach (double s in hw)
            {
                rects.Add(new double[] { s, s });
            }
            rects.AddRange(hmap);
            double[] hwall = new double[] { 1.0 / 8.0, 3.0 / 16.0, 1.0 / 4.0, 5.0 / 16.0, 3.0 / 8.0, 0.5, 5.0 / 8.0 };
            foreach (double[] rec in rects)
            {
                double wid = rec[0];
                double hei = rec[1];
                bool sq = (wid == hei);
                string kind = sq ? "HSS square" : "HSS rectangular";
                string dim = Frac(wid) + "x" + Frac(hei);
                // Gauge walls are added only up to 3 in high: 14 ga (0.083 in) up to 2 in, and 11
                // ga (0.120 in) up to 3 in. 2x2 gets both and 3x1.5 gets only 11 ga, e.g. Size "2
                // x 2 x 0.083 (14 ga)" and Description "TUBE 2x2x14GA". Outer and inner corner
                // radii are twice and once the wall.
                if (hei <= 3)
                {
                    object[] gauge = new object[] { new double[] { 14, 0.083 }, new double[] { 11, 0.120 } };
                    foreach (double[] g in gauge)
                    {
                        if (hei < 1 || (g[0] == 14 && hei > 2))
                        {
                            continue;
                        }
                        list.Add(new Section {
                            Library = Asme, Kind = "HSS", Type = kind, Standard = "ASTM A500",
                            B = wid * Inch, H = hei * Inch, T = g[1] * Inch,
                            Ro = 2.0 * g[1] * Inch, Ri = g[1] * Inch,
                            Size = D(wid) + " x " + D(hei) + " x " + D(g[1]) + " (" + g[0] + " ga)",
                            Description = "TUBE " + dim + "x" + g[0] + "GA"
                        });
                    }
                }
                foreach (double wall2 in hwall)
                {
                    // The wall may be at most an eighth of the smaller side, with the 1e-6
                    // tolerance keeping exact fits. Walls over 1/2 in need a height of 6 in or
                    // more. 1/8 in is dropped from 10 in wide or over 7 in high, and walls under
                    // 0.3 in from 14 in wide. So 4x2 keeps 1/8 to 1/4, 10x8 keeps 3/16 to 5/8, and
                    // 14x4 keeps 5/16, 3/8 and 1/2.
                    if (wall2 > hei / 8.0 + 1e-6)
                    {
                        continue;
                    }
                    if (wall2 > 0.5 && hei < 6)
                    {
                        continue;
                    }
                    if (wall2 < 0.18 && (wid >= 10 || hei > 7))
                    {
                        continue;
                    }
                    if (wall2 < 0.3 && wid >= 14)
                    {
                        continue;
                    }
                    // Size uses decimal inches through D, e.g. "4 x 2 x 0.188" for a 3/16 wall,
                    // while Description uses fractions, "HSS4x2x3/16".
                    list.Add(new Section {
                        Library = Asme, Kind = "HSS", Type = kind, Standard = "ASTM A500",
                        B = wid * Inch, H = hei * Inch, T = wall2 * Inch,
                        Ro = 2.0 * wall2 * Inch, Ri = wall2 * Inch,
                        Size = D(wid) + " x " + D(hei) + " x " + D(wall2),
                        Description = "HSS" + dim + "x" + Frac(wall2)
                    });
                }
            }

            // Flat bar, square bar and round bar.
            double[] fw = new double[] { 0.5, 0.75, 1, 1.25, 1.5, 1.75, 2, 2.5, 3, 3.5, 4, 4.5, 5, 6, 7, 8, 10, 12 };
            double[] ft = new double[] { 1.0 / 8.0, 3.0 / 16.0, 0.25, 5.0 / 16.0, 0.375, 0.5, 0.625, 0.75, 1.0 };
            foreach (double wv in fw)
            {
                foreach (double th in ft)
                {
                    // Traced through the filters: width 0.5 keeps 1/8 to 1/4, and width 1.25 stops
                    // at 1/2 because of the last rule. Width 4 drops 1/8 (under 5/32 and wider
                    // than 3) and keeps 3/16 to 1, and widths from 6 start at 1/4.
                    if (th > wv / 2.0 + 1e-6)
                    {
                        continue;
                    }
                    if (th < 5.0 / 32.0 && wv > 3)
                    {
                        continue;
                    }
                    if (th < 0.2 && wv >= 6)
                    {
                        continue;
                    }
                    if (th > 0.5 && wv < 1.5)
                    {
                        continue;
                    }
                    list.Add(new Section {
                        Library = Asme, Kind = "FL", Type = "Flat bar", Standard = "ASTM A36 / A6",
                        B = wv * Inch, H = th * Inch, T = th * Inch,
                        Size = D(wv) + " x " + D(th),
                        Description = "FL " + Frac(wv) + "x" + Frac(th)
                    });
                }
            }
            // As with the EN bars, B, H and T all hold the size. Size is decimal and Description
            // fractional, e.g. "0.875" and "SQ 7/8".
            foreach (double s in new double[] { 0.25, 5.0 / 16.0, 0.375, 0.5, 0.625, 0.75, 7.0 / 8.0, 1, 1.25, 1.5, 1.75, 2, 2.5, 3, 4 })
            {
                list.Add(new Section {
                    Library = Asme, Kind = "SQ", Type = "Square bar", Standard = "ASTM A36 / A6",
                    B = s * Inch, H = s * Inch, T = s * Inch, Size = D(s), Description = "SQ " + Frac(s)
                });
            }
            foreach (double d in new double[] { 0.25, 5.0 / 16.0, 0.375, 7.0 / 16.0, 0.5, 9.0 / 16.0, 0.625, 0.75, 7.0 / 8.0, 1, 1.125, 1.25, 1.375, 1.5, 1.75, 2, 2.25, 2.5, 2.75, 3, 3.5, 4, 4.5, 5, 6 })
            {
                list.Add(new Section {
                    Library = Asme, Kind = "RD", Type = "Round bar", Standard = "ASTM A36 / A6",
                    B = d * Inch, H = d * Inch, T = d * Inch, Size = D(d), Description = "RD " + Frac(d)
                });
            }
        }

        // Nearest sixteenth as a fraction: 0.5 -> "1/2", 1.25 -> "1-1/4".
        static string Frac(double v)
        {
            // The value is rounded to whole sixteenths, then the fraction is halved while its
            // numerator stays even. 5.563 gives 89 sixteenths, that is whole 5 and remainder 9, so
            // "5-9/16"; 0.375 gives 6, which reduces to "3/8". The rem > 0 test keeps the loop
            // from spinning on zero, and whole numbers return without a fraction.
            int sixteenths = (int)Math.Round(v * 16.0);
            int whole = sixteenths / 16;
            int rem = sixteenths % 16;
            int den = 16;
            while (rem > 0 && rem % 2 == 0)
            {
                rem /= 2; den /= 2;
            }
            if (rem == 0)
            {
                return whole.ToString(CultureInfo.InvariantCulture);
            }
            string frac = rem.ToString(CultureInfo.InvariantCulture) + "/" + den.ToString(CultureInfo.InvariantCulture);
            return whole != 0 ? whole.ToString(CultureInfo.InvariantCulture) + "-" + frac : frac;
        }

        static string D(double v)
        {
            // Up to three decimals for inch values in Size: 0.083 stays "0.083", 2.5 gives "2.5",
            // and 0.1875 rounds to "0.188".
            return v.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
