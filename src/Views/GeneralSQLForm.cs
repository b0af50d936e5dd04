/*
 * Runs the typed SQL through the data source of the IDataTableContainer service and copies any
 * result rows into a new DataTable. That table is shown in the grid and also kept in Result. The
 * finally block always closes the reader, even after an error.
 */
using System;
using System.Data;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.GeneralSQLTool
{
    /// <summary>
    /// Runs one SQL statement on the model database and shows what it returned or changed.
    /// </summary>
    public class GeneralSQLForm : ToolView
    {
        private readonly TextBox _sql;
        private readonly Label _message = new Label { AutoSize = true };
        private readonly DataGridView _rows = new DataGridView { Height = 250, ReadOnly = true, AllowUserToAddRows = false };

        public GeneralSQLForm()
            : base(Properties.Resources.ToolSQLCommandCaption)
        {
            _sql = AddField("sql", "SQL statement", new TextBox { Multiline = true, Height = 80 });
            AddButton("run", "Run", Run);
            AddField("message", "", _message);
            AddField("rows", "Result", _rows);
        }

        public DataTable Result { get; private set; }

        private void Run()
        {
            IDataSource dataSource = WorkItem.Services.Get<IDataTableContainer>().DataSource;
            var result = new DataTable();
            try
            {
                dataSource.ExecuteSqlReader(_sql.Text, null);
                // Columns are typed object so that every value copies in without conversion.
                for (int i = 0; i < dataSource.FieldCount; i++)
                    result.Columns.Add(dataSource.GetName(i), typeof(object));
                while (dataSource.Read())
                {
                    object[] values = new object[dataSource.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = dataSource.GetValue(i);
                    result.Rows.Add(values);
                }
                // A statement that returns no result set has no fields, so the message shows the
                // count of changed records instead of the rows read.
                _message.Text = dataSource.FieldCount > 0
                    ? string.Format("{0} rows returned", result.Rows.Count)
                    : string.Format("{0} rows changed", dataSource.RecordsAffected);
            }
            catch (Exception ex)
            {
                _message.Text = ex.Message;
            }
            finally
            {
                dataSource.CloseSqlReader();
            }
            // This is reached even after an error, so the grid then shows whatever columns and
            // rows were read before the failure.
            Result = result;
            _rows.DataSource = result;
        }
    }
}
