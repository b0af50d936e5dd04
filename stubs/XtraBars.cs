// Stand-in for the DevExpress bars and ribbon that the host shell draws its menus with, which cannot
// be had here. Only the members the module uses, drawn with plain WinForms: a ribbon page is a tab,
// a page group a group box, and each link of a bar item a button whose click raises ItemClick.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.UIElements;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; private set; }
        public BarItemLink Link { get; private set; }
    }

    /// <summary>A key, or a chord of two keys.</summary>
    public class BarShortcut
    {
        public BarShortcut(Keys key, Keys secondKey)
        {
            Key = key;
            SecondKey = secondKey;
        }

        public Keys Key { get; private set; }
        public Keys SecondKey { get; private set; }
    }

    /// <summary>One place where a bar item is shown.</summary>
    public class BarItemLink
    {
        internal BarItemLink(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; private set; }
        public bool BeginGroup { get; set; }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
    }

    public class BarItem
    {
        private bool _enabled = true;
        private bool _visible = true;

        public BarItem()
        {
            Links = new BarItemLinkCollection();
        }

        public string Caption { get; set; }
        public string Hint { get; set; }
        public Image Glyph { get; set; }
        public Image LargeGlyph { get; set; }
        public BarShortcut ItemShortcut { get; set; }
        public BarItemLinkCollection Links { get; private set; }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnChanged(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; OnChanged(); }
        }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Raised when the state that a drawn link shows changes.</summary>
        internal event EventHandler Changed;

        /// <summary>What a click on an enabled link does.</summary>
        public void PerformClick()
        {
            if (Enabled && ItemClick != null)
                ItemClick(this, new ItemClickEventArgs(this, Links.Count > 0 ? Links[0] : null));
        }

        internal BarItemLink CreateLink()
        {
            var link = new BarItemLink(this);
            Links.Add(link);
            return link;
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem()
        {
            ItemLinks = new BarItemLinkCollection();
        }

        public BarItemLinkCollection ItemLinks { get; private set; }

        public BarItemLink AddItem(BarItem item)
        {
            BarItemLink link = item.CreateLink();
            ItemLinks.Add(link);
            return link;
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    /// <summary>The ribbon: one tab a page.</summary>
    public class RibbonControl : TabControl
    {
        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 150;
        }
    }

    /// <summary>A ribbon tab; as an extension site it takes page groups.</summary>
    public class RibbonPage : TabPage, IUIElementAdapter
    {
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };

        public RibbonPage(string text)
            : base(text)
        {
            Groups = new Collection<RibbonPageGroup>();
            Controls.Add(_panel);
        }

        public Collection<RibbonPageGroup> Groups { get; private set; }

        public object Add(object uiElement)
        {
            var group = (RibbonPageGroup)uiElement;
            Groups.Add(group);
            _panel.Controls.Add(group);
            return group;
        }
    }

    /// <summary>A group of a ribbon page; as an extension site it takes bar items, each as a new link.</summary>
    public class RibbonPageGroup : GroupBox, IUIElementAdapter
    {
        private const int ButtonWidth = 150;
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };

        public RibbonPageGroup()
        {
            ItemLinks = new BarItemLinkCollection();
            Height = 115;
            Width = ButtonWidth + 16;
            Controls.Add(_panel);
        }

        public RibbonPageGroup(string text)
            : this()
        {
            Text = text;
        }

        public BarItemLinkCollection ItemLinks { get; private set; }

        public object Add(object uiElement)
        {
            var item = (BarItem)uiElement;
            BarItemLink link = item.CreateLink();
            ItemLinks.Add(link);

            var button = new Button { Text = item.Caption, Width = ButtonWidth, Height = 26, Image = item.Glyph, ImageAlign = ContentAlignment.MiddleLeft };
            new ToolTip().SetToolTip(button, item.Hint);
            EventHandler show = (s, e) => { button.Enabled = item.Enabled; button.Visible = item.Visible; };
            item.Changed += show;
            show(item, EventArgs.Empty);
            button.Click += (s, e) => item.PerformClick();
            _panel.Controls.Add(button);
            Width = (ItemLinks.Count + 2) / 3 * (ButtonWidth + 8) + 16;
            return link;
        }
    }
}
