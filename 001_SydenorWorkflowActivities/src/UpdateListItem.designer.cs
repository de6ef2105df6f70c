namespace Sydenor.Workflow.Activities
{
    partial class UpdateListItem
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "Activity1";
        }
        #endregion

    }
}
