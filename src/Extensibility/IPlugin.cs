namespace Soltemex.DroidBuilder.Extensibility
{
    /// <summary>
    /// A plug-in loaded from the plug-in directory.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Called once at start with the shell view model.
        /// </summary>
        void Initialize(DroidBuilderViewModel viewModel);
    }
}
