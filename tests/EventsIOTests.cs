using System.Collections.Generic;
using System.IO;
using EventsIO;
using EventsIO.Interfaces;
using Xunit;

public class EventsIOTests
{
    [Fact]
    public void KeyReaderProcessesEveryLineAtOnceAndKeepsTheFile()
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, new[] { "spawn;Bob;ru", "", "heal" });
        var got = new List<IEventsData>();
        new EventsReaderOnKey(got.Add, new EventsDataParser()).ReadAndProcessAllOnKey(path);
        Assert.Equal(2, got.Count);
        Assert.Equal(("spawn", "Bob", "ru"), (got[0].EventID, got[0].Username, got[0].Lang));
        Assert.Equal("heal", got[1].EventID);
        Assert.Equal(3, File.ReadAllLines(path).Length);
    }
}
