using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Extensions;
using ProtoBuf.Meta;
using System;
using System.IO;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
    public class BadgeSerializer
    {
        private readonly RuntimeTypeModel _model;

        public BadgeSerializer()
        {
            // Uses its own type model rather than the default one; BadgeJSON types are added to it
            // when first used.
            _model = TypeModel.Create();
            _model.AutoCompile = false;
        }

        /// <summary>
        /// Serialize badge to a base64 string.
        /// </summary>
        public string Serialize( Badge badge )
        {
            var badgeJSON = badge.ToBadgeJSON();
            using ( var ms = new MemoryStream() )
            {
                _model.Serialize(ms, badgeJSON);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Serialize badge to a base64 string and save it to a txt file
        /// Path should contain a file name.
        /// </summary>
        public string SerializeToFile(Badge badge, string path)
        {
            var badgeJSON = badge.ToBadgeJSON();
            string data;
            using (var ms = new MemoryStream())
            {
                _model.Serialize(ms, badgeJSON);
                data = Convert.ToBase64String(ms.ToArray());
            }

            // Create truncates an existing file, so no old tail stays after
            // the new line.
            using (var sourceStream = new FileStream(path, FileMode.Create))
            {
                // Closing the writer flushes the data and also closes sourceStream.
                var writer = new StreamWriter(sourceStream);
                writer.WriteLine(data);
                writer.Close();
                sourceStream.Close();
            }
            return data;
        }
    }
}
