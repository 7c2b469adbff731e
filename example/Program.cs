// The start: does the host's part. The loader stand-in loads the plug-ins from their assemblies, in dependency
// order; then the game stand-in plays the play script named on the command line and prints what happens.
using System;
using System.IO;
using BepInEx;
using NS_Broly;
using NS_KingModUtilities;

namespace BrolyExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- PLAY_SCRIPT");
                return 2;
            }
            Chainloader.LoadPlugins(typeof(MainPlugin).Assembly, typeof(BrolyCharacterMainPlugin).Assembly);
            new PlayScript().Run(File.ReadAllLines(args[0]));
            return 0;
        }
    }
}
