/*
 * Sets up the shared engine for each test and records the log text it emits; Frames advances the
 * engine by stepping EngineHost a fixed deltaTime per frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets a new scene, its own persistentDataPath, and the log lines it causes.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> logs = new List<string>();

    protected EngineTest()
    {
        // Reset clears the static host, which is why parallel test runs are switched off for the
        // assembly.
        EngineHost.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Debug.isDebugBuild = true;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string text, string stackTrace, LogType type) { logs.Add(text); }

    protected static void Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++) EngineHost.Step(deltaTime);
    }

    public void Dispose()
    {
        // Unsubscribing keeps later tests' log lines out of this list.
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
    }
}
