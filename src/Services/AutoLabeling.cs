using System;
using System.Collections.Generic;
using LANNOLOR.Amelia.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using System.Diagnostics;
using LANNOLOR.Amelia.SharedComponents;
using System.Windows.Forms;
using System.Linq;


namespace LANNOLOR.Amelia.Tools.Services
{
    /// <summary>
    /// Class for labeling selected nodes or links.
    /// </summary>
    public class AutoLabeling : IAutoLabeling
    {
        private IMapViewAccessor _mapLayerService;
        private WorkItem _workItem;
        private IDataTableContainer _dataTables;
        private List<string> _selectionIDs;
        private string _prefix;
        private string _suffix;
        private int _iStartNumber;
        private int _iDigits;
        private IMUTable _nodeLinkTable;

        /// <summary>
        /// Formats the label.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="number">The number.</param>
        /// <param name="digits">The no of digits.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns></returns>        
        public string FormatLabel(string prefix, int number, int digits, string suffix)
        {
            // digits is the minimum width of the number with zero padding, e.g. ("N", 7, 3, "a")
            // gives "N007a"; longer numbers are not truncated.
            string formatString = "{0}{1:d" + digits + "}{2}";
            return string.Format(formatString, prefix, number, suffix);
        }

        /// <summary>
        /// Processing labeling
        /// </summary>
        /// <param name="workItem">critical work item</param>
        /// <param name="overwrite">overwrite or not</param>
        /// <param name="layer">selected layer for work</param>
        /// <param name="exampleText">example string to be shown.</param>
        /// <param name="labelPrefix">The label prefix.</param>
        /// <param name="labelSuffix">The label suffix.</param>
        /// <param name="startNumber">The start number.</param>
        /// <param name="minimumDigit">The minimum digit.</param>
        /// <returns>
        ///		<c>< 0 </c> : successful processing;<para/>
        ///		<c>> 0 </c>: problems occur during processing<para/>
        ///		<c>=-1</c>: user cancel processing<para/>
        /// </returns>
        public int ProcessLabeling(WorkItem workItem, bool overwrite, int layer, string exampleText, string labelPrefix, string labelSuffix, int startNumber, int minimumDigit)
        {
            List<string> newMUIDs = new List<string>();
            try
            {
                _workItem = workItem;
                _dataTables = _workItem.Services.Get<IDataTableContainer>();
                _mapLayerService = _workItem.Services.Get<IMapViewAccessor>();

                // Layer 0 labels nodes, 1 labels links; any other value returns 0 without touching
                // anything.
                switch (layer)
                {
                    case 0:
                        _nodeLinkTable = _dataTables["msm_Node"];
                        break;
                    case 1:
                        _nodeLinkTable = _dataTables["msm_Link"];
                        break;
                    // This early return goes through the finally block, which then leaves the
                    // selection of every table alone.
                    default: _nodeLinkTable = null; return 0;
                }

                _prefix = labelPrefix;
                _suffix = labelSuffix;

                _iStartNumber = startNumber;
                _iDigits = minimumDigit;

                _selectionIDs = _mapLayerService.GetSelectedMuids(_nodeLinkTable.TableName);
                _workItem.EventTopics["StatusUpdate"].Fire(this,
                new StatusInfoEventArgs(string.Format("start {0}", _selectionIDs.Count * 2), false, TraceEventType.Information));

                if (_selectionIDs.Count() <= 0)
                {
                    MessageBox.Show("No corresponding elements were selected in the current network. Select the nodes or links according to the specified Map Layer to label and try again.",
                         Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Returns -1 here; the finally block still fires "finished" and sets the map
                    // selection to the empty list.
                    return -1;
                }
                newMUIDs = _LabelNodesOrLinks();
            }
            finally
            {
                //set finished
                _workItem.EventTopics["StatusUpdate"].Fire(this,
                    new StatusInfoEventArgs("finished", false, TraceEventType.Information));
                // The map selection is replaced by the new labels, or by whatever was labelled
                // before an exception.
                if (_nodeLinkTable != null)
                    _mapLayerService.SetSelectionMuids(_nodeLinkTable.TableName, newMUIDs);
            }

            return 0;
        }

        /// <summary>
        /// Should only fire when labeling is sure.
        /// </summary>
        /// <returns></returns>
        public List<string> _LabelNodesOrLinks()
        {
            List<string> returnVal = new List<string>();
            int lCurrentLabelNumber = _iStartNumber;

            try
            {
                _dataTables.BeginTransaction();

                // Check for labeling conflicts
                bool labelTaken;
                string[] conflictingIDs = _CheckForLabelConflicts(out labelTaken);
                // A target label held by an unselected item stops the labelling before anything
                // is renamed, and the selection stays as it was.
                if (labelTaken)
                    return _selectionIDs;
                // Selected items that already hold one of the target labels are renamed to
                // temporary GUIDs first, so renaming in order never hits a duplicate MUID.
                if (conflictingIDs != null)
                    _ClearConflicts(conflictingIDs);

                int iItterator = 0;
                foreach (string muid in _selectionIDs)
                {
                    try
                    {
                        // Labels follow the order of the selection list, starting at the start
                        // number and increasing by one.
                        string newID = FormatLabel(_prefix, lCurrentLabelNumber++, _iDigits, _suffix);
                        _nodeLinkTable.SetValueByCommand(muid, "MUID", newID, null, true, false);
                        returnVal.Add(newID);
                    }
                    finally
                    {
                        // Send update 1 of 10 itterations for performance:
                        if (iItterator++ % 10 == 0)
                        {
                            _workItem.EventTopics["StatusUpdate"].Fire(this,
                            new StatusInfoEventArgs("", false, TraceEventType.Information));
                        }
                    }
                }
            }
            finally
            {
                _dataTables.EndTransaction();
            }
            return returnVal;
        }

        private string[] _CheckForLabelConflicts(out bool labelTaken)
        {
            labelTaken = false;
            if (_selectionIDs.Count <= 0)
                return null;

            int lTestNumber = _iStartNumber;
            List<string> NewLabelIDs = new List<string>(_selectionIDs.Count);
            // Name the nodes
            for (int i = 0; i < _selectionIDs.Count; i++)
            {
                NewLabelIDs.Add(FormatLabel(_prefix, lTestNumber++, _iDigits, _suffix));
                _workItem.EventTopics["StatusUpdate"].Fire(this,
                new StatusInfoEventArgs("", false, TraceEventType.Information));
            }
            // Check for intersections
            List<string> Selection = new List<string>(_selectionIDs);

            List<string> ConflictingMUIDs = new List<string>();
            List<string> MUIDs = _nodeLinkTable.GetMUIDs();
            
            foreach (string muid in MUIDs)
            {
                // An empty MUID holds no label and is skipped.
                if (muid == System.DBNull.Value.ToString())
                    continue;

                if (NewLabelIDs.Contains(muid))
                {
                    if (Selection.Contains(muid))
                    {
                        ConflictingMUIDs.Add(muid);
                    }
                    else
                    {
                        // A target label held by an unselected item shows a message and ends
                        // the scan; the caller then renames nothing.
                        labelTaken = true;
                        MessageBox.Show(string.Format("A node already exists with the label:{0}", muid));
                        break;
                    }
                }
            }
            if (ConflictingMUIDs.Count > 0)
                return ConflictingMUIDs.ToArray();

            return null;
        }

        private void _ClearConflicts(string[] conflictingIDs)
        {
            foreach (string muid in conflictingIDs)
            {
                Guid g = Guid.NewGuid();
                _nodeLinkTable.SetValueByCommand(muid, "MUID", g.ToString("N"), null, true, false);
                // The selection list is updated too, so the later renaming loop finds the rows
                // under their GUID names.
                int iIndex = _selectionIDs.IndexOf(muid);
                if (iIndex != -1)
                    _selectionIDs[iIndex] = g.ToString("N");
            }
        }
    }
}
