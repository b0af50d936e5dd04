using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.ToolCommon
{
    /// <summary>
    /// Base of the tool views: a column of labelled inputs and the buttons that run the tool.
    /// </summary>
    public class ToolView : UserControl
    {
        private readonly TableLayoutPanel _layout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };

        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        protected ToolView(string title)
        {
            Text = title;
            AutoScroll = true;
            Controls.Add(_layout);
        }

        /// <summary>
        /// Adds an input under a label; the name lets the input be found.
        /// </summary>
        protected T AddField<T>(string name, string label, T input) where T : Control
        {
            input.Name = name;
            input.Width = 300;
            _layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            _layout.Controls.Add(input);
            return input;
        }

        protected TextBox AddText(string name, string label, string text = "")
        {
            return AddField(name, label, new TextBox { Text = text });
        }

        protected CheckBox AddCheck(string name, string label)
        {
            return AddField(name, label, new CheckBox());
        }

        protected ComboBox AddChoice(string name, string label, params object[] items)
        {
            var choice = AddField(name, label, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            choice.Items.AddRange(items);
            choice.SelectedIndex = 0;
            return choice;
        }

        protected Button AddButton(string name, string text, Action run)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += (s, e) => run();
            _layout.Controls.Add(button);
            _layout.SetColumnSpan(button, 2);
            return button;
        }

        /// <summary>
        /// Reads a number from an input's text; a text that is no number gives a message and false.
        /// </summary>
        protected static bool TryRead(string text, out double value)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return true;
            MessageBox.Show(string.Format("'{0}' is not a number.", text), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        protected static bool TryRead(string text, out int value)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
                return true;
            MessageBox.Show(string.Format("'{0}' is not a whole number.", text), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// A file named in an input must exist; otherwise a message and false.
        /// </summary>
        protected static bool FileExists(TextBox input)
        {
            if (File.Exists(input.Text))
                return true;
            MessageBox.Show(string.Format("{0}: {1}", Properties.Resources.FileNotFound, input.Text), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
