using System;
using System.IO;
using System.Linq;
using Xunit;

// The scenes hold static instances: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh game (empty save folder) through the example and waits past the Splash.</summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Each test gets its own save folder, so no saved game carries over. The ad switches are
    /// static and are reset here.
    /// </summary>
    protected GameTest()
    {
        var folder = Path.Combine(Path.GetTempPath(), "idle-mining-tests", Guid.NewGuid().ToString("N"));
        System.Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        MyAdvertisement.Ready = true;
        MyAdvertisement.Skip = false;
        Player.Boot();
        Play("wait 5");
    }

    /// <summary>
    /// Reset again, so a test that fails midway cannot leave ads off for the next one.
    /// </summary>
    public void Dispose()
    {
        MyAdvertisement.Ready = true;
        MyAdvertisement.Skip = false;
    }

    protected static string Play(params string[] lines) => Player.Play(lines);

    /// <summary>The value `show` prints for a label, such as "Graphic.mainScreen.cash"; null when it shows none.</summary>
    protected static string Shown(string label)
    {
        // TrimEnd drops the '\r' of CRLF output, so the label match does not depend on line
        // endings.
        var line = Play("show").Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(label + " = "));
        // 3 is the length of " = ".
        return line?.Substring(label.Length + 3);
    }

    protected static T Find<T>(string spec = null) where T : UnityEngine.MonoBehaviour => (T)Player.Find(spec ?? typeof(T).Name);

    /// <summary>Quits (saving) and starts the game again on the same save.</summary>
    protected static void Restart()
    {
        Play("quit");
        Player.Boot();
        Play("wait 5");
    }
}
