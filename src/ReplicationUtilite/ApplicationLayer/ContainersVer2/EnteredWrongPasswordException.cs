/*
 * Carries no data beyond the Exception base. Its four constructors pass straight to the base ones,
 * including the protected SerializationInfo constructor that runtime serialization uses to rebuild
 * a [Serializable] exception.
 */
namespace ReplicationUtilite.ApplicationLayer.ContainersVer2
{
    /// <summary>
    /// Exception type for a rejected device password.
    /// </summary>
    [Serializable]
    public class EnteredWrongPasswordException : Exception
    {
        public EnteredWrongPasswordException()
        {
        }

        public EnteredWrongPasswordException(string message) : base(message)
        {
        }

        public EnteredWrongPasswordException(string message, Exception inner) : base(message, inner)
        {
        }

        protected EnteredWrongPasswordException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
