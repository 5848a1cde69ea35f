using System;
using System.IO;
using Xunit;

// The plugin is loaded once, as example/ loads it; its patches and tables are process-wide.
[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<Game> { }

public class Game
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "GermanTranslationTests-" + Guid.NewGuid().ToString("N"));
    public static readonly StringWriter Log = new StringWriter();
    public readonly World World;

    public Game()
    {
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        File.WriteAllText(Path.Combine(Root, "config", "cytedex.germantranslation.cfg"), "[Debug]\nLogUntranslated = true\n");
        Console.SetOut(Log);
        World = World.Create();
        World.LoadPlugin(Root);
        World.Play(11);
    }
}
