/*
 * Flies a camera along a chain of CameraPathPoint objects on PlayerLoopHost's frame loop and reads
 * back the per-frame semicolon-separated log that PerformanceCounter writes under the data path.
 * It also checks the counter's start and stop guards and the summed path length. PlayerLoopHost is
 * static and shared, so it is reset before and after each test, every test gets its own temporary
 * data directory, and the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using EditorCameraAnimator;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EditorCameraAnimatorTests : IDisposable
{
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "cam-tests-" + Guid.NewGuid().ToString("N"));

    public EditorCameraAnimatorTests()
    {
        PlayerLoopHost.Reset();
        PlayerLoopHost.dataPath = dataPath;
    }

    public void Dispose()
    {
        PlayerLoopHost.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>
    /// Builds the chain from the back so each new point can link to the one made before it:
    /// Chain(2, 5, 9) returns the point at x=2, whose nextPoint is at 5, whose nextPoint is at 9.
    /// </summary>
    static CameraPathPoint Chain(params float[] xs)
    {
        CameraPathPoint next = null;
        foreach (float x in xs.Reverse())
        {
            var p = new GameObject("P" + x).AddComponent<CameraPathPoint>();
            p.transform.position = new Vector3(x, 0, 0);
            p.nextPoint = next;
            next = p;
        }
        return next;
    }

    [Fact]
    public void CameraFliesThePathAndTheCounterWritesOneLinePerFrame()
    {
        var first = Chain(2, 5, 9);
        var camera = new GameObject("Camera");
        // The components are added while the object is inactive, so their start-up runs at
        // SetActive(true), after pathPoint and both speeds are set.
        camera.SetActive(false);
        camera.AddComponent<PerformanceCounter.PerformanceCounter>();
        var mover = camera.AddComponent<CameraMover>();
        mover.pathPoint = first;
        mover.moveSpeed = 1f;
        mover.rotationSpeed = 1f;
        camera.SetActive(true);

        int frames = PlayerLoopHost.RunUntil(() => mover.pathPoint == null, 100);
        Assert.Equal(9, frames);
        Assert.Equal(new Vector3(9, 0, 0), camera.transform.position);
        // One more frame after the mover has cleared pathPoint must leave the camera where it is.
        PlayerLoopHost.RunFrame();
        Assert.Equal(new Vector3(9, 0, 0), camera.transform.position);

        // Exactly one file must exist in the "PerfomanceLogs" folder, spelled as the code writes
        // it.
        string[] lines = File.ReadAllLines(Directory.GetFiles(Path.Combine(dataPath, "PerfomanceLogs")).Single());
        Assert.Equal("Frame;DeltaTime;CamPositionX;CamPositionY;CamPositionZ;CamRotationX;CamRotationY;CamRotationZ;CamRotationW", lines[0]);
        // One header line plus one line per frame run.
        Assert.Equal(frames + 1, lines.Length);
        Assert.StartsWith("1;", lines[1]);
        // The last frame's line logs X as 8 even though the camera ends at 9.
        Assert.Equal("8", lines[frames].Split(';')[2]);
    }

    [Fact]
    public void CounterRefusesToStartTwiceOrStopWhileStopped()
    {
        var counter = new GameObject("C").AddComponent<PerformanceCounter.PerformanceCounter>();
        Assert.Throws<UnityException>(() => counter.StopCounter());
        counter.StartCounter();
        Assert.Throws<UnityException>(() => counter.StartCounter());
    }

    [Fact]
    public void PathDistanceSumsTheSegments()
    {
        // A lone point has nothing to sum; for 0, 3, 7 the segments are 3 + 4 = 7.
        Assert.Equal(0f, Chain(4).GetPathDistance());
        Assert.Equal(7f, Chain(0, 3, 7).GetPathDistance());
    }
}
