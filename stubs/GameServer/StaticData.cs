// Stand-in for the game's static data store: reads the small data file beside the server into the shared model.
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using QuaneRel.Db.Model.Services;

namespace GameServer
{
    public class DataFile
    {
        public Server.NewUserSettings NewUser;
        public StaticDataService StaticData;

        /// <summary>
        /// The file is the static data itself in JSON; objects shared between tables are written once with "$id" and named
        /// elsewhere by "$ref". Only the maps the JSON can't key (a class's items by item type) are filled in here.
        /// </summary>
        public static DataFile Load(string path)
        {
            var data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(path), new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                TypeNameHandling = TypeNameHandling.Auto,
            });
            var staticData = data.StaticData;
            foreach (var item in staticData.Items.Values)
                item.Class.Items[item.ItemType] = item;
            foreach (var ability in staticData.Abilities.Values.Where(a => a.DbEntity != null))
                staticData.AbilitiesByName[ability.DbEntity.Name] = ability;
            return data;
        }
    }
}
