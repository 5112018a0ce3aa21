namespace Obratia.Ico.Editor
{
    /// <summary>
    /// Base View Model for all EditorNode Nodes
    /// </summary>
    public class EditorNodeViewModel : ViewModelBase
    {
        /// <summary>
        /// Verifies that the datamodel may be dropped into the diagram.
        /// </summary>
        /// <returns>True if it is OK for the datamodel to be dropped into the diagram</returns>
        public virtual bool VerifyConfigurationBeforeDrop()
        {
            // The base accepts every drop; a derived node can override this to refuse one.
            return true;

        }
    }
}
