// Stand-in for the host's map view and its raster layers, and for its dock manager workspace, which
// cannot be had here (the real map is a renderer). The map is a plain panel in which the user picks
// a table and selects its features; highlights and draw requests are listed in it. The layer
// service reads an ESRI ASCII grid (.asc). The workspace shows each view as a tab.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using Microsoft.Practices.CompositeUI.SmartParts;
using NetTopologySuite.Geometries;

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
    public interface IMapViewAccessor
    {
        List<string> GetSelectedMuids(string tableName);
        void SetSelectionMuids(string tableName, List<string> muids);
        void Highlight(string tableName, List<string> muids, bool clearFirst);
        void RemoveHighlight();
        void DrawCatchmentGaps();
        void DrawCatchmentOverlaps();
        /// <summary>The extent shown: the box around the selected features, or around all features of the table shown.</summary>
        Rectangle CurrentExtent { get; }
    }

    public interface IMapViewLayers
    {
        bool ReadFile(string fileName, int item, int timeStep = 0);
        double GetDx { get; }
        double GetDeleteValue { get; }
        float GetCellValue(double x, double y);
        float GetInterpolatedValue(double x, double y);
    }

    /// <summary>The map: a table to pick, its features to select, and what was highlighted or asked to be drawn.</summary>
    public class MapPanel : UserControl, IMapViewAccessor
    {
        private readonly IDataTableContainer _dataTables;
        private readonly Dictionary<string, List<string>> _selections = new Dictionary<string, List<string>>();
        private readonly ComboBox _tables = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListBox _features = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };
        private readonly ListBox _highlighted = new ListBox { Dock = DockStyle.Bottom, Height = 90 };
        private readonly Label _drawn = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private bool _loading;

        public MapPanel(IDataTableContainer dataTables, IEnumerable<string> tableNames)
        {
            _dataTables = dataTables;
            Controls.Add(_features);
            Controls.Add(_tables);
            Controls.Add(new Label { Text = "Highlighted:", Dock = DockStyle.Bottom, Height = 18 });
            Controls.Add(_highlighted);
            Controls.Add(_drawn);
            _tables.Items.AddRange(tableNames.Cast<object>().ToArray());
            _tables.SelectedIndexChanged += (s, e) => ShowTable();
            _features.SelectedIndexChanged += (s, e) =>
            {
                if (!_loading)
                    _selections[TableShown] = _features.SelectedItems.Cast<string>().ToList();
            };
            _tables.SelectedIndex = 0;
        }

        public string TableShown
        {
            get { return (string)_tables.SelectedItem; }
        }

        public List<string> HighlightedItems
        {
            get { return _highlighted.Items.Cast<string>().ToList(); }
        }

        public string LastDrawRequest
        {
            get { return _drawn.Text; }
        }

        public List<string> GetSelectedMuids(string tableName)
        {
            List<string> selected;
            return _selections.TryGetValue(tableName, out selected) ? new List<string>(selected) : new List<string>();
        }

        public void SetSelectionMuids(string tableName, List<string> muids)
        {
            _selections[tableName] = new List<string>(muids);
            if (tableName == TableShown)
                ShowTable();
        }

        public void Highlight(string tableName, List<string> muids, bool clearFirst)
        {
            if (clearFirst)
                _highlighted.Items.Clear();
            foreach (string muid in muids)
                _highlighted.Items.Add(tableName + ": " + muid);
        }

        public void RemoveHighlight()
        {
            _highlighted.Items.Clear();
        }

        public void DrawCatchmentGaps()
        {
            _drawn.Text = "Drawn: catchment gaps";
        }

        public void DrawCatchmentOverlaps()
        {
            _drawn.Text = "Drawn: catchment overlaps";
        }

        public Rectangle CurrentExtent
        {
            get
            {
                var table = (IMUGeomTable)_dataTables[TableShown];
                List<string> muids = GetSelectedMuids(TableShown);
                if (muids.Count == 0)
                    muids = table.GetMUIDs();
                var extent = new Envelope();
                foreach (string muid in muids)
                {
                    var geometry = table.GetGeometryEx(muid);
                    if (geometry != null)
                        extent.ExpandToInclude(GeoAPI.Geometries.GeometryAdapter.Of(geometry).EnvelopeInternal);
                }
                return extent.IsNull ? null : new Rectangle(extent.MinX, extent.MinY, extent.MaxX, extent.MaxY);
            }
        }

        private void ShowTable()
        {
            _loading = true;
            _features.Items.Clear();
            List<string> selected = GetSelectedMuids(TableShown);
            foreach (string muid in _dataTables[TableShown].GetMUIDs())
            {
                _features.Items.Add(muid);
                if (selected.Contains(muid))
                    _features.SetSelected(_features.Items.Count - 1, true);
            }
            _loading = false;
        }
    }

    /// <summary>A raster layer read from an ESRI ASCII grid file.</summary>
    public class AsciiGridLayers : IMapViewLayers
    {
        private float[,] _values;
        private int _columns;
        private int _rows;
        private double _xLowerLeft;
        private double _yLowerLeft;
        private double _cellSize;
        private double _noData = -9999;

        /// <summary>Reads the grid; false when the file is missing or is no ASCII grid.</summary>
        public bool ReadFile(string fileName, int item, int timeStep = 0)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return false;
            try
            {
                string[] words = File.ReadAllText(fileName).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                int next = 0;
                while (next + 1 < words.Length && char.IsLetter(words[next][0]))
                {
                    header[words[next]] = double.Parse(words[next + 1], CultureInfo.InvariantCulture);
                    next += 2;
                }
                _columns = (int)header["ncols"];
                _rows = (int)header["nrows"];
                _cellSize = header["cellsize"];
                double half = header.ContainsKey("xllcenter") ? _cellSize / 2 : 0;
                _xLowerLeft = (header.ContainsKey("xllcenter") ? header["xllcenter"] : header["xllcorner"]) - half;
                _yLowerLeft = (header.ContainsKey("yllcenter") ? header["yllcenter"] : header["yllcorner"]) - half;
                if (header.ContainsKey("nodata_value"))
                    _noData = header["nodata_value"];
                _values = new float[_rows, _columns];
                for (int row = 0; row < _rows; row++)
                {
                    for (int column = 0; column < _columns; column++)
                        _values[row, column] = float.Parse(words[next++], CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception)
            {
                _values = null;
                return false;
            }
        }

        public double GetDx
        {
            get { return _cellSize; }
        }

        public double GetDeleteValue
        {
            get { return _noData; }
        }

        /// <summary>The value of the cell holding the point; the delete value outside the grid.</summary>
        public float GetCellValue(double x, double y)
        {
            return Cell((int)Math.Floor((x - _xLowerLeft) / _cellSize), (int)Math.Floor((y - _yLowerLeft) / _cellSize));
        }

        /// <summary>Bilinear between the four nearest cell centres; the cell value where one of them has no data.</summary>
        public float GetInterpolatedValue(double x, double y)
        {
            double gx = (x - _xLowerLeft) / _cellSize - 0.5;
            double gy = (y - _yLowerLeft) / _cellSize - 0.5;
            int c = (int)Math.Floor(gx), r = (int)Math.Floor(gy);
            float[] corners = { Cell(c, r), Cell(c + 1, r), Cell(c, r + 1), Cell(c + 1, r + 1) };
            if (corners.Any(v => v == (float)_noData))
                return GetCellValue(x, y);
            double fx = gx - c, fy = gy - r;
            return (float)((corners[0] * (1 - fx) + corners[1] * fx) * (1 - fy) + (corners[2] * (1 - fx) + corners[3] * fx) * fy);
        }

        /// <summary>Column from the left, row from the bottom.</summary>
        private float Cell(int column, int rowFromBottom)
        {
            if (_values == null || column < 0 || column >= _columns || rowFromBottom < 0 || rowFromBottom >= _rows)
                return (float)_noData;
            return _values[_rows - 1 - rowFromBottom, column];
        }
    }

    /// <summary>The shell's dock workspace: each view in a tab of its own, shown again when asked twice.</summary>
    public class DockManagerWorkspace : TabControl, IWorkspace
    {
        public void Show(object smartPart)
        {
            var control = (Control)smartPart;
            TabPage page = TabPages.Cast<TabPage>().FirstOrDefault(p => p.Controls.Contains(control));
            if (page == null)
            {
                page = new TabPage(control.Text.Length > 0 ? control.Text : control.GetType().Name);
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                TabPages.Add(page);
            }
            SelectedTab = page;
        }
    }
}
