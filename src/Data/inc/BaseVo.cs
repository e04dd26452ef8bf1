/*
 * Response envelope carrying a status code, message, timestamp and an RtData payload.
 */
using System;

namespace LiveAnchoView.Data.inc
{
    public class BaseVo
    {
        public int status { set; get; }

        public string message { set; get; }


        public DateTime timestamp { set; get; }

        public RtData data { set; get; }
    }
}
