/*
 * Protobuf-net contracts for the stored badge form, which holds sprite names and RGB colours
 * instead of Unity objects. The ProtoMember numbers are the wire tags. Changing or reusing one
 * stops existing base64 data from reading back into the same fields.
 */
using ProtoBuf;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Json
{
    [ProtoContract]
    public class BadgeJSON
    {
        [ProtoMember(1)]
        public string Frame;

        [ProtoMember(2)]
        public PatternJSON Pattern1;

        [ProtoMember(3)]
        public PatternJSON Pattern2;

        [ProtoMember(4)]
        public OrnamentJSON Ornament;

        [ProtoMember(5)]
        public BlazonJSON Blazon;

        /// <summary>
        /// An empty string, not null, marks a badge with no premium sprite.
        /// </summary>
        [ProtoMember(6)]
        public string Premium;

        /// <summary>
        /// It has no ProtoMember attribute, so it is never written or read.
        /// </summary>
        public int Index;

        public BadgeJSON() { }

        /// <summary>
        /// Copies the BaseJSON values into flat fields. The shown code serializes only BadgeJSON
        /// and never a BaseJSON on its own.
        /// </summary>
        public BadgeJSON(BaseJSON @base, OrnamentJSON ornament, BlazonJSON blazon, string premium )
        {
            Frame = @base.Frame;
            Pattern1 = @base.Pattern1;
            Pattern2 = @base.Pattern2;

            Ornament = ornament;
            Blazon = blazon;
            Premium = premium;
        }
    }

    [ProtoContract]
    public class BaseJSON
    {
        public BaseJSON( string frame, PatternJSON pattern1, PatternJSON pattern2 )
        {
            Frame = frame;
            Pattern1 = pattern1;
            Pattern2 = pattern2;
        }

        [ProtoMember(1)]
        public string Frame { get; private set; }

        [ProtoMember(2)]
        public PatternJSON Pattern1 { get; private set; }

        [ProtoMember(3)]
        public PatternJSON Pattern2 { get; private set; }
    }

    [ProtoContract]
    public class PatternJSON
    {
        [ProtoMember(1)]
        public string Sprite;

        [ProtoMember(2)]
        public ColorJSON Color;
    }

    [ProtoContract]
    public class OrnamentJSON
    {
        [ProtoMember(1)]
        public string Sprite;

        [ProtoMember(2)]
        public ColorJSON Color;
    }

    [ProtoContract]
    public class BlazonJSON
    {
        [ProtoMember(1)]
        public string Sprite;

        [ProtoMember(2)]
        public ColorJSON Color;
    }

    [ProtoContract(SkipConstructor = true)]
    public class ColorJSON
    {
        /// <summary>
        /// No parameterless constructor, so when reading data protobuf-net builds this type
        /// without calling a constructor.
        /// </summary>
        public ColorJSON( float r, float g, float b )
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Only red, green and blue are stored; there is no alpha member.
        /// </summary>
        [ProtoMember(1)]
        public float R;

        [ProtoMember(2)]
        public float G;

        [ProtoMember(3)]
        public float B;
    }
}
