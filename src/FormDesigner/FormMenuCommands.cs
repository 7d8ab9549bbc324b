namespace FormDesigner
{
    /// <summary>The form editor's own menu commands, beside the designer's standard ones.</summary>
    public static class FormMenuCommands
    {
        public static readonly System.ComponentModel.Design.CommandID Revert =
            new System.ComponentModel.Design.CommandID(new System.Guid("5b4a1f0e-3c2d-4e8f-9a71-6d0c2b8e4f13"), 1);
    }
}
