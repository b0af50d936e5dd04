/*
 * Loads this module into the Composite UI application: the root work item is injected into the
 * constructor and kept, and Load later creates a child work item controlled by a ModuleController
 * and runs that controller.
 */
using LANNOLOR.Amelia.Infrastructure.Interface;

namespace LANNOLOR.Amelia.Tools
{
    /// <summary>
    /// Module for initialization of Module
    /// </summary>
    public class Module : Microsoft.Practices.CompositeUI.ModuleInit
    {
        readonly Microsoft.Practices.CompositeUI.WorkItem _rootWorkItem;

        /// <summary>
        /// constructor
        /// </summary>
        [Microsoft.Practices.ObjectBuilder.InjectionConstructor]
        public Module([Microsoft.Practices.CompositeUI.ServiceDependency]Microsoft.Practices.CompositeUI.WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        /// <summary>
        /// Run the ModuleController
        /// </summary>
        public override void Load()
        {
            base.Load();
            // AddNew adds the new work item to the root's WorkItems collection, so it lives under
            // the injected root work item.
            var moduleWorkItem = _rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>();
            moduleWorkItem.Controller.Run();
        }        
    }

}
