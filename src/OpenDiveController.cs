/*
 * Reads device orientation as a quaternion from the native "nativesensors" library through
 * P/Invoke. The library is initialized on Start, or lazily on the first GetRotation call.
 * GetRotation returns identity when the device reports no gyroscope or when it has just performed
 * that initialization. If the native call throws, the gyro is marked unavailable, and
 * IsGyroAvailable reports that.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class OpenDiveController : MonoBehaviour
{
    private static bool isGyroAvailable = true;
    Quaternion _rot = Quaternion.identity;

    static bool initDone = false;



    [DllImport("nativesensors", EntryPoint="initialize_sensors")]
    static extern void initialize_sensors();
        
    [DllImport("nativesensors", EntryPoint="get_q0")]
    static extern float get_q0();
        
    [DllImport("nativesensors", EntryPoint="get_q1")]
    static extern float get_q1();
        
    [DllImport("nativesensors", EntryPoint="get_q2")]
    static extern float get_q2();
        
    [DllImport("nativesensors", EntryPoint="get_q3")]
    static extern float get_q3();

    public static void InitSensors()
    {
        try
        {
            if (SystemInfo.supportsGyroscope)
            {
                initialize_sensors();
            }
            // Reached only if the native call did not throw; initDone then stops GetRotation from
            // initializing again.
            initDone = true;
        }
        catch (System.Exception)
        {
            isGyroAvailable = false;
            DDebug.Log("Dive DLL not found!", LogTags.defaultTag);
        }
    }

    void Start()
    {
        InitSensors();
    }

    public Quaternion GetRotation()
    {
        if (SystemInfo.supportsGyroscope)
        {
            if (!initDone)
            {
                // The call that performs the initialization still returns identity; readings start
                // with the next call.
                InitSensors();
            }
            else
            {
                // The four native components are reordered into Unity's x, y, z, w, with two of
                // them negated.
                _rot.x = -get_q2();
                _rot.y = get_q3();
                _rot.z = -get_q1();
                _rot.w = get_q0();
                return _rot;
            }
            return Quaternion.identity;
        }
        else
        {
            return Quaternion.identity;
        }
    }

    public static bool IsGyroAvailable()
    {
        return SystemInfo.supportsGyroscope && isGyroAvailable;
    }
}
