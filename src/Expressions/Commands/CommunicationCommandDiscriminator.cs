namespace Expressions.Commands
{
    /// <summary>
    /// Дискриминатор коммуникационной комманды
    /// </summary>
    public enum CommunicationCommandDiscriminator
    {
        /// <summary>
        /// Комманда отсутствует
        /// </summary>
        None,

        /// <summary>
        /// Чтение и проверка одного параметра по его индексу
        /// </summary>
        ReadAndCheckParameter,

        /// <summary>
        /// Запись параметра без сверки
        /// </summary>
        WriteParameterWithoutAnswer,

        /// <summary>
        /// Запись параметра с последующим анализов ответа на его число
        /// </summary>
        WriteParameter,
    }
}
