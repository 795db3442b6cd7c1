/*
 * Checks the message serializers of each device protocol by writing messages to text or bytes and
 * reading text or bytes back into messages. Most tests get a factory from the static Wire helper
 * Factory for one MessageSerializerType and use Write, WriteBytes and Read on it. The JSON API
 * tests build DefaultMessageSerializerFactory themselves, with a resolver over this assembly, so
 * Sample is found by its contract name. Assertions pin exact wire text, round trips, and how each
 * protocol answers unknown input. It may return null, give a StatusData reply, or throw a
 * CommunicationException that carries a status code.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.DoliBinary;
using Utility.Messaging.Protocols.DorriRoDevices;
using Utility.Messaging.Protocols.Epsilon3590Vhr;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Protocols.HeController;
using Utility.Messaging.Protocols.HpVideo;
using Utility.Messaging.Protocols.MercuryRt;
using Utility.Messaging.Protocols.PixConnect;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Xunit;
using static Utility.Messaging.Protocols.Tests.Wire;
using DorriRoPulseGen = Utility.Messaging.Protocols.DorriRoDevices.PulseGen;

namespace Utility.Messaging.Protocols.Tests
{
    /// <summary>
    /// The contract and member names are what appear on the wire, as "name":"sample" and "value" in
    /// the JSON text test.
    /// </summary>
    [DataContract(Name = "sample")]
    public class Sample : INotification { [DataMember(Name = "value")] public int Value { get; set; } }

    public class ProtocolTests
    {
        [Fact]
        public void GenericText_WritesValuesLines_AndReadsBothCommandCharacters()
        {
            var factory = Factory(MessageSerializerType.Generic);
            var values = new GenericRealTimeValuesNotification();
            values.Values.AddRange(new double?[] { 1.5, null, -2 });
            // Values are joined by '|', a null value leaves its field empty, -2 is written without
            // decimals, and the line ends with CR LF.
            Assert.Equal("1.5||-2\r\n", Write(factory, values));
            Assert.Equal(new double?[] { 1.5, null, -2 }, ((GenericRealTimeValuesNotification)Read(factory, "1.5||-2\r\n")).Values);
            // Start is read from "s", and stop is read back from whatever Write produces for it,
            // so both command characters are covered.
            Assert.IsType<GenericTextStartMeasuring>(Read(factory, "s\r\n"));
            Assert.IsType<GenericTextStopMeasuring>(Read(factory, Write(factory, new GenericTextStopMeasuring())));
            // An unknown command line is read as null rather than throwing.
            Assert.Null(Read(factory, "x\r\n"));
        }

        [Fact]
        public void GenericText_KeepsTheWholeIntegerPart_OfANumberLongerThanTheNumberLength()
        {
            var factory = Factory(MessageSerializerType.Generic);
            ((GenericTextConfiguration)factory.Config).OutputNumberLength = 3;
            var values = new GenericRealTimeValuesNotification();
            values.Values.AddRange(new double?[] { 1.5, 12345.6 });
            // With OutputNumberLength 3, 1.5 fits as it is, but 12345.6 is not cut to three
            // characters: its whole integer part 12345 is kept and only the fraction is dropped.
            Assert.Equal("1.5|12345\r\n", Write(factory, values));
        }

        [Fact]
        public void Zp500N_ReadsFixedFormatReadingsWithoutDelimiter_DroppingLeadingNoise()
        {
            var factory = Factory(MessageSerializerType.Zp500N);
            // With the default format the reading keeps three digits before the dot and two after,
            // so from "99123.45" the leading "99" is dropped and 123.45 remains. FourDotOne then
            // reads "1234.5" whole.
            Assert.Equal(123.45, ((GenericRealTimeValuesNotification)Read(factory, "99123.45")).Values.Single());
            ((ZP500N.Zp500NConfiguration)factory.Config).NumericFormat = ZP500N.Zp500NNumericFormat.FourDotOne;
            Assert.Equal(1234.5, ((GenericRealTimeValuesNotification)Read(factory, "1234.5")).Values.Single());
        }

        [Fact]
        public void Zp500N_DropsAReadingWithTooFewDigitsBeforeTheDot()
        {
            // In "12.3499123.45" the first candidate "12.34" has only two digits before the dot
            // and is dropped. The "99" after it is noise, so Single finds only 123.45.
            Assert.Equal(123.45, ((GenericRealTimeValuesNotification)Read(Factory(MessageSerializerType.Zp500N), "12.3499123.45")).Values.Single());
        }

        [Fact]
        public void MercuryRt_MessagesEndWithExclamationMark_AndErrorsBecomeStatusOrExceptions()
        {
            var factory = Factory(MessageSerializerType.MercuryRt);
            // Spaces inside the project path are written as they are, and the message ends with
            // '!'.
            Assert.Equal("LOAD a b.prj!", Write(factory, new MercuryRtLoadProject("a b.prj")));
            // A leading CR LF before the command is skipped when reading.
            Assert.Equal("a b.prj", ((MercuryRtLoadProject)Read(factory, "\r\nLOAD a b.prj!")).ProjectPath);
            Assert.True(((MercuryRtStartMeasuring)Read(factory, Write(factory, new MercuryRtStartMeasuring(true)))).NotificationsSent);
            // "ERROR!" becomes a StatusData reply, while an unknown command such as "FOO!" throws
            // with IndexUnknown.
            Assert.Equal(CommunicationStatusCode.Error, ((StatusData)Read(factory, "ERROR!")).StatusCode);
            Assert.Equal(CommunicationStatusCode.IndexUnknown, Assert.Throws<CommunicationException>(() => Read(factory, "FOO!")).Code);
        }

        [Fact]
        public void MercuryRt_SaveVideoKeepsTheSpacesOfItsPath()
        {
            var factory = Factory(MessageSerializerType.MercuryRt);
            // A null codec leaves no field, so only the frame rate and the path follow GETVIDEO.
            Assert.Equal("GETVIDEO 25 a.avi!", Write(factory, new MercuryRtSaveVideo(25, null, "a.avi")));
            // A path containing a space reads back whole, and the codec stays null.
            var video = (MercuryRtSaveVideo)Read(factory, Write(factory, new MercuryRtSaveVideo(25, null, "a b.avi")));
            Assert.Equal((25, null, "a b.avi"), (video.FramesPerSecond, video.Codec, video.VideoPath));
        }

        [Fact]
        public void JsonApiText_CarriesNameAndTransactionNumber_AndRejectsUnknownNames()
        {
            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.Text, ContractMessageTypeResolver.CreateFromAssemblies(typeof(Sample).Assembly));
            var stream = new MemoryStream();
            factory.Create(stream, null).Write(new SerializationMessage(4, new Sample { Value = 3 }));
            // The object's members come first, followed by the contract name and the transaction
            // number as "tn". Each message ends with a single '\n'.
            Assert.Equal("{\"value\":3,\"name\":\"sample\",\"tn\":4}\n", Encoding.UTF8.GetString(stream.ToArray()));
            var read = factory.Create(new MemoryStream(stream.ToArray()), null).Read();
            Assert.Equal((4, 3), (read.TransactionNumber, ((Sample)read.Object).Value));
            // An unknown contract name gives MessageTypeCouldNotBeResolved.
            var unknown = Assert.Throws<CommunicationException>(() => Read(factory, "{\"name\":\"nosuch\",\"tn\":1}\n"));
            Assert.Equal(CommunicationStatusCode.MessageTypeCouldNotBeResolved, unknown.Code);
            // Truncated JSON gives InvalidDataFormat.
            Assert.Equal(CommunicationStatusCode.InvalidDataFormat, Assert.Throws<CommunicationException>(() => Read(factory, "{\"name\":\n")).Code);
            // Well-formed JSON whose value has the wrong type also gives InvalidDataFormat, but
            // the exception still carries the transaction number 2 read from the message.
            var mismatch = Assert.Throws<CommunicationException>(() => Read(factory, "{\"name\":\"sample\",\"tn\":2,\"value\":\"three\"}\n"));
            Assert.Equal((CommunicationStatusCode.InvalidDataFormat, (int?)2), (mismatch.Code, mismatch.TransactionNumber));
        }

        [Fact]
        public void JsonApiBson_RoundTripsMessages()
        {
            // Only a round trip is checked for the binary serializer, not its exact bytes.
            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.Binary, ContractMessageTypeResolver.CreateFromAssemblies(typeof(Sample).Assembly));
            var stream = new MemoryStream();
            factory.Create(stream, null).Write(new SerializationMessage(9, new Sample { Value = 5 }));
            var read = factory.Create(new MemoryStream(stream.ToArray()), null).Read();
            Assert.Equal((9, 5), (read.TransactionNumber, ((Sample)read.Object).Value));
        }

        [Fact]
        public void HpVideo_OneCharacterCommands_AndFlaggedValueLines()
        {
            var factory = Factory(MessageSerializerType.HpVideo);
            // Each value is a letter, L for ExtensionMm and Q for TransversalStrain, followed by a
            // 10-character field with five decimals. SecondExtensionMm is set to 3 but is not
            // written.
            Assert.Equal("L   1.25000Q  -0.50000\n", Write(factory, new HpVideoValues { ExtensionMm = 1.25, TransversalStrain = -0.5, SecondExtensionMm = 3 }));
            // Flagged fields are read in any order, and a letter that is missing leaves its value
            // null.
            var values = (HpVideoValues)Read(factory, "Q  -0.50000L   1.25000\n");
            Assert.Equal((1.25, -0.5, null), (values.ExtensionMm, values.TransversalStrain, values.SecondExtensionMm));
            Assert.Equal("S", Write(factory, new HpVideoStartMeasuring()));
            Assert.IsType<HpVideoStopMeasuring>(Read(factory, "T"));
            Assert.IsType<HpVideoRequestValues>(Read(factory, Write(factory, new HpVideoRequestValues())));
            // A line with an unknown flag letter is read as null.
            Assert.Null(Read(factory, "Z   1.25000\n"));
        }

        [Fact]
        public void DoliBinary_FramesValuesWithChecksum_AndReadsOneByteCommands()
        {
            var factory = Factory(MessageSerializerType.DoliBinary);
            // The test checks only the two opening bytes and the two closing bytes of the frame,
            // not the values or checksum between them.
            byte[] frame = WriteBytes(factory, new DoliBinaryRealTimeValuesNotification { ValueA = 1.5, ValueB = 2 });
            Assert.Equal(new byte[] { 0x10, 0x02 }, frame.Take(2));
            Assert.Equal(new byte[] { 0x10, 0x03 }, frame.TakeLast(2));
            // Start is written as the single byte 'S'.
            Assert.Equal(new byte[] { (byte)'S' }, WriteBytes(factory, new DoliBinaryStartMeasuring()));
            Assert.IsType<DoliBinaryStopMeasuring>(Read(factory, new byte[] { (byte)'O', 0x20, (byte)'t' }));
        }

        [Fact]
        public void Epsilon3590Vhr_AsksWithQuestionMark_AndReadsValues()
        {
            var factory = Factory(MessageSerializerType.Epsilon3590Vhr);
            // A value is requested with "?" and CR, and the reply is a number ended by CR.
            Assert.Equal("?\r", Write(factory, new Epsilon3590VhrReadValue()));
            Assert.Equal(1.234, ((Epsilon3590VhrValue)Read(factory, "1.234\r")).Value);
            // A reply that is not a number is read as null.
            Assert.Null(Read(factory, "abc\r"));
        }

        [Fact]
        public void HeController_SendsDistancesInTenthsOfMillimetre_AndReadsStatusReplies()
        {
            var factory = Factory(MessageSerializerType.HeController);
            // 3.5 mm is written as 35 tenths of a millimetre, zero-padded to five digits after
            // "PD|". Reading it back gives 3.5 again.
            Assert.Equal("PD|00035\n", Write(factory, new HeControllerPointCenterDistanceNotification(3.5)));
            Assert.Equal(3.5, ((HeControllerPointCenterDistanceNotification)Read(factory, "PD|00035\n")).Distance);
            Assert.IsType<HeControllerStartTestCommand>(Read(factory, Write(factory, new HeControllerStartTestCommand())));
            // "ER|" becomes a StatusData reply with the Error code.
            Assert.Equal(CommunicationStatusCode.Error, ((StatusData)Read(factory, "ER|\n")).StatusCode);
        }

        [Fact]
        public void PixConnect_WritesCommands_AndReadsTemperatureReplies()
        {
            var factory = Factory(MessageSerializerType.PixConnect);
            Assert.Equal("?T\r", Write(factory, new PixConnectReadMainTemperature()));
            // The four window values survive a round trip in their order: left, top, width,
            // height.
            var window = (PixConnectSetWindowPosition)Read(factory, Write(factory, new PixConnectSetWindowPosition(1, 2, 3, 4)));
            Assert.Equal((1, 2, 3, 4), (window.Left, window.Top, window.Width, window.Height));
            // The temperature is parsed out of the reply between "!T=" and the unit "°C".
            Assert.Equal(25.5, ((PixConnectMainTemperature)Read(factory, "!T=25.5°C\r")).TemperatureCelsius);
        }

        [Fact]
        public void DorriRoPulseGen_WritesPulses_AndReadsVersionAndStatusReplies()
        {
            var factory = Factory(MessageSerializerType.DorriRoPulseGen);
            // Pulse counts are joined by '|' after "POS ".
            Assert.Equal("POS 1|2\n", Write(factory, new DorriRoPulseGen.PulseGenIssuePulses(new[] { 1, 2 })));
            // The hardware and software numbers are read from the HW: and SW: fields.
            var version = (DorriRoVersionMessage)Read(factory, "VER HW:2 SW:15\n");
            Assert.Equal((2, 15), (version.HardwareVersion, version.SoftwareVersion));
            // A "<nok>" reply to POS becomes a StatusData with NegativeAcknowledgeging.
            Assert.Equal(CommunicationStatusCode.NegativeAcknowledgeging, ((StatusData)Read(factory, "POS <nok>\n")).StatusCode);
        }
    }
}
