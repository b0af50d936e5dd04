using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.SubmodelManagerUI
{
    /// <summary>
    /// Asks for the file of the new database and has the presenter copy the model into it.
    /// </summary>
    public class CloneDatabaseForm : Form
    {
        private readonly TextBox _fileName = new TextBox { Name = "fileName", Width = 300 };

        public CloneDatabaseForm()
        {
            Text = "Clone database";
            Width = 420;
            Height = 140;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill };
            var clone = new Button { Name = "clone", Text = "Clone", AutoSize = true };
            clone.Click += (s, e) =>
            {
                if (Presenter.CloneDatabase(_fileName.Text))
                    DialogResult = DialogResult.OK;
            };
            layout.Controls.Add(new Label { Text = "New database file", AutoSize = true });
            layout.Controls.Add(_fileName);
            layout.Controls.Add(clone);
            Controls.Add(layout);
        }

        public CloneDatabasePresenter Presenter { get; set; }
    }

    public class CloneDatabasePresenter
    {
        public WorkItem WorkItem { get; set; }

        /// <summary>
        /// Copies the open model into the file; a blank name is refused with a message.
        /// </summary>
        public bool CloneDatabase(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                MessageBox.Show(Properties.Resources.WizardDatabaseDBNameBlank, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            WorkItem.Services.Get<IDataTableContainer>().DataSource.CloneDatabase(fileName);
            return true;
        }
    }
}
