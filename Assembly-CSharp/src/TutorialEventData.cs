/*
 * Protobuf contract holding the keys of hints already shown, stored under "TutorialEvents".
 */
using System.Collections.Generic;
using ProtoBuf;

[ProtoContract]
public class TutorialEventData
{
    [ProtoMember(1)]
    public List<string> Keys { get; set; }
}
