/*
 * Payload with body and dt strings, an expiry time and a trial string, carried in BaseVo.data.
 */
using System;

namespace LiveAnchoView.Data.inc
{
    public class RtData
    {

        public string body { set; get; }

        public string dt { set; get; }

        public DateTime expired { set; get; }

        public string trial { set; get; }


    }
}
