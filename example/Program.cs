// The host's part: what the engine would do from a scene. It creates the objects a scene holds,
// sets their serialized fields, activates them and runs the engine stand-in's frame loop.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using EditorCameraAnimator;

static class Program
{
    static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : "camera-path";
        switch (job)
        {
            case "camera-path": return CameraPath();
            default:
                Console.Error.WriteLine("usage: dotnet run --project example -- camera-path");
                return 2;
        }
    }

    // A camera flies along three waypoints; PerformanceCounter samples every frame and writes a CSV.
    static int CameraPath()
    {
        PlayerLoopHost.dataPath = Path.Combine(Path.GetTempPath(), "camera-path-" + Environment.ProcessId);
        CameraPathPoint last = null;
        foreach (var p in new[] { new Vector3(0, 0, 20), new Vector3(10, 0, 10), new Vector3(0, 0, 5) })
        {
            var point = new GameObject("Point").AddComponent<CameraPathPoint>();
            point.transform.position = p;
            point.nextPoint = last;
            last = point;
        }
        var camera = new GameObject("Camera");
        camera.SetActive(false);
        camera.AddComponent<PerformanceCounter.PerformanceCounter>();
        var mover = camera.AddComponent<CameraMover>();
        mover.pathPoint = last;
        mover.moveSpeed = 1f;
        mover.rotationSpeed = 5f;
        camera.SetActive(true);

        int frames = PlayerLoopHost.RunUntil(() => mover.pathPoint == null, 1000);
        Console.WriteLine($"camera reached {camera.transform.position} after {frames} frames");
        string csv = Directory.GetFiles(Path.Combine(PlayerLoopHost.dataPath, "PerfomanceLogs")).Single();
        Console.WriteLine(csv);
        Console.Write(File.ReadAllText(csv));
        return 0;
    }
}
