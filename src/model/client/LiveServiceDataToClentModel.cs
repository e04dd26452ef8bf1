/*
 * A reply shape holding a command name, an integer status and an optional payload, each of which
 * can be set again after construction.
 */
namespace LiveAnchoView.model.client
{
    public class LiveServiceDataToClentModel
    {
        public LiveServiceDataToClentModel(string command, int status, object? data)
        {
            this.command = command;
            this.status = status;
            this.data = data;
        }

        public string command { set; get; }

        public int status { set; get; }

        public object? data { set; get; }
    }
}
