// Stand-in for the host shell's infrastructure interface assembly, which cannot be had here: the
// controlled work item, event arguments, log service, constant names, enums and the project's root
// node, of which the stand-in loads the module data attached to it from the project file and saves
// it back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    /// <summary>A work item whose controller is created with it.</summary>
    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }

        protected internal override void OnBuiltUp()
        {
            Controller = Items.AddNew<TController>();
        }
    }

    public class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run()
        {
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    public class StatusInfoEventArgs : EventArgs
    {
        public StatusInfoEventArgs(string message, bool showMessage, TraceEventType type)
            : this(message, showMessage, type, -1, 100)
        {
        }

        public StatusInfoEventArgs(string message, bool showMessage, TraceEventType type, int progress, int maximum)
        {
            Message = message;
            ShowMessage = showMessage;
            Type = type;
            Progress = progress;
            Maximum = maximum;
        }

        public string Message { get; private set; }
        public bool ShowMessage { get; private set; }
        public TraceEventType Type { get; private set; }
        public int Progress { get; private set; }
        public int Maximum { get; private set; }
    }

    public interface ILogService
    {
        void AddToView(string message, TraceEventType type);
    }

    /// <summary>The log view of the shell: here, the standard error stream.</summary>
    public class ConsoleLogService : ILogService
    {
        public void AddToView(string message, TraceEventType type)
        {
            Console.Error.WriteLine("{0}: {1}", type, message);
        }
    }

    public class HookModuleEventArgs : EventArgs
    {
        public HookModuleEventArgs(ProjectRootNode rootBackNode)
        {
            RootBackNode = rootBackNode;
        }

        public ProjectRootNode RootBackNode { get; private set; }
    }

    /// <summary>
    /// The project's root node. Modules attach their data to it, which is loaded from the project
    /// file when that exists; saving writes every attached entry as a section of the project file,
    /// its public properties as name=value lines.
    /// </summary>
    public class ProjectRootNode
    {
        private readonly List<Dictionary<string, IProjectData>> _moduleData = new List<Dictionary<string, IProjectData>>();
        private readonly string _projectFilePath;

        public ProjectRootNode(string projectFilePath)
        {
            _projectFilePath = projectFilePath;
        }

        public void AttachModuleRootNode(ProjectFileReaderEnum reader, ModuleRootNodeModelType modelType, Dictionary<string, IProjectData> data)
        {
            _moduleData.Add(data);
            if (reader == ProjectFileReaderEnum.MainProj && File.Exists(_projectFilePath))
                Load(data);
        }

        /// <summary>
        /// Reads the project file into a module's data: the properties of the entries it holds, and
        /// each section named after one of them with "_n" appended as a profile plot data entry.
        /// </summary>
        private void Load(Dictionary<string, IProjectData> data)
        {
            IProjectData entry = null;
            foreach (string line in File.ReadAllLines(_projectFilePath))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2);
                    if (!data.TryGetValue(name, out entry) && data.Keys.Any(root => Regex.IsMatch(name, "^" + Regex.Escape(root) + "_\\d+$")))
                        data.Add(name, entry = new ProfilePlotData());
                }
                else if (entry != null && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    PropertyInfo property = entry.GetType().GetProperty(line.Substring(0, split));
                    property.SetValue(entry, Convert.ChangeType(line.Substring(split + 1), property.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }
        }

        public void Save(string projectFilePath)
        {
            using (var writer = new StreamWriter(projectFilePath))
            {
                foreach (var data in _moduleData)
                {
                    foreach (var entry in data)
                    {
                        writer.WriteLine("[{0}]", entry.Key);
                        foreach (PropertyInfo property in entry.Value.GetType().GetProperties())
                            writer.WriteLine("{0}={1}", property.Name, Convert.ToString(property.GetValue(entry.Value, null), CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }

    public class CommandNames
    {
        public const string ExitCommand = "FileExit";
        public const string HelpAboutCommand = "HelpAbout";
    }

    public class EventTopicNames
    {
        public const string HookModuleToProjectRoot = "HookModuleToProjectRoot";
        public const string BeforeProjectFileSave = "BeforeProjectFileSave";
        public const string UpdateMenuTools = "UpdateMenuTools";
        public const string UpdateSimSummaryTools = "UpdateSimSummaryTools";
        public const string MapInitialized = "MapInitialized";
    }

    public class UIExtensionSiteNames
    {
        public const string ToolsPage = "ToolsPage";
        public const string CatchmentsLoadsPage = "CatchmentsLoadsPage";
        public const string FloodingCouplingsPage = "FloodingCouplingsPage";
        public const string RunPage = "RunPage";
        public const string ManageModelGroup = "ManageModelGroup";
        public const string ModelReportGroup = "ModelReportGroup";
        public const string RunSimulationGroup = "RunSimulationGroup";
        public const string AdvancedSelectionGroup = "AdvancedSelectionGroup";
        public const string MapNavigateGroup = "MapNavigateGroup";
    }

    public class WorkspaceNames
    {
        public const string DockManagerWorkspace = "DockManagerWorkspace";
    }
}

namespace LANNOLOR.Amelia.Infrastructure.Interface.Enum
{
    public enum InvokeReason
    {
        None,
        ModelOpened,
        ModelClosed
    }

    public enum ProjectFileReaderEnum
    {
        MainProj
    }

    public enum ModuleRootNodeModelType
    {
        Input
    }
}

namespace LANNOLOR.Amelia.Infrastructure.Interface.Services
{
    /// <summary>Groups edits of the model into one undo step.</summary>
    public interface IAmlUndoRedoManager
    {
        void BeginTransaction(IDataTableContainer dataTables);
        void EndTransaction();
    }
}
