namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Options of an import of entries; no caller sets one yet, so the import has none.
    /// </summary>
    public class ImportParameter
    {
    }
}
