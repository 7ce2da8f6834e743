/*
 * Starts the program on a new data folder and checks that the start guide shows the app version
 * before its button, and that clicking it opens a project list offering Create New and Find
 * Existing.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void StartGuideShowsVersionAndOpensProjectList()
    {
        string output = Planner.Run(Planner.NewDataFolder(), "screen", "click Start Application", "frames 1", "screen");
        int guide = output.IndexOf("Start Application");
        Assert.True(guide >= 0, output);
        Assert.Contains("Version " + FileIO.AppVersion, output.Substring(0, guide));
        string after = output.Substring(output.LastIndexOf("Start Application"));
        Assert.Contains("Create New", after);
        Assert.Contains("Find Existing", after);
    }
}
