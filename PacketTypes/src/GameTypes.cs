using PacketTypes;

namespace PacketTypes
{
    public enum GameTypes
    {
        random, //случайная генерация
        real, //заранее подготовленная карта
        loaded //загруженная
    }

    public enum TimeLimits
    {
        nolimit, //бесконечно
        fiveMin, //в пределах 5 мин на все действия за ход
        oneMin //в пределах 1 мин на все действия за ход
    }
}
