/*
 * Response shape built in one of two ways: by copying status, message and timestamp from a BaseVo
 * and leaving data null, or by wrapping any object as status 200 stamped with local time.
 */
namespace LiveAnchoView.Data.inc
{
    public class HttpResult
    {

        public HttpResult(BaseVo obj)
        {
            status = obj.status;
            message = obj.message;
            timestamp= obj.timestamp;
 


        }
        public int status { set; get; } = 400;

        public string message { set; get; } = "";

        public DateTime timestamp { set; get; }

        public HttpResult(Object data)
        {
            this.data= data;
            status = 200;
            message = "";
            timestamp = DateTime.Now;

        }

        /// <summary>
        /// Keeps the defaults: status 400 and an empty message.
        /// </summary>
        public HttpResult() { }

        public Object data { set; get; }



    }
}
