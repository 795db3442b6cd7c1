using System;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// Keeps the last sent values between calls, so it has to be used from only one place at a
    /// time.
    /// </summary>
    internal class SerialSensorDoli
    {
        const byte STX = 0x02; // Start-System
        const byte ETX = 0x03; // Ende-Schritt
        const byte DLE = 0x10; // Data Link Escape
                               // Bitmask zum setzen einer channel-Vergleichs/Kompressions-Nachricht
        internal const byte SERIAL_CTRL_COMPRESSED = 0x30;
        // Bitmask zum setzen einer 16Bit unkomprimierten Nachricht
        internal const byte SERIAL_CTRL_UNCOMPRESSED = 0x40;
        // Array zum speichern der letzten und neuen Daten zum vergleich
        private bool First = true;
        /// <summary>
        /// OldData holds the previous value of each channel and is compared 16 bits at a time, as
        /// two halves per int.
        /// </summary>
        private readonly int[] OldData = new int[4];
        private readonly byte[] CompDataBuffer = new byte[100];

        // Compression-Funktion speichert Messwerte im 'OldData' und vergleicht sie mit den neuen Messwerten des Übergabe-Parameters NewData
        // Je nach dem welche Channel gewählt wurden werden diese Messwerte komprimiert. Es werden individuell je Channel die MSB und LSB zum vergleich Kopiert (NewData -> OldData)
        // Es wird bit-/channelweise ein entweder COMPRESSED oder UNCOMPRESSED gesetzt wo dann Messwert (OldData) auf den anderen  (NewData) geprüft wird
        // Bei Abweichung wird dieser in das für den PC gesendete CompData Array hinterlegt
        // Anschliesend wird die Message zurück an die übergeordnete Funktion gegeben
        unsafe ushort CompressData(int* NewData, ushort* CompData, byte Channel)
        {
            byte CompressFlag = 0x00;
            ushort DataLength = 0x01;

            fixed (int* OldDataStart = OldData)
            {
                ushort* OldDataPointer = (ushort*)OldDataStart;
                ushort* NewDataPointer = (ushort*)NewData;
                // Control Byte steht am Anfang, die Werte folgen danach
                byte* ControlByte = (byte*)CompData;
                CompData = (ushort*)(ControlByte + 1);

                for (int i = 0; i < 4; i += 1)
                {
                    if ((Channel & (0x01 << i)) != 0)
                    {
                        for (int CompressCounter = 0; CompressCounter < 2; CompressCounter += 1)
                        {
                            // Bit 0x40 forces every half to be sent, and so does the first call.
                            // Otherwise only halves that differ from the previous packet are
                            // written.
                            if ((*OldDataPointer != *NewDataPointer) || ((Channel & 0x40) != 0) || First)
                            {
                                *CompData++ = *NewDataPointer;		// abweichender neue Wert
                                // Each channel uses two flag bits, one for its low half and one
                                // for its high half. Example: channel 1, high half, is bit 3.
                                CompressFlag |= (byte)(0x01 << (i * 2 + CompressCounter));
                                DataLength += 2;
                            }
                            *OldDataPointer++ = *NewDataPointer++; //Wert auf alten Messwert kopieren
                        }
                    }
                    else
                    {
                        // For an absent channel, both pointers skip its two halves and its stored
                        // old value is left unchanged.
                        OldDataPointer += 2;			// Zeiger auf nächsten Messwert
                        NewDataPointer += 2;
                    }
                }
                // Control Byte speichern 
                *ControlByte = CompressFlag;
            }
            First = false;
            return (DataLength);
        }

        // Aufruf je Bit-/Channelweise (sortiert vom LSB - MSB) von serieller Doli Protokoll
        // jeweils durchlaufen um den entsprechenden Wert im Vergleich zum letzten Messwert zu prüfen, bei Abweichung wird ein Sende-Objekt erzeugt
        // Zuerst im COMPRESSED Modus und anschliesend im UNCOMPRESSED Modus
        // Die ermittelte Datagramm-Länge ist bis zu 2 mal pro Channel zu addieren. (Vergleich + Ziel Wert für den PC)
        // Die Datagramm-Länge ist zum Schluss noch um 1 zu erhöhen da eine Control-Nachricht rein kommt (Definiert welcher Channel gesendet wurde, MSB/LSB, COMPRESSED/UNCOMPRESSED)
        //
        // 1. Bei den Wandlern gibt es keine Unterscheidung zwischen kompremmiert und nicht kompremmiert, deswegen gesamte Prüfung im COMPRESSED Modus also hier "Channel Werte verändert"
        // 2. Die zu sendenden 8-Bit Werte von Control Byte sind hier nicht (negativ) aufgeführt
        internal unsafe int SerialDoliProtocol(int* Values, byte* TxBuf, byte Channel)
        {
            int[] DataBuffer = new int[4];
            int TotalByteLength = 0;

            // If neither mode bit is set, no packet is built and 0 is returned, which callers
            // treat as nothing to send.
            if ((Channel & (SERIAL_CTRL_COMPRESSED | SERIAL_CTRL_UNCOMPRESSED)) == 0)
                return TotalByteLength;

            // Umkopieren der einzelnen Channeldaten zugehörig nach Bit-/Channel-Struktur
            for (int i = 0; i < 4; i += 1)
                if ((Channel & (1 << i)) != 0) DataBuffer[i] = Values[i];

            // Comperator 
            fixed (int* cd = DataBuffer)
            {
                fixed (byte* CDBuffer = CompDataBuffer)
                {
                    ushort DataLength = CompressData(cd, (ushort*)CDBuffer, Channel);
                    // The CRC covers the control byte and the data. It is stored with the low byte
                    // first.
                    ushort CDBCrc = CrcComputer.Crc16Ccitt(0, CDBuffer, DataLength);

                    // CRC16 CCITT een/aus pakcen
                    CompDataBuffer[DataLength] = (byte)CDBCrc;
                    CompDataBuffer[DataLength + 1] = (byte)(CDBCrc >> 8);

                    // Sendepacket einpacken
                    TxBuf[TotalByteLength] = DLE;
                    TxBuf[++TotalByteLength] = STX;
                    for (int i = 0; i < DataLength + 2; i += 1)
                    {
                        TxBuf[++TotalByteLength] = CompDataBuffer[i];
                        // A DLE byte inside the data or CRC is doubled, so DLE followed by ETX can
                        // only appear as the frame end.
                        if (CompDataBuffer[i] == DLE) TxBuf[++TotalByteLength] = DLE;
                    }
                    TxBuf[++TotalByteLength] = DLE;
                    TxBuf[++TotalByteLength] = ETX;

                    // The final increment turns the last index into a count. The packet runs from
                    // DLE STX to DLE ETX.
                    TotalByteLength++;

                    return TotalByteLength;
                }
            }
        }
    }
}
