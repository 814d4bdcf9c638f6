// Stand-in for the CRC helper of NModbus (the Modbus master library), written for this project.
namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /// <summary>Modbus RTU CRC-16 (poly 0xA001 reflected, init 0xFFFF): returns { low, high }.</summary>
        public static byte[] CalculateCrc(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
