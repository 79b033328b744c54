// The start: does what the Unity scene and player would do for this game, then runs the player loop.
using System;
using System.IO;
using System.Linq;
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        // Usage: Start [HOST:PORT] [DATA_FOLDER] [PAYPORT]; typed commands come on standard input.
        public static void Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "127.0.0.1:7000";
            string data = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(".data", "client"));
            // The host is everything before the last colon, so the server argument must contain
            // one; without it LastIndexOf gives -1 and Substring throws.
            string host = server.Substring(0, server.LastIndexOf(':'));
            string payPort = args.Length > 2 ? args[2] : (int.Parse(server.Substring(server.LastIndexOf(':') + 1)) + 1).ToString();

            Resources.Root = FindResources();
            Application.persistentDataPath = data;
            Application.temporaryCachePath = Path.Combine(data, "cache");
            // Directory.CreateDirectory makes every missing level, so this also creates the data
            // folder itself.
            Directory.CreateDirectory(Application.temporaryCachePath);
            Application.version = "1.0.0";

            var camera = new GameObject("Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraManager>();

            var launcher = new GameObject("Launcher");
            // In Unity a component added to an inactive object gets no Awake until the object is
            // activated, so the launcher and everything under it are filled from JSON first and
            // woken only by the SetActive(true) below.
            launcher.SetActive(false);
            var uiRoot = new GameObject("UIRoot");
            uiRoot.transform.SetParent(launcher.transform);
            uiRoot.AddComponent<Canvas>();
            var audio = new GameObject("AudioManager");
            audio.transform.SetParent(launcher.transform);
            audio.AddComponent<AudioSource>();
            var music = new GameObject("Music");
            music.transform.SetParent(audio.transform);
            var musicSource = music.AddComponent<AudioSource>();
            musicSource.clip = Resources.Load<AudioClip>("Audio/Music");
            musicSource.loop = true;
            // Fills the AudioManager's clip lists with 33 male, 33 female and 8 common clips,
            // named Audio/<folder>/0 up to count-1; PlayerCommand's values 6 and 7 index into the
            // common list.
            JsonUtility.FromJsonOverwrite("{\"maleAudio\":" + Clips("Male", 33) + ",\"femaleAudio\":" + Clips("Female", 33)
                + ",\"commonAudio\":" + Clips("Common", 8) + ",\"backGroundAudioSource\":{\"ref\":\"AudioManager/Music\"}}",
                audio.AddComponent<GameWorld.AudioManager>());

            string[] keys = { "ServerIp", "HomeUrl", "NotifyUrl", "PayUrl", "ChannelName" };
            string[] vals = { server, "http://" + host + ":" + payPort + "/home", "http://" + host + ":" + payPort + "/notify",
                "http://" + host + ":" + payPort + "/order/", Environment.GetEnvironmentVariable("CHANNEL_NAME") ?? "" };
            // The debug level comes from LOG_LEVEL and is Warning when it is unset.
            JsonUtility.FromJsonOverwrite("{\"entryClass\":\"GameWorld.GameApp\",\"defaultSetting\":{\"loaderClass\":\"CoreFoundation.Assets.AssetDefaultLoader\","
                + "\"debugLevel\":\"" + (Environment.GetEnvironmentVariable("LOG_LEVEL") ?? "Warning") + "\",\"argsKey\":" + Array(keys) + ",\"argsVal\":" + Array(vals) + "}}",
                launcher.AddComponent<Launcher>());
            launcher.SetActive(true);

            PlayerLoop.Run(Console.In, Console.Out);
        }

        /// <summary>
        /// Clips("Common", 2) gives [{"asset":"Audio/Common/0"},{"asset":"Audio/Common/1"}].
        /// </summary>
        static string Clips(string folder, int count)
        {
            return "[" + string.Join(",", Enumerable.Range(0, count).Select(i => "{\"asset\":\"Audio/" + folder + "/" + i + "\"}")) + "]";
        }

        /// <summary>
        /// No character is escaped, so the items must hold no quote or backslash; {"a","b"} gives
        /// ["a","b"].
        /// </summary>
        static string Array(string[] items)
        {
            return "[" + string.Join(",", items.Select(s => "\"" + s + "\"")) + "]";
        }

        static string FindResources()
        {
            // Walks from the executable's folder up to the root and takes the nearest ancestor
            // that holds GameWorld/Resources.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "GameWorld", "Resources");
                if (Directory.Exists(path))
                    return path;
            }
            // When no ancestor has it, the path under the working directory is returned without
            // checking that it exists.
            return Path.Combine(Directory.GetCurrentDirectory(), "GameWorld", "Resources");
        }
    }
}
