using System;
using PacketTypes;

namespace PacketTypes.Packets.CreatedGameScreen
{
    public class StartGamePacket : StringPacket
    {
        protected const String Signature = "start";

        public StartGamePacket(Byte[] data) : base(data) { }

        public StartGamePacket() { }

        public static Boolean RecognizeSignature(String sign) { return sign.StartsWith("-" + Signature); }

        /// <summary>
        /// Пакет со стороны сервера говорит, что игра стартовала, пакет клиента - если запрос на начало игры
        /// </summary>
        public override Boolean? IsClientPacket { get { return null; } }

        public override byte[] Build()
        {
            StringData = Signature;
            return base.Build();
        }
    }
}
