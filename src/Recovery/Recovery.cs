/*
 * Runs a TShock plugin that lets players trade listed items for points stored per player name, and
 * spend points to get those items back. Each entry in a JSON list from Recovery.json in the TShock
 * save folder pairs an item type id with a display name and a point value. Initialize opens the
 * database through re.DB first, and the GameInitialize hook then loads the config and registers
 * three chat commands: recycle, exchange and balance query. Recycling lowers one main-inventory
 * stack by one and credits points, while exchange charges points and places one item in the first
 * empty slot. Both go through PlayItemSet, which writes the slot and resends it to clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using Terraria.ID;
using TerrariaApi.Server;
using TShockAPI;
using TShockAPI.DB;
using System.IO;
using Terraria.Localization;

namespace Recovery
{
    public class RConfig
    {
        /// <summary>
        /// The list every command searches; when it is empty, "list" prints nothing and every
        /// "item" lookup reports the item as not listed.
        /// </summary>
        public Broadcast[] Broadcasts = new Broadcast[0];

        /// <summary>
        /// Returns the same instance so that Read(...).Write(...) can load and rewrite the file in
        /// one chained expression.
        /// </summary>
        public RConfig Write(string file)
        {
            File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            return this; 
        }
        
        /// <summary>
        /// A missing file is first written as a one-entry example and then read back, so a first
        /// run loads an entry with Id 300 worth 60 points.
        /// </summary>
        public static RConfig Read(string file)
        {
            if (!File.Exists(file))
            {
                WriteExample(file);
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RConfig>(File.ReadAllText(file));
        }

        public static void WriteExample(string file)
        {
            var de = new RConfig.Broadcast()
            {
                Name = "松露虫",
                Id = 300,
                V = 60
            };
            var config = new RConfig()
            {
                Broadcasts = new[] { de }
            };

            config.Write(file);
        }

        public class Broadcast
        {
            public string Name = string.Empty;

            /// <summary>
            /// Item type id; the commands also compare its decimal string with the player's
            /// argument, so "300" selects the entry with Id 300.
            /// </summary>
            public int Id = 0;

            /// <summary>
            /// Point value, added on recycling and both required and subtracted on exchange.
            /// </summary>
            public int V = 0;
        }

    }
    [ApiVersion(2, 1)]
    public class ServerHooksExample : TerrariaPlugin
    {
        public override string Name
        {
            get { return "Recycling items"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0); }
        }

        public override string Author
        {
            get { return "Alnerex"; }
        }

        public override string Description
        {
            get { return "Item replacement points."; }
        }

        /// <summary>
        /// Replaced in OnInitialize; the commands that read it are registered only after that
        /// assignment.
        /// </summary>
        public RConfig Config = new RConfig();

        public ServerHooksExample(Main game)
            : base(game)
        {
        }

        public string ConfigPath { get { return Path.Combine(TShock.SavePath, "Recovery.json"); } }
        /// <summary>
        /// Performs plugin initialization logic
        /// </summary>
        public override void Initialize()
        {
            // Connect runs here, before the GameInitialize hook fires, so the database connection
            // exists before any command that queries it is registered.
            re.DB.Connect();
            ServerApi.Hooks.GameInitialize.Register(this, OnInitialize);
        }

        /// <summary>
        /// Performs plugin cleanup logic
        /// Remove your hooks and perform general cleanup here
        /// </summary>
        /// <param name="disposing">If true, plugin is being disposed - otherwise, just a reload</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Deregister hooks
                ServerApi.Hooks.GameInitialize.Deregister(this, OnInitialize);
            }
            base.Dispose(disposing);
        }


        #region Hooks
        private void OnInitialize(EventArgs args)
        {
            try
            {
                // Rewriting right after reading puts the file back in indented form, with any
                // fields the JSON left out written at their defaults.
                Config = RConfig.Read(ConfigPath).Write(ConfigPath);
            }
            catch (Exception ex)
            {
                // On a parse or I/O error the plugin keeps running with an empty list, and the
                // commands are still registered below.
                Config = new RConfig();
                TShock.Log.ConsoleError("[Recovery] An exception occurred while parsing the Recovery config!\n{0}".SFormat(ex.ToString()));
            
            }

            Commands.ChatCommands.Add(new Command("recovery.r", Recover, "recovery", "回收") { HelpText = " 回收物品" });
            Commands.ChatCommands.Add(new Command("recovery.exchange", Exchange, "exchange", "兑换") { HelpText = " 兑换物品" });
            // The balance query uses the same permission as exchange.
            Commands.ChatCommands.Add(new Command("recovery.exchange", Query, "integral", "积分") { HelpText = " 兑换物品" });
        }
        #endregion

        private void Recover(CommandArgs args)
        {
            // With no arguments only the usage text is shown, in English and Chinese.
            if (args.Parameters.Count < 1)
            {
                args.Player.SendErrorMessage("Recovery 命令：/recovery list -回收物品列表. /recovery item itemname(ID) -回收物品 exchange -兑换物品！");
                args.Player.SendErrorMessage("Recovery 命令：/回收 list -回收物品列表./回收 item 物品名(ID) -回收物品兑换 -兑换物品。\r\n积分 -查询物品！！");
            }
            else
            {
                switch (args.Parameters[0])
                {
                    case "list":
                        for (int i = 0; i < Config.Broadcasts.Length; i++)
                        {
                            args.Player.SendErrorMessage(Config.Broadcasts[i].Name + " 物品能换取 " + Config.Broadcasts[i].V + " 积分");
                        }
                        break;
                    case "item":
                        if (args.Parameters.Count < 2)
                        {
                            args.Player.SendErrorMessage("请输入正确的参数！");
                            break;
                        }
                        // listed records whether any entry matched the argument; done records
                        // whether an item was actually recycled.
                        bool done = false;
                        bool listed = false;
                        for (int u = 0; u < Config.Broadcasts.Length; u++)
                        {

                            // Every matching entry is processed, so two entries that share a name
                            // or id can each take one item in a single command.
                            if (args.Parameters[1] == Config.Broadcasts[u].Name || args.Parameters[1] == Convert.ToString(Config.Broadcasts[u].Id))
                            {
                                listed = true;
                                // Only slots 0–49 are searched, and the first slot that holds the
                                // type is used.
                                for (int i = 0; i < 50; i++)
                                {
                                    if (args.TPlayer.inventory[i].type == Config.Broadcasts[u].Id)
                                    {
                                        // The slot is rebuilt from the type id with its stack one
                                        // lower, so a stack of 5 becomes 4.
                                        PlayItemSet(args.Player.Index,i,  Config.Broadcasts[u].Id, args.TPlayer.inventory[i].stack - 1);
                                        // A row is created first because UpIntegral is an UPDATE
                                        // and changes nothing for a player who has no row yet.
                                        re.DB.Adduser(args.Player.Name);
                                        re.DB.UpIntegral(args.Player.Name, Config.Broadcasts[u].V);
                                        // The balance is read again after the update, so the
                                        // message shows the new total.
                                        args.Player.SendErrorMessage("您已将" + Config.Broadcasts[u].Name+ "兑换为"+ Config.Broadcasts[u].V+"积分,当前拥有" +re.DB.QueryIntegral(args.Player.Name)+"积分");
                                        done = true;
                                        break;
                                    }
                                    else
                                    done = false;
                                    
                                }
                            }
                          
                            }
                        // done holds the result of the last config entry checked, so a match on an
                        // earlier entry can still be followed by the not-in-bag message.
                        if (listed == false)
                        {
                            args.Player.SendErrorMessage("回收列表中没有该物品！");
                        }
                        else if (done == false)
                        {
                            args.Player.SendErrorMessage("您背包中没有该物品！");
                        }
                        // Both branches break; this check only adds an extra error line after the
                        // search has already run.
                        if (args.Parameters[1] == "")
                        {
                            args.Player.SendErrorMessage("请输入正确的参数！");
                            break;
                        }
                        else
                        {
                            break;
                        }
                    default:
                        args.Player.SendErrorMessage("请输入正确的参数！");
                        break;
                    
                }
            }
        }
        private void Exchange(CommandArgs args)
        {
            // With no arguments only the usage text is shown.
            if (args.Parameters.Count < 1)
            {
                args.Player.SendErrorMessage("exchange 命令：/exchange list -兑换物品列表.\r\n /exchange item itemname(ID) -兑换物品ecovery -回收物品！");
            }
            else
            {

                switch (args.Parameters[0])
                {
                    case "list":

                        for (int i = 0; i < Config.Broadcasts.Length; i++)
                        {
                            args.Player.SendErrorMessage(" 换取物品 " + Config.Broadcasts[i].Name  +"需要 " + Config.Broadcasts[i].V + " 积分");
                        }
                        break;
                    case "item":
                        if (args.Parameters.Count < 2)
                        {
                            args.Player.SendErrorMessage("请输入正确的参数！");
                            break;
                        }
                        bool done = false;
                        bool listed = false;
                        for (int u = 0; u < Config.Broadcasts.Length; u++)
                        {
                           
                            if (args.Parameters[1] == Config.Broadcasts[u].Name || args.Parameters[1] == Convert.ToString(Config.Broadcasts[u].Id))
                            {
                                listed = true;
                                // Players without a row read as 0 points. Setting done to true
                                // suppresses the no-space message, and the break leaves the entry
                                // loop, so later matching entries are not tried.
                                if (re.DB.QueryIntegral(args.Player.Name) < Config.Broadcasts[u].V)
                                {
                                    done = true;

                                    args.Player.SendErrorMessage("您的积分不够兑换该物品，您的积分为：" + re.DB.QueryIntegral(args.Player.Name));
                                    break;
                                }
                                // The item goes into the first slot among 0–49 whose stack is 0,
                                // as a single item.
                                for (int i = 0; i <50; i++)
                                {
                                    if (args.TPlayer.inventory[i].stack ==0)
                                    {
                                        PlayItemSet(args.Player.Index, i, Config.Broadcasts[u].Id, 1);
                                        // Points are taken only after the item has been placed;
                                        // for example, 100 points and V = 60 leave 40.
                                        re.DB.DownIntegral(args.Player.Name, Config.Broadcasts[u].V);
                                        args.Player.SendErrorMessage("您使用"+ Config.Broadcasts[u].V+ "积分兑换物品" + Config.Broadcasts[u].Name +",您剩余" + re.DB.QueryIntegral(args.Player.Name) + "积分");
                                        done = true;
                                        break;
                                    }
                                    else
                                        done = false;
                                    
                                }
                            }
                            
                        }
                         if (listed == false)
                         {
                            args.Player.SendErrorMessage("兑换列表中没有该物品！");
                         }
                         else if (done == false)
                             {
                            args.Player.SendErrorMessage("你的背包没有足够空间！");
                        }
                  
                        if (args.Parameters[1] =="")
                        {
                            args.Player.SendErrorMessage("请输入正确的参数！");
                            break;
                        }
                        else
                        {
                            break;
                        }
                    default:
                        args.Player.SendErrorMessage("请输入正确的参数！");
                        break;
                }
            }
        }

        private void Query(CommandArgs args)
        {
            // Players who have never recycled have no row, so this reports 0.
            args.Player.SendErrorMessage("您当前的积分为：" + re.DB.QueryIntegral(args.Player.Name));
        }

        /// <summary>
        /// Replaces one slot of player ID with an item of type itemId at the given stack and syncs
        /// that slot to every client. Slot numbers run through main inventory, armor, dye,
        /// misc-equip and misc-dye slots in that order.
        /// </summary>
        void PlayItemSet(int ID,int slot, int itemId,int stack)
        {
            // The wrapper is built from the player index, so changes go to the live player object
            // at that index.
            TSPlayer t = new TSPlayer(ID);
            int index;
            Item item = TShock.Utils.GetItemById(itemId);
            item.stack = stack;
            // Each branch subtracts the sizes of the groups before it. For example, slot =
            // InventorySlots + 2 writes armor[2]. A slot past the last group changes nothing. The
            // callers in this class pass 0–49.
            if (slot < NetItem.InventorySlots)
            {

                index = slot;
                t.TPlayer.inventory[slot] = item;
                // The first send goes to every client (remote -1), and the second goes only to the
                // owning player, so both see the new slot.
                NetMessage.SendData((int)PacketTypes.PlayerSlot, -1, -1, NetworkText.FromLiteral(t.TPlayer.inventory[index].Name), t.Index, slot, t.TPlayer.inventory[index].prefix);
                NetMessage.SendData((int)PacketTypes.PlayerSlot, t.Index, -1, NetworkText.FromLiteral(t.TPlayer.inventory[index].Name), t.Index, slot, t.TPlayer.inventory[index].prefix);

            }
            else if (slot < NetItem.InventorySlots + NetItem.ArmorSlots)
            {
                index = slot - NetItem.InventorySlots;
                t.TPlayer.armor[index] = item;
                NetMessage.SendData((int)PacketTypes.PlayerSlot, -1, -1, NetworkText.FromLiteral(t.TPlayer.armor[index].Name), t.Index, slot, t.TPlayer.armor[index].prefix);
                NetMessage.SendData((int)PacketTypes.PlayerSlot, t.Index, -1, NetworkText.FromLiteral(t.TPlayer.armor[index].Name), t.Index, slot, t.TPlayer.armor[index].prefix);

            }
            else if (slot < NetItem.InventorySlots + NetItem.ArmorSlots + NetItem.DyeSlots)
            {
                index = slot - (NetItem.InventorySlots + NetItem.ArmorSlots);
                t.TPlayer.dye[index] = item;
                NetMessage.SendData((int)PacketTypes.PlayerSlot, -1, -1, NetworkText.FromLiteral(t.TPlayer.dye[index].Name), t.Index, slot, t.TPlayer.dye[index].prefix);
                NetMessage.SendData((int)PacketTypes.PlayerSlot, t.Index, -1, NetworkText.FromLiteral(t.TPlayer.dye[index].Name), t.Index, slot, t.TPlayer.dye[index].prefix);

            }
            else if (slot < NetItem.InventorySlots + NetItem.ArmorSlots + NetItem.DyeSlots + NetItem.MiscEquipSlots)
            {
                index = slot - (NetItem.InventorySlots + NetItem.ArmorSlots + NetItem.DyeSlots);
                t.TPlayer.miscEquips[index] = item;
                NetMessage.SendData((int)PacketTypes.PlayerSlot, -1, -1, NetworkText.FromLiteral(t.TPlayer.miscEquips[index].Name), t.Index, slot, t.TPlayer.miscEquips[index].prefix);
                NetMessage.SendData((int)PacketTypes.PlayerSlot, t.Index, -1, NetworkText.FromLiteral(t.TPlayer.miscEquips[index].Name), t.Index, slot, t.TPlayer.miscEquips[index].prefix);

            }
            else if (slot < NetItem.InventorySlots + NetItem.ArmorSlots + NetItem.DyeSlots + NetItem.MiscEquipSlots + NetItem.MiscDyeSlots)
            {
                index = slot - (NetItem.InventorySlots + NetItem.ArmorSlots + NetItem.DyeSlots + NetItem.MiscEquipSlots);
                t.TPlayer.miscDyes[index] = item;
                NetMessage.SendData((int)PacketTypes.PlayerSlot, -1, -1, NetworkText.FromLiteral(t.TPlayer.miscDyes[index].Name), t.Index, slot, t.TPlayer.miscDyes[index].prefix);
                NetMessage.SendData((int)PacketTypes.PlayerSlot, t.Index, -1, NetworkText.FromLiteral(t.TPlayer.miscDyes[index].Name), t.Index, slot, t.TPlayer.miscDyes[index].prefix);

            }
        }
    }

}
