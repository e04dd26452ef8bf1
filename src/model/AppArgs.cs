/*
 * Event data holding a command name, its payload and, optionally, the DataItem it concerns. The
 * tests receive it from MainPageCommandEvent, for example DouyinHomePageData with a
 * DouyinWebDataModel.
 */
using LiveAnchoView.components.live;

namespace LiveAnchoView.model
{
    public class AppArgs : EventArgs
    {
        public AppArgs(string command, object data, DataItem? item)
        {
            this.command = command;
            this.data = data;
            this.item = item;
        }

        public string command { set; get; }

        public object data { set; get; }

        public DataItem? item { set; get; }
    }
}
