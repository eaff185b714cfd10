/*
 * Declares handling of ConnectionPlayList items: listing, editing, deleting by name and saving.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPlayListService : IService
    {
        void DeletePlayList(string name);

        ConnectionPlayList EditPlayList(ConnectionPlayList playList);

        ConnectionPlayList[] GetPlayLists();

        /// <summary>
        /// overwrite defaults to true when it is omitted.
        /// </summary>
        bool SavePlayList(ConnectionPlayList playList, bool overwrite = true); 
    }
}
