using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.BookmarkUI
{
    /// <summary>
    /// Map extents saved under names.
    /// </summary>
    public class BookmarkForm : ToolView
    {
        private readonly Dictionary<string, Rectangle> _bookmarks = new Dictionary<string, Rectangle>();
        private readonly TextBox _name;
        private readonly ListBox _list;

        public BookmarkForm()
            : base(Properties.Resources.ToolBookmarkManagerCaption)
        {
            _name = AddText("name", "Name");
            AddButton("add", "Add the current extent", AddBookmark);
            _list = AddField("bookmarks", "Bookmarks", new ListBox { Height = 150 });
        }

        /// <summary>
        /// Stores the map's current extent under the name typed, or under the next free
        /// "Bookmark n" when none is typed.
        /// </summary>
        public void AddBookmark()
        {
            Rectangle extent = WorkItem.Services.Get<IMapViewAccessor>().CurrentExtent;
            if (extent == null)
                return;
            string name = _name.Text.Trim();
            if (name.Length == 0)
            {
                int i = 1;
                while (_bookmarks.ContainsKey("Bookmark " + i))
                    i++;
                name = "Bookmark " + i;
            }
            _bookmarks[name] = extent;
            _list.Items.Clear();
            foreach (KeyValuePair<string, Rectangle> bookmark in _bookmarks)
                _list.Items.Add(string.Format("{0}: {1}, {2} - {3}, {4}", bookmark.Key, bookmark.Value.MinX, bookmark.Value.MinY, bookmark.Value.MaxX, bookmark.Value.MaxY));
        }

        /// <summary>
        /// The extent saved under the name; null for an unknown name.
        /// </summary>
        public Rectangle GetBookmark(string bookmark)
        {
            Rectangle extent;
            return bookmark != null && _bookmarks.TryGetValue(bookmark, out extent) ? extent : null;
        }
    }
}
