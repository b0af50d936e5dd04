/*
 * Finds or creates one bookmark form registered under "BookmarkView" in the work item's smart
 * parts, and passes bookmark requests on to it. WorkItem is injected through ServiceDependency and
 * must be set before any public method runs, because each method calls GetBookMarkForm while no
 * form is cached. ShowForm docks the form in the "DockManagerWorkspace" workspace, and GetBookmark
 * returns null when no form could be obtained.
 */
using System;
using LANNOLOR.Amelia.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.Tools.BookmarkUI;
using LANNOLOR.Amelia.SharedComponents;
using System.Windows.Forms;

namespace LANNOLOR.Amelia.Tools.Services
{
    /// <summary>
    /// Class responsible for map bookmarks.
    /// </summary>
    public class BookmarkToolService : IBookmarkToolService
    {

        private BookmarkForm _bookmarkForm;
        private WorkItem _workItem;

        [ServiceDependency]
        public WorkItem WorkItem
        {
            get { return _workItem; }
            set { this._workItem = value; }
        }

        private void GetBookMarkForm()
        {
            // An existing smart part is reused, so repeated calls share the same form instance.
            if (!_workItem.SmartParts.Contains("BookmarkView"))
            {
                _bookmarkForm = _workItem.SmartParts.AddNew<BookmarkForm>("BookmarkView");
            }
            else
            {
                // The as cast yields null when the name holds some other smart part type, and
                // callers then do nothing.
                _bookmarkForm = _workItem.SmartParts["BookmarkView"] as BookmarkForm;
            }
        }

        public void AddBookmark()
        {
            if (_bookmarkForm == null)
                GetBookMarkForm();
            if (_bookmarkForm != null)
                _bookmarkForm.AddBookmark();
        }

        public void ShowForm()
        {
            if (_bookmarkForm == null)
                GetBookMarkForm();
            if (_bookmarkForm != null)
            {
                _workItem.Workspaces["DockManagerWorkspace"].Show(_bookmarkForm);
            }
        }
        public Rectangle GetBookmark(string bookmark)
        {
            if (_bookmarkForm == null)
                GetBookMarkForm();

            if (_bookmarkForm == null)
                return null;

            return _bookmarkForm.GetBookmark(bookmark);
        }
    }
}
