namespace FormDesigner
{
    /// <summary>
    /// The designer control that the editor window embeds: a design surface with a form as its root,
    /// its view filling the control. The module reaches the designer through host.
    /// </summary>
    public class FormEditor : System.Windows.Forms.UserControl
    {
        public Services.DefaultServiceContainer host;

        private readonly System.ComponentModel.Design.DesignSurface surface;

        public FormEditor()
        {
            surface = new System.ComponentModel.Design.DesignSurface();
            host = new Services.DefaultServiceContainer(surface);
            surface.BeginLoad(typeof(System.Windows.Forms.Form));
            System.Windows.Forms.Control view = (System.Windows.Forms.Control)surface.View;
            view.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(view);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                surface.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
