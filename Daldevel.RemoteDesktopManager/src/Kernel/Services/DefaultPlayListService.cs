using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The play lists, kept in PlayLists.xml in the user's settings folder; a list is known by
    /// its name (case ignored).
    /// </summary>
    public class DefaultPlayListService : IPlayListService
    {
        private static string FileName => Path.Combine(FileService.ApplicationDataDirectory, "PlayLists.xml");

        public void DeletePlayList(string name)
        {
            Save(this.GetPlayListsExcept(name));
        }

        /// <summary>
        /// Puts the list in place of the stored list of its name; the stored list, or null when
        /// no list has that name.
        /// </summary>
        public ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            if (this.GetPlayListsExcept(playList.Name).Length == this.GetPlayLists().Length)
            {
                return null;
            }

            this.SavePlayList(playList);
            return playList;
        }

        public ConnectionPlayList[] GetPlayLists()
        {
            return File.Exists(FileName) ? SerializationManager.LoadObjectFromString<ConnectionPlayList[]>(File.ReadAllText(FileName), true) ?? new ConnectionPlayList[0] : new ConnectionPlayList[0];
        }

        /// <summary>
        /// Stores the list under its name; false (nothing saved) when the name is empty, or when
        /// a list of that name is stored and overwrite is false.
        /// </summary>
        public bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            var others = this.GetPlayListsExcept(playList?.Name);
            if (string.IsNullOrWhiteSpace(playList?.Name) || (!overwrite && others.Length < this.GetPlayLists().Length))
            {
                return false;
            }

            Save(others.Concat(new[] { playList }).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToArray());
            return true;
        }

        private static void Save(ConnectionPlayList[] playLists)
        {
            File.WriteAllText(FileName, SerializationManager.SaveObjectToString(playLists));
        }

        private ConnectionPlayList[] GetPlayListsExcept(string name)
        {
            return this.GetPlayLists().Where(p => !string.Equals(p.Name, name, StringComparison.CurrentCultureIgnoreCase)).ToArray();
        }
    }
}
