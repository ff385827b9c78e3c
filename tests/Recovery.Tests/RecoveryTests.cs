using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Recovery;
using Terraria;
using TerrariaApi.Server;
using TShockAPI;
using Xunit;

/// <summary>
/// Runs the plug-in as the server does: construct, Initialize, fire GameInitialize, then run the
/// commands it registered for player 0, in a save folder of each test's own.
/// </summary>
public class RecoveryTests : IDisposable
{
    /// <summary>
    /// Null until Start runs, which is why Dispose uses ?. on it.
    /// </summary>
    ServerHooksExample plugin;
    Player player;

    public RecoveryTests()
    {
        // A new folder per test means Recovery.json, config.json and any SQLite file start absent,
        // so no test sees another's points or config.
        TShock.SavePath = Path.Combine(Path.GetTempPath(), "recovery-" + Guid.NewGuid());
        Directory.CreateDirectory(TShock.SavePath);
    }

    void Start(string name = "tester", params int[] typeAndStack)
    {
        // ChatCommands is a static list that every Initialize adds to; clearing it keeps a second
        // Start in one test from leaving duplicate names, on which Single in Run would throw.
        Commands.ChatCommands.Clear();
        player = new Player { name = name };
        // Arguments are type and stack pairs: (19, 5, 300, 2) puts 5 of item 19 in slot 0 and 2 of
        // item 300 in slot 1; an odd count reads past the array's end and throws.
        for (int i = 0; i < typeAndStack.Length; i += 2)
            player.inventory[i / 2] = new Item { type = typeAndStack[i], stack = typeAndStack[i + 1] };
        Main.player[0] = player;
        plugin = new ServerHooksExample(new Main());
        plugin.Initialize();
        ServerApi.Hooks.GameInitialize.Invoke(EventArgs.Empty);
    }

    string Run(string line)
    {
        // Split on single spaces keeps empty words, unlike Program, which drops them; the first
        // word is the command name, with no slash.
        var words = line.Split(' ').ToList();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Commands.ChatCommands.Single(c => c.Names.Contains(words[0]))
                .CommandDelegate(new CommandArgs(new TSPlayer(0), words.Skip(1).ToList()));
        }
        finally
        {
            // Restoring in finally puts the real console back even when the command throws.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public void Dispose()
    {
        plugin?.Dispose();
    }

    [Fact]
    public void Start_writes_the_example_config_when_missing()
    {
        Start();
        string json = File.ReadAllText(Path.Combine(TShock.SavePath, "Recovery.json"));
        // A newline followed by four spaces and a brace means the JSON was written indented.
        Assert.Contains("\n    {", json);
        Assert.Contains("\"Id\": 300", json);
        // Every name of every registered command, in registration order, so this also checks the
        // order of the three commands.
        Assert.Equal(new[] { "recovery", "回收", "exchange", "兑换", "integral", "积分" },
            Commands.ChatCommands.SelectMany(c => c.Names));
    }

    [Fact]
    public void A_broken_config_leaves_the_item_list_empty()
    {
        File.WriteAllText(Path.Combine(TShock.SavePath, "Recovery.json"), "{ broken");
        var log = new StringWriter();
        var console = Console.Error;
        Console.SetError(log);
        Start("tester", 300, 1);
        Console.SetError(console);
        Assert.Contains("[Recovery] An exception occurred", log.ToString());
        Assert.Equal("", Run("recovery list"));
        Assert.Contains("回收列表中没有该物品", Run("recovery item 300"));
        // The failed recovery left the single item in slot 0.
        Assert.Equal(1, player.inventory[0].stack);
    }

    [Fact]
    public void Recovery_shows_usage_and_the_list()
    {
        Start();
        Assert.Contains("/recovery list", Run("回收"));
        Assert.Equal("松露虫 物品能换取 60 积分" + Environment.NewLine, Run("recovery list"));
    }

    [Fact]
    public void Recovery_item_by_id_and_by_name_takes_one_and_credits_its_points()
    {
        Start("tester", 19, 5, 300, 2);
        // Item 300 sits in slot 1, so that is the slot that loses one; slot 0's 5 of item 19 stay.
        Assert.Contains("当前拥有60积分", Run("recovery item 300"));
        Assert.Equal(1, player.inventory[1].stack);
        Assert.Contains("当前拥有120积分", Run("回收 item 松露虫"));
        Assert.Equal(0, player.inventory[1].stack);
        Assert.Equal(5, player.inventory[0].stack);
    }

    [Fact]
    public void Exchange_shows_usage_and_the_list()
    {
        Start();
        Assert.Contains("/exchange list", Run("兑换"));
        Assert.Contains("松露虫需要 60 积分", Run("exchange list"));
    }

    [Fact]
    public void Exchange_item_puts_one_in_the_first_empty_slot_and_deducts()
    {
        // Recovering empties slot 0, which makes it the first free slot for the exchanged item.
        Start("tester", 300, 1, 19, 5);
        Run("recovery item 300");
        Assert.Contains("您剩余0积分", Run("exchange item 300"));
        Assert.Equal(300, player.inventory[0].type);
        Assert.Equal(1, player.inventory[0].stack);
        Assert.Equal(5, player.inventory[1].stack);
    }

    [Fact]
    public void Integral_shows_the_points_kept_from_an_earlier_start()
    {
        Start("tester", 300, 1);
        Assert.Contains("：0", Run("积分"));
        Run("recovery item 300");
        // Start reuses the same save folder, so the 60 points must come back from storage.
        plugin.Dispose();
        Start();
        Assert.Equal("您当前的积分为：60" + Environment.NewLine, Run("integral"));
    }

    [Fact]
    public void Recovery_answers_its_mistakes()
    {
        Start("tester", 19, 5);
        Assert.Contains("请输入正确的参数", Run("recovery item"));
        Assert.Contains("您背包中没有该物品", Run("recovery item 300"));
        Assert.Contains("请输入正确的参数", Run("recovery sell"));
        Assert.Contains("：0", Run("integral"));
    }

    [Fact]
    public void Exchange_answers_its_mistakes_and_deducts_nothing()
    {
        Start("tester", 300, 1);
        Assert.Contains("请输入正确的参数", Run("exchange item"));
        Assert.Contains("您的积分不够兑换该物品，您的积分为：0", Run("exchange item 300"));
        Assert.Equal(0, player.inventory[1].stack);
        Run("recovery item 300");
        for (int i = 0; i < 50; i++)
            player.inventory[i] = new Item { type = 19, stack = 1 };
        Assert.Contains("你的背包没有足够空间", Run("exchange item 300"));
        Assert.Contains("：60", Run("integral"));
    }

    [Fact]
    public void MySql_storage_keeps_the_points()
    {
        string config = Environment.GetEnvironmentVariable("RECOVERY_MYSQL_CONFIG");
        Assert.False(string.IsNullOrEmpty(config), "RECOVERY_MYSQL_CONFIG must hold a config.json for MySQL (see README)");
        File.WriteAllText(Path.Combine(TShock.SavePath, "config.json"), config);
        // A name built from the clock's ticks gives each run a fresh player in a MySQL database
        // that is not emptied between runs.
        Start("t" + DateTime.Now.Ticks, 300, 1);
        Assert.Contains("当前拥有60积分", Run("recovery item 300"));
        Assert.Contains("：60", Run("integral"));
        // No SQLite file in the save folder shows the config's storage type picked MySQL.
        Assert.False(File.Exists(Path.Combine(TShock.SavePath, "tshock.sqlite")));
    }
}
