/*
 * Stand-in for the SOLIDWORKS API (SolidWorks.Interop.sldworks), for machines without SOLIDWORKS.
 * Only the types and members that the program calls are here, with the real API's names and
 * signatures. A document is the feature list of a plain text template; a sketch keeps its lines,
 * arcs and circles in metres and chains them into contours; saving writes a plain text file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// The application: string preferences by index, and new documents made from templates.
    /// </summary>
    public class SldWorks
    {
        private readonly Dictionary<int, string> prefs = new Dictionary<int, string>();
        private int count;

        public string GetUserPreferenceStringValue(int UserPreference)
        {
            string value;
            return prefs.TryGetValue(UserPreference, out value) ? value : "";
        }

        public bool SetUserPreferenceStringValue(int UserPreference, string Value)
        {
            prefs[UserPreference] = Value;
            return true;
        }

        /// <summary>
        /// The template holds one feature a line, type name then display name, e.g. "RefPlane
        /// Front Plane"; lines starting with # are comments. A missing template gives null.
        /// </summary>
        public object NewDocument(string TemplateName, int PaperSize, double Width, double Height)
        {
            if (!File.Exists(TemplateName))
            {
                return null;
            }
            count++;
            ModelDoc2 doc = new ModelDoc2("Part" + count.ToString(CultureInfo.InvariantCulture));
            foreach (string line in File.ReadAllLines(TemplateName))
            {
                string l = line.Trim();
                if (l.Length == 0 || l.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                int space = l.IndexOf(' ');
                string type = space < 0 ? l : l.Substring(0, space);
                doc.Features.Add(new Feature(doc, type, l.Substring(type.Length).Trim()));
            }
            return doc;
        }

        /// <summary>
        /// Nothing keeps a document open here, so closing has nothing to do.
        /// </summary>
        public void CloseDoc(string Name)
        {
        }
    }

    public class ModelDoc2
    {
        internal readonly List<Feature> Features = new List<Feature>();
        internal Feature Selected;
        private readonly string title;
        private readonly SketchManager sketchManager;
        private readonly ModelDocExtension extension;

        internal ModelDoc2(string title)
        {
            this.title = title;
            sketchManager = new SketchManager(this);
            extension = new ModelDocExtension(this);
        }

        public SketchManager SketchManager
        {
            get { return sketchManager; }
        }

        public ModelDocExtension Extension
        {
            get { return extension; }
        }

        public string GetTitle()
        {
            return title;
        }

        public object FirstFeature()
        {
            return Features.Count > 0 ? Features[0] : null;
        }
    }

    public class Feature
    {
        internal readonly Sketch Sketch;
        private readonly ModelDoc2 doc;
        private readonly string type;
        private readonly string name;

        internal Feature(ModelDoc2 doc, string type, string name, Sketch sketch = null)
        {
            this.doc = doc;
            this.type = type;
            this.name = name;
            Sketch = sketch;
        }

        internal string Name
        {
            get { return name; }
        }

        public string GetTypeName2()
        {
            return type;
        }

        public object GetNextFeature()
        {
            int i = doc.Features.IndexOf(this) + 1;
            return i < doc.Features.Count ? doc.Features[i] : null;
        }

        public bool Select2(bool Append, int Mark)
        {
            doc.Selected = this;
            return true;
        }
    }

    public class SketchManager
    {
        private readonly ModelDoc2 doc;
        private Sketch active;

        internal SketchManager(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        public Sketch ActiveSketch
        {
            get { return active; }
        }

        /// <summary>
        /// Opens a new sketch on the selected plane when none is open, and closes the open one
        /// otherwise. The sketch becomes a ProfileFeature at the end of the feature list.
        /// </summary>
        public void InsertSketch(bool UpdateEditRebuild)
        {
            if (active != null)
            {
                active = null;
                return;
            }
            if (doc.Selected == null || doc.Selected.GetTypeName2() != "RefPlane")
            {
                return;
            }
            int n = 1;
            foreach (Feature f in doc.Features)
            {
                n += f.Sketch != null ? 1 : 0;
            }
            active = new Sketch(doc.Selected.Name);
            doc.Features.Add(new Feature(doc, "ProfileFeature", "Sketch" + n.ToString(CultureInfo.InvariantCulture), active));
        }

        public SketchSegment CreateLine(double X1, double Y1, double Z1, double X2, double Y2, double Z2)
        {
            return Add(new SketchSegment("Line", new double[] { X1, Y1, Z1, X2, Y2, Z2 }, X1, Y1, X2, Y2));
        }

        public SketchSegment CreateArc(double XC, double YC, double Zc, double X1, double Y1, double Z1, double X2, double Y2, double Z2, short Direction)
        {
            return Add(new SketchSegment("Arc", new double[] { XC, YC, Zc, X1, Y1, Z1, X2, Y2, Z2, Direction }, X1, Y1, X2, Y2));
        }

        public SketchSegment CreateCircleByRadius(double XC, double YC, double Zc, double Radius)
        {
            return Add(new SketchSegment("Circle", new double[] { XC, YC, Zc, Radius }, 0, 0, 0, 0));
        }

        private SketchSegment Add(SketchSegment s)
        {
            if (active == null)
            {
                return null;
            }
            active.Segments.Add(s);
            return s;
        }
    }

    /// <summary>
    /// One line, arc or circle; a circle has no ends and closes on itself.
    /// </summary>
    public class SketchSegment
    {
        internal readonly string Kind;
        internal readonly double[] Ends;
        private readonly double[] values;

        internal SketchSegment(string kind, double[] values, double x1, double y1, double x2, double y2)
        {
            Kind = kind;
            this.values = values;
            Ends = kind == "Circle" ? null : new double[] { x1, y1, x2, y2 };
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(Kind);
            foreach (double v in values)
            {
                text.Append(' ').Append(v.ToString("0.#########", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }

    public class Sketch
    {
        internal readonly List<SketchSegment> Segments = new List<SketchSegment>();
        internal readonly string Plane;

        internal Sketch(string plane)
        {
            Plane = plane;
        }

        /// <summary>
        /// Chains segments whose ends meet into contours, each closed when its chain returns to
        /// its start. Null when the sketch holds nothing.
        /// </summary>
        public object GetSketchContours()
        {
            List<object> contours = new List<object>();
            List<SketchSegment> left = new List<SketchSegment>();
            foreach (SketchSegment s in Segments)
            {
                if (s.Ends == null)
                {
                    contours.Add(new SketchContour(true));
                }
                else
                {
                    left.Add(s);
                }
            }
            while (left.Count > 0)
            {
                double[] first = left[0].Ends;
                left.RemoveAt(0);
                double x = first[2];
                double y = first[3];
                bool closed = Meets(x, y, first[0], first[1]);
                int next = 0;
                while (!closed && next >= 0)
                {
                    next = -1;
                    for (int i = 0; i < left.Count && next < 0; i++)
                    {
                        double[] e = left[i].Ends;
                        bool forward = Meets(e[0], e[1], x, y);
                        if (forward || Meets(e[2], e[3], x, y))
                        {
                            next = i;
                            x = forward ? e[2] : e[0];
                            y = forward ? e[3] : e[1];
                        }
                    }
                    if (next >= 0)
                    {
                        left.RemoveAt(next);
                        closed = Meets(x, y, first[0], first[1]);
                    }
                }
                contours.Add(new SketchContour(closed));
            }
            return contours.Count > 0 ? contours.ToArray() : null;
        }

        private static bool Meets(double x1, double y1, double x2, double y2)
        {
            return Math.Abs(x1 - x2) < 1e-9 && Math.Abs(y1 - y2) < 1e-9;
        }
    }

    public class SketchContour
    {
        private readonly bool closed;

        internal SketchContour(bool closed)
        {
            this.closed = closed;
        }

        public bool IsClosed()
        {
            return closed;
        }
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 doc;
        private readonly Dictionary<string, CustomPropertyManager> managers = new Dictionary<string, CustomPropertyManager>();

        internal ModelDocExtension(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// The custom properties of one configuration; "" gives those of the file.
        /// </summary>
        public CustomPropertyManager get_CustomPropertyManager(string ConfigName)
        {
            if (!managers.ContainsKey(ConfigName))
            {
                managers[ConfigName] = new CustomPropertyManager();
            }
            return managers[ConfigName];
        }

        /// <summary>
        /// Writes the features, the segments and contours of each sketch, and the file's custom
        /// properties as text. A folder that does not exist fails with swGenericSaveError (1).
        /// </summary>
        public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
        {
            Warnings = 0;
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(Name))))
            {
                Errors = 1;
                return false;
            }
            StringBuilder text = new StringBuilder("# Part written by the SOLIDWORKS API stand-in\n");
            foreach (Feature f in doc.Features)
            {
                text.Append("Feature ").Append(f.GetTypeName2()).Append(' ').Append(f.Name).Append('\n');
                if (f.Sketch == null)
                {
                    continue;
                }
                text.Append("  On ").Append(f.Sketch.Plane).Append('\n');
                foreach (SketchSegment s in f.Sketch.Segments)
                {
                    text.Append("  ").Append(s).Append('\n');
                }
                object contours = f.Sketch.GetSketchContours();
                foreach (object c in contours as object[] ?? new object[0])
                {
                    text.Append("  Contour ").Append(((SketchContour)c).IsClosed() ? "closed" : "open").Append('\n');
                }
            }
            CustomPropertyManager file = get_CustomPropertyManager("");
            foreach (string n in file.Names)
            {
                text.Append("Property ").Append(n).Append(" = ").Append(file.Values[n]).Append('\n');
            }
            File.WriteAllText(Name, text.ToString());
            Errors = 0;
            return true;
        }
    }

    /// <summary>
    /// Text custom properties in the order they were added.
    /// </summary>
    public class CustomPropertyManager
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// An object array of the names, or null when there are none.
        /// </summary>
        public object GetNames()
        {
            if (Names.Count == 0)
            {
                return null;
            }
            object[] names = new object[Names.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Names[i];
            }
            return names;
        }

        /// <summary>
        /// Returns 0 when added or changed, and 2 (duplicate name) when the name exists and
        /// OverwriteExisting is 0 (only if new).
        /// </summary>
        public int Add3(string FieldName, int FieldType, string FieldValue, int OverwriteExisting)
        {
            if (Values.ContainsKey(FieldName))
            {
                if (OverwriteExisting == 0)
                {
                    return 2;
                }
            }
            else
            {
                Names.Add(FieldName);
            }
            Values[FieldName] = FieldValue;
            return 0;
        }

        /// <summary>
        /// Returns 0 when deleted and 1 when no such property exists.
        /// </summary>
        public int Delete2(string FieldName)
        {
            if (!Values.Remove(FieldName))
            {
                return 1;
            }
            Names.Remove(FieldName);
            return 0;
        }
    }
}
