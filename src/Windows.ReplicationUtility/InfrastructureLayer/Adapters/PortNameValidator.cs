/*
 * Rejects a port name unless it starts with COM, ignoring case, and the rest of the name parses as
 * an unsigned number.
 */
using System;
using System.Linq;
using ReplicationUtilite.ApplicationLayer;
using Windows.ReplicationUtility.Properties;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public class PortNameValidator : IPortNameValidator
    {
        public void Validate(string portName)
        {
            uint number;
            // For example, "com3" passes, while "COM" and "COMx" throw.
            if (!portName.ToUpperInvariant().StartsWith("COM") ||
                !uint.TryParse(new string(portName.Skip("COM".Length).ToArray()), out number))
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
        }
    }
}
