using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.ZP500N
{
    /// <summary>Configuration for ZP500N message serializer/deserializer.</summary>
    /// <remarks>Separator is not used and not allowed.</remarks>
    public class Zp500NConfiguration : GenericTextConfiguration
    {
        /// <summary>Get numeric format of the serializer.</summary>
        public Zp500NNumericFormat NumericFormat { get; set; }

        /// <summary>Get number of characters in the serialized message before dot.</summary>
        internal int NumbersBeforeDot => NumericFormat switch
        {
            Zp500NNumericFormat.ThreeDotTwo => 3,
            Zp500NNumericFormat.FourDotOne => 4,
            _ => throw new System.ArgumentOutOfRangeException(nameof(NumericFormat))
        };

        /// <summary>Get number of characters in the serialized message after dot.</summary>
        internal int NumbersAfterDot => NumericFormat switch
        {
            Zp500NNumericFormat.ThreeDotTwo => 2,
            Zp500NNumericFormat.FourDotOne => 1,
            _ => throw new System.ArgumentOutOfRangeException(nameof(NumericFormat))
        };

        /// <inheritdoc />
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = GenericTextMessageMapper.CreateMessageResolver();

        /// <summary>Constructor</summary>
        /// <param name="numericFormat">Number of serialized characters before and after the dot.</param>
        public Zp500NConfiguration(Zp500NNumericFormat numericFormat)
            : base(TextMessageDelimiter.None)
        {
            NumericFormat = numericFormat;
        }
    }
}
