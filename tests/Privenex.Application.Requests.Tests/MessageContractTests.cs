/*
 * Loads every data-contract request and notification type of the API assembly into a contract-name
 * resolver. It checks that each name maps back to its type, that no name repeats, and that
 * messages written by the text serializer read back with the same type and transaction number and
 * rewrite to identical text. Write and Read each wrap a fresh serializer around a memory stream.
 * Write strips the trailing line break and Read appends CRLF, so each message is handled as one
 * line.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using MediatR;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Xunit;

namespace Privenex.Application.Requests.Tests
{
    /// <summary>
    /// The assembly as the API server (Privenex.Domain.Devices) and the API client (ApiClient.UI) load it: every message type is
    /// resolved by its contract name, and requests and replies pass the JSON text protocol.
    /// </summary>
    public class MessageContractTests
    {
        /// <summary>
        /// Built once and shared by every test here, from the assembly that holds
        /// PrivenexStartTest.
        /// </summary>
        private static readonly ContractMessageTypeResolver Resolver =
            ContractMessageTypeResolver.CreateFromAssemblies(typeof(PrivenexStartTest).Assembly);

        [Fact]
        public void EveryContractMessageOfTheAssemblyResolvesUnderItsOwnName()
        {
            // Takes only exported types that declare DataContract themselves (not inherited) and
            // are MediatR requests, with or without a reply, or notifications.
            var messageTypes = typeof(PrivenexStartTest).Assembly.ExportedTypes
                .Where(t => t.IsDefined(typeof(DataContractAttribute), false)
                            && (typeof(IBaseRequest).IsAssignableFrom(t) || typeof(INotification).IsAssignableFrom(t)))
                .ToList();

            // Guards against the filter quietly matching nothing.
            Assert.Contains(typeof(PrivenexGetApiVersion), messageTypes);
            foreach (var type in messageTypes)
            {
                string name = Resolver.GetMessageName(type);
                Assert.Equal(type, Resolver.GetMessageType(name));
            }
            // A name given to two types would appear twice in this list.
            Assert.Equal(Resolver.MessageNames.Count, Resolver.MessageNames.Distinct().Count());
        }

        [Fact]
        public void ApiVersionReplyStartsWithMajorVersionAsSyncAppExpects()
        {
            string line = Write(new SerializationMessage(7, new PrivenexApiVersion(1, 4)));

            // Fixes both the camel-case key and that the reply object opens the line with
            // majorVersion as its first key.
            Assert.StartsWith("{\"majorVersion\":1", line);
        }

        /// <summary>
        /// Covers requests and replies with a geometry line, an enum, a string list and nullable
        /// doubles.
        /// </summary>
        public static TheoryData<object> Messages => new TheoryData<object>
        {
            new PrivenexListRecords { MethodName = "tensile" },
            new PrivenexListMethods { ListType = MethodListType.Offline },
            new PrivenexSetLineProbePosition(new Line3D(new Point3D(1, 2, 3), new Point3D(4, 5, 6))),
            new PrivenexApiVersion(1, 4),
            CreateMethodList("a", "b"),
            new PrivenexComputedValues(new double?[] { 1.5, null }),
        };

        [Theory]
        [MemberData(nameof(Messages))]
        public void RequestsAndRepliesRoundTripThroughTheJsonTextProtocol(object message)
        {
            string written = Write(new SerializationMessage(3, message));

            SerializationMessage read = Read(written);

            Assert.IsType(message.GetType(), read.Object);
            Assert.Equal(3, read.TransactionNumber);
            // Comparing the rewritten text checks every field without relying on Equals of the
            // message types.
            Assert.Equal(written, Write(read));
        }

        private static PrivenexMethodList CreateMethodList(params string[] names)
        {
            var list = new PrivenexMethodList();
            list.MethodNames.AddRange(names);
            return list;
        }

        /// <summary>
        /// A new Text-protocol factory on each access, sharing the static resolver.
        /// </summary>
        private static DefaultMessageSerializerFactory Factory => new DefaultMessageSerializerFactory(MessageSerializerType.Text, Resolver);

        private static string Write(SerializationMessage message)
        {
            using var memory = new MemoryStream();
            // The serializer's block ends before ToArray, so anything it buffers reaches the
            // memory stream first.
            using (var serializer = Factory.Create(memory, null))
                serializer.Write(message);
            return System.Text.Encoding.UTF8.GetString(memory.ToArray()).TrimEnd('\r', '\n');
        }

        private static SerializationMessage Read(string line)
        {
            using var memory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(line + "\r\n"));
            using var serializer = Factory.Create(memory, null);
            return serializer.Read();
        }
    }
}
