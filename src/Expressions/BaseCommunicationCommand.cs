using System.Collections.Generic;
using System.Linq;

using ITransmitter = TransportLevel.ITransmitter;


namespace Expressions
{
    /// <summary>
    /// Дискриминатор коммуникационной комманды
    /// </summary>
    public interface IDiscriminator
    {
        /// <summary>
        /// Дискриминатор класса коммуникационной комманды
        /// </summary>
        int Discriminator { get; }
    }


    /// <summary>
    /// Базовый класс синхронной комманды и класса выполнителя для коммуникации
    /// </summary>
    [System.Serializable]
    public abstract class BaseCommunicationCommand : IDiscriminator
    {
        #region Properties

        /// <summary>
        /// Дискриминатор класса коммуникационной комманды
        /// </summary>
        public abstract int Discriminator { get; }

        #endregion


        #region Methods

        /// <summary>
        /// Robust data transfer
        /// </summary>
        /// <param name="communication">Transmitter information</param>
        /// <param name="dataSend">Data to send</param>
        /// <param name="dataReceive">Reseived data</param>
        /// <param name="endByte">Стоп-байт</param>
        /// <returns>Exit code</returns>
        protected bool TryTransmite(ITransmitter communication, IEnumerable<byte> dataSend, out IList<byte> dataReceive, byte endByte)
        {
            // The sequence is materialised once so every retry sends the same bytes without
            // enumerating the source again.
            byte[] datasend = dataSend.ToArray();
            int counter = 1;
            // An empty reply counts as a failed exchange. The counter starts at 1 and the check is
            // post-increment, so the transmitter is called at most three times: after the third
            // empty reply counter is 3 and the method returns false.
            while ((dataReceive = communication.Transmite(datasend, endByte)).Count == 0)
                if (counter++ > 2)
                    return false;
            // dataReceive always holds the last reply, which is empty when false is returned.
            return true;
        }

        #endregion
    }
}
