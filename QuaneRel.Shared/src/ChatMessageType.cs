/*
 * Byte-sized chat channel kinds, numbered explicitly from zero to three.
 */
namespace QuaneRel
{
  public enum ChatMessageType : byte
  {
    Global = 0,
    GuildOrFriends = 1,
    Lobby = 2,
    Private = 3,
  }
}
