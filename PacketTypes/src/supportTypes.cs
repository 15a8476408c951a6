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
    /// <param name="sing">Сигнатура пакета</param>
    /// <param name="ex">Исключение</param>
    public delegate void ParseFailedEvent(String sing, Exception ex);
}
