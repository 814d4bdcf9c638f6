using System;
using System.Threading.Tasks;
using Expressions.Commands;
using JalmenexP = TransportLevel.JalmenexProtocol;
using ITransmitter = TransportLevel.ITransmitter;
using JalmenexParameter = TransportLevel.JalmenexParameter;

namespace Expressions
{
    /// <summary>
    /// Класс записи параметра
    /// </summary>
    [Serializable]
    public sealed class WriteParameterWithoutAnswerCommand : BaseAsyncCommunicationCommand
    {
        #region Properties

        /// <summary>
        /// Параметр протокола ОВЕН
        /// </summary>
        public JalmenexParameter Parameter { get; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Дискриминатор класса коммуникационной комманды
        /// </summary>
        public override int Discriminator => (int)CommunicationCommandDiscriminator.WriteParameterWithoutAnswer;

        #endregion


        #region Constructors

        /// <summary>
        /// Класс комманды записи параметра
        /// </summary>
        /// <param name="parameter">Параметр протокола ОВЕН</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        public WriteParameterWithoutAnswerCommand(JalmenexParameter parameter, string errorMessage)
        {
            if (parameter is null) throw new ArgumentNullException(nameof(parameter));
            Parameter = parameter;
            ErrorMessage = errorMessage;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Выполнение асинхронной задачи для обмена
        /// </summary>
        /// <param name="communication">Объект связи</param>
        /// <param name="protocol">Протокол ОВЕН</param>
        /// <param name="addressDevice">Юзер-адрес устройства</param>
        /// <returns>Асинхронная задача</returns>
        public override Task ExecuteAsync(ITransmitter communication, JalmenexP protocol, int addressDevice)
        {
            var hashParameter = Parameter.Hash;
            var hasIndex = Parameter.HasIndex;
            var valueConverter = Parameter.ValueConverter;

            // The request is coded in write mode and the protocol's end byte ends the reply.
            return TryTransmiteAsync(communication, protocol.CodeInData(hashParameter, Parameter.Value,
                    hasIndex, Parameter.Index, addressDevice, valueConverter, TransportLevel.ReadWriteMode.Write), JalmenexP.EndByte)
                .ContinueWith(t =>
                {
                    System.Collections.Generic.IList<byte> result;
                    try
                    {
                        // Reading Result rethrows any fault from the transfer task, which is
                        // wrapped below with ErrorMessage as the message.
                        result = t.Result;
                        // An empty reply after all retries completes the task without error and
                        // leaves Parameter.Value unchanged, unlike WriteParameterCommand.
                        if (result.Count == 0) return;
                    }
                    catch (Exception e) { throw new InvalidOperationException(ErrorMessage, e); }
                    // Decoding sits outside the try, so a malformed reply surfaces with its own
                    // exception rather than ErrorMessage.
                    Parameter.Value = valueConverter.ConvertTo(protocol.DecodeOutData(result, hashParameter, hasIndex));
                }, TaskContinuationOptions.ExecuteSynchronously);
        }

        #endregion
    }
}
