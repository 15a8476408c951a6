/*
 * Turns a received byte buffer into a typed packet by reading a short text header. A leading '<'
 * selects the XML packet types and a leading '-' the string packet types. Each candidate's
 * RecognizeSignature tests the header, and the first match is built from the full buffer. Any
 * exception is passed to ParseFailed with the header read so far, and the method then returns
 * null. It also returns null when no signature matches.
 */
using System;

namespace PacketTypes
{
	using PacketTypes.Packets;
	using PacketTypes.Packets.Other;
	using PacketTypes.Packets.CreatedGameScreen;
	using PacketTypes.Packets.InGame;
	using PacketTypes.Packets.GameHall;
	using PacketTypes.Packets.Authorization;
	

    public static class PacketParser
    {
        public static event ParseFailedEvent ParseFailed;

        public static Packet Parse(byte[] data)
        {
            // Declared outside the try so the failure event gets whatever header was read, or an
            // empty string if decoding never happened.
            string packetSignHeader = "";

            try
            {
                // Only the first ten bytes, or fewer for a shorter buffer, are decoded, so the
                // signature checks see just this prefix.
                packetSignHeader = System.Text.Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 10));

                // An empty buffer makes this index throw; the exception is caught below and
                // reported.
                if (packetSignHeader[0] == '<') // XML packet
                {
                    // Checks run in this order and the first match wins.
                    if (MessagePacket.RecognizeSignature(packetSignHeader)) 
                        return new MessagePacket(data);

                    if (PlayerJoinedPacket.RecognizeSignature(packetSignHeader))
                        return new PlayerJoinedPacket(data);

                    if (PlayerDonePacket.RecognizeSignature(packetSignHeader))
                        return new PlayerDonePacket(data);

                    if (NewGameCreatedPacket.RecognizeSignature(packetSignHeader))
                        return new NewGameCreatedPacket(data);

                    if (TurnResultPacket.RecognizeSignature(packetSignHeader))
                        return new TurnResultPacket(data);

                    if (WelcomePacket.RecognizeSignature(packetSignHeader))
                        return new WelcomePacket(data);

                    if (JoinedPacket.RecognizeSignature(packetSignHeader))
                        return new JoinedPacket(data);

                    if (CreatedGamesPacket.RecognizeSignature(packetSignHeader))
                        return new CreatedGamesPacket(data);

                    if (GameOverPacket.RecognizeSignature(packetSignHeader))
                        return new GameOverPacket(data);

                    if (StatPacket.RecognizeSignature(packetSignHeader))
                        return new StatPacket(data);

                    if (TopScoresPacket.RecognizeSignature(packetSignHeader))
                        return new TopScoresPacket(data);
                }

                // A '<' header that matched no XML type also fails this test and ends with null,
                // without raising ParseFailed.
                if (packetSignHeader[0] == '-') // String packet
                {
                    if (RemoveGamePacket.RecognizeSignature(packetSignHeader))
                        return new RemoveGamePacket(data);

                    if (HostNotifyPacket.RecognizeSignature(packetSignHeader))
                        return new HostNotifyPacket(data);

                    if (OnlinePacket.RecognizeSignature(packetSignHeader))
                        return new OnlinePacket(data);

                    if (StatusReportPacket.RecognizeSignature(packetSignHeader))
                        return new StatusReportPacket(data);
                }
            }
            catch (Exception e)
            {
                // The exception is reported rather than rethrown, and the caller gets null.
                if (ParseFailed != null) ParseFailed(packetSignHeader, e);
            }

            return null;
        }
    }
}
