/*
 * Holds one watch folder's path and its position as a bindable item. Its setters go through
 * SetProperty, so bound views see each change.
 */
using Prism.Mvvm;

namespace CalroVik.Models
{
    internal class WatchFolderSetting : BindableBase
    {
        private string watchFolderName;
        private int index;
        public WatchFolderSetting() { }

        public WatchFolderSetting(string watchFolderName, int index)
        {
            WatchFolderName = watchFolderName;
            Index = index;
        }

        /// <summary>
        /// Copies both values into a new instance, so edits to the copy leave src unchanged; src
        /// must not be null.
        /// </summary>
        public WatchFolderSetting(WatchFolderSetting src)
        {
            WatchFolderName = src.WatchFolderName;
            Index = src.index;
        }
        

        public string WatchFolderName
        {
            get { return watchFolderName; }
            set { this.SetProperty(ref watchFolderName, value); }

        }

        public int Index
        {
            get { return index; }
            set { this.SetProperty(ref index, value); }
        }

    }
}
