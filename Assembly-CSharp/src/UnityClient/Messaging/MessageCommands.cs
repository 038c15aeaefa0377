/*
 * Empty MessageBase subclasses serve as bus message types; the type alone carries the meaning.
 */
namespace UnityClient.Messaging
{
	public class UserUpgradeCardMessage : MessageBase{}

	public class UserOpenChestMessage : MessageBase{}

	public class UserShowNewTalentMessage : MessageBase{}

	public class UserHeroSelectMessage : MessageBase{}

	public class TalentReminderUpdateDataMessage : MessageBase{}
}
