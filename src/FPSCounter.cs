/*
 * Measures frame rate and frame-time extremes over two overlapping spans: one restarted by
 * ReadPerformanceData or Reset, and one covering the whole current scene. Update feeds both from
 * Time.deltaTime. On each scene load, the previous scene's scene-wide figures are stored under its
 * name before all counters restart. The state is static and the object survives scene loads, so
 * the static readers work from anywhere.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;


public class FPSCounter : MonoBehaviour {
    public struct FPSPerformance
    {
        public MinMax frameTime;
        public float fps;
        public FPSPerformance(MinMax frameTime, float fps)
        {
            this.frameTime = frameTime;
            this.fps = fps;
        }
    }
    public struct MinMax
    {
        public float min;
        public float max;
    }
    static FPSPerformance GetBlankPerformanceData()
    {
        float zero;
        return new FPSPerformance(new MinMax() { max = zero = 0f, min = zero }, 0f);
    }

    static string prevLevelName;
    static Dictionary<string, FPSPerformance> scenesPerformance = null;

    static int frames;
    static float timer;

    static MinMax frameTime;

    static float levelFrames;
    static float levelTimer;

    static MinMax levelFrameTime;

    float deltaTime;

    void Awake() {
        DontDestroyOnLoad(gameObject);
    }
        
    public void OnLevelWasLoaded(int level)
    {
        // Nothing is stored on the first load, when no previous scene name has been recorded yet.
        if(!string.IsNullOrEmpty(prevLevelName))
        {
            if (scenesPerformance == null)
                scenesPerformance = new Dictionary<string, FPSPerformance>();

            scenesPerformance[prevLevelName] = GetLastLifetimePerformanceData();
        }

        prevLevelName = SceneManager.GetActiveScene().name;

        frames = 0;
        timer = 0f;

        // Min starts at float.MaxValue so the first frame's deltaTime replaces it.
        frameTime.min = float.MaxValue;
        frameTime.max = 0f;

        levelFrames = 0f;
        levelTimer = 0f;

        levelFrameTime.min = float.MaxValue;
        levelFrameTime.max = 0;
    }

    void Update() {
        deltaTime = Time.deltaTime;

        timer += deltaTime;
        levelTimer += deltaTime;

        ++frames;
        ++levelFrames;

        if (deltaTime < frameTime.min)
            frameTime.min = deltaTime;
        if (deltaTime > frameTime.max)
            frameTime.max = deltaTime;

        if (deltaTime < levelFrameTime.min)
            levelFrameTime.min = deltaTime;
        if (deltaTime > levelFrameTime.max)
            levelFrameTime.max = deltaTime;
    }

    public static FPSPerformance ReadPerformanceData(bool reset = true)
    {
        // The average rate is frames over elapsed seconds: 120 frames in 2 s gives 60, and zero
        // elapsed time gives 0.
        FPSPerformance result = new FPSPerformance(frameTime, (timer <= 0.0f ? 0f : frames / timer));

        if(reset)
            Reset();

        return result;
    }

    public static FPSPerformance GetLastLifetimePerformanceData()
    {
        return new FPSPerformance(levelFrameTime, levelTimer <= 0.0f ? 0f : levelFrames / levelTimer);
    }

    public static FPSPerformance GetLastPerformanceOf(string levelName)
    {
        if (scenesPerformance != null && scenesPerformance.ContainsKey(levelName))
            return scenesPerformance[levelName];

        return GetBlankPerformanceData();
    }

    public static void Reset()
    {
        frames = 0;
        timer = 0;

        // Unlike a scene load, Reset seeds both extremes with the current frame's deltaTime rather
        // than MaxValue and zero.
        frameTime.min = frameTime.max = Time.deltaTime;
    }
}
