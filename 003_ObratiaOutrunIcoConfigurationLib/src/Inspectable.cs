namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// Marks a model that the inspector can show.
    /// </summary>
    public interface Inspectable
    {
    }
}
