/*
 * Turns a base64 string of protobuf bytes back into a Badge. It decodes the text, reads a
 * BadgeJSON with a reflection-based protobuf-net model, and then resolves the sprite names through
 * ToBadge. Null input gives a placeholder badge instead of an exception.
 */
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Extensions;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Json;
using QuaneRel;
using ProtoBuf.Meta;
using System;
using System.IO;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
    public class BadgeDeserializer
    {
        private readonly RuntimeTypeModel _model;

        public BadgeDeserializer()
        {
            _model = TypeModel.Create();
            _model.AutoCompile = false;
        }

        /// <summary>
        /// Restore Badge Object from a base64 string data.
        /// </summary>
        public Badge Deserialize( string badgeData)
        {
            // The stub has a blank frame sprite, parts with null sprites and default colours, and
            // no premium.
            if ( badgeData == null )
            {
                SimpleLogger.Logger.Log("ERROR: Can't deserialize a null badge. A stub badge is generated", false);
                var @base = new Base(new UnityEngine.Sprite(), new Pattern(), new Pattern());
                return new Badge(@base, new Ornament(), new Blazon(), null);
            }
            // Throws FormatException if the text is not valid base64.
            var data = Convert.FromBase64String(badgeData);
            using ( MemoryStream ms = new MemoryStream(data) )
            {
                var badgeJSON = _model.Deserialize(ms, null, typeof(BadgeJSON)) as BadgeJSON;
                var badge = badgeJSON.ToBadge();
                return badge;
            }
        }
    }
}
