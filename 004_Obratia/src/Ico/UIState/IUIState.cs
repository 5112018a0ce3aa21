namespace Obratia.Ico.UIState
{
    /// <summary>
    /// A piece of the UI whose state UIStateManager saves to and loads from the settings.
    /// </summary>
    public interface IUIState
    {
        void Load();

        void Save();
    }
}
