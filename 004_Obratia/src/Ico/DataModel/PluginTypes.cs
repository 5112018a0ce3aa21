namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// The kinds of configuration (plugin) the library, editor and inspector handle.
    /// </summary>
    public enum PluginTypes
    {
        undefined,
        filesource,
        iseqsource,
        edlsource,
        monitorsource,
        encoder,
        mbrencoder,
        destination,
        mail,
        execute
    }
}
