/*
 * Protobuf enum of item types, with fixed wire names and values.
 */
using ProtoBuf;
namespace proto {
	[ProtoContract(Name = "e_item_type")]
	public enum e_item_type
	{
		[ProtoEnum(Name = "gold", Value = 1)]
		gold = 1,
		[ProtoEnum(Name = "diamond", Value = 2)]
		diamond = 2

	}
}
