// Stand-in for the TShock server's API; not the real server. No permissions, no network:
// a command is run by whoever calls its delegate, and messages to players go to the console.
using System;
using System.Collections.Generic;
using System.IO;
using Terraria;

namespace TShockAPI
{
    public static class TShock
    {
        public static string SavePath = "tshock";

        /// <summary>The server's settings: config.json in the save folder when it exists, else the defaults.</summary>
        public static ConfigFile Config
        {
            // This stub rereads config.json on every access, so an edited file takes effect at
            // once; TShock itself loads its config once.
            get
            {
                string file = Path.Combine(SavePath, "config.json");
                return File.Exists(file)
                    ? Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(file))
                    : new ConfigFile();
            }
        }

        public static readonly Log Log = new Log();
        public static readonly Utils Utils = new Utils();
    }

    public class ConfigFile
    {
        public string StorageType = "sqlite";
        public string MySqlHost = "localhost:3306";
        public string MySqlDbName = string.Empty;
        public string MySqlUsername = string.Empty;
        public string MySqlPassword = string.Empty;
    }

    public class Log
    {
        public void ConsoleError(string message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class Utils
    {
        public Item GetItemById(int id)
        {
            // Only the type is set, so Name stays empty; TShock fills in the item's defaults for
            // the id.
            return new Item { type = id };
        }
    }

    public delegate void CommandDelegate(CommandArgs args);

    public class Command
    {
        public List<string> Names { get; }
        public CommandDelegate CommandDelegate { get; }
        public string HelpText = string.Empty;

        /// <summary>
        /// The permission is dropped, so anyone may run any command; TShock checks it.
        /// </summary>
        public Command(string permission, CommandDelegate cmd, params string[] names)
        {
            CommandDelegate = cmd;
            Names = new List<string>(names);
        }
    }

    public static class Commands
    {
        public static List<Command> ChatCommands = new List<Command>();
    }

    public class CommandArgs
    {
        public List<string> Parameters { get; }
        public TSPlayer Player { get; }
        public Player TPlayer { get { return Player.TPlayer; } }

        public CommandArgs(TSPlayer player, List<string> parameters)
        {
            Player = player;
            Parameters = parameters;
        }
    }

    public class TSPlayer
    {
        public int Index { get; }
        public Player TPlayer { get { return Main.player[Index]; } }
        public string Name { get { return TPlayer.name; } }

        public TSPlayer(int index)
        {
            Index = index;
        }

        public void SendErrorMessage(string msg)
        {
            Console.WriteLine(msg);
        }
    }

    public static class NetItem
    {
        public const int InventorySlots = 59;
        public const int ArmorSlots = 20;
        public const int DyeSlots = 10;
        public const int MiscEquipSlots = 5;
        public const int MiscDyeSlots = 5;
    }

    public enum PacketTypes
    {
        PlayerSlot = 5
    }

    public static class StringExt
    {
        public static string SFormat(this string str, params object[] args)
        {
            return string.Format(str, args);
        }
    }
}
