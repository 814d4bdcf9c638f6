using System;
using System.Threading.Tasks;
using Expressions.Commands;
using JalmenexP = TransportLevel.JalmenexProtocol;
using ITransmitter = TransportLevel.ITransmitter;
using JalmenexParameter = TransportLevel.JalmenexParameter;

namespace Expressions
{
    /// <summary>
    /// Класс записи параметра с проверкой ответа
    /// </summary>
    [Serializable]
    public sealed class WriteParameterCommand : BaseAsyncCommunicationCommand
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
        public override int Discriminator => (int)CommunicationCommandDiscriminator.WriteParameter;

        #endregion


        #region Constructors

        /// <summary>
        /// Класс комманды записи параметра
        /// </summary>
        /// <param name="parameter">Параметр протокола ОВЕН</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        public WriteParameterCommand(JalmenexParameter parameter, string errorMessage)
        {
            Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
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

            // Same request as the unchecked write; only the handling of the reply differs.
            return TryTransmiteAsync(communication, protocol.CodeInData(hashParameter, Parameter.Value,
                    hasIndex, Parameter.Index, addressDevice, valueConverter, TransportLevel.ReadWriteMode.Write), JalmenexP.EndByte)
                .ContinueWith(t =>
                {
                    try
                    {
                        var result = t.Result;
                        // No reply after three attempts is treated as a failure instead of being
                        // ignored.
                        if (result.Count == 0)
                            throw new InvalidOperationException(ErrorMessage);
                        // The value echoed by the device replaces the local value, so Parameter
                        // reflects what the controller reports.
                        Parameter.Value = valueConverter.ConvertTo(protocol.DecodeOutData(result, hashParameter, hasIndex));
                    }
                    catch (Exception e) { throw new InvalidOperationException(ErrorMessage, e); }
                }, TaskContinuationOptions.ExecuteSynchronously);
        }

        #endregion
    }
}
