/*
 * Records, for each Unity frame, the milliseconds since the previous frame and the position and
 * rotation of this component's transform, then writes them to a semicolon-separated CSV file.
 * StartCounter creates the Stopwatch, and Update records a frame only while it exists. StopCounter
 * drops the Stopwatch, writes the list through SaveFrameInfo and clears it. With autoMode set,
 * Awake and OnDestroy make these two calls around the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PerformanceCounter
{
    public struct FrameInfo
    {
        public uint frame;
        public double deltaTime;
        public Vector3 position;
        public Quaternion rotation;
    }

    public class PerformanceCounter : MonoBehaviour
    {
        /// <summary>
        /// Null while stopped, so StartCounter, StopCounter and Update use it as the running flag.
        /// </summary>
        private Stopwatch stopwatch;
        private uint frame;
        private double prevTime;
        public bool autoMode = false;

        /// <summary>
        /// This is only the starting capacity, and the list grows if recording lasts longer.
        /// </summary>
        private readonly List<FrameInfo> frameInfoList = new List<FrameInfo>(3600);

        private void Awake()
        {
            // autoMode is read only here, so changing it after Awake does not start recording.
            if (autoMode)
            {
                StartCounter();
            }
        }

        private void OnDestroy()
        {
            if (autoMode)
            {
                StopCounter();
            }
        }

        public void StartCounter()
        {
            if (stopwatch != null)
                throw new UnityException("Performance counter already started!");
            
            stopwatch = new Stopwatch();

            stopwatch.Start();
            // With prevTime at zero, the first delta is the time from this call to the first
            // Update, e.g. 16.7 if that Update runs 16.7 ms later.
            prevTime = 0;
            frame = 0;
        }

        public void StopCounter()
        {
            if (stopwatch == null)
                throw new UnityException("Performance counter already stopped!");
            
            stopwatch.Stop();
            stopwatch = null;
            
            // The file is written before Clear, so it holds every frame since StartCounter.
            SaveFrameInfo();
            frameInfoList.Clear();
            prevTime = 0;
            frame = 0;
        }

        private void Update()
        {
            if (stopwatch == null)
            {
                return;
            }

            ++frame;
            
            double currentTime = stopwatch.Elapsed.TotalMilliseconds;
            frameInfoList.Add(new FrameInfo()
                {frame = frame, deltaTime = currentTime - prevTime, position = transform.position, rotation = transform.rotation});

            prevTime = currentTime;
        }

        private void SaveFrameInfo()
        {
            if (!Directory.Exists(Application.dataPath + "/PerfomanceLogs/"))
                Directory.CreateDirectory(Application.dataPath + "/PerfomanceLogs/");

            // The name keeps only hour, minute and second, and File.Create replaces an existing
            // file, so two stops in the same second leave only the later log.
            using (FileStream fileStream = File.Create(Application.dataPath + "/PerfomanceLogs/" +
                                                       $"PerfomanceCounterLog({DateTime.Now.Hour}.{DateTime.Now.Minute}.{DateTime.Now.Second}).csv"))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.WriteLine("Frame;DeltaTime;CamPositionX;CamPositionY;CamPositionZ;CamRotationX;CamRotationY;CamRotationZ;CamRotationW");
                    foreach (FrameInfo info in frameInfoList)
                    {
                        writer.WriteLine(info.frame + ";" +
                                         DoubleToString(info.deltaTime) + ";" +
                                         FloatToString(info.position.x) + ";" +
                                         FloatToString(info.position.y) + ";" +
                                         FloatToString(info.position.z) + ";" +
                                         FloatToString(info.rotation.x) + ";" +
                                         FloatToString(info.rotation.y) + ";" +
                                         FloatToString(info.rotation.z) + ";" +
                                         FloatToString(info.rotation.w));
                    }
                }
            }
        }

        /// <summary>
        /// ToString follows the current culture, so a value like "16,7" becomes "16.7".
        /// </summary>
        private static string DoubleToString(double number) => number.ToString().Replace(',', '.');

        private static string FloatToString(float number) => number.ToString().Replace(',', '.');
    }
}
