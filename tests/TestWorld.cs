using System;
using System.IO;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host as the program does, with saves in a fresh temporary folder, and carries out
/// typed commands through it.
/// </summary>
public abstract class TestWorld : IDisposable
{
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected TestWorld()
    {
        Directory.CreateDirectory(SaveFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
    }

    protected static void StartHost() => Host.Start();

    protected static string Do(params string[] commands)
    {
        string output = "";
        foreach (var command in commands) output += Host.Execute(command);
        return output;
    }

    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    public void Dispose()
    {
        EngineHost.Reset();
        Directory.Delete(SaveFolder, true);
    }
}
