/*
 * Gives each video of a page an id, a caption, a creation time, interaction flags, a video with
 * its bit-rate entries and cover, a privacy value and counts. The page hands one of these on as
 * the data of a DouyinHomePageData command. In the full-parse test, the list holds the page's
 * rendered videos merged with fetched ones, newest first.
 */
namespace LiveAnchoView.view.douyin
{
    /// <summary>
    /// A Douyin home page's videos, as the parse rule reads them and the page hands them on.
    /// </summary>
    public class DouyinWebDataModel
    {
        public List<DouyinWebDataModelDataItem> data { set; get; }
    }

    public class DouyinWebDataModelDataItem
    {
        public string awemeId { set; get; }

        public DouyinWebDataModelAwemeControl awemeControl { set; get; }

        public string desc { set; get; }

        public long createTime { set; get; }

        public DouyinWebDataModelVideo video { set; get; }

        public int isPrivate { set; get; }

        public DouyinWebDataModelStats stats { set; get; }
    }

    public class DouyinWebDataModelAwemeControl
    {
        public bool canComment { set; get; }

        public bool canForward { set; get; }

        public bool canShare { set; get; }

        public bool canShowComment { set; get; }
    }

    public class DouyinWebDataModelVideo
    {
        public int width { set; get; }

        public int height { set; get; }

        public string ratio { set; get; }

        public int duration { set; get; }

        /// <summary>
        /// Each entry keeps a size, dimensions and a quality type beside its list of sources. The
        /// tests expect list order to hold, for example (300, 1) before (500, 3) as dataSize and
        /// qualityType.
        /// </summary>
        public List<DouyinWebDataModelBitRateListItem> bitRateList { set; get; }

        /// <summary>
        /// The cover as one link, unlike origin_cover, which is a url_list in the post-list shape.
        /// </summary>
        public string originCover { set; get; }
    }

    public class DouyinWebDataModelBitRateListItem
    {
        public int dataSize { set; get; }

        public int width { set; get; }

        public int height { set; get; }

        public List<DouyinWebDataModelPlayAddrItem> playAddr { set; get; }

        public int qualityType { set; get; }
    }

    public class DouyinWebDataModelPlayAddrItem
    {
        public string src { set; get; }
    }

    public class DouyinWebDataModelStats
    {
        public long diggCount { set; get; }

        public long playCount { set; get; }

        public long collectCount { set; get; }

        public long commentCount { set; get; }

        public long shareCount { set; get; }
    }
}
