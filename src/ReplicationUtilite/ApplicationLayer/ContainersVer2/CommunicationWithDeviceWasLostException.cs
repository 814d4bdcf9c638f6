/*
 * Signals that the device stopped responding. WaitForDeviceService throws it when polling runs out
 * of time, and WriteFileByScpService throws it, wrapping the last error, once its SCP retries are
 * used up.
 */
namespace ReplicationUtilite.ApplicationLayer.ContainersVer2
{
    [Serializable]
    public class CommunicationWithDeviceWasLostException : Exception
    {
        public CommunicationWithDeviceWasLostException()
        {
        }

        public CommunicationWithDeviceWasLostException(string message) : base(message)
        {
        }

        public CommunicationWithDeviceWasLostException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CommunicationWithDeviceWasLostException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
