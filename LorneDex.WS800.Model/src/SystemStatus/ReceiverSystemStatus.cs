/*
 * Holds a receiver's link, alert text and connection state; each setter goes through Set, as in
 * the other ModelBase models.
 */
namespace LorneDex.WS800.Model.SystemStatus
{
    public class ReceiverSystemStatus : ModelBase
    {
        private CommLink _commLink;
        private string _alert;
        private ConnectionType _connection;

        public CommLink CommLink
        {
            get { return _commLink; }
            set { Set(ref _commLink, value); }
        }

        public string Alert
        {
            get { return _alert; }
            set { Set(ref _alert, value); }
        }

        /// <summary>
        /// This is separate from Receiver.ConType, which alone decides Receiver.IsOnline.
        /// </summary>
        public ConnectionType Connection
        {
            get { return _connection; }
            set { Set(ref _connection, value); }
        }
    }
}
