/*
 * Reads game and window settings from an XML file in the player data folder and copies each value
 * into a static field that the rest of the game reads. The file is created with default values on
 * the first run. LocalSetting defines the file's layout, and its field initializers are those
 * defaults. Init must run before any of the statics is read. Update writes the loaded LocalSetting
 * object back to the file, so later changes made only to the statics are never saved.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;



public class EnvironmentSetting : MonoBehaviour {


	/// <summary>
	/// These hold zero or false until Init copies them from the loaded file.
	/// </summary>
	public static int ContentWidth;
    public static int ContentHeight;
    public static int WindowWidth;
    public static int WindowHeight;
    public static int WindowLeft;
    public static int WindowTop;
    public static int PlayerHP;
    public static int BadBeeHP;
    public static int BossBeeHP;
    public static int GameTime;
    public static int ShieldHPPerBee;
    public static int EndTime;
    public static int Phase1BadBeeSpawnTimeMin;
    public static int Phase1BadBeeSpawnTimeMax;
    public static int Phase2BadBeeSpawnTimeMin;
    public static int Phase2BadBeeSpawnTimeMax;
    public static int Phase3BadBeeSpawnTimeMin;
    public static int Phase3BadBeeSpawnTimeMax;
    public static bool IsAudoStart;
    public static int ResultTime;
    public static int RankingTime;



    /// <summary>
    /// XmlSerializer writes each public field as an element under a LocalSetting root.
    /// Deserialization first builds the object through its constructor, so any field missing from
    /// an existing file keeps the default set here.
    /// </summary>
    [XmlRoot("LocalSetting")]
    public class LocalSetting
    {
        public int ContentWidth = 1920;
        public int ContentHeight = 1080;
        public int WindowWidth = 1920;
        public int WindowHeight = 1080;
        public int WindowLeft;
        public int WindowTop;
        public int PlayerHP = 10000;
        public int BadBeeHP = 5;
        public int BossBeeHP = 30;
        public int GameTime = 60;
        public int ShieldHPPerBee = 10;
        public int EndTime = 5;
        public int Phase1BadBeeSpawnTimeMin = 4;
        public int Phase1BadBeeSpawnTimeMax = 9;
        public int Phase2BadBeeSpawnTimeMin = 4;
        public int Phase2BadBeeSpawnTimeMax = 7;
        public int Phase3BadBeeSpawnTimeMin = 3;
        public int Phase3BadBeeSpawnTimeMax = 6;
        public bool IsAudoStart;
        public int ResultTime = 5;
        public int RankingTime = 10;

        /// <summary>
        /// Because this field is private it is not serialized. It remembers the file so that the
        /// parameterless Save writes back to the same place. It stays empty until Save(path) or
        /// Load sets it.
        /// </summary>
        private string path = "";

        public void Save(string path) { this.path = path; Save(); }
        public void Save()
        {
            var serializer = new XmlSerializer(typeof(LocalSetting));
            // FileMode.Create truncates an existing file, so every save rewrites the whole
            // document.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, this);
            }
        }

        public static LocalSetting Load(string path)
        {
            var serializer = new XmlSerializer(typeof(LocalSetting));
            // FileMode.Open throws if the file is missing, which is why Init writes a default file
            // first.
            using (var stream = new FileStream(path, FileMode.Open))
            {

                // If the document does not deserialize to a LocalSetting, the as cast yields null
                // and the next line throws.
                var result = serializer.Deserialize(stream) as LocalSetting;
                result.path = path;

                return result;
            }
        }
    }


    public static LocalSetting setting;
    public static void Init()
    {
        string path = Path.Combine(Application.dataPath, "localSetting.xml");
        // On the first run the defaults are written and then read straight back, so the same load
        // path handles both cases.
        if (!File.Exists(path))
        {
            LocalSetting temp = new LocalSetting();
            temp.Save(path);
        }

        setting = LocalSetting.Load(path);

        ContentWidth = setting.ContentWidth;
        ContentHeight = setting.ContentHeight;
        WindowWidth = setting.WindowWidth;
        WindowHeight = setting.WindowHeight;
        WindowLeft = setting.WindowLeft;
        WindowTop = setting.WindowTop;
        PlayerHP = setting.PlayerHP;
        BadBeeHP = setting.BadBeeHP;
        BossBeeHP = setting.BossBeeHP;
        GameTime = setting.GameTime;
        ShieldHPPerBee = setting.ShieldHPPerBee;
        EndTime = setting.EndTime;
        Phase1BadBeeSpawnTimeMin = setting.Phase1BadBeeSpawnTimeMin;
        Phase1BadBeeSpawnTimeMax = setting.Phase1BadBeeSpawnTimeMax;
        Phase2BadBeeSpawnTimeMin = setting.Phase2BadBeeSpawnTimeMin;
        Phase2BadBeeSpawnTimeMax = setting.Phase2BadBeeSpawnTimeMax;
        Phase3BadBeeSpawnTimeMin = setting.Phase3BadBeeSpawnTimeMin;
        Phase3BadBeeSpawnTimeMax = setting.Phase3BadBeeSpawnTimeMax;
        IsAudoStart = setting.IsAudoStart;
        ResultTime = setting.ResultTime;
        RankingTime = setting.RankingTime;
    }

    public static void Update()
    {
        // Throws a NullReferenceException if Init has not run, because setting is still null.
        setting.Save();
    }
}
