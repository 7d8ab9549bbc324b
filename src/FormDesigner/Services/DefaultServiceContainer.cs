/*
 * Gives the form editor one service provider that is also its designer host. Services it does not
 * hold itself are looked up in the design surface passed in, and every IDesignerHost member
 * forwards to the host that the surface returns. The constructor adds a MenuCommandService bound
 * to this container, then has LayoutCommandSet register the layout commands on it, so those
 * commands exist as soon as the container is built. Start and LayoutCommandSet reach the designed
 * form through RootComponent and create controls on it through CreateComponent here.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace FormDesigner.Services
{
    /// <summary>
    /// The editor's service container: the design surface is its parent provider, so the selection and
    /// component change services are the surface's; it adds the menu command service, and its
    /// IDesignerHost members pass through to the surface's host.
    /// </summary>
    public class DefaultServiceContainer : ServiceContainer, IDesignerHost
    {
        private readonly DesignSurface surface;

        public DefaultServiceContainer(DesignSurface surface) : base(surface)
        {
            this.surface = surface;
            // Built with this container as its provider, so it resolves the services it needs
            // through here and on to the surface. LayoutCommandSet.Add takes it right after,
            // before anything can invoke a command.
            MenuCommandService menuCommandService = new MenuCommandService(this);
            AddService(typeof(IMenuCommandService), menuCommandService);
            // Mono's System.Design adds no handlers for the layout commands that Module invokes.
            LayoutCommandSet.Add(this, menuCommandService);
        }

        /// <summary>
        /// Fetched from the surface on each use rather than held in a field; every member below
        /// goes through it.
        /// </summary>
        private IDesignerHost Host
        {
            get { return (IDesignerHost)surface.GetService(typeof(IDesignerHost)); }
        }

        public bool Loading { get { return Host.Loading; } }
        public bool InTransaction { get { return Host.InTransaction; } }
        public IContainer Container { get { return Host.Container; } }
        public IComponent RootComponent { get { return Host.RootComponent; } }
        public string RootComponentClassName { get { return Host.RootComponentClassName; } }
        public string TransactionDescription { get { return Host.TransactionDescription; } }

        /// <summary>
        /// Handlers are attached to and removed from the surface's host directly; this container
        /// keeps no handler list of its own.
        /// </summary>
        public event System.EventHandler Activated { add { Host.Activated += value; } remove { Host.Activated -= value; } }
        public event System.EventHandler Deactivated { add { Host.Deactivated += value; } remove { Host.Deactivated -= value; } }
        public event System.EventHandler LoadComplete { add { Host.LoadComplete += value; } remove { Host.LoadComplete -= value; } }
        public event DesignerTransactionCloseEventHandler TransactionClosed { add { Host.TransactionClosed += value; } remove { Host.TransactionClosed -= value; } }
        public event DesignerTransactionCloseEventHandler TransactionClosing { add { Host.TransactionClosing += value; } remove { Host.TransactionClosing -= value; } }
        public event System.EventHandler TransactionOpened { add { Host.TransactionOpened += value; } remove { Host.TransactionOpened -= value; } }
        public event System.EventHandler TransactionOpening { add { Host.TransactionOpening += value; } remove { Host.TransactionOpening -= value; } }

        public void Activate() { Host.Activate(); }
        public IComponent CreateComponent(System.Type componentClass) { return Host.CreateComponent(componentClass); }
        public IComponent CreateComponent(System.Type componentClass, string name) { return Host.CreateComponent(componentClass, name); }
        public DesignerTransaction CreateTransaction() { return Host.CreateTransaction(); }
        public DesignerTransaction CreateTransaction(string description) { return Host.CreateTransaction(description); }
        public void DestroyComponent(IComponent component) { Host.DestroyComponent(component); }
        public IDesigner GetDesigner(IComponent component) { return Host.GetDesigner(component); }
        public System.Type GetType(string typeName) { return Host.GetType(typeName); }
    }
}
