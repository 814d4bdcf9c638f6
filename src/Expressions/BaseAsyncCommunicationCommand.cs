using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalmenexP = TransportLevel.JalmenexProtocol;
using ITransmitter = TransportLevel.ITransmitter;


namespace Expressions
{
    /// <summary>
    /// Базовый класс асинхронной комманды и класса выполнителя для коммуникации
    /// </summary>
    [System.Serializable]
    public abstract class BaseAsyncCommunicationCommand : BaseCommunicationCommand
    {
        #region Methods

        /// <summary>
        /// Выполнение асинхронной задачи для обмена
        /// </summary>
        /// <param name="communication">Объект связи</param>
        /// <param name="protocol">Протокол ОВЕН</param>
        /// <param name="addressDevice">Юзер-адрес устройства</param>
        /// <returns>Асинхронная задача</returns>
        public abstract Task ExecuteAsync(ITransmitter communication, JalmenexP protocol, int addressDevice);

        /// <summary>
        /// Асинхронная задача повторного обмена
        /// </summary>
        /// <param name="communication">Transmitter information</param>
        /// <param name="dataSend">Data to send</param>
        /// <param name="endByte">Стоп-байт</param>
        /// <returns>Задача (Task) асинхронного поиска и связи</returns>
        protected Task<IList<byte>> TryTransmiteAsync(ITransmitter communication, IEnumerable<byte> dataSend, byte endByte)
            => Task.Factory.StartNew(() => (TryTransmite(communication, dataSend, out var data, endByte)) ? data : new byte[0], CancellationToken.None,
                TaskCreationOptions.None, TaskScheduler.Default);

        #endregion
    }
}
