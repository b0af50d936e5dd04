/*
 * Renames selected map items by a numbered pattern, using the IAutoLabeling service both to
 * preview one formatted label and to do the renaming. Edits to the four text inputs, and the
 * form's load, refresh the preview. LabelSelected reads the numbers strictly, formats the first
 * label and passes it with the raw parts to ProcessLabeling.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.StormWater
{
    /// <summary>
    /// Renames the selected nodes or links to a sequence of labels.
    /// </summary>
    public class AutoLabelingForm : ToolView
    {
        private readonly ComboBox _layer;
        private readonly TextBox _prefix;
        private readonly TextBox _suffix;
        private readonly TextBox _startNumber;
        private readonly TextBox _digits;
        /// <summary>
        /// Created here rather than by an Add helper, so AddField places it on the form.
        /// </summary>
        private readonly Label _example = new Label { AutoSize = true };

        public AutoLabelingForm()
            : base(Properties.Resources.CSToolSequentialLabelingCaption)
        {
            _layer = AddChoice("layer", "Map layer", "Nodes", "Links");
            _prefix = AddText("prefix", "Prefix");
            _suffix = AddText("suffix", "Suffix");
            _startNumber = AddText("startNumber", "Start number", "1");
            _digits = AddText("digits", "Minimum digits", "1");
            AddField("example", "Example", _example);
            AddButton("label", "Label selected", LabelSelected);
            foreach (TextBox input in new[] { _prefix, _suffix, _startNumber, _digits })
                input.TextChanged += (s, e) => ShowExample();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The TextChanged handlers fire only on edits, so without this call no preview would
            // show for the starting values until the user typed.
            ShowExample();
        }

        private void ShowExample()
        {
            int startNumber, digits;
            // Uses int.TryParse instead of TryRead, so a half-typed number just keeps the last
            // preview. The WorkItem check skips the preview while the work item is still null.
            if (WorkItem != null && int.TryParse(_startNumber.Text, out startNumber) && int.TryParse(_digits.Text, out digits))
                _example.Text = WorkItem.Services.Get<IAutoLabeling>().FormatLabel(_prefix.Text, startNumber, digits, _suffix.Text);
        }

        private void LabelSelected()
        {
            int startNumber, digits;
            if (!TryRead(_startNumber.Text, out startNumber) || !TryRead(_digits.Text, out digits))
                return;
            IAutoLabeling autoLabeling = WorkItem.Services.Get<IAutoLabeling>();
            string example = autoLabeling.FormatLabel(_prefix.Text, startNumber, digits, _suffix.Text);
            // The layer goes as its index, 0 for Nodes and 1 for Links, in the order of the
            // choices above.
            autoLabeling.ProcessLabeling(WorkItem, false, _layer.SelectedIndex, example, _prefix.Text, _suffix.Text, startNumber, digits);
        }
    }
}
