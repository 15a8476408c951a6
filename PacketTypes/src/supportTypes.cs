using System;

namespace PacketTypes
{
    public enum UserState
    {
        notJoin,
        notMoved,
        Moved
    }

    /// <summary>
    /// Ивент, на случай ошибок при парсинге пакетов
    /// </summary>
    /// <param name="sign">Сигнатура пакета</param>
    /// <param name="ex">Исключение</param>
    public delegate void ParseFailedEvent(String sign, Exception ex);
}
