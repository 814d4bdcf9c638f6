using System;
using JalmenexP = TransportLevel.JalmenexProtocol;
using ITransmitter = TransportLevel.ITransmitter;
using JalmenexParameter = TransportLevel.JalmenexParameter;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Expressions.Properties;

namespace Expressions.Commands
{
    /// <summary>
    /// Класс чтения параметра
    /// </summary>
    [Serializable]
    public sealed class ReadAndCheckParameterCommand : BaseAsyncCommunicationCommand
    {
        #region Properties

        /// <summary>
        /// Параметр протокола ОВЕН
        /// </summary>
        public JalmenexParameter Parameter { get; }

        /// <summary>
        /// Значения для проверки
        /// </summary>
        public List<string> Values { get; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Дискриминатор класса коммуникационной комманды
        /// </summary>
        public override int Discriminator => (int)CommunicationCommandDiscriminator.ReadAndCheckParameter;

        #endregion


        #region Constructors

        /// <summary>
        /// Класс комманды чтения параметра
        /// </summary>
        /// <param name="parameter">Параметр протокола ОВЕН</param>
        /// <param name="values">Значения для проверки</param>
        /// <param name="errorMessage">Сообщение об ошибке чтения</param>
        public ReadAndCheckParameterCommand(JalmenexParameter parameter, IEnumerable<string> values, string errorMessage)
        {
            // values is not null-checked; a null sequence fails in ToList with an
            // ArgumentNullException from LINQ.
            if (parameter is null) throw new ArgumentNullException(nameof(parameter));
            Parameter = parameter;
            // The allowed values are copied, so later changes to the caller's sequence do not
            // affect the check.
            Values = values.ToList();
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

            // Parameter.Value is passed to CodeInData in read mode as well.
            return TryTransmiteAsync(communication, protocol.CodeInData(hashParameter, Parameter.Value,
                    hasIndex, Parameter.Index, addressDevice, valueConverter, TransportLevel.ReadWriteMode.Read), JalmenexP.EndByte)
                .ContinueWith(t =>
                {
                    // Failures in the transfer task are not wrapped here and surface as an
                    // AggregateException from Result.
                    var result = t.Result;
                    if (result.Count == 0)
                        throw new InvalidOperationException(Resources.String1);

                    // The decoded value is stored in its string form, so later comparisons are
                    // always textual.
                    Parameter.Value = valueConverter.ConvertTo(protocol.DecodeOutData(result, hashParameter, hasIndex)).ToString();
                    var value = Parameter.Value.ToString();
                    // The check fails when no allowed value matches, ignoring case; an empty
                    // Values list therefore always throws.
                    if (Values.All(item => !string.Equals(value, item, StringComparison.OrdinalIgnoreCase)))
                        throw new InvalidOperationException(ErrorMessage);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion
    }
}
