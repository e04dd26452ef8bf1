/*
 * Mirrors a post-list answer field for field in snake_case, so JSON can be read into it by name: a
 * list of items, each with an id, a caption, a creation time, interaction flags, the video, a
 * privacy status and counts. DouyinWebDataModel in this namespace carries the same facts in
 * camelCase and in another shape: its cover is one string, where here it is a play_addr, and its
 * bit-rate entries list their sources as src objects rather than url_list strings.
 */
namespace LiveAnchoView.view.douyin
{
    /// <summary>
    /// A Douyin post-list answer (web/aweme/post/), in the API's own names.
    /// </summary>
    public class DouyinWebDataAwemeList
    {
        public List<DouyinWebDataAwemeListItem> aweme_list { set; get; }
    }

    public class DouyinWebDataAwemeListItem
    {
        public string aweme_id { set; get; }

        public string desc { set; get; }

        public long create_time { set; get; }

        public DouyinWebDataAwemeListAwemeControl aweme_control { set; get; }

        public DouyinWebDataAwemeListVideo video { set; get; }

        public DouyinWebDataAwemeListStatus status { set; get; }

        public DouyinWebDataAwemeListStatistics statistics { set; get; }
    }

    public class DouyinWebDataAwemeListAwemeControl
    {
        public bool can_comment { set; get; }

        public bool can_forward { set; get; }

        public bool can_share { set; get; }

        public bool can_show_comment { set; get; }
    }

    public class DouyinWebDataAwemeListVideo
    {
        public int width { set; get; }

        public int height { set; get; }

        public string ratio { set; get; }

        public int duration { set; get; }

        /// <summary>
        /// Each encoding carries its own play_addr, while the video-level play_addr next to the
        /// list is a separate field.
        /// </summary>
        public List<DouyinWebDataAwemeListBitRate> bit_rate { set; get; }

        public DouyinWebDataAwemeListPlayAddr play_addr { set; get; }

        /// <summary>
        /// The cover is typed as a play address, so its links arrive in url_list.
        /// </summary>
        public DouyinWebDataAwemeListPlayAddr origin_cover { set; get; }
    }

    public class DouyinWebDataAwemeListBitRate
    {
        public int quality_type { set; get; }

        public DouyinWebDataAwemeListPlayAddr play_addr { set; get; }
    }

    public class DouyinWebDataAwemeListPlayAddr
    {
        public List<string> url_list { set; get; }

        public int data_size { set; get; }

        public int width { set; get; }

        public int height { set; get; }
    }

    public class DouyinWebDataAwemeListStatus
    {
        /// <summary>
        /// Privacy is a number rather than a flag, just like isPrivate in DouyinWebDataModel.
        /// </summary>
        public int private_status { set; get; }
    }

    public class DouyinWebDataAwemeListStatistics
    {
        public long digg_count { set; get; }

        public long play_count { set; get; }

        public long collect_count { set; get; }

        public long comment_count { set; get; }

        public long share_count { set; get; }
    }
}
