/*
 * Declares two keyword lookups from a keyword string: one returns an array, and the other returns
 * a SortableBindingList and also takes a connection array.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IKeywordsService : IService
    {
        Keyword[] GetKeywords(string currentKeywords);

        SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections);
    }
}
