// Stand-in for the Terraria server API that TShock runs on; not the real game or server.
// There is no world, no network and no item data: players are plain inventories.
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;

namespace Terraria
{
    public class Main
    {
        public static Player[] player = new Player[256];
    }

    public class Player
    {
        public string name = string.Empty;
        public Item[] inventory = Empty(59);
        public Item[] armor = Empty(20);
        public Item[] dye = Empty(10);
        public Item[] miscEquips = Empty(5);
        public Item[] miscDyes = Empty(5);

        static Item[] Empty(int slots)
        {
            return Enumerable.Range(0, slots).Select(i => new Item()).ToArray();
        }
    }

    public class Item
    {
        public int type;
        public int stack;
        public byte prefix;
        public string Name = string.Empty;
    }

    public static class NetMessage
    {
        /// <summary>No clients are connected to the stand-in, so there is nobody to send to.</summary>
        public static void SendData(int msgType, int remoteClient = -1, int ignoreClient = -1, Localization.NetworkText text = null,
            int number = 0, float number2 = 0, float number3 = 0)
        {
        }
    }
}

namespace Terraria.ID
{
    public static class ItemID
    {
    }
}

namespace Terraria.Localization
{
    /// <summary>Only handed to SendData, which has nobody to send it to.</summary>
    public class NetworkText
    {
        public static NetworkText FromLiteral(string text)
        {
            return new NetworkText();
        }
    }
}

namespace TerrariaApi.Server
{
    public abstract class TerrariaPlugin : IDisposable
    {
        protected TerrariaPlugin(Main game)
        {
        }

        public abstract string Name { get; }
        public abstract Version Version { get; }
        public abstract string Author { get; }
        public abstract string Description { get; }

        public abstract void Initialize();

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(int major, int minor)
        {
        }
    }

    public static class ServerApi
    {
        public static readonly HookManager Hooks = new HookManager();
    }

    public class HookManager
    {
        public readonly HandlerCollection GameInitialize = new HandlerCollection();
    }

    /// <summary>The handlers plug-ins registered for one hook; the server fires them with Invoke.</summary>
    public class HandlerCollection
    {
        readonly List<Action<EventArgs>> handlers = new List<Action<EventArgs>>();

        public void Register(TerrariaPlugin plugin, Action<EventArgs> handler)
        {
            handlers.Add(handler);
        }

        public void Deregister(TerrariaPlugin plugin, Action<EventArgs> handler)
        {
            handlers.Remove(handler);
        }

        public void Invoke(EventArgs args)
        {
            foreach (var handler in handlers.ToArray())
                handler(args);
        }
    }
}
