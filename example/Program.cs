// The start: does the server's part for one player. Loads the plug-in through the TShock stand-in,
// then runs each line of standard input such as "/recovery item 300" as that player's chat command.
// Usage: Example.exe NAME [ITEMID:STACK ...]
using System;
using System.IO;
using System.Linq;
using Recovery;
using Terraria;
using TerrariaApi.Server;
using TShockAPI;

static class Program
{
    static void Main(string[] args)
    {
        Directory.CreateDirectory(TShock.SavePath);
        var player = new Player { name = args[0] };
        for (int i = 1; i < args.Length; i++)
        {
            string[] item = args[i].Split(':');
            player.inventory[i - 1] = new Item { type = int.Parse(item[0]), stack = int.Parse(item[1]) };
        }
        Terraria.Main.player[0] = player;

        var plugin = new ServerHooksExample(new Terraria.Main());
        plugin.Initialize();
        ServerApi.Hooks.GameInitialize.Invoke(EventArgs.Empty);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.TrimStart('/').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            var command = Commands.ChatCommands.FirstOrDefault(c => c.Names.Contains(words[0]));
            if (command == null)
            {
                Console.WriteLine("No such command: /" + words[0]);
                continue;
            }
            command.CommandDelegate(new CommandArgs(new TSPlayer(0), words.Skip(1).ToList()));
            for (int i = 0; i < player.inventory.Length; i++)
                if (player.inventory[i].stack > 0)
                    Console.WriteLine("  slot {0}: item {1} x{2}", i, player.inventory[i].type, player.inventory[i].stack);
        }
        plugin.Dispose();
    }
}
