/*
 * A link paired with its platform code, such as "dy" in the tests.
 */
namespace LiveAnchoView.components.live
{
    public class DataItem
    {
        public string link { set; get; }

        public string platform { set; get; }
    }
}
