using System;
using System.Collections.Generic;

namespace Obratia.Outrun
{
    public enum PacketType : byte
    {
        Unknown = 0,
        Cluster = 1,
        Command = 2,
        Notification = 3,
        Reply = 4,
        // Aliases: every request is a Command; a reply nobody waits for (it carries
        // any "error") is seen as ERROR, a notification as NOTE.
        pkt_Command = Command, PT_COMMAND = Command, COMMAND = Command, Request = Command, CLIENT_TO_SERVER = Command,
        NOTE = Notification, ERROR = Reply
    };


	public enum ItemType : byte
	{
		ClientType = 0,
		NodeType = 1,
		SubmissionType = 2,
		SourceType = 3,
		SlotType = 4,
		JobType = 5,
		TaskType = 6
	}

	// These need to be kept is sync with Constraint.h
	public enum ConstraintKind : byte
	{
		Invalid = 0,
		None = 1,
		Type = 2,
		Property = 3,
		Pattern = 4,
		Enum = 5,
		Range = 6,
		Series = 7,
		List = 8,
		Db = 9
	}


    //  Basic Types
	public enum PropertyKind : byte
	{
		Special = 0,
		String = 1,
		Binary = 2,
		Boolean = 3,
		Int = 4,
		FourCC = 5,
		Real =6,
		Fraction = 7,
		List = 8,
		Properties = 9,
        Constraint = 10,
        // Aliases of the kinds above; URI, FILE, LOCATION, DOUBLE
        // and INTEGER_LIST have no own kind in this codec (they travel as String, Real, List), so they
        // get values no property carries, which keeps them distinct as switch cases.
        STRING = String, kString = String, BOOLEAN = Boolean, INTEGER = Int, FLOAT = Real, STRING_LIST = List,
        URI = 11, FILE, LOCATION, DOUBLE, INTEGER_LIST
	}
}
